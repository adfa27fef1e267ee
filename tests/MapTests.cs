/*
 * Drives the map page: placing shots and kill pins, switching modes, tapping lines and pins, extra
 * pins, the camera, clearing, restoring after a restart, the back button and what each plan
 * allows. Most tests sign in at a default place and act through Do commands such as tap, line,
 * pin, pan and mylocation. They then read the Map control's polylines, pins and circles,
 * App.logList, and the markers.txt and properties.txt files the page writes. Those writes can
 * finish after the action, so they are polled with Until. The last test calls App.updateLog
 * directly, without starting the app.
 */
using BuckShot.PopUps;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace BuckShot.Tests;

public class MapTests : AppTest
{
    /// <summary>
    /// Location.CalculateDistance returns kilometres, so the result is multiplied by 1000; 0.2 km
    /// becomes 200.
    /// </summary>
    static double Metres(Position a, Position b) =>
        Location.CalculateDistance(new Location(a.Latitude, a.Longitude), new Location(b.Latitude, b.Longitude), DistanceUnits.Kilometers) * 1000;

    [Fact]
    public async Task AShotGivesALineWithDotsAnEndPinAndALogAndCancelPlacesNone()
    {
        await SignIn();
        await PlaceShot("200", "Kudu");
        var map = await Map();
        var line = Assert.Single(map.Polylines);
        // The shot line is 1000 m long, while the end pin sits at the chosen 200 m along it.
        Assert.Equal(1000, Metres(line.Positions[0], line.Positions[1]), 0);
        // Ten dots are drawn for the line at the starting marker increment.
        Assert.Equal(10, map.Circles.Count);
        var pin = Assert.Single(map.Pins);
        Assert.Equal("end1", pin.Tag);
        Assert.Equal(200, Metres(line.Positions[0], pin.Position), 0);
        Assert.Equal(("Kudu", "North camp", 200), (App.logList[0].shotAnimal, App.logList[0].shotLocation, App.logList[0].shotDist));
        Assert.Contains("\"Tag\":\"end1\"", Stored("markers.txt"));
        // properties.txt holds the next shot number, 2 after the first shot, which named the end
        // pin end1.
        Assert.Contains("\"shotCount\":2", Stored("properties.txt"));

        await Do("tap btnPlaceShot");
        await UntilOn<ShotInfoPopup>();
        // Cancel leaves the map with its one line and the list with its one log.
        await Do("tap btnCancel");
        await UntilOn<BasicMapPage>();
        Assert.Single(map.Polylines);
        Assert.Single(App.logList);
    }

    [Fact]
    public async Task NavigationAndShotModesSwapTheirButtonsAndAreSaved()
    {
        await SignIn();
        await Do("tap btnNavigationMode");
        // Navigation mode swaps the shot button for the target and view-all buttons, and each mode
        // is written to properties.txt.
        Assert.True((await Get<Button>("btnPlaceTarget")).IsVisible);
        Assert.True((await Get<Button>("btnViewAll")).IsVisible);
        Assert.False((await Get<Button>("btnPlaceShot")).IsVisible);
        await Until(() => Stored("properties.txt").Contains("\"navigationEnabled\":true"), "navigation mode saved");

        await Do("tap btnShotMode");
        Assert.True((await Get<Button>("btnPlaceShot")).IsVisible);
        Assert.False((await Get<Button>("btnPlaceTarget")).IsVisible);
        await Until(() => Stored("properties.txt").Contains("\"navigationEnabled\":false"), "shot mode saved");
    }

