/*
 * Reads the device position through MAUI geolocation and converts it to a GPSLocation with string
 * coordinates and a UTC timestamp. A second method shows a rationale page modally when location
 * permission is denied or a rationale is advised, then reports whether permission is granted. Both
 * methods check the always-on location permission. The cancellation token source made in the
 * constructor is used only by the location request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Devices.Sensors;
using Haulier.Database.Models;
using Haulier.Services.Interface;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Haulier.Services
{
    public class LocationService : ILocationService
    {
        private readonly ILoggerService logger;
        readonly CancellationTokenSource _cancelTokenSource;
        public LocationService(ILoggerService logger)
        {
            this.logger = logger;
            _cancelTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Returns (false, null) when permission is Denied or the lookup yields null. Any other
        /// status, including Unknown, still attempts the lookup.
        /// </summary>
        public async Task<(bool, GPSLocation)> GetCurrentLocation()
        {
            var locationStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            logger.Info($"Location status {locationStatus}");
            if (locationStatus != PermissionStatus.Denied)
            {
                // Medium accuracy, giving up after ten seconds.
                GeolocationRequest request = new(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                Location location = await Geolocation.Default.GetLocationAsync(request, _cancelTokenSource.Token);
                if (location == null)
                {
                    logger.Error("Location returned null");
                    return (false, null);
                }
                logger.Info($"Current Location {location.Longitude} {location.Latitude}");
                // ToString uses the current culture, so coordinates may contain a decimal comma.
                return (true, new GPSLocation()
                {
                    Longitude = location.Longitude.ToString(),
                    Latitude = location.Latitude.ToString(),
                    Created = DateTime.UtcNow
                });

            }
            return (false, null);
        }
        public async Task<bool> CheckAndRequestLocationPermission(INavigation navigation)
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            if (status == PermissionStatus.Denied || Permissions.ShouldShowRationale<Permissions.LocationAlways>())
            {
                logger.Info("Displaying location rationale");
                await navigation.PushModalAsync(new Layouts.LocationRationale());
            }
            // Status is read afresh rather than reused, and this method never requests permission
            // itself.
            return (await Permissions.CheckStatusAsync<Permissions.LocationAlways>() == PermissionStatus.Granted);
        }
    }

}
