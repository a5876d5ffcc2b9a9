/*
 * Turns a pair of orientation-specific XAML values into a one-way binding on the Value property of
 * an OnOrientationSource<T> holding both values. A static handler sends an
 * OrientationChangedMessage on the default weak-reference messenger whenever the main display info
 * changes. The subclasses fix T for use from XAML.
 */
using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Haulier.XamlExtensions;

[AcceptEmptyServiceProvider]
[ContentProperty(nameof(Portrait))]
public class OnOrientationExtension<T> : IMarkupExtension<BindingBase>
{
    public Type TypeConverter { get; set; }
    
    public T Landscape { get; set; }
    
    public T Portrait { get; set; }
    
    /// <summary>
    /// This runs once for each closed generic type, so every subclass that is initialized adds its
    /// own handler, and each display change sends one message per initialized type.
    /// </summary>
    static OnOrientationExtension()
    {
        DeviceDisplay.MainDisplayInfoChanged += (_, _) =>
        {
            WeakReferenceMessenger.Default.Send(new OrientationChangedMessage());
        };
    }
    
    public BindingBase ProvideValue(IServiceProvider serviceProvider)
    {
        // The named type must derive from TypeConverter and have a public parameterless
        // constructor, or this line throws.
        var converter = TypeConverter != null ? (TypeConverter)Activator.CreateInstance(TypeConverter) : null;
        
        var source = new OnOrientationSource<T>
        {
            PortraitValue = converter != null && Portrait is string portraitText ? (T)converter.ConvertFromInvariantString(portraitText) : Portrait,
            LandscapeValue = converter != null && Landscape is string landscapeText ? (T)converter.ConvertFromInvariantString(landscapeText) : Landscape
        };

        return new Binding
        {
            Mode = BindingMode.OneWay,
            Path = nameof(OnOrientationSource<T>.Value),
            Source = source,
        };
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

    public class OrientationChangedMessage
    {
    }
}

public class OnOrientationFlexDirection : OnOrientationExtension<Microsoft.Maui.Layouts.FlexDirection>
{
}
public class OnOrientationColor : OnOrientationExtension<Color>
{
}
