// Stand-in for BuckShot's REST server: each route reads the JSON body sent with GET or POST, takes numbers sent as
// strings or as numbers, and answers 200 with JSON in the client's own field names.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BuckShot.Server;

public static class Routes
{
    static readonly Dictionary<int, (string name, int months)> plans = new()
    {
        { 2, ("Pro Monthly", 1) }, { 3, ("Pro Seasonal", 3) }, { 5, ("Pro Annual", 12) }
    };

    public static void Map(WebApplication app, Store store)
    {
        Route(app, store, "/signUp", SignUp);
        Route(app, store, "/login", (s, body) =>
        {
            var name = Text(body, "username");
            var user = s.Data.users.FirstOrDefault(u => (u.Username == name || string.Equals(u.Email, name, StringComparison.OrdinalIgnoreCase))
                                                        && u.Password == Text(body, "password"));
            return user == null ? Status("failed") : Answer(user);
        });
        Route(app, store, "/getUser", (s, body) =>
        {
            var user = s.ByToken(body);
            return user == null || user.User_ID != Int(body, "User_ID") ? Status("failed") : Answer(user);
        });
        Route(app, store, "/resetPassword", ResetPassword);
        Route(app, store, "/getLogs", (s, body) =>
        {
            var user = s.ByToken(body);
            return user == null ? Status("failed") : new JsonObject { ["logs"] = new JsonArray(user.logs.Select(l => l.DeepClone()).ToArray()) };
        });
        Route(app, store, "/updateLogs", UpdateLogs);
        Route(app, store, "/deleteLog", (s, body) =>
        {
            var user = s.ByToken(body);
            if (user == null)
                return Status("failed");
            user.logs.RemoveAll(l => Int(l, "shotID") == Int(body, "shotID") && Int(l, "targetID") == Int(body, "targetID"));
            s.Save();
            return Status("done");
        });
        Route(app, store, "/updateSubscription", UpdateSubscription);
        Route(app, store, "/sendSupport", (s, body) =>
        {
            s.Data.support.Add(new JsonObject { ["email"] = Text(body, "email"), ["message"] = Text(body, "message") });
            s.Save();
            Console.WriteLine("Support message from " + Text(body, "email") + ": " + Text(body, "message"));
            return Status("done");
        });
    }

    static void Route(WebApplication app, Store store, string route, Func<Store, JsonObject, JsonObject> handle)
    {
        app.MapMethods(route, new[] { "GET", "POST" }, async (HttpContext context) =>
        {
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            var body = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text).AsObject();
            JsonObject answer;
            lock (store)
                answer = handle(store, body);
            return Results.Text(answer.ToJsonString(), "application/json");
        });
    }

    static JsonObject SignUp(Store store, JsonObject body)
    {
        string username = Text(body, "username"), email = Text(body, "email"), password = Text(body, "password");
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) ||
            store.Data.users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(username) && u.Username == username)))
            return Status("failed");

        // A new account is on the free plan from now, so the app's own two-day trial starts.
        store.Data.users.Add(new User
        {
            User_ID = store.Data.users.Select(u => u.User_ID).DefaultIfEmpty(0).Max() + 1,
            Username = username,
            Email = email,
            Password = password,
            Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
            Subscription = 1,
            Subscription_name = "Free",
            featureSet_ID = 0,
            Renew_period = 0,
            startDate = DateTime.Now
        });
        store.Save();
        return Status("passed");
    }

    static JsonObject ResetPassword(Store store, JsonObject body)
    {
        var email = Text(body, "email");
        var user = store.Data.users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        if (user != null)
        {
            user.Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
            store.Save();
            Console.WriteLine("Mail to " + user.Email + ": your new BuckShot password is " + user.Password);
        }
        return Status("done");
    }

    // A log with no server ids gets new ones for its shot and its target; a log with an id replaces the stored one.
    static JsonObject UpdateLogs(Store store, JsonObject body)
    {
        var user = store.ByToken(body);
        if (user == null)
            return Status("failed");
        foreach (var log in (body["logs"] as JsonArray ?? new JsonArray()).Select(l => l.DeepClone().AsObject()))
        {
            int shotID = Int(log, "shotID"), targetID = Int(log, "targetID");
            if (shotID == -1 && Has(log, "shot"))
                log["shotID"] = shotID = store.Data.nextShotID++;
            if (targetID == -1 && Has(log, "target"))
                log["targetID"] = store.Data.nextTargetID++;
            log["tableIDs"] = true;
            var stored = user.logs.FindIndex(l => (shotID != -1 && Int(l, "shotID") == shotID) || (targetID != -1 && Int(l, "targetID") == targetID));
            if (stored >= 0)
                user.logs[stored] = log;
            else
                user.logs.Add(log);
        }
        store.Save();
        return Status("done");
    }

    static JsonObject UpdateSubscription(Store store, JsonObject body)
    {
        var user = store.ByToken(body);
        if (user == null || !plans.TryGetValue(Int(body, "Subscription_ID"), out var plan))
            return Status("failed");
        user.Subscription = Int(body, "Subscription_ID");
        user.Subscription_name = plan.name;
        user.featureSet_ID = 1;
        user.Renew_period = plan.months;
        user.startDate = DateTime.Now;
        store.Save();
        return Status("passed");
    }

    static JsonObject Answer(User user) => new()
    {
        ["Status"] = "passed",
        ["User_ID"] = user.User_ID,
        ["Token"] = user.Token,
        ["Username"] = user.Username,
        ["Email"] = user.Email,
        ["Subscription"] = user.Subscription,
        ["Subscription_name"] = user.Subscription_name,
        ["featureSet_ID"] = user.featureSet_ID,
        ["startDate"] = user.startDate,
        ["Renew_period"] = user.Renew_period
    };

    static JsonObject Status(string status) => new() { ["Status"] = status };

    // A log has a shot (or a target) where its latitude and longitude are not both -1.
    static bool Has(JsonObject log, string part) => Number(log[part + "Lat"]) != -1 || Number(log[part + "Lon"]) != -1;

    public static string Text(JsonObject body, string name) => body[name]?.GetValueKind() == JsonValueKind.String ? body[name].GetValue<string>() : body[name]?.ToJsonString();

    public static int Int(JsonObject body, string name) => body[name] == null ? -1 : (int)Number(body[name]);

    static double Number(JsonNode node) => node == null ? -1 : double.Parse(node.ToJsonString().Trim('"'), System.Globalization.CultureInfo.InvariantCulture);
}