    [Fact]
    public async Task AKillPinLinkedToALineJoinsItsShotsLogAndDontLinkLogsItAlone()
    {
        await SignIn();
        await PlaceShot("200", "Kudu");
        await Do("tap btnNavigationMode", "tap btnPlaceTarget");
        var link = await Get<Button>("btnLinkLine");
        Assert.True(link.IsVisible);
        await Do("line 0");
        Assert.Equal("Link line", link.Text);
        await Do("tap btnLinkLine");
        await UntilOn<TargetInfoPopup>();
        // The popup fills in the animal from the linked shot's log.
        Assert.Equal("Kudu", (await Get<Entry>("txtAnimal")).Text);
        await Do("type txtComment Clean shot", "tap btnSubmit");
        await UntilOn<BasicMapPage>();
        var map = await Map();
        Assert.Contains("Comment: Clean shot", map.Pins.Single(p => (string)p.Tag == "Target 1").Label);
        var log = Assert.Single(App.logList);
        // The kill joins the shot's existing log instead of adding one, with target index 0 and
        // tableIDs false.
        Assert.Equal(("Kudu", "Clean shot", 0, false), (log.targetAnimal, log.targetComment, log.targetIndex, log.tableIDs));

        // dragged away from the GPS, the pin and the log's target are both at the GPS
        await Do("pan -25.75 28.2", "tap btnPlaceTarget", "tap btnLinkLine");
        await UntilOn<TargetInfoPopup>();
        await Do("type txtAnimal Impala", "tap btnSubmit");
        await UntilOn<BasicMapPage>();
        Assert.Equal((-1.0, "Impala", -25.7461, 28.1881), (App.logList[1].shotLat, App.logList[1].targetAnimal, App.logList[1].targetLat, App.logList[1].targetLon));
        Assert.Equal(new Position(-25.7461, 28.1881), map.Pins.Single(p => (string)p.Tag == "Target 2").Position);

        // the shot's log has its target already: this one is logged alone
        await Do("tap btnPlaceTarget", "line 0", "tap btnLinkLine");
        await UntilOn<TargetInfoPopup>();
        await Do("type txtComment Second", "tap btnSubmit");
        await UntilOn<BasicMapPage>();
        Assert.Equal((3, -1.0, "Second"), (App.logList.Count, App.logList[2].shotLat, App.logList[2].targetComment));
        Assert.Equal("Clean shot", App.logList[0].targetComment);
    }

    [Fact]
    public async Task TappingALineShowsItsInfoOrDeletesItsLinePinAndDots()
    {
        await SignIn();
        await PlaceShot("200", "Kudu");
        await Do("line 0");
        // Tapping a line asks for Info or Delete Line; Info opens a second alert with the same
        // title, whose message lists the animal.
        await Answer("Shot 1", "Info");
        Assert.Contains("Animal: Kudu", (await Answer("Shot 1", "Close")).Message);

        await Do("line 0");
        // Deleting the line removes its end pin and all its dots, and markers.txt keeps the line,
        // marked with active false.
        await Answer("Shot 1", "Delete Line");
        var map = await Map();
        await Until(() => map.Polylines.Count == 0, "the line deleted");
        Assert.Empty(map.Pins);
        Assert.Empty(map.Circles);
        await Until(() => Stored("markers.txt").Contains("\"active\":[false"), "the line stored as deleted");
    }

    [Fact]
    public async Task AnExtraPinFromThePinMenuKeepsANoteAndCanBeDeleted()
    {
        await SignIn();
        // The pin menu shows the pin buttons. Choosing one hides the menu again and drops a Water
        // pin at the GPS latitude, tagged with its own counter starting at 0.
        await Do("tap btnPinTypes");
        Assert.True((await Get<ImageButton>("btnWaterPin")).IsVisible);
        await Do("tap btnWaterPin");
        Assert.False((await Get<ImageButton>("btnWaterPin")).IsVisible);
        var map = await Map();
        Assert.Equal(-25.7461, Assert.Single(map.Pins, p => (string)p.Tag == "Water 0").Position.Latitude, 6);

        await Do("pin Water 0");
        await UntilOn<MiscInfoPopup>();
        Assert.Equal("Water Hole Pin", (await Get<Label>("lblTitle")).Text);
        await Do("type txtComment Fresh water", "tap btnSubmit");
        await UntilOn<BasicMapPage>();
        await Until(() => Stored("markers.txt").Contains("Fresh water"), "the note saved");

        // The popup shows the saved note; back closes it without removing the pin, and only
        // btnDelete removes it.
        await Do("pin Water 0");
        await UntilOn<MiscInfoPopup>();
        Assert.Equal("Fresh water", (await Get<Entry>("txtComment")).Text);
        await Do("back");
        await UntilOn<BasicMapPage>();
        Assert.Single(map.Pins);
        await Do("pin Water 0");
        await UntilOn<MiscInfoPopup>();
        await Do("tap btnDelete");
        await UntilOn<BasicMapPage>();
        Assert.Empty(map.Pins);
    }

