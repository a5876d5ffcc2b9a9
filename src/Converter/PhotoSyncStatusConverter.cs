using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class PhotoSyncStatusConverter : IValueConverter
{
    /// <summary>
    /// Null when there are no photos, else whether all are attached on the portal. Takes the delivery or its photos.
    /// </summary>
    public static bool? PhotosSynced(object? value)
    {
        // Any other value, null included, counts as no photos. ToList walks the sequence once for
        // both the count and the check.
        var photos = (value is Delivery d ? d.Photos : value as IEnumerable<Photo>)?.ToList() ?? [];
        // One Uploaded photo among three Associated ones makes this false.
        return photos.Count == 0 ? null : photos.All(p => p.Status == ImageStatus.Associated);
    }

    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        return PhotosSynced(value) switch
        {
            null => "No Photos",
            true => "Photos Synced",
            false => "Photos Not Synced"
        };
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
