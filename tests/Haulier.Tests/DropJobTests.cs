using Haulier.Database.Models;
using Haulier.Services.Interface;

namespace Haulier.Tests;

/// <summary>Working a downloaded load from the phone: each job once, checked on the screen and on the portal.</summary>
public class DropJobTests
{
    /// <summary>
    /// One photo: the file to pick is queued, the camera icon tapped and Take photo chosen from the
    /// sheet.
    /// </summary>
    const string Photo = "photo Photo.png\ntap camera.png\nanswer Take photo";

    /// <summary>
    /// Writes Photo.png beside the data directory and makes that the process's working directory,
    /// so the bare name in Photo resolves.
    /// </summary>
    static Session Picture(Session s)
    {
        File.WriteAllBytes(Path.Combine(s.Phone.DataDir, "..", "Photo.png"), [137, 80, 78, 71]);
        Directory.SetCurrentDirectory(Path.Combine(s.Phone.DataDir, ".."));
        return s;
    }

    [Fact]
    public async Task CheckDriverAsksForNameAndRegistrationThenSendsTheDetails()
    {
        await using var s = await Session.Start();
        s.LogIn();
        // Confirming with both fields empty shows one required error per field.
        var screen = s.Run("type eLoadID 1001\ntap Start new Delivery\ntap Confirm Details");
        Assert.Contains("error: Name is required", screen);
        Assert.Contains("error: Vehicle Registration is required", screen);

        // Once the fields are valid, confirming opens the drop list and sends driver,
        // registration, mobile and app version to load node 100.
        Assert.Contains("== DeliveryList", s.Run("type eDriver Bob\ntype eRegistration AB12CDE\ntype \"Your Mobile number\" 0770\ntap Confirm Details"));
        var load = s.Node("100");
        Assert.Equal(("Bob", "AB12CDE", "0770", "1.0.0"), ((string?)load["driver"], (string?)load["registration"], (string?)load["mobile"], (string?)load["haulier_version"]));
        // Outside Melnonia mode the app information carries driver_model, unlike the
        // melnonia_model checked later.
        Assert.Contains("driver_model", load["app_information"]!.ToJsonString());
    }

    [Fact]
    public async Task DeliveryDetailShowsTheDropAndItsContacts()
    {
        await using var s = await Session.Start();
        s.Downloaded();
        var screen = s.Run("item 1");
        // Item 1 is drop 1 of 2 at its site, and the contact row joins name, landline and mobile
        // with bars.
        Assert.Contains("== DeliveryDetail: Drop 1 of 2 : Unit 4 Mill Lane ==", screen);
        Assert.Contains("label: CV7 9HZ", screen);
        Assert.Contains("row 1: Sam Stores | 024 7600 0000 | 07700 900001", screen);
        Assert.Contains("== DeliveryMissed", s.Run("tap Missed"));
    }

    [Fact]
    public async Task DeliveredNeedsSignatureNameAndThreePhotosThenSendsEveryDropOfTheSite()
    {
        await using var s = Picture(await Session.Start());
        s.Downloaded();
        // The checks stop at the first thing missing, in this order: leaving warns about the
        // signature, then the signature, the recipient name and at least three photos are
        // required.
        Assert.Contains("alert: Warning: Leaving this page will lose the signature", s.Run("item 1\ntap Delivered\nback"));
        Assert.Contains("alert: Error: Please enter a signature", s.Run("answer Cancel\ntap Delivered"));
        Assert.Contains("alert: Error: Please enter a name", s.Run("answer OK\ndraw\ntap Delivered"));
        Assert.Contains("alert: Error: Please add at least three photos", s.Run("answer OK\ntype eRecipient Ann\ntap Delivered"));
        // Four photos are added and item 4 is deleted with Yes, which leaves exactly three rows.
        Assert.Contains("row 3:", s.Run($"answer OK\n{Photo}\n{Photo}\n{Photo}\n{Photo}\nitem 4\nanswer Yes"));
        Assert.DoesNotContain("row 4:", s.Screen);

        // A GPS fix is set before delivering, so one location is saved with the delivery, as
        // checked below.
        Assert.Contains("toast: Drop data synced", s.Run("gps 52.4 -1.4\ntap Delivered"));
        // The photos and signatures go up in the background after the page closes.
        SpinWait.SpinUntil(() => s.Node("101")["signature"] != null && s.Node("102")["signature"] != null, 20000);
        // Both drops at the site, 101 and 102, get the same status, recipient and a png signature.
        foreach (var nid in new[] { "101", "102" })
        {
            var node = s.Node(nid);
            Assert.Equal(("delivered", "Ann"), ((string?)node["delivery_status"], (string?)node["recipient"]));
            Assert.EndsWith(".png", (string?)node["signature"]!["filename"]);
        }
        // driver_photos holds a JSON array inside a string, and its three entries are the photos
        // left after the delete.
        Assert.Equal(3, System.Text.Json.JsonSerializer.Deserialize<string[]>((string)s.Node("101")["driver_photos"]!)!.Length);
        Assert.Single(App.GetService<IDatabaseService>().GetLatestLoad().Locations);
        // After the wait, the list row shows the drop synced with its photos.
        Assert.Contains("row 1: 1 | Synced | Photos Synced | Delivered", s.Run("back\nwait 15"));
    }

