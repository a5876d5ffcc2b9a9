/*
 * Exposes app settings as properties backed by MAUI Preferences. Every get reads the stored value
 * and falls back to the given default, and every set writes the new value at once. AppInformation
 * builds a fresh list of device details each time it is read, and SyncService attaches that list
 * to a load before uploading it.
 */
using Haulier.Services.Interface;

namespace Haulier.Services;

public sealed class SettingsService : Interface.ISettingsService
{
    public bool MelnoniaMode
    {
        get => Preferences.Get("MelnoniaMode", false);
        set => Preferences.Set("MelnoniaMode", value);
    }

    public string WorkingURL
    {
        get => Preferences.Get("WorkingURL", "https://portal.example/");
        set => Preferences.Set("WorkingURL", value);
    }

    public string HaulageCompany
    {
        get => Preferences.Get("HaulageCompany", string.Empty);
        set => Preferences.Set("HaulageCompany", value);
    }

    public string VersionNumber
    {
        get => Preferences.Get("VersionNumber", string.Empty);
        set => Preferences.Set("VersionNumber", value);
    }

    public bool DevMode
    {
        get => Preferences.Get("DevMode", false);
        set => Preferences.Set("DevMode", value);
    }

    public bool LocationAgreement
    {
        get => Preferences.Get("LocationAgreement", false);
        set => Preferences.Set("LocationAgreement", value);
    }

    public List<object> AppInformation
    {
        get
        {
            // The mode and version number are read through the service resolved from App, not
            // through this instance.
            Interface.ISettingsService settings = App.GetService<Interface.ISettingsService>();

            // The prefix marks each key by role, for example "driver_model" normally and
            // "melnonia_model" in Melnonia mode.
            string type = settings.MelnoniaMode ? "melnonia" : "driver";

            // The entries are anonymous key/value objects, so they serialize as key and value
            // pairs. An unknown device type reports "no" for virtual, the same as a physical
            // device.
            return
            [
                new { key = $"{type}_model", value = DeviceInfo.Current.Model },
                new { key = $"{type}_manufacturer", value = DeviceInfo.Current.Manufacturer },
                new { key = $"{type}_name", value = DeviceInfo.Current.Name },
                new { key = $"{type}_os_version", value = DeviceInfo.Current.VersionString },
                new { key = $"{type}_idiom", value = DeviceInfo.Current.Idiom.ToString() },  
                new { key = $"{type}_platform", value = DeviceInfo.Current.Platform.ToString() },    
                new { key = $"{type}_virtual", value = DeviceInfo.Current.DeviceType switch    
                {
                    DeviceType.Physical => "no",
                    DeviceType.Virtual => "yes",
                    _ => "no"   
                }},
                new { key = $"{type}_app_version", value = settings.VersionNumber }
            ];
        }
    }





}
