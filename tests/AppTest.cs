using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using BuckShot.Host;
using BuckShot.Server;
using Plugin.Connectivity;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;
using Map = Xamarin.Forms.GoogleMaps.Map;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BuckShot.Tests;

// Each test plays a fresh phone (its own storage folder and UI thread) against its own server stand-in on a free
// loopback port, and fails on any exception that the app leaves unhandled.
public abstract class AppTest : IAsyncLifetime
{
    /// <summary>
    /// Each test object gets its own temp folder, which holds both the phone's storage and
    /// server.json.
    /// </summary>
    protected readonly string Folder = Directory.CreateTempSubdirectory("buckshot-test").FullName;
    protected readonly List<Exception> Unhandled = new();
    protected Phone Phone;
    protected string ServerAddress;
    WebApplication server;
    UiThread ui;

    protected string Storage => Path.Combine(Folder, "phone");
    protected string ServerData => Path.Combine(Folder, "server.json");

    /// <summary>
    /// Every test starts with the hunter alone on the server. HistoryTests overrides this to seed
    /// logs.
    /// </summary>
    public virtual Task InitializeAsync() => StartServer(Hunter());

    protected async Task StartServer(params User[] users)
    {
        // New server ids start at 100, above the ids the tests seed (1 to 4), so an uploaded log
        // never takes a seeded id.
        File.WriteAllText(ServerData, JsonSerializer.Serialize(new Data { users = users.ToList(), nextShotID = 100, nextTargetID = 100 }));
        // Port 0 lets the OS pick a free port. The real address is read back from Urls once the
        // server has started.
        server = Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", ServerData });
        await server.StartAsync();
        ServerAddress = server.Urls.First();
    }

    protected async Task StopServer()
    {
        // Calling this twice is harmless, because tests stop the server themselves and
        // DisposeAsync stops it again.
        if (server == null)
            return;
        await server.StopAsync();
        await server.DisposeAsync();
        server = null;
    }

    protected async Task Reseed(params User[] users)
    {
        // Reseed gives the server a new port, and the phone takes the address only at StartApp.
        // Reseed therefore has to run before StartApp.
        await StopServer();
        await StartServer(users);
    }

    public async Task DisposeAsync()
    {
        // The map timers are disposed on the UI thread while it is still running. Unhandled is
        // checked last so that errors raised during teardown also fail the test.
        await StopMaps();
        ui?.Stop();
        await StopServer();
        Directory.Delete(Folder, true);
        Assert.Empty(Unhandled);
    }

    // The map pages' timers: stopped when the phone is put down, fired at once to play two minutes passing.
    static Timer MapTimer(BasicMapPage page, string name) => (Timer)typeof(BasicMapPage).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

    async Task StopMaps()
    {
        if (Phone?.App != null)
            await Ui(() =>
            {
                foreach (var page in Phone.Navigation.NavigationStack.OfType<BasicMapPage>())
                {
                    MapTimer(page, "timer").Dispose();
                    MapTimer(page, "syncTimer").Dispose();
                }
            });
    }

    /// <summary>
    /// Change(0, Infinite) fires syncTimer once, straight away, and never again. Single requires
    /// exactly one map page on the stack.
    /// </summary>
    protected Task RunSync() => Ui(() => MapTimer(Phone.Navigation.NavigationStack.OfType<BasicMapPage>().Single(), "syncTimer").Change(0, Timeout.Infinite));

    protected static T Private<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    // Starts the app as the phone does, online, with no location yet.
    protected async Task StartApp(bool fresh = true)
    {
        if (fresh)
        {
            App.userInfo = null;
            App.logList = new List<Models.LoggingDisplay>();
            App.deleteLogList = new List<Models.LoggingDisplay>();
            App.monthlyText = App.seasonalText = App.annualText = "";
            Geolocation.DeviceLocation = null;
            CrossConnectivity.Current.IsConnected = true;
            CrossInAppBilling.Current.CompletedPurchase = null;
            Launcher.Opened.Clear();
        }
        // Pending alerts, popups, map timers and the old UI thread are cleared on every start,
        // even a restart.
        Alert.Pending.Clear();
        await PopupNavigation.Instance.PopAllAsync();
        await StopMaps();
        ui?.Stop();
        ui = UiThread.StartNew();
        // Error is hooked before the phone starts, so exceptions during startup are caught too.
        ui.Error += Unhandled.Add;
        Phone = new Phone(ui);
        await Ui(() => Phone.Start(Storage, ServerAddress));
    }

    protected Task Ui(Action work) => ui.Invoke(work);
    protected Task<T> Ui<T>(Func<T> work) => ui.Invoke(work);

    protected Task Do(params string[] commands) => Ui(() =>
    {
        foreach (var command in commands)
            Phone.Execute(command);
    });

    protected Task<Page> Top() => Ui(() => Phone.Top);
    protected Task<T> Get<T>(string name) where T : class => Ui(() => Phone.Find<T>(name));
    protected Task<Map> Map() => Get<Map>("map");

