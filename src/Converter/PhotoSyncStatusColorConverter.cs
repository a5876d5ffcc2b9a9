/*
 * Colours the photo sync state through PhotoSyncStatusConverter.PhotosSynced, so that colour and
 * text come from one test. No photos gives black, all Associated gives green, and anything else
 * gives red.
 */
using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class PhotoSyncStatusColorConverter : IValueConverter
{
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        return PhotoSyncStatusConverter.PhotosSynced(value) switch
        {
            null => Colors.Black,
            true => Colors.Green,
            false => Colors.Red
        };
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
