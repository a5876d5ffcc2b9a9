/*
 * Turns a delivery type into the completion button's label: a collection reads "Collected", and
 * any other value, null included, reads "Delivered". Converting back is not supported.
 */
using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class DeliveryButtonTextConverter : IValueConverter
{
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        return value is DeliveryTypeOptions.Collection ? "Collected" : "Delivered";
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
