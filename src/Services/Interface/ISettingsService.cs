/*
 * Contract for app-wide settings as read/write properties, plus a read-only list of app
 * information objects.
 */
namespace Haulier.Services.Interface
{
	public interface ISettingsService
	{
		bool MelnoniaMode { get; set; }
		String WorkingURL { get; set; }
		string HaulageCompany { get; set; }
		String VersionNumber { get; set; }
		Boolean DevMode { get; set; }
		Boolean LocationAgreement { get; set; }
		List<Object> AppInformation { get; }
	}
}
