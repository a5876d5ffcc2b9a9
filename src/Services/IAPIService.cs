/*
 * Declares the remote operations the app relies on: fetching and storing nodes, downloading a
 * load, reading site contacts, and sending deliveries, photos and load locations. Most return
 * awaitable success flags.
 */
using Haulier.Database.Models;
using System.Text.Json;
using Image = Haulier.Database.Models.Image;

namespace Haulier.Services;

public interface IAPIService
{
    /// <summary>
    /// The factory supplies the T instance, and the tuple pairs a success flag and message with the
    /// data.
    /// </summary>
    Task<(bool success, T data, string message)> Get<T>(int nid, Func<T> factory) where T : Node;
    Task<(bool success, T data, string message)> GetService<T>(int nid, string service, Func<T> factory) where T : Node;
    Task<bool> Put<T>(T node, JsonSerializerOptions options = null) where T : Node;
    Task<Load> DownloadLoad(int loadID);
    Task<List<SiteContact>> GetContactsForSite(int siteNid);
    Task<bool> SetDeliveriesInProgress(Load load);
    Task<bool> SendPhoto<T>(T photo) where T : Image;
    Task<bool> PutDelivery(Delivery delivery);
    Task<bool> PutDeliveryPhotos(Delivery delivery);
    Task<bool> PutLoadPhotos(Load load);
    /// <summary>
    /// Unlike the other members, this returns void, so callers get no task to await and no result
    /// to check.
    /// </summary>
    void PostLoadLocations(Load load);
}
