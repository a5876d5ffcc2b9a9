// Stand-in for MAUI's controls, pages and layouts: the members the Haulier pages use; other attributes stay plain values.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public class VisualElement : Element
    {
        public VisualElement() { Behaviors = new ChildList<Behavior>(this); }
        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public double WidthRequest { get => Get(-1d); set => Set(value); }
        public double HeightRequest { get => Get(-1d); set => Set(value); }
        public ResourceDictionary Resources { get; set; } = new();
        public IList<Behavior> Behaviors { get; }
    }

    public class View : VisualElement
    {
        public View() { GestureRecognizers = new ChildList<IGestureRecognizer>(this); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    public class Behavior : Element { }

    public class ResourceDictionary : Dictionary<string, object> { }

    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        public View? Content { get => Get<View?>(); set { Release(Content); Set(value); Adopt(value); } }
    }

    public class Border : ContentView { }
    public class ScrollView : ContentView
    {
        public double ScrollY { get; private set; }
        /// <summary>
        /// Scrolling to an element does nothing here and leaves ScrollY as it was, and the overload
        /// below ignores x. MAUI scrolls the view in both cases.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;
        public Task ScrollToAsync(double x, double y, bool animated) { ScrollY = y; return Task.CompletedTask; }
    }

    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    [ContentProperty(nameof(Children))]
    public class Layout : View
    {
        public Layout() { Children = new ChildList<View>(this); }
        public IList<View> Children { get; }
    }

    public class VerticalStackLayout : Layout { }
    public class Grid : Layout { }
    public class FlexLayout : Layout { }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public string? Text { get => Get<string?>(); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public class Button : View
    {
        public string? Text { get => Get<string?>(); set => Set(value); }
        public event EventHandler? Clicked;
        public void SendClicked() { if (IsEnabled) Clicked?.Invoke(this, EventArgs.Empty); }
    }

    public class InputView : View
    {
        public string? Text { get => Get<string?>(); set => Set(value); }
        protected override bool TwoWayByDefault(string key) => key == nameof(Text);
    }

    public class Entry : InputView { }
    public class Editor : InputView { }
    public class Image : View { }
    public class BoxView : View { }
    public class ActivityIndicator : View { }
    public class ProgressBar : View { }

    public class Shadow : Element { }
    public class Brush : Element
    {
        public Color? Color { get; init; }
        public static Brush White => new() { Color = Colors.White };
    }

    public class ToolbarItem : Element
    {
        readonly Action _activated;
        public ToolbarItem(string name, string icon, Action activated)
        {
            // The icon argument is dropped here, whereas MAUI stores it as the item's
            // IconImageSource.
            Text = name;
            _activated = activated;
        }
        public string? Text { get; set; }
        public void Activate() => _activated();
    }

    public interface IGestureRecognizer { }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public int NumberOfTapsRequired { get; set; } = 1;
        public event EventHandler<TappedEventArgs>? Tapped;
        public void SendTapped(View sender) => Tapped?.Invoke(sender, new TappedEventArgs());
    }

    public class TappedEventArgs : EventArgs { }

    [ContentProperty(nameof(View))]
    public class ViewCell : Element
    {
        public View? View { get => Get<View?>(); set { Release(View); Set(value); Adopt(value); } }
    }

    public class DataTemplate
    {
        readonly Func<object> _create;
        public DataTemplate(Func<object> loadTemplate) => _create = loadTemplate;
        public object CreateContent() => _create();
    }

    /// <summary>Builds one view per item of ItemsSource from ItemTemplate, so each row's bindings and converters run.</summary>
    public class ItemsView : View
    {
        public ObservableCollection<View> Rows { get; } = new();
        INotifyCollectionChanged? _watched;

        public IEnumerable? ItemsSource { get => Get<IEnumerable?>(); set => Set(value); }
        public DataTemplate? ItemTemplate { get => Get<DataTemplate?>(); set => Set(value); }
        public List<object> Items => ItemsSource?.Cast<object>().ToList() ?? new();

        protected override void OnValueChanged(string key)
        {
            if (key is not (nameof(ItemsSource) or nameof(ItemTemplate))) return;
            if (_watched != null) _watched.CollectionChanged -= Rebuild;
            _watched = ItemsSource as INotifyCollectionChanged;
            if (_watched != null) _watched.CollectionChanged += Rebuild;
            Rebuild(null, null);
        }

        void Rebuild(object? sender, NotifyCollectionChangedEventArgs? e)
        {
            foreach (var row in Rows) row.Parent = null;
            Rows.Clear();
            if (ItemTemplate == null) return;
            foreach (var item in Items)
            {
                var content = ItemTemplate.CreateContent();
                var view = content is ViewCell cell ? cell.View! : (View)content;
                view.BindingContext = item;
                view.Parent = this;
                Rows.Add(view);
            }
        }
    }

    public class ListView : ItemsView
    {
        public event EventHandler<ItemTappedEventArgs>? ItemTapped;
        public void SendTapped(int index) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(Items[index]));
    }

    public class ItemTappedEventArgs(object item) : EventArgs
    {
        public object Item { get; } = item;
    }

    public class CollectionView : ItemsView
    {
        public View? Header { get => Get<View?>(); set { Release(Header); Set(value); Adopt(value); } }
        public object? SelectedItem
        {
            get => Get<object?>();
            set
            {
                var old = SelectedItem;
                Set(value);
                if (!Equals(old, value))
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(value == null ? [] : [value]));
            }
        }
        public event EventHandler<SelectionChangedEventArgs>? SelectionChanged;
    }

    public class SelectionChangedEventArgs(IReadOnlyList<object> current) : EventArgs
    {
        public IReadOnlyList<object> CurrentSelection { get; } = current;
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public class RoundRectangle : Element { }
}

namespace Microsoft.Maui.Layouts
{
    public enum FlexDirection { Row, RowReverse, Column, ColumnReverse }

    public readonly record struct FlexBasis(float Length, bool IsRelative = false)
    {
        public override string ToString() => IsRelative ? $"{Length * 100}%" : $"{Length}";
    }
}
