/*
 * Supplies a one-way binding to a fresh OnOrientationSource instead of a fixed value, so the bound
 * property follows rotation. The optional Converter runs on each value the binding reads, in
 * either orientation.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Haulier.XamlExtensions;

/// <summary>
/// A value per orientation, with Default for the one not given, passed through Converter.
/// </summary>
[AcceptEmptyServiceProvider]
[ContentProperty(nameof(Default))]
public class OnOrientation : IMarkupExtension<BindingBase>
{
    public object? Portrait { get; set; }

    public object? Landscape { get; set; }

    public object? Default { get; set; }

    public IValueConverter? Converter { get; set; }

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
    {
        return new Binding
        {
            Mode = BindingMode.OneWay,
            Path = nameof(OnOrientationSource<object?>.Value),
            Source = new OnOrientationSource<object?>
            {
                PortraitValue = Portrait ?? Default,
                LandscapeValue = Landscape ?? Default
            },
            Converter = Converter
        };
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
