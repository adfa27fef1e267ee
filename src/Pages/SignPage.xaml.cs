/*
 * Sign-up screen. When the device reports a connection, it sends the three fields as a JSON body
 * to the /signUp route through RestBase.restful, and it closes only when the reply's Status is
 * "passed"; any other reply leaves the user on the page with a failure alert.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using BuckShot.Models;
using BuckShot.Services;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace BuckShot
{
    public partial class SignPage : ContentPage
    {
        public SignPage()
        {
            InitializeComponent();
        }

        void back(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        async void signUp(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                await sendSignUp();
            }
            else
            {
                await DisplayAlert("Connection Error", "Please ensure that your device is connected to the internet and try again.", "OK");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the platform's own back handling, so the page is popped once,
            // by this call.
            Navigation.PopAsync();
            return true;
        }

        async Task sendSignUp()
        {
            // JsonConvert.ToString quotes and escapes each value, so quotes in a field can't break
            // the body; an empty field is sent as "".
            var body = "{\"username\": " + JsonConvert.ToString(txtUsername.Text ?? "") + "," +
                        "\"email\": " + JsonConvert.ToString(txtEmail.Text ?? "") + "," +
                        "\"password\": " + JsonConvert.ToString(txtPassword.Text ?? "") + "}";

            var response = await RestBase.restful("/signUp", null, null, body, true);
            // An empty reply counts as failure and is not parsed.
            if (response != "" && JsonConvert.DeserializeObject<StatusResponse>(response).Status == "passed")
            {
                await DisplayAlert("Account Created", "Your account has been created, please sign in.", "OK");
                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("Sign Up Failed", "Your account could not be created, please check your details and try again.", "OK");
            }
        }
    }
}
