/*
 * Checks the log history screens: the list, the detail page for one log, and deleting a log with
 * and without a connection and a server. Each test signs in against the three logs seeded in
 * InitializeAsync, opens the history from the side menu and opens rows by index with Row. Row
 * hands back the detail page's screen dump for text checks. Deletes are followed on three sides:
 * App.logList, App.deleteLogList as the queue of deletes not yet sent, and the server's data file.
 * The last test reaches the map page's sync timer and its private syncLogs method by reflection.
 */
using System.Reflection;
using BuckShot.Pages;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xunit;

namespace BuckShot.Tests;

public class HistoryTests : AppTest
{
    /// <summary>
    /// A fixed time, so the dates the history shows can be compared as text.
    /// </summary>
    static readonly DateTime November = new(2026, 11, 1, 9, 30, 0);

    // A shot with its target (bearing 90 and 111 m from the shot), a target alone, and a shot alone, each newer.
    public override Task InitializeAsync() => StartServer(Hunter(null,
        ServerLog(1, November, 1, November.AddHours(1)), ServerLog(-1, null, 2, November.AddDays(9), "Impala"), ServerLog(3, November.AddDays(19), -1, null, "Eland")));

    async Task OpenHistory()
    {
        await OpenMenu("btnViewLogs");
        await UntilOn<logViewPage>();
    }

    /// <summary>
    /// Selects a list row by index, waits for the detail page and returns its screen dump; callers
    /// send back before the next Row.
    /// </summary>
    async Task<string> Row(int row)
    {
        await Do("select logList " + row);
        await UntilOn<LogDetailPage>();
        return await Ui(Phone.Screen);
    }

    // A label's number as the phone reads it, in its culture.
    Task<double> Number(string label) => Ui(() => double.Parse(Phone.Find<Label>(label).Text));

    [Fact]
    public async Task TheHistoryListsLogsNewestFirstAndALogShowsItsShotAndTarget()
    {
        await SignIn();
        await OpenHistory();
        // Newest first puts the shot alone at row 0 and the shot with its target at row 2.
        Assert.Equal(new[] { ("11/20/2026", "Eland"), ("11/10/2026", "Impala"), ("11/01/2026", "Kudu") },
            App.logList.Select(l => (l.displayDate, l.displayAnimal)));
        Assert.Contains("[0] 11/20/2026 | Eland | North camp", await Ui(Phone.Screen));

        // Row 2 is the oldest log. Its target sits 0.001 degrees of longitude east of its shot at
        // latitude 0, which gives bearing 90 and about 111.19 m.
        var detail = await Row(2);
        Assert.Contains("shotDate: text \"11/01/2026 09:30\"", detail);
        Assert.Contains("shotBearing: text \"45\"", detail);
        Assert.Contains("shotDist: text \"200\"", detail);
        Assert.Contains("targetDate: text \"11/01/2026 10:30\"", detail);
        Assert.Contains("targetBearing: text \"90\"", detail);
        Assert.Equal(111.19, await Number("targetDist"), 1);
    }

    [Fact]
    public async Task ALogShowsOnlyThePartsItHasAndDistancesInYardsWhenImperial()
    {
        await SignIn();
        await OpenMenu();
        // Turning imperial on in the menu before opening the history makes the detail page use
        // yards.
        await Do("toggle switchImperialEnabled", "tap btnViewLogs");
        await UntilOn<logViewPage>();

        var shotOnly = await Row(0);
        Assert.Contains("shotAnimal: text \"Eland\"", shotOnly);
        Assert.Contains("shotDistLabel: text \"Shot Distance (yd)\"", shotOnly);
        // 200 m in yards: 200 / 0.9144 is about 218.72.
        Assert.Equal(218.72, await Number("shotDist"), 2);
        // A part a log lacks is left off the screen dump entirely, and the target-alone log shows
        // no target bearing.
        Assert.DoesNotContain("targetAnimal:", shotOnly);

        await Do("back");
        var targetOnly = await Row(1);
        Assert.Contains("targetAnimal: text \"Impala\"", targetOnly);
        Assert.DoesNotContain("shotAnimal:", targetOnly);
        Assert.DoesNotContain("targetBearing:", targetOnly);

        await Do("back");
        await Row(2);
        // The 111.19 m target distance in yards: 111.19 / 0.9144 is about 121.6.
        Assert.Equal(121.6, await Number("targetDist"), 1);
    }