    [Fact]
    public async Task DeliveredWithProblemNeedsANoteThenSendsIt()
    {
        await using var s = Picture(await Session.Start());
        s.Downloaded();
        s.Run($"item 2\ntap Delivered with Problem\ndraw\ntype eRecipient Ann\n{Photo}\n{Photo}\n{Photo}");
        // Item 2 is a collection, so the button reads Collected with Problem. Without a note the
        // save is refused and the portal keeps awaiting_delivery.
        Assert.Contains("alert: Error: Please enter a note before saving", s.Run("tap Collected with Problem"));
        Assert.Equal("awaiting_delivery", (string?)s.Node("103")["delivery_status"]);
        Assert.Contains("== DeliveryDetail", s.Run("answer OK\ntype edNotes One pallet broken\ntap Collected with Problem"));
        var node = s.Node("103");
        Assert.Equal(("delivered_with_problem", "One pallet broken"), ((string?)node["delivery_status"], (string?)node["status_notes"]));
    }

    [Fact]
    public async Task MissedNeedsANoteAndSendsJustStatusAndNote()
    {
        await using var s = await Session.Start();
        s.Downloaded();
        // Missed needs a note too, and the error alert must be dismissed before retrying.
        Assert.Contains("alert: Error: Please enter a note", s.Run("item 1\ntap Missed\ntap Delivery Missed"));
        s.Run("answer OK\ntype edNotes Site closed\ntap Delivery Missed");
        foreach (var nid in new[] { "101", "102" })
        {
            var node = s.Node(nid);
            Assert.Equal(("failed", "Site closed"), ((string?)node["delivery_status"], (string?)node["status_notes"]));
            // A missed drop sends only status and note, so no recipient appears on either drop of
            // the site.
            Assert.Null(node["recipient"]);
        }
    }

    [Fact]
    public async Task UnsentDropsGoOnRefreshAndACompleteLoadIsCleared()
    {
        await using var s = await Session.Start();
        s.Downloaded();
        // Offline, the send fails with a toast, and after the wait the row still shows Not Synced.
        Assert.Contains("toast: Failed to sync drop will try again later", s.Run("network off\nitem 2\ntap Missed\ntype edNotes Gone\ntap Collection Missed"));
        Assert.Contains("row 2: 2 | Not Synced | No Photos | Missed", s.Run("back\nwait 15"));

        // Refresh with the network back sends the waiting drop and updates its row.
        Assert.Contains("row 2: 2 | Synced | No Photos | Missed", s.Run("network on\ntap Refresh"));
        Assert.Equal("failed", (string?)s.Node("103")["delivery_status"]);

        // Missing the last open drop completes the load: an alert appears, Ok returns to load
        // selection, and the local load is deleted.
        var screen = s.Run("item 1\ntap Missed\ntype edNotes Closed\ntap Delivery Missed\nback");
        Assert.Contains("alert: Load Complete: Thank you for using the Melnonia Haulier App", screen);
        Assert.Contains("== SelectLoad", s.Run("answer Ok"));
        Assert.Null(App.GetService<IDatabaseService>().GetLatestLoad());
    }

    [Fact]
    public async Task InMelnoniaModeTheLoadsPhotosAreTakenAndSavedAndTheAppInformationSent()
    {
        // The MelnoniaMode preference is set at start, which adds the PHOTO toolbar item and
        // changes the app information sent.
        await using var s = Picture(await Session.Start(("MelnoniaMode", "true")));
        s.LogIn();
        var screen = s.Run("type eLoadID 1001\ntap Start new Delivery");
        Assert.Contains("toolbar: PHOTO | Refresh", screen);
        Assert.Contains("melnonia_model", s.Node("100")["app_information"]!.ToJsonString());

        // Three photos are taken from the camera and the gallery and one is deleted, then Save
        // Images sends two ids in load node 100's photo field, and reopening PHOTO starts empty.
        Assert.Contains("row 3:", s.Run("tap PHOTO\nphoto Photo.png\ntap Take Photo\nphoto Photo.png\ntap Gallery Photo\nphoto Photo.png\ntap Gallery Photo"));
        Assert.DoesNotContain("row 3:", s.Run("item 3\nanswer Yes"));
        Assert.Contains("== DeliveryList", s.Run("tap Save Images"));
        Assert.DoesNotContain("row 3:", s.Run("tap PHOTO"));
        Assert.Equal(2, System.Text.Json.JsonSerializer.Deserialize<string[]>((string)s.Node("100")["photo"]!)!.Length);
    }

    [Fact]
    public async Task LogsAreViewedAndSentByEmail()
    {
        await using var s = await Session.Start();
        s.Downloaded();
        // Tapping the delivery date label opens the logs sheet with its four buttons.
        Assert.Contains("alert: Logs [Cancel] [Close] [View Logs] [Send Logs]", s.Run("tap lDeliveryDate"));
        // Viewing the logs shows the recorded https results from the download.
        Assert.Contains("[Info] Https result:", s.Run("answer View Logs"));
        // Send Logs composes an email with the log file attached, which the phone prints as a
        // line.
        Assert.Contains("email to logs@haulage.example: Log for $1001 [haulier.log]", s.Run("back\ntap lDeliveryDate\nanswer Send Logs"));
    }
}
