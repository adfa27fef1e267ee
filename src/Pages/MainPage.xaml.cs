using System;
//Permissions
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Xamarin.Forms;
using static Xamarin.Forms.NavigationPage;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BuckShot
{
    public partial class MainPage : ContentPage, INotifyPropertyChanged
    {
        bool validCredentials;

        public MainPage()
        {
            Console.WriteLine("Starting Main Page");
            InitializeComponent();

            Console.WriteLine("Components initialized on Main Page");

            this.validCredentials = false;
            // The check is not awaited, so the constructor returns before any permission result or
            // navigation to the login page.
            checkPermissions();
            Console.WriteLine("Permissions checked on Main Page");
        }
        /** ask the user for the location permissions
         * if the user grants the permissions for this feature,
         * then send the device to the login page
         * else, ask again while the device can still ask the user, unless the status is unknown.
         */
        private async void checkPermissions()
        {
            try
            {
                PermissionStatus permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                Console.WriteLine("Status = " + permissionStatus.ToString());
                //if permissions are not granted, ask for them
                if (permissionStatus != PermissionStatus.Granted)
                {
                    Console.WriteLine("Not granted");
                    //if android needs to show an informative message
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                    {
                        Console.WriteLine("In if");
                        await DisplayAlert("Need location", "BuckShot requires access to your location.", "OK");
                    }
                    Console.WriteLine("Passed if");
                    //open a request dialog.
                    permissionStatus = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                    Console.WriteLine("Status = " + permissionStatus.ToString());
                }
                //if permissions are granted, 
                if (permissionStatus == PermissionStatus.Granted)
                {
                    // LoginPage is pushed rather than set as root, so this page stays below it on
                    // the navigation stack.
                    await Navigation.PushAsync(new LoginPage());
                    //push login page.
                    return;
                }
                // Retry only while the status is known and the platform still offers a rationale;
                // Unknown, or a denial with no rationale, ends the loop and leaves this page
                // showing.
                if (permissionStatus != PermissionStatus.Unknown && await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                {
                    // Each retry repeats the rationale alert and the request dialog.
                    checkPermissions();
                }
            }
            catch (Exception ex)
            {
                // Nothing awaits this method, so its exceptions are caught and logged here.
                Console.WriteLine("ERROR");
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
