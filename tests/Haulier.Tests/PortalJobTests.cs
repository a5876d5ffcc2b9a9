/*
 * Drives a scripted phone through login, load download, resume, transfer, mode and URL switching
 * and the location prompt against a portal started on loopback for each test, and checks the text
 * of each resulting screen. Commands within one test run in order, and the phone keeps its state
 * between Run calls, so an alert left open by one step is answered at the start of the next. Some
 * steps also check the portal's Store or the app's services. OrientationTests uses the same
 * Session to read the SelectLoad page's layout values in portrait and landscape.
 */
using Haulier.Services.Interface;

namespace Haulier.Tests;

/// <summary>Log in, download, resume, log out, switch mode and URL: each from the phone against the portal replacement.</summary>
public class PortalJobTests
{
    [Fact]
    public async Task LogInShowsTheConnectionAndPasswordAlertsThenSelectLoad()
    {
        await using var s = await Session.Start();
        // With the network off, the login fails before the credentials are checked, and the alert
        // stays open until the next Run answers it.
        Assert.Contains("alert: Connection Error", s.Run("network off\ntype eUsername driver\ntype ePassword nope\ntap Login"));
        // With the network back, the wrong password reaches the portal, whose seeded users accept
        // only driver with haulier.
        Assert.Contains("alert: Alert: Incorrect Username or Password", s.Run("answer OK\nnetwork on\ntap Login"));

        // Only the password is typed again; the username entry still holds driver from the first
        // step.
        var screen = s.Run("answer OK\ntype ePassword haulier\ntap Login");
        Assert.Contains("== SelectLoad ==", screen);
        Assert.Contains("toast: Connected as user: driver", screen);
        Assert.Contains("label lHaulageCompany: driver", screen);
    }

    [Fact]
    public async Task DownloadChecksTheIdShowsThePortalsErrorAndOpensTheLoad()
    {
        await using var s = await Session.Start();
        s.LogIn();
        Assert.Contains("error: Load ID is required", s.Run("tap Start new Delivery"));
        // The letter O in 10O1 makes the ID invalid in the app, and answering the alert leaves no
        // download popup open.
        Assert.Contains("alert: Error: Invalid Load ID", s.Run("type eLoadID 10O1\ntap Start new Delivery"));
        Assert.DoesNotContain("DownloadStatusPopup", s.Run("answer OK"));

        // 9999 is not among the seeded loads, so the download popup opens and then shows the
        // portal's not-found error.
        var screen = s.Run("type eLoadID 9999\ntap Start new Delivery");
        Assert.Contains("== DownloadStatusPopup ==", screen);
        Assert.Contains("label: Downloading Load 9999", screen);
        Assert.Contains("alert: Error: Load 9999 was not found", screen);

        Assert.Contains("== CheckDriver ==", s.Run("answer OK\ntype eLoadID 1001\ntap Start new Delivery"));
        screen = s.Run("type eDriver Bob\ntype eRegistration AB12CDE\ntap Confirm Details");
        Assert.Contains("== DeliveryList: Load: 1001 ==", screen);
        // Row 1 lists delivery IDs 5001 and 5002, both at site 900, and shows the site's two
        // address lines joined with a comma.
        Assert.Contains("row 1: 1 | Synced | No Photos | Awaiting Delivery | 5001, 5002 | Unit 4, Mill Lane | CV7 9HZ | Delivery", screen);
        Assert.Contains("row 2: 2 |", screen);
        // Downloading and confirming the details marks delivery node 101 as in progress in the
        // portal's store.
        Assert.Equal("1", (string?)s.Node("101")["in_progress"]);

        // After going back, the load ID entry still holds 1001, which is already downloaded, so a
        // warning appears instead of a new download.
        Assert.Contains("alert: Warning: This load has already been downloaded", s.Run("back\ntap Start new Delivery"));
    }

    [Fact]
    public async Task ASignatureDownloadedFromThePortalCountsAsSentAndIsNotSentAgain()
    {
        await using var s = await Session.Start();
        // The file and the delivered status with a signature are put in the store before the phone
        // downloads, so the app receives the signature from the portal.
        s.Store.AddFile(new System.Text.Json.Nodes.JsonObject { ["filename"] = "s.png", ["filepath"] = "signature/s.png", ["file"] = "" });
        foreach (var nid in new[] { "101", "102" })
            s.Store.Patch(nid, new() { ["delivery_status"] = "delivered", ["signature"] = 1 });
        Assert.Contains("row 1: 1 | Synced | No Photos | Delivered", s.Downloaded());
        // Lets the app's background work run before the store is checked.
        Assert.Contains("== DeliveryList", s.Run("wait 300"));
        // The store still holds only the one file, so the app did not upload the downloaded
        // signature again.
        Assert.Single(s.Store.Files());
    }

