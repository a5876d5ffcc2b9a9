/*
 * Picks a colour for a delivery status. Delivered and Complete share the app's "Delivered"
 * resource colour, a problem drop uses "Problem", and a missed drop is IndianRed.
 */
using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class DeliveryStatusColorConverter : IValueConverter
{
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        return value switch
        {
            DeliveryStatusOptions.Delivered or DeliveryStatusOptions.Complete => (Color)Application.Current!.Resources["Delivered"],
            DeliveryStatusOptions.DeliveredWithProblem => (Color)Application.Current!.Resources["Problem"],
            DeliveryStatusOptions.DeliveryMissed => Colors.IndianRed,
            _ => Colors.White
        };
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
