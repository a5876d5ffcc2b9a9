/*
 * Talks to the portal over HTTP. Every request goes through Send, which checks connectivity,
 * builds a fresh client with a bearer token and returns success plus either the body or an error
 * message. Fetch adds JSON decoding for reads, and DownloadLoad chains the load info, load,
 * delivery and contact calls, then replaces any stored copy of the load. The upload methods send
 * each unsynced image as a file before patching the file ids onto its node. SyncingScope, the
 * image Status and the delivery Synced flag record progress, so a repeated call sends only what is
 * left.
 */
using Haulier.Database;
using Haulier.Database.Converters;
using Haulier.Database.Models;
using Haulier.Services.Interface;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Image = Haulier.Database.Models.Image;

namespace Haulier.Services;

/// <summary>
/// The company portal's API at the WorkingURL, each call carrying the bearer token.
/// A failed call is logged and answers false or null.
/// </summary>
public class APIService(Interface.ISettingsService settings, Interface.IRefreshTokenService refreshToken,
    Interface.IDownloadStatusService status, Interface.IDatabaseService database, Interface.IFileService files,
    ILoggerService logger) : Interface.IAPIService
{
    /// <summary>
    /// The driver's outcome of a drop, sent when the caller names no fields.
    /// </summary>
    private static readonly List<string> OutcomeFields =
        [nameof(Delivery.DeliveryStatus), nameof(Delivery.NoteMadeByDriver), nameof(Delivery.Recipient), nameof(Delivery.DateDelivered)];

    /// <summary>
    /// A new client for each call picks up the current WorkingURL and a fresh token, and each
    /// request waits at most 90 seconds.
    /// </summary>
    private async Task<HttpClient> Client()
    {
        var client = new HttpClient { BaseAddress = new Uri(settings.WorkingURL), Timeout = TimeSpan.FromSeconds(90) };
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await refreshToken.GetToken());
        return client;
    }

    private async Task<(bool, string)> Send(HttpMethod method, string path, string json)
    {
        // Without internet access no request is attempted, and the failure is logged like any
        // other.
        if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
        {
            logger.Error($"API {method} {path}: no internet connection");
            return (false, "No internet connection");
        }

        try
        {
            using var client = await Client();
            // Every method, GET included, carries the given string as its JSON body.
            using var response = await client.SendAsync(new HttpRequestMessage(method, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
            var body = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                return (true, body);
            }

            logger.Error($"API {method} {path}: {(int)response.StatusCode} {body}");
            // The error text prefers the body's message field, then the HTTP reason phrase, then
            // an empty string.
            return (false, Message(body) ?? response.ReasonPhrase ?? string.Empty);
        }
        catch (Exception e)
        {
            logger.Error($"API {method} {path}: {e.Message}");
            return (false, e.Message);
        }
    }

    private static string? Message(string body)
    {
        // A body that is not valid JSON gives null instead of throwing.
        try { return (string?)JsonNode.Parse(body)?["message"]; }
        catch (JsonException) { return null; }
    }

    private async Task<(bool, T, string)> Fetch<T>(string path) where T : class
    {
        var (ok, body) = await Send(HttpMethod.Get, path, string.Empty);
        if (!ok)
        {
            // On failure the value is null, so callers must check the flag before using it.
            return (false, null, body);
        }

        try
        {
            // Decoding uses default options, so the models' attributes and their converters decide
            // field names and formats.
            return (true, JsonSerializer.Deserialize<T>(body)!, string.Empty);
        }
        catch (Exception e)
        {
            logger.Error($"API GET {path}: {e.Message}");
            return (false, null, e.Message);
        }
    }

    /// <summary>
    /// Get reads a node by nid, while GetService reads a custom endpoint under api/ with the nid
    /// appended.
    /// </summary>
    public Task<(bool, T, string)> Get<T>(int nid) where T : class => Fetch<T>($"node/{nid}");

    public Task<(bool, T, string)> GetService<T>(int nid, string service) where T : class => Fetch<T>($"api/{service}/{nid}");

    public async Task<bool> Put<T>(T node, JsonSerializerOptions options = null) where T : Node
    {
        var (ok, _) = await Send(HttpMethod.Patch, $"node/{node.Nid}", JsonSerializer.Serialize(node, options));
        // Only a Load has its Synced flag set here, and only in memory.
        if (ok && node is Load load)
        {
            load.Synced = true;
        }
        return ok;
    }

    public async Task<Load?> DownloadLoad(int loadID)
    {
        // status is the download progress shared with the UI: what is being fetched, the delivery
        // count and the current delivery number.
        status.SetCurrent("Load", loadID);
        var (ok, info, message) = await GetService<LoadInfo>(loadID, "load_info");
        Load load = null;
        if (ok)
        {
            (ok, load, message) = await Get<Load>(info.LoadNid);
        }

        // info is null when load_info failed, so the count falls back to zero. The loop then runs
        // over nothing, because ok is false.
        status.DeliveryCount = info?.Deliveries?.Count ?? 0;
        foreach (var nid in ok ? info.Deliveries ?? [] : [])
        {
            status.CurrentDelivery++;
            status.SetCurrent("Delivery", nid);
            var (found, delivery, error) = await Get<Delivery>(nid);
            if (!found)
            {
                (ok, message) = (false, error);
                // The first delivery that cannot be fetched aborts the download, and its error
                // becomes the reported message.
                break;
            }

            // A failed contact fetch leaves the delivery with an empty list rather than failing
            // the load.
            delivery.SiteContacts = new(await GetContactsForSite(delivery.SiteNid) ?? []);
            load.Deliveries.Add(delivery);
        }

        if (!ok)
        {
            status.ErrorMessage = message;
            return null;
        }

        // Sites are numbered in sequence order; a site with several deliveries is a multi-drop.
        var sites = load.Deliveries.OrderBy(d => d.Sequence).GroupBy(d => d.SiteNid).ToList();
        // For example, sequences 1, 2 and 3 at sites A, B and A give both A drops SortedIndex 1,
        // MultiDrop true and both their ids in DeliveryIDsList. B's single drop gets 2.
        for (var i = 0; i < sites.Count; i++)
        {
            foreach (var delivery in sites[i])
            {
                delivery.SortedIndex = i + 1;
                delivery.MultiDrop = sites[i].Count() > 1;
                delivery.DeliveryIDsList = string.Join(", ", sites[i].Select(d => d.DeliveryID));
            }
        }

        // Every stored copy of the same load, matched by portal nid, is deleted with its files
        // before the new one is saved. A re-download therefore replaces the local data rather than
        // duplicating it.
        foreach (var earlier in database.Get<Load>(l => l.Nid == load.Nid))
        {
            database.DeleteLoadFromDatabase(earlier);
            files.DeleteLoadFiles(earlier);
        }

        database.Save(load);
        return load;
    }

    public async Task<List<SiteContact>?> GetContactsForSite(int siteNid)
    {
        var (ok, contacts, _) = await GetService<List<SiteContact>>(siteNid, "site_contacts");
        // Null marks a failed request, unlike an empty list for a site with no contacts.
        return ok ? contacts : null;
    }

    public async Task<bool> SetDeliveriesInProgress(Load load)
    {
        var ok = true;
        // Only drops still awaiting delivery are flagged. Every request is tried even after a
        // failure, and the result is false if any of them failed.
        foreach (var delivery in load.Deliveries.Where(d => d.DeliveryStatus == DeliveryStatusOptions.AwaitingDelivery))
        {
            ok &= (await Send(HttpMethod.Patch, $"node/{delivery.Nid}", """{"in_progress":"1"}""")).Item1;
        }
        return ok;
    }

    public async Task<bool> SendPhoto<T>(T photo) where T : Image
    {
        // Any status other than Unsynced counts as sent, so a retry resumes with the images that
        // are left.
        if (photo.Status != ImageStatus.Unsynced)
        {
            return true;
        }

        // The image is marked as syncing in the database until the upload ends, whether it
        // succeeds or throws.
        using (new SyncingScope(photo))
        {
            var data = Convert.ToBase64String(await File.ReadAllBytesAsync(photo.PhotoPath));
            var (ok, body) = await Send(HttpMethod.Post, "file",
                JsonSerializer.Serialize(new { filename = photo.FileName, filepath = photo.FilePath, file = data }));
            if (ok)
            {
                // The portal returns the new file id as a string in fid. The image is now Uploaded
                // but not yet attached to a node; Attach saves it once it is.
                photo.FileID = int.Parse((string)JsonNode.Parse(body)!["fid"]!);
                photo.Status = ImageStatus.Uploaded;
            }
            return ok;
        }
    }

    public async Task<bool> PutDelivery(Delivery delivery, List<string>? fields = null)
    {
        // A delivery already marked Synced is not sent again.
        if (delivery.Synced)
        {
            return true;
        }

        using (new SyncingScope<Delivery>(delivery))
        {
            // Only the named fields are written, by default the driver's outcome, each under its
            // own JSON name and with its own converter.
            var options = new JsonSerializerOptions { Converters = { new SelectivePropertyJConvert<Delivery>(fields ?? OutcomeFields) } };
            var (ok, _) = await Send(HttpMethod.Patch, $"node/{delivery.Nid}", JsonSerializer.Serialize(delivery, options));
            if (ok)
            {
                delivery.Synced = true;
                // The save must come before the scope ends, because Dispose reloads this row and
                // so keeps Synced true.
                database.Save(delivery);
            }
            return ok;
        }
    }

    /// <summary>
    /// Uploads the delivery's unsynced photos and signature, then attaches every uploaded one to the delivery.
    /// </summary>
    public async Task<bool> PutDeliveryPhotos(Delivery delivery)
    {
        // The stored copy is reloaded so its Syncing and Status values come from the database. The
        // object passed in is used when none is stored.
        delivery = database.Get<Delivery>(delivery.ID) ?? delivery;
        // Photos and signature go up together. OfType drops a missing signature, and images
        // already being synced are skipped.
        var images = delivery.Photos.Cast<Image>().Append(delivery.Signature).OfType<Image>().Where(i => !i.Syncing).ToList();
        return await Attach(images, delivery.Photos, $"node/{delivery.Nid}", "driver_photos",
            () => delivery.Signature is { } signature ? new() { ["signature"] = signature.FileID } : new());
    }

    public async Task<bool> PutLoadPhotos(Load load)
    {
        load = database.Get<Load>(load.ID) ?? load;
        // Load photos need no extra fields, and PhotosSynced records whether the whole pass
        // succeeded.
        var ok = await Attach(load.Photos.Where(p => !p.Syncing).ToList<Image>(), load.Photos, $"node/{load.Nid}", "photo", () => new());
        load.PhotosSynced = ok;
        database.Save(load);
        return ok;
    }

    /// <summary>
    /// Uploads the images in order and stops at the first failure. If any image was newly uploaded,
    /// it patches the node with the file ids of every photo that has one, so photos attached
    /// earlier stay listed.
    /// </summary>
    private async Task<bool> Attach(List<Image> images, IEnumerable<Photo> photos, string node, string photoField, Func<JsonObject> fieldsAfterUpload)
    {
        foreach (var image in images)
        {
            if (!await SendPhoto(image))
            {
                return false;
            }
        }

        var uploaded = images.Where(i => i.Status == ImageStatus.Uploaded).ToList();
        // With nothing new to attach the call succeeds without a request, so repeating a finished
        // sync costs nothing.
        if (uploaded.Count == 0)
        {
            return true;
        }

        var fields = fieldsAfterUpload();
        // For example, photos with FileIDs 0, 15 and 16 send [15, 16]. The signature is not among
        // the photos and goes only through its own field.
        fields[photoField] = new JsonArray(photos.Where(p => p.FileID > 0).Select(p => (JsonNode)p.FileID).ToArray());
        var (ok, _) = await Send(HttpMethod.Patch, node, fields.ToJsonString());
        if (ok)
        {
            foreach (var image in uploaded)
            {
                // Images become Associated, and are saved, only after the patch succeeds.
                // Associated is what PhotosSynced and IsSynced test.
                image.Status = ImageStatus.Associated;
                database.Save(image);
            }
        }
        return ok;
    }

    /// <summary>
    /// Each location is linked back to its load before the list is posted. The outcome reaches only
    /// the log, through Send.
    /// </summary>
    public async void PostLoadLocations(Load load)
    {
        foreach (var location in load.Locations)
        {
            location.Load = load;
        }

        await Send(HttpMethod.Post, "api/gps", JsonSerializer.Serialize(load.Locations));
    }
}