    [Fact]
    public async Task TappingAKillPinShowsItsAnimalAndCommentReadOnly()
    {
        await SignIn();
        await PlaceShot("200", "Kudu");
        await DropLinkedKill("Clean shot");
        // A kill pin's popup shows its animal read-only and its comment, with no Cancel; Submit
        // closes it and leaves no pin selected.
        await Do("pin Target 1");
        await UntilOn<TargetInfoPopup>();
        var animal = await Get<Entry>("txtAnimal");
        Assert.Equal(("Kudu", true), (animal.Text, animal.IsReadOnly));
        Assert.Equal("Clean shot", (await Get<Entry>("txtComment")).Text);
        Assert.False((await Get<Button>("btnCancel")).IsVisible);
        await Do("tap btnSubmit");
        await UntilOn<BasicMapPage>();
        Assert.Null((await Map()).SelectedPin);
    }

    [Fact]
    public async Task ASelectedPinIsDeletedWithDeletePin()
    {
        await SignIn();
        await PlaceShot("200", "Kudu");
        // Selecting the end pin shows Delete Pin. Deleting it hides the button again, and
        // markers.txt keeps the pin tagged hide.
        await Do("pin end1");
        var delete = await Get<Button>("btnDeletePin");
        Assert.True(delete.IsVisible);
        await Do("tap btnDeletePin");
        Assert.Empty((await Map()).Pins);
        Assert.False(delete.IsVisible);
        await Until(() => Stored("markers.txt").Contains("\"Tag\":\"hide\""), "the pin stored as hidden");
    }

    [Fact]
    public async Task ViewAllFitsEveryLine()
    {
        // The two shots start 0.1 degrees apart in latitude and in longitude. View-all must centre
        // the camera between them and zoom out below 12.
        await SignIn(-25.70, 28.10);
        await PlaceShot("200", "Kudu");
        Geolocation.DeviceLocation = new Location(-25.80, 28.20);
        await Do("mylocation");
        await PlaceShot("200", "Impala");
        await Do("tap btnNavigationMode", "tap btnViewAll");
        var camera = (await Map()).CameraPosition;
        Assert.InRange(camera.Target.Latitude, -25.80, -25.70);
        Assert.InRange(camera.Target.Longitude, 28.10, 28.21);
        Assert.True(camera.Zoom < 12, "zoomed out to " + camera.Zoom);
    }

    [Fact]
    public async Task TheMapFollowsTheCompassTheLocationAndTheMyLocationButton()
    {
        await SignIn(-25.70, 28.10);
        var map = await Map();
        // The camera bearing follows the compass heading less 19, so a heading of 90 gives 71.
        await Phone.Turn(90);
        Assert.Equal(90 - 19, map.CameraPosition.Bearing, 1);

        Geolocation.DeviceLocation = new Location(-25.71, 28.11);
        await Until(() => map.CameraPosition.Target.Latitude == -25.71, "the map to follow the location");

        await Do("tap btnNavigationMode");
        Geolocation.DeviceLocation = new Location(-25.72, 28.12);
        // In navigation mode the mylocation command recentres the camera on the device location at
        // once, with no polling needed.
        await Do("mylocation");
        Assert.Equal(new Position(-25.72, 28.12), map.CameraPosition.Target);
    }

