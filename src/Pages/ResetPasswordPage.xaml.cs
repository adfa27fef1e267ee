/*
 * Lets a user ask for a new password: reset posts the typed email to the /resetPassword route
 * through RestBase.restful, alerts the outcome, and leaves the page only when the answer's Status
 * is done.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using BuckShot.Models;
using BuckShot.Services;
using Newtonsoft.Json;

namespace BuckShot
{
    public partial class ResetPasswordPage : ContentPage
    {
        public ResetPasswordPage()
        {
            InitializeComponent();
        }

        void back(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        async void reset(object sender, EventArgs e)
        {
            await sendReset();
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            // True marks the press as handled, so only this pop happens.
            return true;
        }

        async Task sendReset()
        {
            // JsonConvert.ToString quotes and escapes the email, so any typed text gives valid
            // JSON; an empty field sends an empty string.
            var body = "{\"email\": " + JsonConvert.ToString(txtEmail.Text ?? "") + "}";

            var response = await RestBase.restful("/resetPassword", null, null, body, true);
            if (response != "" && JsonConvert.DeserializeObject<StatusResponse>(response).Status == "done")
            {
                await DisplayAlert("Password Reset", "A new password has been sent to your email address.", "OK");
                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("Password Reset Failed", "Your password could not be reset, please check your connection and try again.", "OK");
            }
        }
    }
}
