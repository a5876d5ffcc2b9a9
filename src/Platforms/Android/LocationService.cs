/*
 * Runs as an Android foreground location service that, every 20 minutes, records the device
 * position against the most recent load and sends that load's locations to the API. OnCreate
 * registers the notification channel. OnStartCommand promotes the service to the foreground and
 * starts a self-rescheduling callback on the main looper, and OnDestroy removes that callback.
 * Each run moves RunLocation onto the thread pool, so database, token and location work stays off
 * the UI thread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Haulier.Database.Models;
using Haulier.Services.Interface;

namespace Haulier.Platforms.Android;

[Service(ForegroundServiceType = global::Android.Content.PM.ForegroundService.Location)]
public class LocationService : Service
{
    private static readonly string TAG = "LocationService";
    /// <summary>
    /// This is the same channel ID that SyncService uses, so both services' notifications share one
    /// channel. The notification IDs differ, so both notifications can show at once.
    /// </summary>
    private static readonly string CHANNELID = "sync_service_channel";
    private static readonly int NOTIFICATIONID = 1002;

    readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    readonly IAPIService _api = App.GetService<IAPIService>();
    readonly IRefreshTokenService _refreshToken = App.GetService<IRefreshTokenService>();
    readonly ILocationService _location = App.GetService<ILocationService>();
    readonly ISettingsService _settings = App.GetService<ISettingsService>();

    private Handler? handler;
    private Action? runnable;
    /// <summary>
    /// This is the number of minutes between runs. The delay works out to 20 × 60 × 1000 =
    /// 1,200,000 ms.
    /// </summary>
    private const int interval = 20;

    public override void OnCreate()
    {
        base.OnCreate();
        Log.Info(TAG, "Service is initializing.");

        NotificationHelper.CreateNotificationChannel(this, CHANNELID, "Location Service");
    }

    public override StartCommandResult OnStartCommand(Intent? intent, [GeneratedEnum] StartCommandFlags flags, int startId)
    {
        Log.Debug(TAG, "Service Started");

        try
        {
            var notification = NotificationHelper.CreateNotification(this, CHANNELID, "Location Tracking", "Your location is being tracked");

            StartForeground(NOTIFICATIONID, notification);

            handler = new Handler(Looper.MainLooper!);

            // The next run is posted only after the current one finishes or its exception is
            // logged. The 20-minute gap is therefore measured from the end of the previous run,
            // not from its start.
            runnable = async () =>
            {
                Log.Debug(TAG, "Location task is running...");

                try
                {
                    await Task.Run(() =>
                    {
                        return RunLocation();
                    });
                }
                catch (Exception ex)
                {
                    Log.Info(TAG, "Error: " + ex.Message);
                }

                // Schedule the next run
                handler?.PostDelayed(runnable!, interval * 60 * 1000);
            };

            // The first run happens right away rather than after one interval.
            handler.Post(runnable);

        }
        catch (Exception ex)
        {
            Log.Info(TAG, "Error: " + ex.Message);
        }

        // Sticky asks Android to recreate the service if the system kills it.
        return StartCommandResult.Sticky;
    }



    async Task RunLocation()
    {
        Log.Info(TAG, "Running Location");

        Load? load = _database.GetLatestLoad();

        // Nothing is tracked when there is no load or when Melnonia mode is on.
        if ((load == null) || _settings.MelnoniaMode)
            return;

        (bool areCredentialsValid, _, _) = await _refreshToken.HasCredentials();
        if (!areCredentialsValid)
            return;

        (bool success, GPSLocation location) = await _location.GetCurrentLocation();
        if (success)
        {
            load.Locations.Add(location);
            _database.Save(location);
            _database.Update(load);
        }
        // The load is posted even when no new position was obtained on this run.
        _api.PostLoadLocations(load);
    }

    public override IBinder? OnBind(Intent? intent) => null;

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (handler != null && runnable != null)
        {
            handler.RemoveCallbacks(runnable);
        }

        Log.Debug(TAG, "Service Stopped");
    }
}