    [Fact]
    public async Task ClearAllEmptiesTheMap()
    {
        await SignIn();
        await PlaceShot("200", "Kudu");
        await DropLinkedKill("Clean shot");
        var map = await Map();
        // Clear All from the menu empties the map and resets both the shot and target counters to
        // 1.
        await OpenMenu("btnClearAll");
        Assert.Empty(map.Pins);
        Assert.Empty(map.Polylines);
        Assert.Empty(map.Circles);
        await Until(() => Stored("properties.txt").Contains("\"shotCount\":1,\"targetCount\":1"), "the counts reset");
    }

    [Fact]
    public async Task TheMapComesBackAsItWasAfterARestart()
    {
        await SignIn();
        await PlaceShot("200", "Kudu");
        await DropLinkedKill("Clean shot");
        // A camp pin, a changed marker increment and one synced log make up the state that a
        // restart must bring back.
        await Do("tap btnPinTypes", "tap btnCampPin");
        await OpenMenu();
        await Do("pick incrementPicker 50");
        await Until(() => Stored("properties.txt").Contains("\"markerIncrement\":50"), "the increment saved");
        await RunSync();
        await Until(() => ServerLogs().Count == 1, "the log synced");

        // Restarting with fresh false keeps the stored user, so the app goes straight to the map.
        // It rebuilds three pins and one line from the stored files, drawing 20 dots now that the
        // increment was changed, against 10 before.
        await StartApp(fresh: false);
        await UntilOn<BasicMapPage>();
        var map = await Map();
        await Until(() => map.Pins.Count == 3, "the pins restored");
        Assert.Equal(new[] { "Camp 0", "end1", "Target 1" }, map.Pins.Select(p => (string)p.Tag).OrderBy(t => t));
        Assert.Single(map.Polylines);
        Assert.Equal(20, map.Circles.Count);
        // Navigation mode comes back too, since DropLinkedKill left it on.
        Assert.True((await Get<Button>("btnPlaceTarget")).IsVisible);
        Assert.Equal("Kudu", Assert.Single(App.logList).targetAnimal);
        await Do("pin Target 1");
        await UntilOn<TargetInfoPopup>();
        Assert.Equal("Clean shot", (await Get<Entry>("txtComment")).Text);
    }

    [Fact]
    public async Task OldPropertiesAreRestoredAndRewrittenInTheNewFormat()
    {
        // Writes a properties.txt without miscCount before sign-in. The page reads its values,
        // shown by the restored navigation mode and increment, and rewrites the file with
        // miscCount added.
        Directory.CreateDirectory(Path.Combine(Storage, "BuckShot"));
        File.WriteAllText(Path.Combine(Storage, "BuckShot", "properties.txt"),
            "{\"declination\":5.0,\"activeRotate\":true,\"shotPinEnabled\":true,\"navigationEnabled\":true,\"markerIncrement\":50,\"shotCount\":1,\"targetCount\":1,\"hintShown\":true,\"imperialEnabled\":false}");
        await SignIn();
        await Until(() => Stored("properties.txt").Contains("\"miscCount\":0"), "the properties rewritten");
        Assert.Contains("\"declination\":5.0", Stored("properties.txt"));
        Assert.True((await Get<Button>("btnPlaceTarget")).IsVisible);
        await OpenMenu();
        Assert.Equal("50", (await Get<Picker>("incrementPicker")).SelectedItem.ToString());
    }

