/*
 * Tests the side menu's settings, calibration, upgrade and support screens. Each test signs in,
 * opens a menu entry and drives the page through its control names. It then checks what changed on
 * the map, in properties.txt or prices.txt, and in the server state. The calibration tests share
 * Calibrate, which leaves the calibrate page on "Complete" with one line drawn.
 */
using System.Globalization;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BuckShot.Tests;

public class MenuTests : AppTest
{
    [Fact]
    public async Task MenuSettingsRedrawTheMapAndAreSaved()
    {
        await SignIn();
        await PlaceShot("200", "Kudu");
        var map = await Map();
        await OpenMenu();
        await Do("toggle switchCompassEnabled");
        // Compass rotation is turned off first, so it is saved as "activeRotate":false before the
        // units and increment are changed.
        await Until(() => Stored("properties.txt").Contains("\"activeRotate\":false"), "rotation saved");

        await Do("toggle switchImperialEnabled");
        Assert.Equal("Shot Increment (yd):", (await Get<Label>("lblIncrement")).Text);
        // After switching to yards, the map is redrawn with 16 rings.
        Assert.Equal(16, map.Circles.Count);
        var line = Assert.Single(map.Polylines);
        // The one polyline spans 1.609 km, that is one mile, checked to two decimals.
        Assert.Equal(1.609, Location.CalculateDistance(new Location(line.Positions[0].Latitude, line.Positions[0].Longitude),
            new Location(line.Positions[1].Latitude, line.Positions[1].Longitude), DistanceUnits.Kilometers), 2);
        await Until(() => Stored("properties.txt").Contains("\"imperialEnabled\":true"), "imperial saved");

        await Do("pick incrementPicker 50");
        // Picking an increment of 50 doubles the rings from 16 to 32.
        Assert.Equal(32, map.Circles.Count);
        await Until(() => Stored("properties.txt").Contains("\"markerIncrement\":50"), "the increment saved");

        // The phone reads the typed offset with ',' as its decimal separator.
        await Do("type txtDeclination -10.5", "enter txtDeclination");
        await Until(() => Stored("properties.txt").Contains("\"declination\":-10.5"), "the offset saved");

        // a phone whose culture has '.' as its decimal separator reads it too
        await Ui(() =>
        {
            // The culture is set inside Ui, on the same call as the typing, so the entry is parsed
            // with en-US rules.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            Phone.Execute("type txtDeclination -12.5");
            Phone.Execute("enter txtDeclination");
        });
        await Until(() => Stored("properties.txt").Contains("\"declination\":-12.5"), "the offset saved in en-US");
    }

    // Start at the landmark, walk west, point back at it (heading 0, as no reading came): the line's bearing, 90,
    // is the declination, one more with +.
    async Task Calibrate(double longitudeWalkedTo)
    {
        // Signing in at (0, 0) makes the origin the landmark the first tap takes as the start.
        await SignIn(0, 0);
        await OpenMenu("btnCalibrate");
        await Answer("Device Calibration", "Continue");
        await UntilOn<CalibrateMapPage>();
        await Do("tap btnCalibrate");
        var calibrate = await Get<Button>("btnCalibrate");
        await Until(() => calibrate.Text == "Calibrate Device", "the start taken");
        // Moving the device before the second tap sets the end of the line; -0.01 is west of the
        // start and 0.01 is east.
        Geolocation.DeviceLocation = new Location(0, longitudeWalkedTo);
        await Do("tap btnCalibrate");
        await Until(() => calibrate.Text == "Complete", "the line drawn");
    }

    [Fact]
    public async Task CalibrationSavesTheDeclinationAndCanBeResetOrExplained()
    {
        // Walking west gives a bearing of 90 back to the start. btnPlus must then be visible so
        // the result can be nudged.
        await Calibrate(-0.01);
        Assert.True((await Get<Button>("btnPlus")).IsVisible);
        await Do("tap btnResetLine");
        Assert.Equal("Start Calibration", (await Get<Button>("btnCalibrate")).Text);
        Assert.Empty((await Map()).Pins);
        await Do("tap btnShowHelp");
        await Answer("Device Calibration", "Continue");

        // with no location, each step says so and waits for it
        Geolocation.DeviceLocation = null;
        await Do("tap btnCalibrate");
        await Answer("Location Error", "Ok");
        Assert.Equal("Start Calibration", (await Get<Button>("btnCalibrate")).Text);
        Geolocation.DeviceLocation = new Location(0, 0);
        await Do("tap btnCalibrate");
        await Until(() => Phone.Find<Button>("btnCalibrate").Text == "Calibrate Device", "the start taken");
        // A failed second step keeps the taken start: the button stays at "Calibrate Device" until
        // a location comes.
        Geolocation.DeviceLocation = null;
        await Do("tap btnCalibrate");
        await Answer("Location Error", "Ok");
        Assert.Equal("Calibrate Device", (await Get<Button>("btnCalibrate")).Text);
        Geolocation.DeviceLocation = new Location(0, -0.01);
        await Do("tap btnCalibrate");
        await Until(() => Phone.Find<Button>("btnCalibrate").Text == "Complete", "the line drawn");
        // One btnPlus tap adds one to the bearing of 90, so finishing saves 91.0.
        await Do("tap btnPlus", "tap btnCalibrate");
        await UntilOn<BasicMapPage>();
        await Until(() => Stored("properties.txt").Contains("\"declination\":91.0"), "the declination saved");
    }

