/*
 * Signs a user in, either automatically from a saved session or from the username and password
 * fields, then opens the map page. Both paths follow one sequence. They post the credentials or
 * the saved token and read the reply as a LoginResult. They save the user with the paid or Free
 * tier depending on whether the renewal period has run out, replay queued log deletions, then
 * fetch and save the log list. Last, they start a price refresh and push BasicMapPage. State
 * passes through the static App.userInfo, App.logList and App.deleteLogList fields and through
 * three JSON files in a BuckShot folder of local storage; offline, a saved session restores logs
 * and pending deletions from those files instead.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using PCLStorage;
using BuckShot.Models;
using BuckShot.Services;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Plugin.Connectivity;

namespace BuckShot
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        
        public LoginPage()
        {
            
            InitializeComponent();
            // Setting the page itself as binding context lets the page's markup bind to members
            // such as ClickCommand.
            BindingContext = this;
        }

        public ICommand ClickCommand
        {
            // Each read builds a new Command whose string parameter is handed to
            // Launcher.OpenAsync to open it with the system handler; the returned task is not
            // awaited.
            get { return new Command<string>(url => Launcher.OpenAsync(url)); }
        }

        /// <summary>
        /// Runs each time the page appears and tries a silent sign-in; when there is no saved user,
        /// or its token is empty, nothing happens and the page stays up for manual login.
        /// </summary>
        protected async override void OnAppearing()
        {
            // The loading overlay is disposed only when the using block ends, so it stays up
            // across every await below, including the push to the map page.
            using (UserDialogs.Instance.Loading("Authenticating...", null, null, true, MaskType.Black))
            {

                var storedUser = await getStoredUser();
                if (storedUser != null && !string.IsNullOrEmpty(storedUser.Token))
                {
                    // Set before any request, because the token sent below is read back from
                    // App.userInfo.
                    App.userInfo = storedUser;
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        var vals = "{\"User_ID\": \"" + App.userInfo.User_ID + "\",\"Token\": \"" + App.userInfo.Token + "\",\"version\": 3}";
                        // Sends the saved id and token to /getUser; the reply is read as the same
                        // LoginResult shape that login uses.
                        var s = await RestBase.restful("/getUser", null, null, vals);
                        // An empty reply leaves the user on this page with no message.
                        if (s != "")
                        {
                            LoginResult loginStat = new LoginResult();
                            // A reply that is not valid JSON is logged and turned into a failed
                            // result, so only a Status of passed continues.
                            try
                            {
                                loginStat = JsonConvert.DeserializeObject<LoginResult>(s);
                            }
                            catch (Exception e)
                            {
                                System.Console.WriteLine("Error on login ");
                                System.Console.WriteLine("Error: \n" + e.ToString());
                                loginStat = new LoginResult();
                                loginStat.Status = "failed";
                            }


                            if (loginStat.Status == "passed")
                            {
                                // The paid subscription is kept only while startDate plus
                                // Renew_period months is still ahead of now. For a start four
                                // months ago with Renew_period 3, the end falls a month in the
                                // past, so the user is saved as tier 1, Free, feature set 0.
                                if (loginStat.startDate.AddMonths(loginStat.Renew_period) > DateTime.Now)
                                {
                                    await storeUsers(loginStat.Username, loginStat.Email, loginStat.Subscription, loginStat.Subscription_name, loginStat.featureSet_ID, loginStat.startDate, loginStat.User_ID, loginStat.Token);
                                }
                                else
                                {
                                    await storeUsers(loginStat.Username, loginStat.Email, 1, "Free", 0, loginStat.startDate, loginStat.User_ID, loginStat.Token);
                                }
                                // Deletions made offline are retried from a copy, because removing
                                // from App.deleteLogList while enumerating it directly would
                                // throw. Entries whose reply status is not done stay queued for
                                // the next sign-in.
                                var deleteLogCopy = new List<LoggingDisplay>(App.deleteLogList);

                                foreach (LoggingDisplay lg in deleteLogCopy)
                                {
                                    var tempShotID = lg.shotID;
                                    var tempTargetID = lg.targetID;
                                    var pkg = "{\"Token\": \"" + App.userInfo.Token + "\",\"shotID\":  \"" + tempShotID + "\",\"targetID\":  \"" + tempTargetID + "\"}";
                                    var dRes = await RestBase.restful("/deleteLog", null, null, pkg);

                                    var resDel = JsonConvert.DeserializeObject<StatusResponse>(dRes);
                                    if (resDel?.Status == "done")
                                    {

                                        App.deleteLogList.Remove(lg);
                                    }

                                }

                                // Fetches the full log list with the token just stored; a null
                                // reply or a missing logs array yields an empty list rather than
                                // null.
                                vals = "{\"Token\": \"" + App.userInfo.Token + "\",\"version\": 2}";
                                var restRes = await RestBase.restful("/getLogs", null, null, vals);
                                System.Console.WriteLine("Got loglist Res = " + restRes);

                                GetLogsModel temp = JsonConvert.DeserializeObject<GetLogsModel>(restRes);

                                System.Console.WriteLine("Set Temp logList");
                                if (temp != null && temp.logs != null)
                                {
                                    App.logList = new List<LoggingDisplay>(temp.logs);
                                }
                                else
                                {
                                    App.logList = new List<LoggingDisplay>();
                                }
                                System.Console.WriteLine("Set App.logList");
                                // Writes both the fresh log list and whatever deletions are still
                                // pending, so the offline path below can restore them.
                                await storeLogs();
                                // Not awaited, so navigation goes ahead while prices load.
                                GetPrices();
                                RollbarHelper.SetRollbarReportingUser(loginStat.User_ID.ToString(),loginStat.Email,loginStat.Username);
                                await Navigation.PushAsync(new BasicMapPage());
                            }
                        }
                    }
                    else
                    {
                        //offline sign-on
                        App.logList = await getStoredLogs();
                        // getStoredLogs returns null when logs.txt is missing; substituting an
                        // empty list means App.logList is not left null here.
                        if (App.logList == null)
                        {
                            App.logList = new List<LoggingDisplay>();
                        }

                        // Restores deletions made while offline so the next online sign-in can
                        // send them to /deleteLog.
                        App.deleteLogList = await getStoredDelLogs();
                        if (App.deleteLogList == null)
                        {
                            App.deleteLogList = new List<LoggingDisplay>();
                        }
                        // Offline, the map opens on the saved session without any server check or
                        // tier update.
                        await Navigation.PushAsync(new BasicMapPage());
                    }

                }

            }
        }
  


        /// <summary>
        /// Moves focus from the username field to the password field; it is marked async but awaits
        /// nothing.
        /// </summary>
        async void goToPassword(System.Object sender, System.EventArgs e)
        {
            txtUsername.Unfocus();
            txtPassword.Focus();
        } 
        /// <summary>
        /// Manual sign-in from the two text fields; on success it runs the same sequence as the
        /// automatic path in OnAppearing, but unlike that path it reports failures with alerts.
        /// </summary>
        async void login(System.Object sender, System.EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // JsonConvert.ToString quotes and escapes each value, so a password containing a
                // quote, such as a"b, goes out as "a\"b". A null field is sent as an empty string.
                var vals = "{\"username\": " + JsonConvert.ToString(txtUsername.Text ?? "") + ",\"password\": " + JsonConvert.ToString(txtPassword.Text ?? "") + ",\"version\": 2}";

                var s = await RestBase.restful("/login", null,null, vals);
                if (s != "")
                {
                    LoginResult loginStat = new LoginResult();
                    try
                    {
                        loginStat = JsonConvert.DeserializeObject<LoginResult>(s);
                    }
                    catch (Exception e1)
                    {
                        System.Console.WriteLine("Error on login ");
                        System.Console.WriteLine("Error: \n" + e1.ToString());
                        loginStat = new LoginResult();
                        loginStat.Status = "failed";
                    }

                    // Only passed and failed are handled; any other status leaves the page as it
                    // is, with no message.
                    if (loginStat.Status == "passed")
                    {
                        if (loginStat.startDate.AddMonths(loginStat.Renew_period) > DateTime.Now)
                        {
                            // storeUsers also assigns App.userInfo, and the deletion and log
                            // requests below read the token from it.
                            await storeUsers(loginStat.Username, loginStat.Email, loginStat.Subscription, loginStat.Subscription_name, loginStat.featureSet_ID, loginStat.startDate, loginStat.User_ID, loginStat.Token);
                        }
                        else
                        {
                            await storeUsers(loginStat.Username, loginStat.Email, 1, "Free", 0, loginStat.startDate, loginStat.User_ID, loginStat.Token);
                        }



                        var deleteLogCopy = new List<LoggingDisplay>(App.deleteLogList);

                        foreach (LoggingDisplay lg in deleteLogCopy)
                        {
                            var tempShotID = lg.shotID;
                            var tempTargetID = lg.targetID;
                            var pkg = "{\"Token\": \"" + App.userInfo.Token + "\",\"shotID\":  \"" + tempShotID + "\",\"targetID\":  \"" + tempTargetID + "\"}";
                            var dRes = await RestBase.restful("/deleteLog", null, null, pkg);

                            var resDel = JsonConvert.DeserializeObject<StatusResponse>(dRes);
                            if (resDel?.Status == "done")
                            {

                                App.deleteLogList.Remove(lg);
                            }

                        }


                        vals = "{\"Token\": \"" + App.userInfo.Token + "\",\"version\": 2}";
                        var restRes = await RestBase.restful("/getLogs", null,null, vals);
                        System.Console.WriteLine("Got loglist Res = " + restRes);
                            
   
                            
                        GetLogsModel temp = JsonConvert.DeserializeObject<GetLogsModel>(restRes);
                        
                        System.Console.WriteLine("Set Temp logList");
                        if (temp != null && temp.logs != null)
                        {
                            App.logList = new List<LoggingDisplay>(temp.logs);
                        }
                        else
                        {
                            App.logList = new List<LoggingDisplay>();
                        }
                        System.Console.WriteLine("Set App.logList");
                        await storeLogs();
                        GetPrices();
                        RollbarHelper.SetRollbarReportingUser(loginStat.User_ID.ToString(), loginStat.Email, loginStat.Username);
                        await Navigation.PushAsync(new BasicMapPage());

                    }

                    else if (loginStat.Status == "failed")
                    {
                        await DisplayAlert("Login Failed", "Invalid login, please check your credentials and try again", "OK");
                    }


                }
                else
                {
                    // An empty reply from /login is reported as a generic error rather than as bad
                    // credentials.
                    await DisplayAlert("Login Failed", "Something went wrong when logging in, please try again", "OK");
                }
            }
            else
            {
                // Nothing is sent when there is no connection, so manual login never falls back to
                // the saved session.
                await DisplayAlert("Connection Error", "Please ensure that your device is connected to the internet and try again.", "OK");
            }
        }

        async void signUp(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new SignPage());
        }
        async void resetPassword(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new ResetPasswordPage());
        }

        /// <summary>
        /// Replaces user.txt with the given fields and, inside the serialize call, also makes the
        /// new UserStorage the current App.userInfo. The tier values passed in are the ones the
        /// caller chose from the renewal check.
        /// </summary>
        private async Task storeUsers(string uname, string email, int sub,string subName, int feats, DateTime start, int user_id, string token)
        {
            PCLStorage.IFolder rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
            // OpenIfExists creates the BuckShot folder on first use and reuses it afterwards,
            // while ReplaceExisting overwrites any earlier user.txt.
            PCLStorage.IFolder buckshotFolder = await rootFolder.CreateFolderAsync("BuckShot",
                CreationCollisionOption.OpenIfExists);
            
            PCLStorage.IFile file = await buckshotFolder.CreateFileAsync("user.txt",CreationCollisionOption.ReplaceExisting);

            // PreserveReferencesHandling.Objects makes the serializer write $id markers on each
            // object it emits.
            string json = JsonConvert.SerializeObject(App.userInfo = new UserStorage(uname,email,sub,subName,feats, start,user_id, token),
                new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects
                });
            await file.WriteAllTextAsync(json);
        }

        /// <summary>
        /// Returns the saved user, or null when user.txt is absent or its contents fail to
        /// deserialize; OnAppearing also needs a non-empty Token before it signs in.
        /// </summary>
        private static async Task<UserStorage> getStoredUser()
        {
            IFolder rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
            IFolder buckshotFolder = await rootFolder.CreateFolderAsync("BuckShot",
                CreationCollisionOption.OpenIfExists);

            String filename = "user.txt";
            if (await buckshotFolder.CheckExistsAsync(filename) == ExistenceCheckResult.FileExists)
            {

                string text = await buckshotFolder.GetFileAsync(filename).Result.ReadAllTextAsync();
                Console.WriteLine("Read file info: " + filename);

                try
                {
                    //Convert file text to user object
                    var t = JsonConvert.DeserializeObject<UserStorage>(text);
                    return t;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Overwrites logs.txt with App.logList and delLogs.txt with App.deleteLogList, each
        /// wrapped in a logStorage. Both files are rewritten on every call, even when a list is
        /// empty.
        /// </summary>
        private async Task storeLogs()
        {
            IFolder rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
            IFolder buckshotFolder = await rootFolder.CreateFolderAsync("BuckShot",
                CreationCollisionOption.OpenIfExists);

            IFile logs = await buckshotFolder.CreateFileAsync("logs.txt", CreationCollisionOption.ReplaceExisting);

     
            string json = JsonConvert.SerializeObject(new logStorage(App.logList),
                new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects
                });
            await logs.WriteAllTextAsync(json);

            IFile delLogs = await buckshotFolder.CreateFileAsync("delLogs.txt", CreationCollisionOption.ReplaceExisting);


            string delLogsJson = JsonConvert.SerializeObject(new logStorage(App.deleteLogList),
                new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects
                });
            await delLogs.WriteAllTextAsync(delLogsJson);
        }

        /// <summary>
        /// Reads logs.txt back into a list through logStorage; a missing file yields null, which
        /// OnAppearing replaces with an empty list.
        /// </summary>
        private static async Task<List<LoggingDisplay>> getStoredLogs()
        {
            IFolder rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
            IFolder buckshotFolder = await rootFolder.CreateFolderAsync("BuckShot",
                CreationCollisionOption.OpenIfExists);

            String filename = "logs.txt";
            if (await buckshotFolder.CheckExistsAsync(filename) == ExistenceCheckResult.FileExists)
            {

                string text = await buckshotFolder.GetFileAsync(filename).Result.ReadAllTextAsync();
                Console.WriteLine("Read file info: " + text);

                var t = JsonConvert.DeserializeObject<logStorage>(text);
                return t.logs;
                
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Works like getStoredLogs but reads delLogs.txt, which holds the deletions still waiting
        /// to be sent to /deleteLog.
        /// </summary>
        private static async Task<List<LoggingDisplay>> getStoredDelLogs()
        {
            IFolder rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
            IFolder buckshotFolder = await rootFolder.CreateFolderAsync("BuckShot",
                CreationCollisionOption.OpenIfExists);

            String filename = "delLogs.txt";
            if (await buckshotFolder.CheckExistsAsync(filename) == ExistenceCheckResult.FileExists)
            {

                string text = await buckshotFolder.GetFileAsync(filename).Result.ReadAllTextAsync();
                Console.WriteLine("Read file info: " + text);

                var t = JsonConvert.DeserializeObject<logStorage>(text);
                return t.logs;

            }
            else
            {
                return null;
            }
            
        }


        /// <summary>
        /// An async void wrapper, so callers start Utils.GetPrices without waiting for it; an
        /// exception from it does not reach the caller.
        /// </summary>
        private async void GetPrices()
        {
            await Utils.GetPrices();
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button does not
        /// leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
