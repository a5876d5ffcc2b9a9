// Stand-in for the device side of MAUI Essentials: preferences, secure storage, files, network, permissions,
// location, camera and gallery, email, device and display information, all answered by the stand-in phone.
using System.Text.Json;
using StandIn;

namespace Microsoft.Maui.Storage
{
    public interface IPreferences
    {
        bool ContainsKey(string key, string? sharedName = null);
        void Remove(string key, string? sharedName = null);
        T Get<T>(string key, T defaultValue, string? sharedName = null);
        void Set<T>(string key, T value, string? sharedName = null);
    }

    /// <summary>Preferences kept as one JSON file in the app's data folder.</summary>
    public static class Preferences
    {
        public static IPreferences Default { get; } = new Store();
        static readonly object Gate = new();

        public static T Get<T>(string key, T defaultValue) => Default.Get(key, defaultValue);
        public static void Set<T>(string key, T value) => Default.Set(key, value);

        static string FilePath => Path.Combine(Device.DataDir, "preferences.json");

        static Dictionary<string, JsonElement> Read()
            => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))! : new();

        static void Write(Dictionary<string, JsonElement> values) => File.WriteAllText(FilePath, JsonSerializer.Serialize(values));

        /// <summary>
        /// Every member of this store ignores sharedName, so all keys land in one file, whereas
        /// MAUI keeps a separate container for each shared name.
        /// </summary>
        sealed class Store : IPreferences
        {
            public bool ContainsKey(string key, string? sharedName = null) { lock (Gate) return Read().ContainsKey(key); }

            public void Remove(string key, string? sharedName = null)
            {
                lock (Gate) { var values = Read(); if (values.Remove(key)) Write(values); }
            }

            public T Get<T>(string key, T defaultValue, string? sharedName = null)
            {
                lock (Gate)
                {
                    if (!Read().TryGetValue(key, out var v)) return defaultValue;
                    if (v.ValueKind == JsonValueKind.String && typeof(T) != typeof(string))
                        return (T)System.Convert.ChangeType(v.GetString()!, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                    return v.Deserialize<T>()!;
                }
            }

            public void Set<T>(string key, T value, string? sharedName = null)
            {
                lock (Gate) { var values = Read(); values[key] = JsonSerializer.SerializeToElement(value); Write(values); }
            }
        }
    }

    /// <summary>Secure storage: a file of its own in the app's data folder.</summary>
    public static class SecureStorage
    {
        static string FilePath => Path.Combine(Device.DataDir, "securestorage.json");
        static readonly object Gate = new();

        static Dictionary<string, string> Read()
            => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))! : new();

        public static Task<string?> GetAsync(string key) { lock (Gate) return Task.FromResult(Read().GetValueOrDefault(key)); }

        public static Task SetAsync(string key, string value)
        {
            // Values go to disk as plain JSON text, whereas MAUI encrypts secure storage with the
            // platform's keystore.
            lock (Gate) { var values = Read(); values[key] = value; File.WriteAllText(FilePath, JsonSerializer.Serialize(values)); }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Read();
                var removed = values.Remove(key);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return removed;
            }
        }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Device.DataDir;
    }

    public class FileResult(string fullPath)
    {
        public string FullPath { get; } = fullPath;
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}

namespace Microsoft.Maui.Media
{
    public interface IMediaPicker
    {
        Task<Microsoft.Maui.Storage.FileResult?> CapturePhotoAsync();
        Task<Microsoft.Maui.Storage.FileResult?> PickPhotoAsync();
    }

    /// <summary>Camera and gallery: the file the user chose on the phone (`photo FILE`); none is a cancel.</summary>
    public static class MediaPicker
    {
        public static IMediaPicker Default { get; } = new Picker();

        sealed class Picker : IMediaPicker
        {
            /// <summary>
            /// No camera opens: capturing returns the same chosen file as picking, and each chosen
            /// file answers only one call, since picking clears Device.NextPhoto.
            /// </summary>
            public Task<Microsoft.Maui.Storage.FileResult?> CapturePhotoAsync() => PickPhotoAsync();

            public Task<Microsoft.Maui.Storage.FileResult?> PickPhotoAsync()
            {
                var file = Device.NextPhoto;
                Device.NextPhoto = null;
                return Task.FromResult(file == null ? null : new Microsoft.Maui.Storage.FileResult(Path.GetFullPath(file)));
            }
        }
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public interface IConnectivity { NetworkAccess NetworkAccess { get; } }

    public static class Connectivity
    {
        public static IConnectivity Current { get; } = new Phone();
        sealed class Phone : IConnectivity { public NetworkAccess NetworkAccess => Device.Network ? NetworkAccess.Internet : NetworkAccess.None; }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

    public class FeatureNotSupportedException(string? message = null) : NotSupportedException(message);
    public class PermissionException(string message) : UnauthorizedAccessException(message);

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class LocationAlways : BasePermission { }

