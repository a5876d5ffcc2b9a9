/*
 * Colours a drop's sync state green or red using SyncStatusConverter.IsSynced, so it matches the
 * text converter. It binds either to the delivery itself or, as a multi-binding, to its flags.
 */
using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class SyncStatusColorConverter : IValueConverter, IMultiValueConverter
{
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => SyncStatusConverter.IsSynced(value, null) ? Colors.Green : Colors.Red;

    /// <summary>
    /// The array must hold the Synced flag first and the Signature second.
    /// </summary>
    public object Convert(object?[] values, Type? targetType, object? parameter, CultureInfo? culture)
        => SyncStatusConverter.IsSynced(null, values) ? Colors.Green : Colors.Red;

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }

    public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