    [Fact]
    public async Task DeletingALogRemovesItOnTheServerOrOnlyLocallyWhereItWasNeverSynced()
    {
        await SignIn();
        await PlaceShot("200", "Warthog");
        await OpenHistory();
        // After the Warthog shot is placed the list holds four logs, so row 3 is the oldest seeded
        // log, and deleting it online takes the server from three logs to two.
        await Row(3);
        await Do("tap btnDelete");
        await UntilOn<logViewPage>();
        await Until(() => ServerLogs().Count == 2, "the log deleted on the server");
        Assert.Empty(App.deleteLogList);

        await Row(0);
        Assert.Equal("Warthog", App.selectedLog.shotAnimal);
        // The Warthog log was never synced, so its delete stays local: the list drops to two and
        // nothing is queued.
        await Do("tap btnDelete");
        await UntilOn<logViewPage>();
        Assert.Equal(2, App.logList.Count);
        Assert.Empty(App.deleteLogList);
        Assert.Contains("[1] 11/10/2026 | Impala", await Ui(Phone.Screen));

        // connected, but the server is down: the delete is queued
        await StopServer();
        // Row 1 is now the target-alone log with target ID 2; with the server down its delete
        // stays in the queue.
        await Row(1);
        await Do("tap btnDelete");
        await UntilOn<logViewPage>();
        Assert.Equal(2, Assert.Single(App.deleteLogList).targetID);
    }

    [Fact]
    public async Task DeletesMadeOfflineAreQueuedAndSentOnTheNextSignIn()
    {
        await SignIn();
        await OpenHistory();
        // Offline, the delete of the shot with ID 3 is queued and the server keeps all three logs.
        CrossConnectivity.Current.IsConnected = false;
        await Row(0);
        await Do("tap btnDelete");
        await UntilOn<logViewPage>();
        Assert.Equal(3, Assert.Single(App.deleteLogList).shotID);
        Assert.Equal(3, ServerLogs().Count);

        CrossConnectivity.Current.IsConnected = true;
        // Logging out needs the connection back on; the next sign-in sends the queued delete and
        // empties the queue.
        await Do("back");
        await OpenMenu("btnLogOut");
        await LogIn();
        Assert.Empty(App.deleteLogList);
        Assert.DoesNotContain(ServerLogs(), l => (int)l["shotID"] == 3);
    }

    [Fact]
    public async Task TheBackgroundSyncSendsDeletesUploadsNewLogsAndMatchesShotsToTheirServerIds()
    {
        await SignIn();
        await PlaceShot("200", "Warthog");
        await OpenHistory();
        CrossConnectivity.Current.IsConnected = false;
        await Row(1);
        // The unsynced Warthog log is at row 0, so row 1 is the shot alone with ID 3, deleted
        // offline into the queue.
        Assert.Equal(3, App.selectedLog.shotID);
        await Do("tap btnDelete");
        await UntilOn<logViewPage>();
        CrossConnectivity.Current.IsConnected = true;

        // Reads the first shot on the map page through its private shotInfos array; its logID is
        // -1 until a sync matches it to the server's shot ID.
        var shot = Private<Models.ShotInfo[]>(Phone.Navigation.NavigationStack.Single(p => p is BasicMapPage), "shotInfos")[0];
        // RunSync fires the sync timer at once, so one tick sends the queued delete, uploads the
        // Warthog log and matches IDs.
        await RunSync();
        await Until(() => shot.logID != -1, "the shot matched to its server id");
        Assert.Equal(3, App.logList.Count);
        // After the sync every log in the list has tableIDs set.
        Assert.All(App.logList, l => Assert.True(l.tableIDs));
        Assert.Empty(App.deleteLogList);
        var uploaded = Assert.Single(ServerLogs(), l => (string)l["shotAnimal"] == "Warthog");
        Assert.Equal((int)uploaded["shotID"], shot.logID);
        Assert.DoesNotContain(ServerLogs(), l => (int)l["shotID"] == 3);

        // a tick that comes while the last sync still waits on the server uploads nothing twice
        await Do("back");
        await UntilOn<BasicMapPage>();
        await PlaceShot("200", "Impala");
        var page = Phone.Navigation.NavigationStack.Single(p => p is BasicMapPage);
        var impala = Private<Models.ShotInfo[]>(page, "shotInfos")[1];
        // Calls the private syncLogs twice in a row off the UI thread, as two timer ticks would;
        // the server must still end with a single Impala log.
        var syncLogs = typeof(BasicMapPage).GetMethod("syncLogs", BindingFlags.Instance | BindingFlags.NonPublic);
        await Task.Run(() =>
        {
            syncLogs.Invoke(page, new object[] { null });
            syncLogs.Invoke(page, new object[] { null });
        });
        await Until(() => impala.logID != -1, "the new shot matched to its server id");
        Assert.Single(ServerLogs(), l => (string)l["shotAnimal"] == "Impala");
    }
}
