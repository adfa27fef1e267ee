/*
 * Shows the user's current subscription tier, fills three purchase buttons with price texts kept
 * in static App fields, and lets the user buy a monthly, seasonal or annual product through the
 * in-app billing plugin. After a store purchase succeeds, the page posts the new subscription ID
 * to the server's /updateSubscription endpoint. It then sets App.userInfo.Subscripiton to that ID
 * when the reply status is "passed", or to 1 otherwise. On Android, opening the page also consumes
 * any outstanding in-app purchases. Every store call connects first and disconnects in a finally
 * block.
 */
using System;
using System.Threading.Tasks;

using Newtonsoft.Json;
using PCLStorage;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

using BuckShot.Services;
using BuckShot.Models;

namespace BuckShot.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionsPage : ContentPage
    {
        public SubscriptionsPage()
        {
            InitializeComponent();

            // A user on App.freeSub counts as a Pro trial while startDate is no earlier than
            // midnight two days before today. A start two days ago at 09:00 still shows the trial;
            // a start three days ago shows the free subscription.
            if(App.userInfo.featureSet == App.freeSub)
            {
                if(App.userInfo.startDate >= DateTime.Today.AddDays(-2))
                {
                    lblCurrentSubscription.Text = "Current subscripiton:\nPro trial"; //Pro trial
                }
                else
                {
                    lblCurrentSubscription.Text = "Current subscripiton:\nFree subscription"; //Free
                }
            }
            else
            {
                lblCurrentSubscription.Text = "Current subscripiton:\nPro subscription"; //Pro subscribed
            }

            // GetPrices is async void and is not awaited, so the constructor finishes and the
            // buttons may update later.
            GetPrices();

            if (Device.RuntimePlatform == Device.Android)
            {
                // Android only: clears unconsumed purchases so the same products can be bought
                // again.
                ConsumePurchases();
            }
        }

        /// <summary>
        /// Connects to the store, reads all in-app purchases, logs each one, and consumes those
        /// still in the NoYetConsumed state. Any exception ends the method without a message to the
        /// user, and the finally block disconnects on every path, including the early return.
        /// </summary>
        async void ConsumePurchases()
        {
            var billing = CrossInAppBilling.Current;

            Console.WriteLine("Starting ClearPurchases");
            try
            {
                var connected = await billing.ConnectAsync(true);

                if (connected == false)
                {
                    Console.WriteLine("Couldn't connect");
                    return;
                }

                // A null result is logged as no purchases; a non-null but empty list simply skips
                // the loop.
                var Purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                if (Purchases != null)
                {
                    Console.WriteLine("Purchases found");
                    foreach (var Purchase in Purchases)
                    {
                        Console.WriteLine(" ");
                        Console.WriteLine(Purchase.ToString());
                        Console.WriteLine(" ");

                        Console.WriteLine("ConsumptionState: " + Purchase.ConsumptionState.ToString());
                        Console.WriteLine("PurchaseToken: " + Purchase.PurchaseToken);
                        Console.WriteLine("Id: " + Purchase.Id);
                        Console.WriteLine("ProductId: " + Purchase.ProductId);
                        Console.WriteLine("State: " + Purchase.State.ToString());

                        Console.WriteLine(" ");

                        if (Purchase.ConsumptionState == ConsumptionState.NoYetConsumed)
                        {
                            // Consumption needs both the product ID and the purchase token taken
                            // from the same purchase record.
                            var response = await billing.ConsumePurchaseAsync(Purchase.ProductId, Purchase.PurchaseToken);
                        }

                    }
                }
                else
                {
                    Console.WriteLine("no purchases found");
                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                Console.WriteLine("Error: " + ex);

                return;
            }
            catch (Exception)
            {

                // Any other failure is dropped silently, and the finally block still runs.
                return;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Copies the cached price texts onto the buttons first. The monthly text alone is the
        /// signal for whether prices are already loaded.
        /// </summary>
        async void GetPrices()
        {
            Console.WriteLine("Started GetPrices");
            btnMonthlySub.Text = App.monthlyText;
            btnSeasonallySub.Text = App.seasonalText;
            btnAnnuallySub.Text = App.annualText;

            if (String.IsNullOrEmpty(btnMonthlySub.Text))
            {
                Console.WriteLine("");
                // Utils.GetPrices is awaited before the buttons are refilled from the App fields,
                // so the second assignment picks up whatever it stored.
                await Utils.GetPrices();
            }

            btnMonthlySub.Text = App.monthlyText;
            btnSeasonallySub.Text = App.seasonalText;
            btnAnnuallySub.Text = App.annualText;

            // Only an empty string triggers this alert. After the user dismisses it, the page
            // removes itself from the navigation stack.
            if (App.monthlyText == "")
            {
                await DisplayAlert("Store unavailable", "There is an issue connecting to the store to access subscription options. Please ensure you are connected to the internet and try again.", "Ok");
                Navigation.PopAsync();
            } 
        }

        /// <summary>
        /// Searches App.symbolList in order for a tuple whose first item equals the currency code
        /// and returns its second item, so the first match wins. With no match it returns the
        /// generic currency sign "¤".
        /// </summary>
        string getSymbol(string code)
        {
            foreach ((string, string) entry in App.symbolList)
            {
                if (code == entry.Item1)
                {
                    return entry.Item2;
                }
            }
            return "¤";
        }

        /// <summary>
        /// Button handler for the monthly product. It returns to the previous page if the store
        /// purchase fails or is cancelled. After a server-confirmed update it also leaves; after a
        /// server failure it stays on this page.
        /// </summary>
        async void DoMonthlySub(object sender, EventArgs e)
        {
            Console.WriteLine("Started DoMonthlySub");
            var purchased = await PurchaseItem("promonthlysingle1", App.payload);

            Console.WriteLine("Purchased: " + purchased.ToString());

            if (purchased)
            {
                // The JSON is built by string concatenation, so the token is inserted exactly as
                // stored. The subscription ID is sent as a quoted string and the version as a
                // number.
                var body = "{\"Token\": \"" + App.userInfo.Token + "\"," +
                              "\"Subscription_ID\": \"" + 2.ToString() + "\"," + 
                              "\"version\": 1}";
                var response = await RestBase.restful("/updateSubscription", null, null, body, true);

                // An empty response counts as a failed update and resets the subscription to 1,
                // even though the store purchase went through.
                if (response != "")
                {
                    StatusResponse returnStatus = JsonConvert.DeserializeObject<StatusResponse>(response);
                    if (returnStatus.Status == "passed")
                    {
                        // The local tier changes only after the server answers "passed".
                        App.userInfo.Subscripiton = 2;
                        Navigation.PopAsync();
                    }
                    else
                    {
                        App.userInfo.Subscripiton = 1;
                    }
                }
                else
                {
                    App.userInfo.Subscripiton = 1;
                }
            }
            else
            {
                Navigation.PopAsync();
            }   
        }

        /// <summary>
        /// Same flow as the monthly handler, using the seasonal product and subscription ID 3.
        /// </summary>
        async void DoSeasonalSub(object sender, EventArgs e)
        {
            Console.WriteLine("Started DoSeasonalSub");
            var purchased = await PurchaseItem("proseasonalsingle1", App.payload);

            Console.WriteLine("Purchased: " + purchased.ToString());

            if (purchased)
            {
                var body = "{\"Token\": \"" + App.userInfo.Token + "\"," +
                              "\"Subscription_ID\": \"" + 3.ToString() + "\"," +
                              "\"version\": 3}";
                var response = await RestBase.restful("/updateSubscription", null, null, body, true);

                if (response != "")
                {
                    StatusResponse returnStatus = JsonConvert.DeserializeObject<StatusResponse>(response);
                    if (returnStatus.Status == "passed")
                    {
                        App.userInfo.Subscripiton = 3;
                        Navigation.PopAsync();
                    }
                    else
                    {
                        App.userInfo.Subscripiton = 1;
                    }
                }
                else
                {
                    App.userInfo.Subscripiton = 1;
                }
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Same flow as the monthly handler, using the annual product and subscription ID 5.
        /// </summary>
        async void DoAnnualSub(object sender, EventArgs e) 
        {
            Console.WriteLine("Started DoAnnualSub");
            var purchased = await PurchaseItem("proannuallysingle1", App.payload);

            Console.WriteLine("Purchased: " + purchased.ToString());

            if (purchased)
            {
                var body = "{\"Token\": \"" + App.userInfo.Token + "\"," +
                              "\"Subscription_ID\": \"" + 5.ToString() + "\"," +
                              "\"version\": 3}";
                var response = await RestBase.restful("/updateSubscription", null, null, body, true);

                if (response != "")
                {
                    StatusResponse returnStatus = JsonConvert.DeserializeObject<StatusResponse>(response);
                    if (returnStatus.Status == "passed")
                    {
                        App.userInfo.Subscripiton = 5;
                        Navigation.PopAsync();
                    }
                    else
                    {
                        App.userInfo.Subscripiton = 1;
                    }
                }
                else
                {
                    App.userInfo.Subscripiton = 1;
                }
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Returns true only when the store returns a purchase and the platform is Android or iOS.
        /// Every other outcome shows an alert or falls through and returns false.
        /// </summary>
        public async Task<bool> PurchaseItem(string productId, string payload)
        {
            Console.WriteLine("Started PurchaseItem");
            var billing = CrossInAppBilling.Current;
            try
            {
                Console.WriteLine("Started try");
                // A failed connection shows an alert and returns false; the finally block still
                // disconnects.
                var connected = await billing.ConnectAsync(true);

                Console.WriteLine("Connected: " + connected.ToString());
                if (!connected)
                {
                    await DisplayAlert("Error", "There was an issue connecting to the store, please try again later.", "OK");
                    return false;
                }

                // The purchase uses the item type held in App.correctType; a null result means the
                // purchase was not completed.
                var purchase = await billing.PurchaseAsync(productId, App.correctType);

                if(purchase == null)
                {
                    Console.WriteLine("Purchase was null");
                    await DisplayAlert("Purchase failed", "The purchase was not completed.", "OK");
                    await billing.DisconnectAsync();
                    return false;
                }

                Console.WriteLine("Purchase was successful");
                // The success alert is awaited, so the purchase is acknowledged and consumed only
                // after the user dismisses it.
                await DisplayAlert("Purchase successful", "Thank you for subscribing.", "OK");

                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android the purchase is acknowledged first and then consumed, using its
                    // own product ID and token.
                    await billing.AcknowledgePurchaseAsync(purchase.PurchaseToken);
                    await billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);

                    await billing.DisconnectAsync();
                    return true;
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    // iOS needs no acknowledgement or consumption here.
                    await billing.DisconnectAsync();
                    return true;
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                System.Console.WriteLine("Error: " + purchaseEx);
                // Billing errors and all other exceptions both show the same connection message to
                // the user.
                await DisplayAlert("Error", "There was an issue connecting to the store, please try again later.", "OK");
            }
            catch (Exception ex)
            {
                // Something bad has occurred, alert user
                System.Console.WriteLine("Issue connecting: " + ex);
                await DisplayAlert("Error", "There was an issue connecting to the store, please try again later.", "OK");
            }
            finally
            {
                await billing.DisconnectAsync();
            }

            // Reached after a caught exception or on a platform that is neither Android nor iOS.
            return false;
        }

        /// <summary>
        /// Handler for the page's back control; it pops this page.
        /// </summary>
        void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so only this PopAsync runs and
        /// the default back action does not.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            return true;
        }
    }
}
