// Stand-in for the phone that hosts the app: a console that starts App, reads one command a line from standard
// input (typed or piped), and after each prints what happened and the screen. Commands are listed in README.md.
using System.Globalization;
using BuckShot.Host;

string Option(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
var storage = Option("--data") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BuckShotHost");
Directory.CreateDirectory(storage);

// The app's own console chatter goes to a log beside its storage; the screen keeps the host's output.
var screen = Console.Out;
Console.SetOut(TextWriter.Synchronized(new StreamWriter(Path.Combine(storage, "app.log"), true) { AutoFlush = true }));

// --offline: the phone has no connection from the start, until the `online` command.
if (args.Contains("--offline"))
    Plugin.Connectivity.CrossConnectivity.Current.IsConnected = false;

var ui = new UiThread();
var phone = new Phone(ui);
ui.Error += e => screen.WriteLine("!! unhandled exception in the app: " + e);
AppDomain.CurrentDomain.UnhandledException += (s, e) => screen.WriteLine("!! unhandled exception in the app: " + e.ExceptionObject);

void Show(Func<string> what) => ui.Invoke(() => screen.Write(what())).Wait();

new Thread(() =>
{
    Show(() => { phone.Start(storage, Option("--server")); return "BuckShot started; storage in " + storage + ", server " + BuckShot.App.serverAddress + "\n"; });
    Thread.Sleep(500);
    Show(phone.Screen);
    string line;
    while ((line = Console.In.ReadLine()) != null)
    {
        line = line.Trim();
        if (line == "" || line.StartsWith('#'))
            continue;
        screen.WriteLine("> " + line);
        if (line == "quit")
            break;
        try
        {
            if (line.StartsWith("wait "))
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(line[5..], CultureInfo.InvariantCulture)));
            else if (line.StartsWith("compass "))
                phone.Turn(double.Parse(line[8..], CultureInfo.InvariantCulture)).Wait();
            else
                Show(() => phone.Execute(line) + "\n");
        }
        catch (Exception e)
        {
            screen.WriteLine("error: " + (e.InnerException ?? e).Message);
        }
        Thread.Sleep(500);
        Show(phone.Screen);
    }
    ui.Stop();
}).Start();

ui.Run();