    // Waits on the UI thread's side until the condition holds, for async handlers and network calls to finish.
    protected async Task Until(Func<bool> condition, string what)
    {
        // The condition is checked every 20 ms for up to 10 s, which is 500 checks.
        for (var waited = 0; waited < 10000; waited += 20)
        {
            if (await Ui(condition))
                return;
            await Task.Delay(20);
        }
        // The screen dump shows where the app stood when the wait ran out.
        Assert.Fail("Timed out waiting for " + what + "\n" + await Ui(Phone.Screen));
    }

    protected Task UntilOn<T>() where T : Page => Until(() => Phone.Top is T, typeof(T).Name);

    // Waits for the question, checks its title, and answers it.
    protected async Task<Alert> Answer(string title, string button)
    {
        await Until(() => Alert.Pending.Any(), "the question " + title);
        // Only the oldest pending alert is answered.
        var alert = Alert.Pending[0];
        Assert.Equal(title, alert.Title);
        await Ui(() => alert.Answer(button));
        return alert;
    }

    /// <summary>
    /// The app keeps its files under a BuckShot folder inside the phone's storage.
    /// </summary>
    protected string Stored(string file) => File.ReadAllText(Path.Combine(Storage, "BuckShot", file));
    protected bool IsStored(string file) => File.Exists(Path.Combine(Storage, "BuckShot", file));
    protected JsonNode ServerState() => JsonNode.Parse(File.ReadAllText(ServerData));

    // A call of the test's own to the server, as the app would make it.
    protected async Task<JsonObject> Call(string route, object body)
    {
        using var client = new HttpClient();
        var response = await client.PostAsync(ServerAddress + route, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));
        return JsonNode.Parse(await response.Content.ReadAsStringAsync()).AsObject();
    }

    // The server's user for the tests: on the free plan from startDate (now: in the two-day trial).
    protected static User Hunter(DateTime? startDate = null, params JsonObject[] logs) => new()
    {
        User_ID = 1, Username = "hunter", Email = "hunter@example.com", Password = "secret", Token = "T0KEN",
        Subscription = 1, Subscription_name = "Free", featureSet_ID = 0, startDate = startDate ?? DateTime.Now, logs = logs.ToList()
    };

    // Signs the hunter in through LoginPage, standing at the given place, and waits for the map.
    protected async Task SignIn(double latitude = -25.7461, double longitude = 28.1881)
    {
        await StartApp();
        await LogIn(latitude, longitude);
    }

    protected async Task LogIn(double latitude = -25.7461, double longitude = 28.1881)
    {
        await UntilOn<LoginPage>();
        // The location is set before tapping login, so the map opens at this place.
        Geolocation.DeviceLocation = new Location(latitude, longitude);
        await Do("type txtUsername hunter@example.com", "type txtPassword secret", "tap btnLogin");
        await UntilOn<BasicMapPage>();
    }

    protected async Task PlaceShot(string distance, string animal)
    {
        await Do("tap btnPlaceShot");
        await UntilOn<ShotInfoPopup>();
        await Do("pick distancePicker " + distance, "type txtAnimal " + animal, "type txtLocation North camp", "tap btnSubmit");
        await UntilOn<BasicMapPage>();
    }

    // A kill pin in navigation mode, linked to map line 0.
    protected async Task DropLinkedKill(string comment)
    {
        await Do("tap btnNavigationMode", "tap btnPlaceTarget", "line 0", "tap btnLinkLine");
        await UntilOn<PopUps.TargetInfoPopup>();
        await Do("type txtComment " + comment, "tap btnSubmit");
        await UntilOn<BasicMapPage>();
    }

    protected async Task OpenMenu(string button = null)
    {
        await Do("tap btnMenu");
        await UntilOn<SlideMenuPopup>();
        if (button != null)
            await Do("tap " + button);
    }

    // A log as the server keeps it, in LoggingDisplay's fields; -1 and App.defaultDate where it has no shot or target.
    protected static JsonObject ServerLog(int shotID, DateTime? shotDate, int targetID, DateTime? targetDate, string animal = "Kudu") => new()
    {
        ["shotID"] = shotID, ["shotIndex"] = -1, ["shotLat"] = shotDate == null ? -1 : 0.0, ["shotLon"] = shotDate == null ? -1 : 0.0,
        ["shotDate"] = shotDate ?? App.defaultDate, ["shotDist"] = 200, ["shotBearing"] = 45.0, ["shotAnimal"] = shotDate == null ? "" : animal,
        ["shotLocation"] = "North camp", ["shotComment"] = "", ["targetID"] = targetID, ["targetIndex"] = -1,
        ["targetLat"] = targetDate == null ? -1 : 0.0, ["targetLon"] = targetDate == null ? -1 : 0.001, ["targetDate"] = targetDate ?? App.defaultDate,
        ["targetAnimal"] = targetDate == null ? "" : animal, ["targetComment"] = "", ["tableIDs"] = true
    };

    /// <summary>
    /// Only the first user's logs are read, and every seeding here has a single user.
    /// </summary>
    protected JsonArray ServerLogs() => ServerState()["users"][0]["logs"].AsArray();
}
