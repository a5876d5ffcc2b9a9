// Stand-in for MAUI's BindableObject, Element, bindings, converters, markup-extension interfaces and dispatcher.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls
{
    public sealed class BindableProperty
    {
        public string PropertyName { get; init; } = "";
        public object? DefaultValue { get; init; }

        /// <summary>
        /// The return and declaring types are ignored here. MAUI checks values against the return
        /// type and supports change callbacks, which this stub lacks.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object? defaultValue = null)
            => new() { PropertyName = propertyName, DefaultValue = defaultValue };
    }

    public class BindableObject : INotifyPropertyChanged
    {
        /// <summary>Every value, by name: members of the type and plain attributes alike.</summary>
        public readonly Dictionary<string, object?> Values = new();
        public readonly Dictionary<string, BindingExpression> Bindings = new();
        object? _context;
        bool _contextSet, _pushing;

        public event PropertyChangedEventHandler? PropertyChanged;

        public IDispatcher Dispatcher => StandIn.Device.Loop.AsDispatcher();

        public object? BindingContext
        {
            get => _contextSet ? _context : (this as Element)?.Parent?.BindingContext;
            set { _context = value; _contextSet = true; ContextChanged(); }
        }

        internal void ContextChanged()
        {
            foreach (var b in Bindings.Values.ToList()) b.Update();
            OnBindingContextChanged();
            if (this is Element e)
                foreach (var child in e.LogicalChildren.ToList())
                    if (!child._contextSet) child.ContextChanged();
        }

        protected virtual void OnBindingContextChanged() { }

        public object? GetValue(BindableProperty property) => Values.TryGetValue(property.PropertyName, out var v) ? v : property.DefaultValue;
        public void SetValue(BindableProperty property, object? value) => Set(value, property.PropertyName);

        protected T Get<T>(T fallback = default!, [CallerMemberName] string key = "")
            => Values.TryGetValue(key, out var v) && v is T t ? t : fallback;

        /// <summary>
        /// Stores the value and raises PropertyChanged even when the value is unchanged. MAUI's
        /// SetValue raises nothing for an equal value.
        /// </summary>
        public void Set(object? value, [CallerMemberName] string key = "")
        {
            Values[key] = value;
            OnPropertyChanged(key);
            if (!_pushing && Bindings.TryGetValue(key, out var b) && b.TwoWay) b.Push(value);
        }

        internal void SetFromBinding(string key, object? value)
        {
            _pushing = true;
            try
            {
                var p = GetType().GetProperty(key, BindingFlags.Public | BindingFlags.Instance);
                if (p is { CanWrite: true }) p.SetValue(this, Xaml.XamlLoader.Convert(value, p.PropertyType));
                else Set(value, key);
            }
            finally { _pushing = false; }
        }

        public void SetBinding(string key, BindingBase binding)
        {
            if (Bindings.Remove(key, out var old)) old.Detach();
            var e = new BindingExpression(this, key, binding, TwoWayByDefault(key));
            Bindings[key] = e;
            e.Update();
        }

        public void SetBinding(BindableProperty property, string path) => SetBinding(property.PropertyName, new Binding(path));

        protected virtual bool TwoWayByDefault(string key) => false;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            OnValueChanged(propertyName ?? "");
        }

        protected virtual void OnValueChanged(string key) { }
    }

    public class Element : BindableObject
    {
        Element? _parent;
        public readonly List<Element> LogicalChildren = new();
        internal Dictionary<string, object>? NameScope;
        public string? StyleId { get; set; }

        public Element? Parent
        {
            get => _parent;
            set
            {
                _parent?.LogicalChildren.Remove(this);
                _parent = value;
                value?.LogicalChildren.Add(this);
                ContextChanged();
            }
        }

        public object? FindByName(string name) => NameScope != null && NameScope.TryGetValue(name, out var v) ? v : null;

        protected void Adopt(object? child) { if (child is Element e) e.Parent = this; }
        protected void Release(object? child) { if (child is Element e && e.Parent == this) e.Parent = null; }
    }

    /// <summary>A list of child elements that sets each one's Parent.</summary>
    public class ChildList<T>(Element owner) : System.Collections.ObjectModel.Collection<T>
    {
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); if (item is Element e) e.Parent = owner; }
        protected override void RemoveItem(int index) { if (this[index] is Element e) e.Parent = null; base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var i in this) if (i is Element e) e.Parent = null; base.ClearItems(); }
    }

    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
        object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture);
    }

    public interface IMultiValueConverter
    {
        object? Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture);
        object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string? StringFormat { get; set; }

        internal abstract object? Evaluate(BindableObject target, Action<object?, string> watch);

        internal object? Format(object? value) => StringFormat == null ? value : string.Format(CultureInfo.CurrentCulture, StringFormat, value);
    }

    public class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path) => Path = path;
        public string Path { get; set; } = ".";
        public object? Source { get; set; }
        public IValueConverter? Converter { get; set; }

        internal string[] Parts => Path is "." or "" ? [] : Path.Split('.');

        internal override object? Evaluate(BindableObject target, Action<object?, string> watch)
        {
            object? value = Source ?? target.BindingContext;
            foreach (var part in Parts)
            {
                if (value == null) break;
                watch(value, part);
                value = Read(value, part);
            }
            // The converter always gets object as its target type and a null parameter. MAUI
            // passes the target property's type and the binding's ConverterParameter.
            if (Converter != null) value = Converter.Convert(value, typeof(object), null, CultureInfo.CurrentCulture);
            return Format(value);
        }

        internal static object? Read(object source, string name)
        {
            var p = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (p != null) return p.GetValue(source);
            return source is BindableObject b && b.Values.TryGetValue(name, out var v) ? v : null;
        }
    }

    [ContentProperty(nameof(Bindings))]
    public class MultiBinding : BindingBase
    {
        public IList<BindingBase> Bindings { get; } = new List<BindingBase>();
        public IMultiValueConverter? Converter { get; set; }

        internal override object? Evaluate(BindableObject target, Action<object?, string> watch)
        {
            var values = Bindings.Select(b => b.Evaluate(target, watch)).ToArray();
            return Format(Converter == null ? values : Converter.Convert(values, typeof(object), null, CultureInfo.CurrentCulture));
        }
    }

    /// <summary>A binding applied to one target property: re-read on context change and on the source's PropertyChanged.</summary>
    public sealed class BindingExpression(BindableObject target, string key, BindingBase binding, bool twoWayByDefault)
    {
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _watched = new();

        /// <summary>
        /// OneTime and OneWayToSource behave like one-way here. MAUI does not follow source changes
        /// for OneTime and never writes to the target for OneWayToSource.
        /// </summary>
        public bool TwoWay => binding.Mode == BindingMode.TwoWay || (binding.Mode == BindingMode.Default && twoWayByDefault);

        public void Update()
        {
            Detach();
            object? value;
            try { value = binding.Evaluate(target, Watch); }
            catch (Exception) { value = null; }
            target.SetFromBinding(key, value);
        }

        void Watch(object? source, string name)
        {
            if (source is not INotifyPropertyChanged npc) return;
            PropertyChangedEventHandler handler = (_, e) => { if (e.PropertyName == name || string.IsNullOrEmpty(e.PropertyName)) Update(); };
            npc.PropertyChanged += handler;
            _watched.Add((npc, handler));
        }

        public void Detach()
        {
            foreach (var (source, handler) in _watched) source.PropertyChanged -= handler;
            _watched.Clear();
        }

        public void Push(object? value)
        {
            if (binding is not Binding b || b.Parts.Length == 0) return;
            object? source = b.Source ?? target.BindingContext;
            foreach (var part in b.Parts[..^1]) source = source == null ? null : Binding.Read(source, part);
            var p = source?.GetType().GetProperty(b.Parts[^1]);
            if (p is { CanWrite: true }) p.SetValue(source, Xaml.XamlLoader.Convert(value, p.PropertyType));
        }
    }

    public sealed class Command(Action execute) : ICommand
    {
        public event EventHandler? CanExecuteChanged;
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => execute();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}

namespace Microsoft.Maui.Controls.Xaml
{
    public interface IMarkupExtension
    {
        object? ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AcceptEmptyServiceProviderAttribute : Attribute { }
}

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool Dispatch(Action action);
        IDispatcherTimer CreateTimer();
    }

    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    internal sealed class PhoneDispatcher(StandIn.MainLoop loop) : IDispatcher
    {
        public bool Dispatch(Action action) { loop.Post(action); return true; }
        public IDispatcherTimer CreateTimer() => new Timer();

        /// <summary>A repeating timer on the phone's clock.</summary>
        sealed class Timer : IDispatcherTimer
        {
            public TimeSpan Interval { get; set; }
            public event EventHandler? Tick;

            public void Start() { Stop(); StandIn.Device.Schedule(Interval, Fire, this); }
            public void Stop() => StandIn.Device.Cancel(this);

            void Fire()
            {
                StandIn.Device.Schedule(Interval, Fire, this);
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public static class LoopExtensions
    {
        public static IDispatcher AsDispatcher(this StandIn.MainLoop loop) => new PhoneDispatcher(loop);
    }
}
