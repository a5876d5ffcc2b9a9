/*
 * Maps a ProcessType to a display label, Download or Upload, for one-way binding; conversion back
 * always throws.
 */
using System.Globalization;
using Haulier.Services;

namespace Haulier.Converter;

public class ProcessTypeConverter : IValueConverter
{
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        if (value is ProcessType processType)
        {
            // Any other enum member, including an undefined cast value, throws
            // NotSupportedException instead of returning a label.
            return processType switch
            {
                ProcessType.Download => "Downloading",
                ProcessType.Upload => "Uploading",
                _ => throw new NotSupportedException()
            };
        }

        return "Downloading";
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
