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
    protected readonly string Folder = Directory.CreateTempSubdirectory("buckshot-test").FullName;
    protected readonly List<Exception> Unhandled = new();
    protected Phone Phone;
    protected string ServerAddress;
    WebApplication server;
    UiThread ui;

    protected string Storage => Path.Combine(Folder, "phone");
    protected string ServerData => Path.Combine(Folder, "server.json");

    public virtual Task InitializeAsync() => StartServer();

    protected async Task StartServer(params User[] users)
    {
        if (users.Length > 0)
            File.WriteAllText(ServerData, JsonSerializer.Serialize(new Data { users = users.ToList() }));
        server = Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", ServerData });
        await server.StartAsync();
        ServerAddress = server.Urls.First();
    }

    protected Task StopServer() => server.StopAsync();

    public async Task DisposeAsync()
    {
        if (Phone?.App != null)
            await Ui(() =>
            {
                foreach (var map in Phone.Navigation.NavigationStack.OfType<BasicMapPage>())
                    foreach (var name in new[] { "timer", "syncTimer" })
                        ((Timer)typeof(BasicMapPage).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map)).Dispose();
            });
        ui?.Stop();
        await server.StopAsync();
        Assert.Empty(Unhandled);
    }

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
        Alert.Pending.Clear();
        await PopupNavigation.Instance.PopAllAsync();
        ui?.Stop();
        ui = UiThread.StartNew();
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
        for (var waited = 0; waited < 10000; waited += 20)
        {
            if (await Ui(condition))
                return;
            await Task.Delay(20);
        }
        Assert.Fail("Timed out waiting for " + what + "\n" + await Ui(Phone.Screen));
    }

    protected Task UntilOn<T>() where T : Page => Until(() => Phone.Top is T, typeof(T).Name);

    // Waits for the question, checks its title, and answers it.
    protected async Task<Alert> Answer(string title, string button)
    {
        await Until(() => Alert.Pending.Any(), "the question " + title);
        var alert = Alert.Pending[0];
        Assert.Equal(title, alert.Title);
        await Ui(() => alert.Answer(button));
        return alert;
    }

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

    protected static User Hunter(DateTime? startDate = null) => new()
    {
        User_ID = 1, Username = "hunter", Email = "hunter@example.com", Password = "secret", Token = "T0KEN",
        Subscription = 1, Subscription_name = "Free", featureSet_ID = 0, startDate = startDate ?? DateTime.Now
    };

    // Signs the hunter in through LoginPage and waits for the map.
    protected async Task SignIn(string password = "secret")
    {
        await StartApp();
        await UntilOn<LoginPage>();
        await Do("type txtUsername hunter@example.com", "type txtPassword " + password, "tap btnLogin");
        await UntilOn<BasicMapPage>();
    }
}
