using Plugin.Connectivity;
using Rollbar;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BuckShot.Tests;

public class AccountTests : AppTest
{
    [Fact]
    public async Task SignUpMakesTheAccountAndGoesBackToSignIn()
    {
        await StartApp();
        await UntilOn<LoginPage>();
        await Do("tap btnSignUp");
        await UntilOn<SignPage>();
        await Do("type txtUsername stalker", "type txtEmail stalker@example.com", "type txtPassword pw", "tap btnSignUp");
        await Answer("Account Created", "OK");
        await UntilOn<LoginPage>();
        // Logs in with the new account through the test's own HTTP call, so the check proves the
        // server kept the account instead of resting on the alert alone.
        Assert.Equal("passed", (string)(await Call("/login", new { username = "stalker@example.com", password = "pw" }))["Status"]);

        // an email already taken fails
        await Do("tap btnSignUp", "type txtEmail hunter@example.com", "type txtPassword pw", "tap btnSignUp");
        await Answer("Sign Up Failed", "OK");
        // A failed sign-up leaves the sign-up page on top instead of going back to sign-in.
        Assert.IsType<SignPage>(await Top());
    }

    [Fact]
    public async Task ResetPasswordHasTheServerGiveANewOne()
    {
        await StartApp();
        await UntilOn<LoginPage>();
        await Do("tap btnReset");
        await UntilOn<ResetPasswordPage>();
        await Do("type txtEmail hunter@example.com", "tap btnReset");
        await Answer("Password Reset", "OK");
        await UntilOn<LoginPage>();
        // The old password is refused afterwards, which is how the test tells that the server
        // replaced it; the new password is never read.
        Assert.Equal("failed", (string)(await Call("/login", new { username = "hunter", password = "secret" }))["Status"]);

        // From here on there is no server, so the second reset can only take the failure branch.
        await StopServer();
        await Do("tap btnReset");
        await UntilOn<ResetPasswordPage>();
        await Do("type txtEmail hunter@example.com", "tap btnReset");
        await Answer("Password Reset Failed", "OK");
        Assert.IsType<ResetPasswordPage>(await Top());
    }

    [Fact]
    public async Task SignInSendsPendingDeletesStoresLogsAndUserReadsPricesAndOpensTheMap()
    {
        // Seeds two logs with shot IDs 3 and 4. StartApp empties the delete queue when fresh, so
        // log 4 is queued after it and before LogIn. Sign-in then sends that pending delete,
        // leaving log 3 as the only one on the server, in App.logList and in logs.txt.
        await Reseed(Hunter(null, ServerLog(3, DateTime.Now, -1, null), ServerLog(4, DateTime.Now, -1, null)));
        await StartApp();
        App.deleteLogList.Add(JsonConvertLog(ServerLog(4, DateTime.Now, -1, null)));
        await LogIn();

        Assert.Equal(3, (int)Assert.Single(ServerLogs())["shotID"]);
        Assert.Empty(App.deleteLogList);
        Assert.Equal(3, Assert.Single(App.logList).shotID);
        Assert.Contains("\"shotID\":3", Stored("logs.txt"));
        Assert.Contains("\"Token\":\"T0KEN\"", Stored("user.txt"));
        // Prices arrive after the map opens, so the test polls for them instead of asserting at
        // once.
        await Until(() => App.monthlyText == "1 month for $9", "the store's prices");
        // Sign-in also sets the error-report person to the signed-in user's ID, 1 for the seeded
        // test user.
        Assert.Equal("1", RollbarLocator.RollbarInstance.Config.RollbarPayloadAdditionOptions.Person.Id);
    }

    [Fact]
    public async Task SignInRefusesAWrongPasswordAServerThatIsDownAndNoConnection()
    {
        await StartApp();
        await UntilOn<LoginPage>();
        await Do("type txtUsername hunter", "enter txtUsername");
        // Pressing enter in the username field moves focus to the password field.
        Assert.Same(await Get<Entry>("txtPassword"), VisualElement.Focused);
        await Do("type txtPassword wrong", "enter txtPassword");
        // A wrong password gets the server's refusal; the message prefix tells this case apart
        // from the server-down case below, though both alerts share one title.
        Assert.StartsWith("Invalid login", (await Answer("Login Failed", "OK")).Message);

        await StopServer();
        await Do("type txtPassword secret", "tap btnLogin");
        Assert.StartsWith("Something went wrong", (await Answer("Login Failed", "OK")).Message);

        // With the connection off, sign-in fails with its own alert title. After all three
        // failures no user file has been written.
        CrossConnectivity.Current.IsConnected = false;
        await Do("tap btnLogin");
        await Answer("Connection Error", "OK");
        Assert.IsType<LoginPage>(await Top());
        Assert.False(IsStored("user.txt"));
    }

