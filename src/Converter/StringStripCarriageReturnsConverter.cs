/*
 * Flattens multi-line text onto a single comma-separated line for display.
 */
using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class StringStripCarriageReturnsConverter : IValueConverter
{
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // Splits on any line-ending style, trims each line and drops blank ones, so "A\r\n\r\n B "
        // becomes "A, B". A non-string value gives an empty string.
        var lines = (value as string ?? string.Empty).Split(["\r\n", "\r", "\n"], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return string.Join(", ", lines);
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