    [Fact]
    public async Task ATransferLoadOpensTransferLoad()
    {
        await using var s = await Session.Start();
        s.LogIn();
        // Load 2002 is seeded with transfer set and no deliveries.
        Assert.Contains("== CheckDriver ==", s.Run("type eLoadID 2002\ntap Start new Delivery"));
        Assert.Contains("== TransferLoad", s.Run("type eDriver Bob\ntype eRegistration AB12CDE\ntap Confirm Details"));
        Assert.Contains("== SelectLoad ==", s.Run("tap Tap here when load delivered\nanswer OK"));
    }

    [Fact]
    public async Task ResumeOpensTheSavedLoad()
    {
        await using var s = await Session.Start();
        // Downloaded ends on the delivery list, and back returns to SelectLoad, which now offers
        // 1001 for resuming.
        s.Downloaded();
        var screen = s.Run("back");
        Assert.Contains("label lResume: 1001", screen);
        Assert.Contains("== DeliveryList: Load: 1001 ==", s.Run("tap Resume Load"));
    }

    [Fact]
    public async Task DoubleTapsSwapModeAndUrlAndLogOut()
    {
        await using var s = await Session.Start();
        s.LogIn();

        // The new mode shows on the label and is also saved in ISettingsService.
        Assert.Contains("label lMode: Melnonia Mode", s.Run("tap melnonialogoicon.png\nanswer Yes"));
        Assert.True(App.GetService<ISettingsService>().MelnoniaMode);
        Assert.Contains("label lWorkingURL: https://staging.portal.example/", s.Run("tap lWorkingURL\nanswer Staging"));
        // Cancel keeps the URL chosen in the previous step.
        Assert.Contains("label lWorkingURL: https://staging.portal.example/", s.Run("tap lWorkingURL\nanswer Cancel"));
        // Going back from the company label's prompt stays logged in.
        Assert.Contains("== SelectLoad ==", s.Run("tap lHaulageCompany\nback"));

        Assert.Contains("== Login ==", s.Run("tap lHaulageCompany\nanswer Yes"));
        // After logging out, the refresh-token service reports no stored credentials.
        Assert.False((await App.GetService<IRefreshTokenService>().HasCredentials()).Item1);
        // The login page has its own URL choice.
        Assert.Contains("label lUrl: Staging", s.Run("tap lUrl\nanswer Staging"));
    }

    [Fact]
    public async Task WithLocationDeniedSelectLoadShowsTheRationale()
    {
        await using var s = await Session.Start();
        // With location denied, a successful login opens the rationale page instead of SelectLoad,
        // and that page offers no way to skip.
        var screen = s.Run("permission location denied\ntype eUsername driver\ntype ePassword haulier\ntap Login");
        Assert.Contains("== LocationRationale: Location ==", screen);
        Assert.DoesNotContain("button: Not now", screen);
        // Granting the permission and tapping Allow records the agreement and continues to
        // SelectLoad.
        s.Run("permission location granted\ntap Allow");
        Assert.True(App.GetService<ISettingsService>().LocationAgreement);
        Assert.Contains("== SelectLoad ==", s.Screen);
    }
}

public class OrientationTests
{
    [Theory]
    [InlineData(false, 0.56f, Microsoft.Maui.Layouts.FlexDirection.Column)]
    [InlineData(true, 0.30f, Microsoft.Maui.Layouts.FlexDirection.Row)]
    public async Task SelectLoadTakesItsLayoutFromTheOrientation(bool landscape, float basis, Microsoft.Maui.Layouts.FlexDirection direction)
    {
        await using var s = await Session.Start();
        // Landscape is set before logging in, when the SelectLoad page opens.
        StandIn.Device.Landscape = landscape;
        s.LogIn();
        var page = (Microsoft.Maui.Controls.ContentPage)StandIn.Device.Nav.Top!;
        // The second child of the page's root layout is the panel whose basis and direction depend
        // on the orientation.
        var panel = ((Microsoft.Maui.Controls.Layout)page.Content!).Children[1];
        Assert.Equal(new Microsoft.Maui.Layouts.FlexBasis(basis, true), panel.Values["FlexLayout.Basis"]);
        Assert.Equal(direction, panel.Values["Direction"]);
    }
}
