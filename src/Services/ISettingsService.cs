/*
 * Declares read-write app settings: two mode flags, a working URL, haulage company, version number
 * and a location-agreement flag.
 */
namespace Haulier.Services;

public interface ISettingsService
{
    bool MelnoniaMode { get; set; }
    string WorkingURL { get; set; }
    string HaulageCompany { get; set; }
    string VersionNumber { get; set; }
    bool DevMode { get; set; }
    bool LocationAgreement { get; set; }
}
