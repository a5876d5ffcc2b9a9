using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class SyncStatusConverter : IValueConverter, IMultiValueConverter
{
    /// <summary>
    /// A drop is synced when its data was sent and its signature, if any, is attached on the portal.
    /// Takes the delivery, or its Synced and Signature.
    /// </summary>
    public static bool IsSynced(object? value, object?[]? values)
    {
        // A Delivery takes precedence; otherwise values[0] must be a bool and values[1] a
        // Signature or null. No values at all reads as unsynced, while a non-null array shorter
        // than two throws.
        var (synced, signature) = value is Delivery d ? (d.Synced, d.Signature) : (values?[0] as bool? ?? false, values?[1] as Signature);
        // Synced with no signature is true; synced with a signature that is only Uploaded is
        // false.
        return synced && (signature is null || signature.Status == ImageStatus.Associated);
    }

    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
        => IsSynced(value, null) ? "Synced" : "Not Synced";

    public object Convert(object?[] values, Type? targetType, object? parameter, CultureInfo? culture)
        => IsSynced(null, values) ? "Synced" : "Not Synced";

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }

    public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
