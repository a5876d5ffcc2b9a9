/*
 * Gives the download progress as a fraction for a multi-binding: the current delivery number
 * divided by the delivery count.
 */
using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class DeliveryDownloadProgressConverter : IMultiValueConverter
{
    /// <summary>
    /// The current delivery over the delivery count.
    /// </summary>
    public object Convert(object?[] values, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // Needs exactly two ints. A count of zero, or values of any other shape, give 0, so that 3
        // of 12 gives 0.25.
        return values is [int current, int count] && count > 0 ? (double)current / count : 0d;
    }

    public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
