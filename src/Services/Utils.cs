/*
 * Fills the shared App price texts for three products from the platform billing service and keeps
 * a local copy of them. The same product ids are queried first as one-off purchases and then as
 * subscriptions. Each pass connects, reads the product info, writes lines such as "1 month for"
 * plus the localized price, and disconnects in a finally block. Errors inside a pass are
 * swallowed, so the next step still runs. A lookup that found a monthly price is saved to
 * BuckShot/prices.txt; when none was found, an existing saved copy is loaded instead, so prices
 * can still be shown when the store gives nothing.
 */
using System;
using Plugin.InAppBilling;
using PCLStorage;
using Newtonsoft.Json;

namespace BuckShot.Services
{
    public class Utils
    {
        /// <summary>
        /// Await this before reading App.monthlyText, App.seasonalText, App.annualText or
        /// App.correctType, because the method sets them along the way.
        /// </summary>
        public static async System.Threading.Tasks.Task GetPrices()
        {
            System.Console.WriteLine("Started GetPrices");

            var billing = CrossInAppBilling.Current;
            // The texts are cleared first because an empty monthly text decides below whether the
            // cache is read or written.
            App.monthlyText = "";
            App.seasonalText = "";
            App.annualText = "";
            try
            {
                System.Console.WriteLine("Started try for InAppPurchase");
                var productIds = new[] { "promonthlysingle1", "proseasonalsingle1", "proannuallysingle1" };
                var connected = await billing.ConnectAsync(true);
                System.Console.WriteLine("Tried to connect: " + connected.ToString());
                if (connected)
                {
                    var items = await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);
                    System.Console.WriteLine("Items retrieved");
                    foreach (var item in items)
                    {
                        // This is set inside the loop, so correctType changes only when the store
                        // returns at least one product of this type.
                        App.correctType = ItemType.InAppPurchase;
                        if (item.ProductId == "promonthlysingle1")
                        {
                            System.Console.WriteLine("found monthly");
                            App.monthlyText = "1 month for " + item.LocalizedPrice;
                        }
                        else if (item.ProductId == "proseasonalsingle1")
                        {
                            System.Console.WriteLine("found seasonal");
                            App.seasonalText = "3 months for " + item.LocalizedPrice;
                        }
                        else if(item.ProductId == "proannuallysingle1")
                        {
                            System.Console.WriteLine("found annual");
                            App.annualText = "12 months for " + item.LocalizedPrice;
                        }
                    }
                    System.Console.WriteLine("Loop done");
                }
            }
            catch (InAppBillingPurchaseException)
            {
               
            }
            catch (Exception)
            {
                
            }
            finally
            {
                // This runs whether the lookup succeeded or threw, so the second pass starts after
                // the first connection is closed.
                await billing.DisconnectAsync();
            }
            // The second pass repeats the query as subscriptions. Any product found here
            // overwrites the text from the first pass and sets correctType to Subscription, so
            // subscriptions win when both kinds are returned.
            try
            {
                System.Console.WriteLine("Started try for subscription");
                var productIds = new[] { "promonthlysingle1", "proseasonalsingle1", "proannuallysingle1" };

                var connected = await billing.ConnectAsync(true);
                System.Console.WriteLine("Tried to connect: " + connected.ToString());
                if (connected)
                {
                    var items = await billing.GetProductInfoAsync(ItemType.Subscription, productIds);
                    System.Console.WriteLine("Items retrieved");
                    foreach (var item in items)
                    {
                        App.correctType = ItemType.Subscription;
                        if (item.ProductId == "promonthlysingle1")
                        {
                            System.Console.WriteLine("found monthly");
                            App.monthlyText = "1 month for " + item.LocalizedPrice;
                        }
                        else if (item.ProductId == "proseasonalsingle1")
                        {
                            System.Console.WriteLine("found seasonal");
                            App.seasonalText = "3 months for " + item.LocalizedPrice;
                        }
                        else if (item.ProductId == "proannuallysingle1")
                        {
                            System.Console.WriteLine("found annual");
                            App.annualText = "12 months for " + item.LocalizedPrice;
                        }
                    }
                    System.Console.WriteLine("Loop done");
                }
            }
            catch (InAppBillingPurchaseException)
            {
                
            }
            catch (Exception)
            {
                
            }
            finally
            {
                await billing.DisconnectAsync();
            }
            IFolder folder = FileSystem.Current.LocalStorage;
            // OpenIfExists reuses the folder on later runs instead of failing.
            IFolder buckshotFolder = await folder.CreateFolderAsync("BuckShot",
                CreationCollisionOption.OpenIfExists);
            // Only the monthly text is tested. If it is empty and a saved file exists, all three
            // texts and the type are replaced by the stored values, even a seasonal or annual
            // price found just now.
            if (App.monthlyText == "")
            {
                var filename = "prices.txt";
                if (await buckshotFolder.CheckExistsAsync(filename) == ExistenceCheckResult.FileExists)
                {
                    // The file holds the JSON written by the else branch below on an earlier run.
                    string data = await buckshotFolder.GetFileAsync(filename).Result.ReadAllTextAsync();
                    System.Console.WriteLine("Read file info: " + data);
                    PricesStorage obj = JsonConvert.DeserializeObject<PricesStorage>(data);
                    App.monthlyText = obj.monthly;
                    App.seasonalText = obj.seasonally;
                    App.annualText = obj.annually;
                    // This restores which billing kind the saved prices came from.
                    App.correctType = obj.type;
                }
            }
            else
            {
                // ReplaceExisting overwrites the earlier cache, so the file holds only the latest
                // lookup that found a monthly price.
                IFile pricesFile = await buckshotFolder.CreateFileAsync("prices.txt", CreationCollisionOption.ReplaceExisting);
                string json = JsonConvert.SerializeObject(new PricesStorage
                {
                    annually = App.annualText,
                    monthly = App.monthlyText,
                    seasonally = App.seasonalText,
                    type = App.correctType
                }, new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects
                });
                await pricesFile.WriteAllTextAsync(json);
            }
        }
    }
}
