/*
 * Names each delivery status for display. DeliveryEnRoute, for example, becomes "En Route".
 */
using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class DeliveryStatusTextConverter : IValueConverter
{
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        return value switch
        {
            DeliveryStatusOptions.DeliveryEnRoute => "En Route",
            DeliveryStatusOptions.Delivered => "Delivered",
            DeliveryStatusOptions.DeliveredWithProblem => "Delivered with Problem",
            DeliveryStatusOptions.DeliveryMissed => "Missed",
            DeliveryStatusOptions.Complete => "Complete",
            _ => "Awaiting Delivery"
        };
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