        /// <summary>
        /// Whatever permission T names, the answer comes from the location flag alone.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new()
            => Task.FromResult(Device.LocationGranted ? PermissionStatus.Granted : PermissionStatus.Denied);

        /// <summary>
        /// No dialog is shown and the status never changes, unlike MAUI, where a request can prompt
        /// the user; this only repeats the check.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => CheckStatusAsync<T>();

        public static bool ShouldShowRationale<T>() where T : BasePermission, new() => !Device.LocationGranted;
    }

    public interface IAppInfo { string VersionString { get; } }

    public static class AppInfo
    {
        public static IAppInfo Current { get; } = new Info();
        /// <summary>
        /// A fixed version string, where MAUI reads the app's own package version.
        /// </summary>
        sealed class Info : IAppInfo { public string VersionString => "1.0.0"; }
    }
}

namespace Microsoft.Maui.ApplicationModel.Communication
{
    public class EmailAttachment(string fullPath)
    {
        public string FullPath { get; } = fullPath;
    }

    public class EmailMessage
    {
        public string? Subject { get; set; }
        public string? Body { get; set; }
        public List<string>? To { get; set; }
        public List<EmailAttachment>? Attachments { get; set; }
    }

    public interface IEmail { Task ComposeAsync(EmailMessage message); }

    /// <summary>Composed emails go to the phone's outbox, which its screen shows.</summary>
    public static class Email
    {
        public static IEmail Default { get; } = new Outbox();

        sealed class Outbox : IEmail
        {
            /// <summary>
            /// Nothing is opened or sent and the body is dropped; MAUI instead opens the platform's
            /// mail composer with the message.
            /// </summary>
            public Task ComposeAsync(EmailMessage message)
            {
                var files = string.Join(", ", message.Attachments?.Select(a => Path.GetFileName(a.FullPath)) ?? []);
                Device.Show($"email to {string.Join(", ", message.To ?? [])}: {message.Subject} [{files}]");
                return Task.CompletedTask;
            }
        }
    }
}

namespace Microsoft.Maui.Devices
{
    public enum DeviceType { Unknown, Physical, Virtual }
    public enum DisplayOrientation { Unknown, Portrait, Landscape }

    public readonly record struct DevicePlatform(string Name) { public override string ToString() => Name; }
    public readonly record struct DeviceIdiom(string Name) { public override string ToString() => Name; }

    public interface IDeviceInfo
    {
        string Model { get; }
        string Manufacturer { get; }
        string Name { get; }
        string VersionString { get; }
        DeviceIdiom Idiom { get; }
        DevicePlatform Platform { get; }
        DeviceType DeviceType { get; }
    }

    /// <summary>The stand-in phone's own description.</summary>
    public static class DeviceInfo
    {
        public static IDeviceInfo Current { get; } = new Info();

        sealed class Info : IDeviceInfo
        {
            public string Model => "Stand-in phone";
            public string Manufacturer => "Haulier stubs";
            public string Name => Environment.MachineName;
            public string VersionString => "14";
            public DeviceIdiom Idiom => new("Phone");
            public DevicePlatform Platform => new("Android");
            public DeviceType DeviceType => DeviceType.Virtual;
        }
    }

    public readonly record struct DisplayInfo(double Width, double Height, double Density, DisplayOrientation Orientation);

    public class DisplayInfoChangedEventArgs : EventArgs { }

    public interface IDeviceDisplay { DisplayInfo MainDisplayInfo { get; } }

    public static class DeviceDisplay
    {
        public static IDeviceDisplay Current { get; } = new Display();
        /// <summary>
        /// No code in this stub raises this event, even when Device.Landscape changes, while MAUI
        /// raises it when the display turns.
        /// </summary>
        public static event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged;

        sealed class Display : IDeviceDisplay
        {
            public DisplayInfo MainDisplayInfo => Device.Landscape
                ? new(2400, 1080, 2.625, DisplayOrientation.Landscape)
                : new(1080, 2400, 2.625, DisplayOrientation.Portrait);
        }
    }
}

namespace Microsoft.Maui.Devices.Sensors
{
    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
    {
        public GeolocationAccuracy DesiredAccuracy { get; } = accuracy;
        public TimeSpan Timeout { get; } = timeout;
    }

    public class Location(double latitude, double longitude)
    {
        public double Latitude { get; } = latitude;
        public double Longitude { get; } = longitude;
    }

    public interface IGeolocation
    {
        Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken);
    }

    /// <summary>The phone's fix, set with `gps LAT LON`; none until set.</summary>
    public static class Geolocation
    {
        public static IGeolocation Default { get; } = new Gps();

        sealed class Gps : IGeolocation
        {
            /// <summary>
            /// Accuracy, timeout and the token are ignored and LocationGranted is not checked, so a
            /// set fix is returned even without permission, where MAUI throws PermissionException.
            /// </summary>
            public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
                => Task.FromResult(Device.Gps is { } fix ? new Location(fix.Lat, fix.Lon) : null);
        }
    }
}
