/*
 * Contract for reading the current GPS location with a flag, and for checking location permission.
 */
using Haulier.Database.Models;

namespace Haulier.Services.Interface
{
	public interface ILocationService
	{
		Task <(bool, GPSLocation)> GetCurrentLocation();

		public Task<Boolean> CheckAndRequestLocationPermission(INavigation navigation);
	}
}
