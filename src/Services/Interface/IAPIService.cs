/*
 * Contract for the remote API: generic get and put by node id, downloading a load, site contacts,
 * photo uploads, delivery updates and posting locations.
 */
using Haulier.Database.Models;
using System.Text.Json;
using Image = Haulier.Database.Models.Image;

namespace Haulier.Services.Interface
{
	public interface IAPIService
	{
		/// <summary>
		/// Returns a tuple of a flag, the fetched object and a string.
		/// </summary>
		Task<(bool, T, string)> Get<T>(int nid) where T : class;
		Task<(bool, T, string)> GetService<T>(int nid, string service) where T : class;
		Task<bool> Put<T>(T node, JsonSerializerOptions options = null) where T : Node;
		Task<Load?> DownloadLoad(int loadID);
		Task<List<SiteContact>?> GetContactsForSite(int siteNid);
		Task<bool> SetDeliveriesInProgress(Load load);
		Task<bool> SendPhoto<T>(T photo) where T : Image;
		Task<bool> PutDelivery(Delivery delivery, List<String>? fields = null);
		Task<bool> PutDeliveryPhotos(Delivery delivery);
		Task<bool> PutLoadPhotos(Load load);
		/// <summary>
		/// Returns void, so callers cannot await it or observe its outcome.
		/// </summary>
		void PostLoadLocations(Load load);
	}
}
