/*
 * Labels the missed button by delivery type: "Collection Missed" for a collection, "Delivery
 * Missed" for any other value including null. Converting back is not supported.
 */
using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class MissedButtonTextConverter : IValueConverter
{
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        return value is DeliveryTypeOptions.Collection ? "Collection Missed" : "Delivery Missed";
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
