using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PCLStorage;
using BuckShot.Services;
using Plugin.Connectivity;

namespace BuckShot
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SlideMenuPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        BasicMapPage ppage;
        public SlideMenuPopup(BasicMapPage parentPage)
        {
            InitializeComponent();
            ppage = parentPage;
            if(ppage.imperialEnabled)
            {
                lblIncrement.Text = "Shot Increment (yd):";
            }
            else
            {
                lblIncrement.Text = "Shot Increment (m):";
            }
            this.CloseWhenBackgroundIsClicked = true;
            switchCompassEnabled.IsToggled = parentPage.activeRotate;
            switchImperialEnabled.IsToggled = parentPage.imperialEnabled;
            switchCompassEnabled.Toggled += (sender, e) =>
            {
                parentPage.activeRotate = e.Value;
                if(e.Value)
                {
                    parentPage.setBearingToHeading();
                }

            parentPage.storeProperties();

            };

        switchImperialEnabled.Toggled += (sender, e) =>
        {
            parentPage.imperialEnabled = e.Value;
            if(ppage.imperialEnabled)
            {
                lblIncrement.Text = "Shot Increment (yd):";
            }
            else
            {
                lblIncrement.Text = "Shot Increment (m):";
            }

       parentPage.storeProperties();
       parentPage.unitSwitch();

        };

            incrementPicker.SelectedItem = parentPage.markerIncrement;
            incrementPicker.SelectedIndexChanged += (sender, e) =>
            {
                parentPage.markerIncrement = int.Parse(incrementPicker.Items[incrementPicker.SelectedIndex]);
                parentPage.refreshIncrements();

            parentPage.storeProperties();
            };

            txtDeclination.Text = parentPage.declination.ToString("0.00");
            txtDeclination.Completed += (sender, e) =>
            {
                try
                {
                    parentPage.declination = double.Parse(txtDeclination.Text.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
                    parentPage.storeProperties();
                }
                catch(Exception)
                {
                    txtDeclination.Text = parentPage.declination.ToString();
                }
            };
        }
        protected override void OnAppearing()
        {
            System.Console.WriteLine("App.userInfo.Subscripiton: " + App.userInfo.featureSet.ToString() + " App.freeSub: " + App.freeSub.ToString());
            if(App.userInfo.featureSet != App.freeSub){
                btnUpgrade.IsVisible = false;
                btnUpgradeShadow.IsVisible = false;
            }
            switchCompassEnabled.IsToggled = ppage.activeRotate;
            lblLoggedIn.Text = "Logged in as: \n" + App.userInfo.Username;
            if(App.userInfo.featureSet == App.freeSub)
            {
                if(App.userInfo.startDate >= DateTime.Today.AddDays(-2)){
                    lblLoggedIn.Text += "\nPro trial";
                }
                else
                {
                    lblLoggedIn.Text += "\nFree subscription";
                }
            }
            else
            {
                lblLoggedIn.Text += "\nPro subscription";
            }

            txtDeclination.Text = ppage.declination.ToString("0.00");
            incrementPicker.SelectedItem = ppage.markerIncrement;
            this.txtDeclination.Unfocus();
            base.OnAppearing();
            if(Device.RuntimePlatform == Device.iOS){
                var res = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
                res.Top = 0;
                this.Padding = res;
            }
        }
        void clearAll(object sender, EventArgs e)
        {
            ppage.clearAll();
        }

        async void calibrateDeclination(object sender, EventArgs e)
        {
            if(!ppage.hintShown)
            {
                ppage.hintShown = true;
                string msg = "To calibrate your device stand at a recognisable landmark and click Start Calibration. " +
            "Then travel away from the location, point the device back towards your starting location, and click Calibrate Device. " +
            "Then use the plus and minus buttons to apply any desired manual corrections before clicking Complete to save the new calibration.";
            await DisplayAlert("Device Calibration", msg, "Continue");
            }

            ppage.unattachCompass();
            ppage.disposeTimer();
            Navigation.PushAsync(new CalibrateMapPage(ppage));
        }

        async void fineCalibrateDeclination(object sender, EventArgs e)
        {
            ppage.fineCalibration();
            Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Navigation, true);
        }

        async void upgrade(object sender, EventArgs e)
        {

            if(CrossConnectivity.Current.IsConnected){
              if(App.monthlyText == "")
            {
                await Utils.GetPrices();
                if(App.monthlyText == "")
                {
                    await DisplayAlert("Store unavailable", "There is an issue connecting to the store to access subscription options. Please ensure you are connected to the internet and try again.", "Ok");
                }
                else{
                    Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Navigation, true);
                    Navigation.PushAsync(new Pages.SubscriptionsPage());
                }

            }
            else{
                Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Navigation, true);
                Navigation.PushAsync(new Pages.SubscriptionsPage());
            }
            }
            else{
                await DisplayAlert("Offline Upgrade", "Please ensure you are connected to the internet before trying to upgrade your subscription.", "Ok");
            }


        }

        async void account(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(@"https://www.rangefinder.example/"));

        }

        async void support(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Navigation, true);
            Navigation.PushAsync(new ContactSupportPage());
        }

        async void logOut(object sender, EventArgs e)
        {
            if(CrossConnectivity.Current.IsConnected){
             ppage.disposeTimer();

                if(await syncLogs()){
                await deleteStoredUser();
                Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Navigation, true);
                Navigation.PushAsync(new LoginPage());

                }

                else{
                    ppage.initTimer();
                    await DisplayAlert("Logout Error", "Please ensure you are connected to the internet before logging out. This is to ensure no information from your offline session is lost.", "Ok");
                }

            }
            else{
                await DisplayAlert("Logout Error", "Please ensure you are connected to the internet before logging out. This is to ensure no information from your offline session is lost.", "Ok");
            }


        }

        async void viewLogs(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Navigation, true);
            Navigation.PushAsync(new Pages.logViewPage(ppage.imperialEnabled));


        }

        private async Task deleteStoredUser()
        {
            App.userInfo = null;
            IFolder buckshotFolder = await PCLStorage.FileSystem.Current.LocalStorage.CreateFolderAsync("BuckShot", CreationCollisionOption.OpenIfExists);
            string filename = "user.txt";
            await buckshotFolder.GetFileAsync(filename).Result.DeleteAsync();


            await buckshotFolder.GetFileAsync("logs.txt").Result.DeleteAsync();
            await buckshotFolder.GetFileAsync("markers.txt").Result.DeleteAsync();
            await buckshotFolder.GetFileAsync("properties.txt").Result.DeleteAsync();


        }

        void closeMenu(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Navigation, true);
        }

        protected override bool OnBackButtonPressed()
        {
            Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Navigation, true);

            return true;
        }

        private async Task<bool> syncLogs()
{
          if(CrossConnectivity.Current.IsConnected)
        {

        List<Models.LoggingDisplay> logsToSync = new List<Models.LoggingDisplay>();

        foreach(Models.LoggingDisplay log in App.logList)
        {
            if(log.tableIDs == false)
            {
                logsToSync.Add(log);
            }
        }
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(logsToSync, new Newtonsoft.Json.JsonSerializerSettings(){PreserveReferencesHandling=Newtonsoft.Json.PreserveReferencesHandling.Objects});

        json = json.Replace("$id","id");

        string jsonInput = "{\"Token\": \"" + App.userInfo.Token + "\"," +
        "\"logs\": " +
            json + "," +
        "\"version\": 2" +
        "}";

        string result = await RestBase.restful("/updateLogs", null, null, jsonInput, true);
        if (result != "")
        {

            return true;
        }

        return false;
        }
          return false;


}
    }

}
