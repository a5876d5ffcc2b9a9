using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class DeliveryTypeConverter : IValueConverter
{
    /// <summary>
    /// Spells the delivery type out: TwoManDeliveryOnVan becomes "Two Man Delivery On Van".
    /// </summary>
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // A space goes only where a lower-case letter meets a capital, so a run of capitals stays
        // joined. Null gives an empty string.
        return System.Text.RegularExpressions.Regex.Replace(value?.ToString() ?? string.Empty, "(?<=[a-z])(?=[A-Z])", " ");
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
