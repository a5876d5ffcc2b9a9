using System.Globalization;
using Haulier.Database.Models;

namespace Haulier.Converter;

public class GroupDropsConverter : IValueConverter
{
    /// <summary>
    /// One row per site, in drop order: the first delivery of each site stands for the site.
    /// </summary>
    public object Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // GroupBy keeps groups in order of first appearance, so each site sits at its lowest
        // SortedIndex and First is that delivery. Anything but deliveries gives an empty list.
        return (value as IEnumerable<Delivery> ?? [])
            .OrderBy(d => d.SortedIndex)
            .GroupBy(d => d.SiteNid)
            .Select(site => site.First())
            .ToList();
    }

    public object ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
