// Stand-in for BuckShot's REST server, which can't be had here: the routes that the app calls through
// RestBase.restful (App.serverAddress + route), on loopback, with its users, their logs and the support messages
// kept in a JSON file that is loaded at start and written on each change.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BuckShot.Server;

public static class Program
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    public static void Main(string[] args)
    {
        var app = Build(args);
        app.Start();
        Console.WriteLine("BuckShot server stand-in on " + string.Join(", ", app.Urls));
        app.WaitForShutdown();
    }

    // Options: --urls (a loopback address; by default the one App.serverAddress defaults to) and --data (the JSON file).
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var url = builder.Configuration["urls"] ?? DefaultUrl;
        if (!new Uri(url).IsLoopback)
            throw new ArgumentException("The server stand-in listens on loopback only, not on " + url);
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        var app = builder.Build();
        Routes.Map(app, new Store(builder.Configuration["data"] ?? "buckshot-server.json"));
        return app;
    }
}

public class User
{
    public int User_ID { get; set; }
    public string Username { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public string Token { get; set; }
    public int Subscription { get; set; }
    public string Subscription_name { get; set; }
    public int featureSet_ID { get; set; }
    public int Renew_period { get; set; }
    public DateTime startDate { get; set; }
    public List<JsonObject> logs { get; set; } = new();
}

public class Data
{
    public List<User> users { get; set; } = new();
    public List<JsonObject> support { get; set; } = new();
    public int nextShotID { get; set; } = 1;
    public int nextTargetID { get; set; } = 1;
}

public class Store
{
    readonly string path;
    public readonly Data Data;

    public Store(string path)
    {
        this.path = path;
        Data = File.Exists(path) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(path)) : new Data();
    }

    // Written whole, then moved into place, so that the file is never seen half written.
    public void Save()
    {
        File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
        File.Move(path + ".tmp", path, true);
    }

    public User ByToken(JsonObject body) => Data.users.FirstOrDefault(u => u.Token != null && u.Token == Routes.Text(body, "Token"));
}
