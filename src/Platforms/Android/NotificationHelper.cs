/*
 * Creates the low-importance notification channel and the persistent notification that the
 * foreground services show while they run.
 */
using Android.App;
using Android.Content;

namespace Haulier.Platforms.Android;

internal class NotificationHelper
{
    public static void CreateNotificationChannel(Context context, string channelId, string channelName)
    {
        // Notification channels exist only from API level 26. On older versions this step is
        // skipped, and the channel ID given to the builder has no effect.
        if (OperatingSystem.IsAndroidVersionAtLeast(26))
        {
            NotificationChannel channel = new NotificationChannel(channelId, channelName, NotificationImportance.Low)
            {
                Description = $"Notifications for {channelName} service"
            };

            NotificationManager? notificationManager = (NotificationManager?)context.GetSystemService(Context.NotificationService);
            notificationManager?.CreateNotificationChannel(channel);
        }
    }

    public static Notification CreateNotification(Context context, string channelId, string title, string text)
    {
        Intent notificationIntent = new Intent(context, typeof(MainActivity));
        // Tapping the notification opens MainActivity, and ClearTop clears any activities above an
        // existing instance instead of stacking another one.
        notificationIntent.AddFlags(ActivityFlags.ClearTop);

        // Android 12 and later require an explicit mutability flag on pending intents, and this
        // one is immutable.
        PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, notificationIntent, PendingIntentFlags.Immutable);

        return new AndroidX.Core.App.NotificationCompat.Builder(context, channelId)
            .SetContentTitle(title)
            .SetContentText(text)
            .SetSmallIcon(2131165417)
            .SetContentIntent(pendingIntent)
            .SetOngoing(true)
            .Build();
    }
}
