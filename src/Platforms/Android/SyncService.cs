/*
 * Runs as an Android foreground data-sync service that, every 5 minutes, uploads the most recent
 * load, its photos, and each of its deliveries with their photos. Its lifecycle mirrors
 * LocationService. OnCreate registers the shared channel, and OnStartCommand goes foreground and
 * starts a main-looper callback that runs RunSync on the thread pool and then reschedules itself.
 * OnDestroy removes that callback. A run does work only when a load exists and credentials are
 * stored.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Haulier.Services.Interface;
using System.Dynamic;
using System.Text.Json;


namespace Haulier.Platforms.Android;

[Service(ForegroundServiceType = global::Android.Content.PM.ForegroundService.DataSync)]
public class SyncService : Service
{
    private static readonly string TAG = "SyncService";
    private static readonly string CHANNELID = "sync_service_channel";
    private static readonly int NOTIFICATIONID = 1001;

    readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    readonly IAPIService _api = App.GetService<IAPIService>();
    readonly IRefreshTokenService _refreshToken = App.GetService<IRefreshTokenService>();
    readonly ISettingsService _settings = App.GetService<ISettingsService>();

    private Handler? handler;
    private Action? runnable;
    /// <summary>
    /// This is the number of minutes between runs: 5 × 60 × 1000 = 300,000 ms.
    /// </summary>
    private const int interval = 5;

    public override void OnCreate()
    {
        base.OnCreate();
        Log.Info(TAG, "Service is initializing.");

        NotificationHelper.CreateNotificationChannel(this, CHANNELID, "Sync Service");
    }

    public override StartCommandResult OnStartCommand(Intent? intent, [GeneratedEnum] StartCommandFlags flags, int startId)
    {
        Log.Debug(TAG, "Service Started");

        try
        {
            var notification = NotificationHelper.CreateNotification(this, CHANNELID, "Syncing", "Data will continue to be synced in the background");

            StartForeground(NOTIFICATIONID, notification);

            handler = new Handler(Looper.MainLooper!);

            // The callback reschedules itself after the run completes or throws, so one failed
            // upload does not stop later runs.
            runnable = async () =>
            {
                Log.Debug(TAG, "Sync task is running...");

                try
                {
                    await Task.Run(() =>
                    {
                        return RunSync();
                    });
                }
                catch (Exception ex)
                {
                    Log.Info(TAG, "Error: " + ex.Message);
                }

                // Schedule the next run
                handler?.PostDelayed(runnable!, interval * 60 * 1000);
            };

            handler.Post(runnable);

        }
        catch (Exception ex)
        {
            Log.Info(TAG, "Error: " + ex.Message);
        }

        return StartCommandResult.Sticky;
    }



    async Task RunSync()
    {
        Log.Info(TAG, "Running Sync");

        // The load and the credentials are both fetched before either one is checked.
        Database.Models.Load? load = _database.GetLatestLoad();
        (bool areCredentialsValid, _, _) = await _refreshToken.HasCredentials();

        if ((load == null) || !areCredentialsValid)
            return;

        // The load itself is sent only while it is not marked synced. The photos and deliveries
        // below are sent on every run regardless of that flag.
        if (!load.Synced)
        {
            load.AppInformation = _settings.AppInformation;
            // The converter receives the names of five properties: driver, mobile, registration,
            // app version and app information. Using nameof keeps this list in step if any of
            // those properties is renamed.
            if (await _api.Put(load, new JsonSerializerOptions()
            {
                Converters = { new Database.Converters.SelectivePropertyJConvert<Database.Models.Load>([nameof(load.Driver), nameof(load.Mobile), nameof(load.Registration), nameof(load.AppVersion), nameof(load.AppInformation)])}
            }))
            {
                // Both checked flags are set and saved only when Put returns true. A false result
                // leaves the stored load unchanged.
                load.MelnoniaDetailsChecked = true;
                load.DriverDetailsChecked = true;
                _database.Save(load);
            }
        }
        await _api.PutLoadPhotos(load);

        // All deliveries are put first and their photos are sent in a second pass, so every
        // delivery is put before any delivery photo is. Each call is awaited in turn. An exception
        // ends the rest of the run and is logged by the callback.
        foreach (Database.Models.Delivery delivery in load.Deliveries)
        {
            await _api.PutDelivery(delivery, null);
        }

        foreach (Database.Models.Delivery delivery in load.Deliveries)
        {
            await _api.PutDeliveryPhotos(delivery);
        }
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
