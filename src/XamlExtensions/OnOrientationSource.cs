/*
 * Holds a portrait and a landscape value and reports the one that matches the main display's
 * orientation at the moment it is read. Each OrientationChangedMessage sent through the default
 * weak messenger raises PropertyChanged for Value, so bindings read it again.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Devices;

namespace Haulier.XamlExtensions;

/// <summary>
/// The value for the display's current orientation; raises PropertyChanged when the orientation changes.
/// </summary>
public class OnOrientationSource<T> : INotifyPropertyChanged
{
    public T PortraitValue { get; set; }

    public T LandscapeValue { get; set; }

    /// <summary>
    /// Any orientation other than Landscape, Unknown included, gives PortraitValue.
    /// </summary>
    public T Value => DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Landscape ? LandscapeValue : PortraitValue;

    public event PropertyChangedEventHandler? PropertyChanged;

    public OnOrientationSource()
    {
        WeakReferenceMessenger.Default.Register<OnOrientationSource<T>, OnOrientationExtension<T>.OrientationChangedMessage>(this,
            (source, _) => source.PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(nameof(Value))));
    }
}