    [Fact]
    public async Task TheBackButtonDoesWhatEachPageAndPopupSays()
    {
        await StartApp();
        await UntilOn<LoginPage>();
        // On the login page back does nothing.
        await Do("back");
        Assert.IsType<LoginPage>(await Top());
        await LogIn();

        await Do("tap btnPlaceShot");
        await UntilOn<ShotInfoPopup>();
        // Back on the shot popup keeps the line but places no end pin.
        await Do("back");
        await UntilOn<BasicMapPage>();
        var map = await Map();
        Assert.Single(map.Polylines);
        Assert.Empty(map.Pins);

        // Back while placing a target hides the link button and restores the navigation mode
        // button.
        await Do("tap btnNavigationMode", "tap btnPlaceTarget", "back");
        Assert.False((await Get<Button>("btnLinkLine")).IsVisible);
        Assert.True((await Get<Button>("btnNavigationMode")).IsVisible);

        await OpenMenu("btnViewLogs");
        await UntilOn<Pages.logViewPage>();
        await Do("back");
        await UntilOn<BasicMapPage>();
        await Do("tap btnMenu", "back");
        await UntilOn<BasicMapPage>();
    }

    [Fact]
    public async Task AFreeUserPastTheTrialGetsOneShotAtATimeAndNoLog()
    {
        // A start five days back puts the free user past the trial. A shot then asks only for a
        // distance, and no log is ever kept. A second shot asks to replace the first, leaving one
        // line and one end1 pin.
        await Reseed(Hunter(DateTime.Now.AddDays(-5)));
        await SignIn();
        await Do("tap btnPlaceShot");
        await UntilOn<ShotDistPopup>();
        await Do("tap btnSubmit");
        await UntilOn<BasicMapPage>();
        var map = await Map();
        Assert.Single(map.Polylines);

        await Do("tap btnPlaceShot");
        await Answer("Replace Shot", "Yes");
        await UntilOn<ShotDistPopup>();
        await Do("pick distancePicker 300", "tap btnSubmit");
        await UntilOn<BasicMapPage>();
        Assert.Single(map.Polylines);
        Assert.Equal("end1", Assert.Single(map.Pins).Tag);
        Assert.Empty(App.logList);
    }

    [Fact]
    public async Task ASubscriptionTheServerHoldsGetsShotInfoAndKeptLogs()
    {
        await Reseed(Hunter(DateTime.Now.AddDays(-5)));
        // The test's own call to /updateSubscription with subscription 3 takes the user off the
        // free plan, so shots get the full popup and a kept log.
        Assert.Equal("passed", (string)(await Call("/updateSubscription", new { Token = "T0KEN", Subscription_ID = "3" }))["Status"]);
        await SignIn();
        await PlaceShot("200", "Kudu");
        Assert.Equal("Kudu", Assert.Single(App.logList).shotAnimal);
    }

    [Fact]
    public void UpdateLogAttachesByServerIdOrMapIndexOnlyToALogWithoutATarget()
    {
        // Builds a shot-only log with the given server ID and map index; its target fields are -1
        // with the default date.
        Models.LoggingDisplay Shot(int shotID, int index) =>
            new(shotID, index, 1, 2, DateTime.Now, 200, 45, "Kudu", "", "", -1, -1, -1, -1, App.defaultDate, "", "", true);
        App.logList = new List<Models.LoggingDisplay> { Shot(7, 0), Shot(-1, 1) };

        // The first call finds the log with server ID 7 and the second the log at map index 1,
        // whose server ID is -1. Both return true and clear tableIDs.
        Assert.True(App.updateLog(7, -1, 0, 3, 4, DateTime.Now, "Kudu", "by id"));
        Assert.True(App.updateLog(1, -1, 1, 3, 4, DateTime.Now, "Kudu", "by index"));
        Assert.Equal(new[] { ("by id", false), ("by index", false) }, App.logList.Select(l => (l.targetComment, l.tableIDs)));
        // A second target for the log with ID 7 is refused, since it has one already, and its
        // comment stays unchanged.
        Assert.False(App.updateLog(7, -1, 2, 5, 6, DateTime.Now, "Kudu", "second"));
        Assert.Equal("by id", App.logList[0].targetComment);
    }
}
