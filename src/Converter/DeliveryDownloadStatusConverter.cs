/*
 * Builds the download status line from three bound values. The first value is passed through
 * ProcessTypeConverter, and the item kind and its number follow it.
 */
using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class DeliveryDownloadStatusConverter : IMultiValueConverter
{
    /// <summary>
    /// "Downloading Delivery 52": the process, then what is being fetched.
    /// </summary>
    public object Convert(object?[] values, Type? targetType, object? parameter, CultureInfo? culture)
    {
        var verb = new ProcessTypeConverter().Convert(values[0], targetType, parameter, culture);
        // Needs at least three values, or indexing throws. Trim removes the space left behind when
        // the last values are null or empty.
        return $"{verb} {values[1]} {values[2]}".Trim();
    }

    public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
