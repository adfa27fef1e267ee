// Stand-in for the phone: it does the host platform's part (roots the app's storage, points the app at its server,
// creates App and shows its pages) and the user's (taps, typing, walking and turning), and prints the screen as text.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using PCLStorage;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Map = Xamarin.Forms.GoogleMaps.Map;

namespace BuckShot.Host;

public sealed class Phone
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    int launchesShown;

    public Phone(UiThread ui) { Ui = ui; }

    public UiThread Ui { get; }
    public App App { get; private set; }

    // Runs on the UI thread, as the platform starts the app.
    public void Start(string storageFolder, string serverAddress)
    {
        FileSystem.UseFolder(storageFolder);
        if (serverAddress != null)
            App.serverAddress = serverAddress;
        App = new App();
    }

    public NavigationPage Navigation => (NavigationPage)App.MainPage;

    // The top popup, else the page in view.
    public Page Top => (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Navigation.CurrentPage;

    /// <summary>
    /// Looks a control up by its field name without checking IsVisible or IsEnabled, so commands
    /// reach controls that a user on a real phone could not touch.
    /// </summary>
    public T Find<T>(string name) where T : class
    {
        return Top.GetType().GetField(name, Fields)?.GetValue(Top) as T
            ?? throw new ArgumentException("No " + typeof(T).Name + " named " + name + " on " + Top.GetType().Name);
    }

    // The device points at a new heading: the sensor streams readings, enough to fill the app's averaging.
    public async Task Turn(double heading)
    {
        await Ui.Invoke(() => { for (int i = 0; i < 40; i++) Compass.SendReading(heading); });
        await Task.Delay(300);
        await Ui.Invoke(() => Compass.SendReading(heading));
    }

    public string Execute(string line)
    {
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string Arg(int i) => i < words.Length ? words[i] : throw new ArgumentException("'" + words[0] + "' needs more");
        double Number(int i) => double.Parse(Arg(i), CultureInfo.InvariantCulture);
        var map = words[0] is "line" or "pin" or "drag" or "pan" or "mylocation" ? Find<Map>("map") : null;

        switch (words[0])
        {
            case "tap":
                var target = Top.GetType().GetField(Arg(1), Fields)?.GetValue(Top);
                if (target is Button button) button.SendClicked();
                else if (target is ImageButton imageButton) imageButton.SendClicked();
                else if (target == null && Walk(Top).OfType<Label>().SelectMany(SpansOf).FirstOrDefault(s => s.Text == line.Substring(4)) is Span link)
                    foreach (var recognizer in link.GestureRecognizers)
                        recognizer.SendTapped();
                else throw new ArgumentException("Nothing to tap named " + Arg(1));
                return "tapped " + line.Substring(4);
            case "type":
                var input = Find<InputView>(Arg(1));
                if (input.IsReadOnly)
                    return Arg(1) + " is read only";
                input.Text = words.Length > 2 ? words[2] : "";
                return "typed into " + Arg(1);
            case "enter":
                Find<Entry>(Arg(1)).SendCompleted();
                return "entered " + Arg(1);
            case "toggle":
                var toggle = Find<Switch>(Arg(1));
                toggle.IsToggled = !toggle.IsToggled;
                return Arg(1) + (toggle.IsToggled ? " on" : " off");
            case "pick":
                var picker = Find<Picker>(Arg(1));
                picker.SelectedIndex = picker.Items.IndexOf(Arg(2)) is var index and >= 0 ? index : throw new ArgumentException("No item " + Arg(2));
                return "picked " + Arg(2);
            case "select":
                var list = Find<ListView>(Arg(1));
                list.SelectedItem = list.ItemsSource.Cast<object>().ElementAt(int.Parse(Arg(2)));
                return "selected row " + Arg(2);
            case "answer":
                var alert = Alert.Pending.FirstOrDefault() ?? throw new ArgumentException("No question is waiting");
                alert.Answer(line.Substring(7));
                return "answered " + line.Substring(7);
            case "back":
                return "back: " + ((Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Navigation).SendBackButtonPressed();
            case "line":
                map.Polylines[int.Parse(Arg(1))].SendTap();
                return "tapped line " + Arg(1);
            case "pin":
                map.SendPinClicked(PinTagged(map, line.Substring(4)));
                return "tapped pin " + line.Substring(4);
            case "drag":
                var dragged = line.Split(' ');
                map.SendPinDragEnd(PinTagged(map, string.Join(' ', dragged[1..^2])),
                    new Position(double.Parse(dragged[^2], CultureInfo.InvariantCulture), double.Parse(dragged[^1], CultureInfo.InvariantCulture)));
                return "dragged pin";
            case "pan":
                map.SendDrag(new Position(Number(1), Number(2)));
                return "dragged the map";
            case "mylocation":
                map.SendMyLocationButtonClicked();
                return "tapped My Location";
            case "gps":
                Geolocation.DeviceLocation = new Location(Number(1), double.Parse(words[2], CultureInfo.InvariantCulture));
                return FormattableString.Invariant($"the device is at {Number(1)}, {words[2]}");
            case "online":
            case "offline":
                CrossConnectivity.Current.IsConnected = words[0] == "online";
                return "the device is " + words[0];
            default:
                throw new ArgumentException("Unknown command " + words[0]);
        }
    }

    static Pin PinTagged(Map map, string tag) => map.Pins.FirstOrDefault(p => p.Tag?.ToString() == tag) ?? throw new ArgumentException("No pin tagged " + tag);

    static IEnumerable<Span> SpansOf(Label label) => label.FormattedText?.Spans ?? Enumerable.Empty<Span>();

    // Every visible element of a view tree, in order; rows that a grid has shrunk to nothing hide what they hold.
    static IEnumerable<BindableObject> Walk(BindableObject element)
    {
        if (element == null || element is VisualElement { IsVisible: false })
            yield break;
        yield return element;
        IEnumerable<BindableObject> children = element switch
        {
            Grid grid => grid.Children.Where(c => grid.RowDefinitions.ElementAtOrDefault(Grid.GetRow(c)) is not { Height: { IsAbsolute: true, Value: 0 } }),
            Layout<View> layout => layout.Children,
            ContentView view => new[] { view.Content },
            ContentPage page => new[] { page.Content },
            ViewCell cell => new[] { cell.View },
            _ => Enumerable.Empty<BindableObject>()
        };
        foreach (var descendant in children.SelectMany(Walk))
            yield return descendant;
    }

    public string Screen()
    {
        var top = Top;
        var names = top.GetType().GetFields(Fields).Where(f => f.GetValue(top) is BindableObject)
            .GroupBy(f => f.GetValue(top)).ToDictionary(g => g.Key, g => g.First().Name);
        var text = new StringBuilder("== " + top.GetType().Name + (top == Navigation.CurrentPage ? "" : " (popup over " + Navigation.CurrentPage.GetType().Name + ")") + "\n");
        foreach (var element in Walk(top))
        {
            var line = Describe(element);
            if (line != null)
                text.Append("  " + (names.TryGetValue(element, out var name) ? name + ": " : "") + line + (element == VisualElement.Focused ? " (focused)" : "") + "\n");
        }
        foreach (var alert in Alert.Pending.ToList())
            text.Append("  ?? " + alert.Title + (alert.Message == null ? "" : ": " + alert.Message.Replace("\n", " / ")) + "  [" + string.Join("] [", alert.Buttons) + "]\n");
        foreach (var uri in Launcher.Opened.Skip(launchesShown))
            text.Append("  opened " + uri + "\n");
        launchesShown = Launcher.Opened.Count;
        return text.ToString();
    }

    static string Describe(BindableObject element) => element switch
    {
        Label label when label.FormattedText != null => "text \"" + label.FormattedText + "\"" +
            string.Concat(SpansOf(label).Where(s => s.GestureRecognizers.Any()).Select(s => " [link: " + s.Text + "]")),
        Label label => "text \"" + label.Text?.Replace("\n", " / ") + "\"",
        Button button => "button [" + button.Text + "]",
        ImageButton button => "image button [" + button.Source + "]",
        Entry { IsPassword: true } entry => "entry " + (string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : new string('*', entry.Text.Length)),
        InputView input => "entry " + (string.IsNullOrEmpty(input.Text) ? "(" + input.Placeholder + ")" : "\"" + input.Text + "\"") + (input.IsReadOnly ? " read only" : ""),
        Switch toggle => "switch " + (toggle.IsToggled ? "on" : "off"),
        Picker picker => "picker " + (picker.SelectedIndex < 0 ? "(none)" : picker.Items[picker.SelectedIndex]),
        Image image => "image " + image.Source,
        ListView list => "list" + Rows(list),
        Map map => MapText(map),
        _ => null
    };

    static string Rows(ListView list)
    {
        var rows = new StringBuilder();
        int index = 0;
        foreach (var item in list.ItemsSource ?? new object[0])
        {
            var cell = (BindableObject)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            rows.Append("\n    [" + index++ + "] " + string.Join(" | ", Walk(cell).OfType<Label>().Select(l => l.Text)));
        }
        return rows.Length == 0 ? " (empty)" : rows.ToString();
    }

    static string MapText(Map map)
    {
        var camera = map.CameraPosition;
        var text = new StringBuilder(FormattableString.Invariant($"camera {camera.Target} bearing {camera.Bearing:0.#} zoom {camera.Zoom:0.#}"));
        if (map.SelectedPin != null)
            text.Append(", selected pin " + map.SelectedPin.Tag);
        foreach (var pin in map.Pins)
            text.Append("\n    pin " + pin.Tag + ": " + pin.Label?.Replace(Environment.NewLine, " / ") + " at " + pin.Position);
        for (int i = 0; i < map.Polylines.Count; i++)
            text.Append("\n    line " + i + ": " + map.Polylines[i].Positions.First() + " to " + map.Polylines[i].Positions.Last());
        text.Append("\n    " + map.Circles.Count + " distance dots");
        return text.ToString();
    }
}
