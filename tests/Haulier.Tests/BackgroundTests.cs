using System.Text.Json.Nodes;
using Haulier.Services.Interface;

namespace Haulier.Tests;

/// <summary>The Android services that MainActivity starts: sync every 5 minutes, location every 20, on the phone's clock.</summary>
public class BackgroundTests
{
    [Fact]
    public async Task SyncSendsTheDriverDetailsAndTheDropsWorkedOffline()
    {
        await using var s = await Session.Start();
        // The sync service reports itself with a notification as soon as the session starts,
        // before any login.
        Assert.Contains("notification: Syncing: Data will continue to be synced in the background", s.Screen);
        s.LogIn();
        Assert.Contains("== CheckDriver ==", s.Run("type eLoadID 1001\ntap Start new Delivery\nnetwork off\ntype eDriver Bob\ntype eRegistration AB12CDE\ntap Confirm Details"));
        // Nothing has reached the portal while offline, so load node 100 still has no driver.
        Assert.Null(s.Node("100")["driver"]);

        // The wait lets a background sync run send the details that were kept offline.
        s.Run("network on\nwait 300");
        Assert.Equal("AB12CDE", (string?)s.Node("100")["registration"]);

        // Item 2 is drop node 103. Missing it offline leaves the portal unchanged until a sync
        // runs.
        s.Run("tap Confirm Details\nnetwork off\nitem 2\ntap Missed\ntype edNotes Gone\ntap Collection Missed\nnetwork on");
        Assert.Null(s.Node("103")["status_notes"]);
        s.Run("wait 300");
        Assert.Equal(("failed", "Gone"), ((string?)s.Node("103")["delivery_status"], (string?)s.Node("103")["status_notes"]));
    }

    [Fact]
    public async Task SyncGoesOnAfterARunFails()
    {
        await using var s = await Session.Start();
        s.Downloaded();
        // Saving a delivered drop with a photo and then deleting the stored photo files makes the
        // first sync run fail on files it can no longer find.
        var picture = Path.Combine(s.Phone.DataDir, "P.png");
        File.WriteAllBytes(picture, [137, 80, 78, 71]);
        s.Run($"item 1\ntap Delivered\nphoto {picture}\ntap camera.png\nanswer Take photo\nback\nanswer OK\nback");
        foreach (var photo in Directory.GetFiles(Path.Combine(s.Phone.DataDir, "photo")))
            File.Delete(photo);

        s.Run("wait 300\nnetwork off\nitem 2\ntap Missed\ntype edNotes Gone\ntap Collection Missed\nback\nnetwork on");
        Assert.Null(s.Node("103")["status_notes"]);
        // The failed run must not show as a crash line, and a later run still sends drop 103.
        Assert.DoesNotContain("crash", s.Run("wait 300"));
        Assert.Equal("failed", (string?)s.Node("103")["delivery_status"]);
    }

    [Fact]
    public async Task LocationIsSavedAndPostedInDriverModeWithALoadAndCredentials()
    {
        await using var s = await Session.Start();
        s.Downloaded();
        // A GPS fix plus one location period saves a single point on the portal, named after the
        // load's registration.
        s.Run("gps 52.41 -1.51\nwait 1200");
        var point = Assert.Single(s.Store.Points());
        Assert.Equal(("52.41", "-1.51", "AB12CDE"), ((string?)point!["latitude"], (string?)point["longitude"], (string?)point["load"]!["name"]));
        // The same point is also kept on the local load.
        Assert.Single(App.GetService<IDatabaseService>().GetLatestLoad().Locations);
    }

    [Theory]
    [InlineData("melnonia mode")]
    [InlineData("no load")]
    [InlineData("no credentials")]
    public async Task LocationSendsNothingOtherwise(string why)
    {
        await using var s = await Session.Start();
        s.Downloaded();
        // Each case removes one condition: Melnonia mode is set in settings directly, the load is
        // finished by missing both drops, or the credentials are dropped by answering Yes after
        // tapping the haulage company.
        if (why == "melnonia mode") App.GetService<ISettingsService>().MelnoniaMode = true;
        if (why == "no load") s.Run("item 1\ntap Missed\ntype edNotes x\ntap Delivery Missed\nback\nitem 2\ntap Missed\ntype edNotes x\ntap Collection Missed\nback\nanswer Ok");
        if (why == "no credentials") s.Run("back\ntap lHaulageCompany\nanswer Yes");
        s.Run("gps 52.41 -1.51\nwait 1200");
        Assert.Empty(s.Store.Points());
    }
}
