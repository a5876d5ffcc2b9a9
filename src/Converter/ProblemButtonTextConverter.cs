/*
 * Labels the problem button by delivery type: "Collected with Problem" for a collection and
 * "Delivered with Problem" otherwise, null included. Converting back is not supported.
 */
using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class ProblemButtonTextConverter : IValueConverter
{
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        return value is DeliveryTypeOptions.Collection ? "Collected with Problem" : "Delivered with Problem";
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
