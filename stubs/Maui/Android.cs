// Stand-in for Mono.Android and AndroidX: services, intents, Handler/Looper on the phone's main thread and clock,
// notifications shown on the phone's screen, and the Log.
using StandIn;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef }
    [AttributeUsage(AttributeTargets.All)] public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Returns 0 here, whereas Android returns the number of bytes written.
        /// </summary>
        public static int Info(string tag, string msg) { Console.Error.WriteLine($"I/{tag}: {msg}"); return 0; }
        public static int Debug(string tag, string msg) { Console.Error.WriteLine($"D/{tag}: {msg}"); return 0; }
    }
}

namespace Android.OS
{
    public class Bundle { }
    public interface IBinder { }

    public sealed class Looper
    {
        public static Looper? MainLooper { get; } = new();
    }

    /// <summary>Posts to the phone's main thread; delays run on the phone's clock.</summary>
    public class Handler(Looper looper)
    {
        public bool Post(Action action) { Device.Loop.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Device.Schedule(TimeSpan.FromMilliseconds(delayMillis), action, action); return true; }
        public void RemoveCallbacks(Action action) => Device.Cancel(action);
    }
}

namespace Android.Content.PM
{
    [Flags] public enum ForegroundService { None = 0, DataSync = 1, Location = 8 }
}

namespace Android.Content
{
    [Flags] public enum ActivityFlags { ClearTop = 0x4000000 }

    public class Intent(Context context, Type type)
    {
        public Type Type { get; } = type;
        /// <summary>
        /// The flags are dropped here, whereas Android keeps them on the intent.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;
    }

    public class Context
    {
        public const string NotificationService = "notification";

        public object? GetSystemService(string name) => name == NotificationService ? new Android.App.NotificationManager() : null;

        /// <summary>Creates the service and starts it, as Android does for a foreground service.</summary>
        public ComponentName? StartForegroundService(Intent service)
        {
            // Each call builds a new service and runs OnCreate and OnStartCommand at once, with
            // start ID 1. Android starts the service later, and skips OnCreate when the service is
            // already running.
            var s = (Android.App.Service)Activator.CreateInstance(service.Type)!;
            s.OnCreate();
            s.OnStartCommand(service, Android.App.StartCommandFlags.None, 1);
            return new ComponentName();
        }
    }

    public class ComponentName { }
}

namespace Android.App
{
    using Android.Content;

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }
    [Flags] public enum StartCommandFlags { None = 0 }
    public enum NotificationImportance { Low = 2 }
    [Flags] public enum PendingIntentFlags { Immutable = 67108864 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { public Android.Content.PM.ForegroundService ForegroundServiceType { get; set; } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }
        public abstract StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId);
        public abstract Android.OS.IBinder? OnBind(Intent? intent);
        public virtual void OnDestroy() { }
        /// <summary>
        /// Only prints the notification's title and text. The ID is ignored and nothing is posted,
        /// as Android would post it.
        /// </summary>
        public void StartForeground(int id, Notification notification) => Device.Show($"notification: {notification.Title}: {notification.Text}");
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Android.OS.Bundle? savedInstanceState) { }
    }

    public class Notification
    {
        public string? Title { get; init; }
        public string? Text { get; init; }
    }

    public class NotificationChannel(string id, string name, NotificationImportance importance)
    {
        public string? Description { get; set; }
    }

    public class NotificationManager
    {
        public void CreateNotificationChannel(NotificationChannel channel) { }
    }

    public class PendingIntent
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new();
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public static class NotificationCompat
    {
        public class Builder(Android.Content.Context context, string channelId)
        {
            string? _title, _text;
            public Builder SetContentTitle(string title) { _title = title; return this; }
            public Builder SetContentText(string text) { _text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Notification Build() => new() { Title = _title, Text = _text };
        }
    }
}