    [Fact]
    public async Task AStoredUserGoesStraightToTheMapOnlineAndOfflineWithTheStoredLogs()
    {
        await Reseed(Hunter(null, ServerLog(3, DateTime.Now, -1, null)));
        await SignIn();

        // SignIn has stored the user, and StartApp with fresh false keeps App's user and lists, so
        // this first restart covers the online path.
        await StartApp(fresh: false);
        await UntilOn<BasicMapPage>();
        Assert.Equal(3, Assert.Single(App.logList).shotID);

        // Clearing the in-memory user and logs by hand makes the offline restart prove that both
        // are read back from storage, including subscription 1.
        App.logList = new List<Models.LoggingDisplay>();
        App.userInfo = null;
        CrossConnectivity.Current.IsConnected = false;
        await StartApp(fresh: false);
        await UntilOn<BasicMapPage>();
        Assert.Equal(3, Assert.Single(App.logList).shotID);
        Assert.Equal(("hunter", "T0KEN", 1), (App.userInfo.Username, App.userInfo.Token, App.userInfo.Subscripiton));
    }

    [Fact]
    public async Task TermsAndPrivacyLinksOpenTheirAddresses()
    {
        await StartApp();
        await UntilOn<LoginPage>();
        await Do("tap Terms of Service", "tap Privacy Policy");
        Assert.Equal(new[] { "https://legal.example/terms-of-service.pdf", "https://legal.example/privacy-policy.pdf" }, Launcher.Opened);
    }

    [Fact]
    public async Task LogOutSyncsDeletesTheStoredUserAndRefusesOffline()
    {
        // The first log-out syncs the placed shot to the server before removing user.txt and
        // markers.txt, so the log outlives the local files.
        await SignIn();
        await PlaceShot("200", "Kudu");
        await OpenMenu("btnLogOut");
        await UntilOn<LoginPage>();
        Assert.False(IsStored("user.txt"));
        Assert.False(IsStored("markers.txt"));
        Assert.Equal("Kudu", (string)Assert.Single(ServerLogs())["shotAnimal"]);

        await LogIn();
        var map = await Map();
        // Offline, log-out is refused and the stored user stays.
        CrossConnectivity.Current.IsConnected = false;
        await OpenMenu("btnLogOut");
        await Answer("Logout Error", "Ok");
        Assert.True(IsStored("user.txt"));

        // online with the server down: the sync fails, and the map still follows the location
        CrossConnectivity.Current.IsConnected = true;
        await StopServer();
        await Do("tap btnLogOut");
        await Answer("Logout Error", "Ok");
        Assert.True(IsStored("user.txt"));
        // After the failed log-out the map page is still live and keeps following the device
        // location.
        Geolocation.DeviceLocation = new Location(-25.71, 28.11);
        await Until(() => map.CameraPosition.Target.Latitude == -25.71, "the map to follow the location");
    }

    [Fact]
    public async Task AnExpiredSubscriptionIsStoredAsFree()
    {
        // Seeds a paid plan that started two months ago with renew period 1; sign-in stores it as
        // plan 1, Free, feature set 0.
        var hunter = Hunter(DateTime.Now.AddMonths(-2));
        hunter.Subscription = 2;
        hunter.Subscription_name = "Pro Monthly";
        hunter.featureSet_ID = 1;
        hunter.Renew_period = 1;
        await Reseed(hunter);
        await SignIn();
        Assert.Equal((1, "Free", 0), (App.userInfo.Subscripiton, App.userInfo.Subscription_name, App.userInfo.featureSet));
        Assert.Contains("\"Subscription_name\":\"Free\"", Stored("user.txt"));
    }

    /// <summary>
    /// Turns a server-shaped log into the app's LoggingDisplay through its JSON text, since
    /// ServerLog uses LoggingDisplay's field names, so it can sit in the app's delete queue.
    /// </summary>
    static Models.LoggingDisplay JsonConvertLog(System.Text.Json.Nodes.JsonObject log) =>
        Newtonsoft.Json.JsonConvert.DeserializeObject<Models.LoggingDisplay>(log.ToJsonString());
}
