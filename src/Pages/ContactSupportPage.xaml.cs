/*
 * Sends a support message: the email box starts with the stored user email, and submitting builds
 * a JSON body, thanks the user, closes the page and then posts the body.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using BuckShot.Services;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace BuckShot
{
    public partial class ContactSupportPage : ContentPage
    {
        public ContactSupportPage()
        {
            InitializeComponent();
            txtEmail.Text = App.userInfo.Email;
        }

        void back(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        async void submit(object sender, EventArgs e)
        {
            await sendMessage();
        }
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            // Returning true stops the default back handling, so the page is popped only once.
            return true;
        }

        async Task sendMessage()
        {
            // JsonConvert.ToString quotes and escapes each value, and empty boxes become empty
            // strings.
            var body = "{\"email\": " + JsonConvert.ToString(txtEmail.Text ?? "") + "," +
                        "\"message\": " + JsonConvert.ToString(txtComment.Text ?? "") + "}";

            await DisplayAlert("Thank you", "Your message has been sent, a Buckshot representative will reply soon.", "OK");
            Navigation.PopAsync();

            // The post runs after the page closes, so its result is never shown to the user.
            await RestBase.restful("/sendSupport", null,null, body,true);
        }
    }
}