    [Fact]
    public async Task ACalibratedDeclinationIsKeptWithinAHalfTurn()
    {
        // Walking east gives a bearing of 270 back to the start, which is stored as 270 - 360 =
        // -90.
        await Calibrate(0.01);
        await Do("tap btnCalibrate");
        await UntilOn<BasicMapPage>();
        await Until(() => Stored("properties.txt").Contains("\"declination\":-90.0"), "270 saved as -90");
    }

    [Fact]
    public async Task FineTuningTurnsTheMapUntilCalibrateEndsIt()
    {
        await SignIn();
        await OpenMenu("btnFineCalibrate");
        await UntilOn<BasicMapPage>();
        Assert.False((await Get<Button>("btnPlaceShot")).IsVisible);
        // Fine tuning hides btnPlaceShot, and two btnPlus taps leave the camera bearing at -17.
        await Do("tap btnPlus", "tap btnPlus");
        Assert.Equal(-17, (await Map()).CameraPosition.Bearing);
        // Ending calibration swaps the buttons back: the plus button hides and placing a shot
        // returns.
        await Do("tap btnEndCalibration");
        Assert.False((await Get<Button>("btnPlus")).IsVisible);
        Assert.True((await Get<Button>("btnPlaceShot")).IsVisible);
    }

    [Fact]
    public async Task UpgradeShowsThePlanAndStorePricesAndABuyThatStaysUnpaid()
    {
        await SignIn();
        await OpenMenu("btnUpgrade");
        await UntilOn<Pages.SubscriptionsPage>();
        Assert.EndsWith("Pro trial", (await Get<Label>("lblCurrentSubscription")).Text);
        // The three plan buttons show the store prices, which are also written to prices.txt.
        Assert.Equal(new[] { "1 month for $9", "3 months for $27", "12 months for $49" },
            await Ui(() => new[] { "btnMonthlySub", "btnSeasonallySub", "btnAnnuallySub" }.Select(b => Phone.Find<Button>(b).Text).ToArray()));
        Assert.Contains("1 month for $9", Stored("prices.txt"));
        Assert.Equal(ItemType.Subscription, App.correctType);

        await Do("tap btnAnnuallySub");
        await Answer("Purchase failed", "OK");
        await UntilOn<BasicMapPage>();
        // A failed purchase leaves subscription level 1, both in the app and on the server.
        Assert.Equal(1, App.userInfo.Subscripiton);
        Assert.Equal(1, (int)ServerState()["users"][0]["Subscription"]);
    }

    [Fact]
    public async Task APurchaseTheStoreCompletesIsSentToTheServer()
    {
        await SignIn();
        // The completed purchase is set before the tap so the monthly buy succeeds. It raises the
        // level to 2 and sends "Pro Monthly" to the server.
        CrossInAppBilling.Current.CompletedPurchase = new InAppBillingPurchase { ProductId = "promonthlysingle1", PurchaseToken = "p1" };
        await OpenMenu("btnUpgrade");
        await UntilOn<Pages.SubscriptionsPage>();
        await Do("tap btnMonthlySub");
        await Answer("Purchase successful", "OK");
        await UntilOn<BasicMapPage>();
        Assert.Equal(2, App.userInfo.Subscripiton);
        Assert.Equal("Pro Monthly", (string)ServerState()["users"][0]["Subscription_name"]);
    }

    [Fact]
    public async Task ContactSupportSendsTheMessage()
    {
        await SignIn();
        await OpenMenu("btnSupport");
        await UntilOn<ContactSupportPage>();
        // The contact form is filled in with the signed-in user's email.
        Assert.Equal("hunter@example.com", (await Get<Entry>("txtEmail")).Text);
        await Do("type txtComment Where is my kudu?", "tap btnSubmit");
        await Answer("Thank you", "OK");
        await UntilOn<BasicMapPage>();
        // The server's support list is polled until exactly one message arrives.
        await Until(() => ServerState()["support"].AsArray().Count == 1, "the message sent");
        Assert.Equal("Where is my kudu?", (string)ServerState()["support"][0]["message"]);
    }
}
