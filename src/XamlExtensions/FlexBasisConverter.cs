/*
 * Turns a bound number into a relative FlexBasis for XAML, dividing by 100 so 56 becomes 0.56;
 * ConvertBack always throws.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace Haulier.XamlExtensions;

/// <summary>
/// Turns a percentage (56) into a relative FlexBasis.
/// </summary>
public class FlexBasisConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => new FlexBasis(System.Convert.ToSingle(value, CultureInfo.InvariantCulture) / 100, true);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
