// Stand-in for MAUI's bindable-object core (Microsoft.Maui.Controls): bindable properties with change
// callbacks, BindingContext inheritance and bindings to INotifyPropertyChanged sources. No renderer.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui
{
    public interface IView { }
}

namespace Microsoft.Maui.Controls
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
        object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        private BindableProperty(string name, Type returnType, object? defaultValue, BindingMode mode, BindingPropertyChangedDelegate? changed)
        {
            PropertyName = name;
            ReturnType = returnType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
            Changed = changed;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public object? DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal BindingPropertyChangedDelegate? Changed { get; }

        /// <summary>
        /// validateValue is ignored in this stub, so any value is stored; MAUI calls the validator
        /// and throws an ArgumentException when it rejects the value.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object? defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, object? validateValue = null, BindingPropertyChangedDelegate? propertyChanged = null)
            => new(propertyName, returnType, defaultValue, defaultBindingMode, propertyChanged);
    }

    public class Binding
    {
        public Binding(string path = ".", BindingMode mode = BindingMode.Default, IValueConverter? converter = null, object? source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            Source = source;
        }

        public string Path { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter? Converter { get; set; }
        public object? Source { get; set; }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject));

        private readonly Dictionary<BindableProperty, object?> _values = new();
        private readonly Dictionary<BindableProperty, BoundValue> _bindings = new();
        private object? _context;
        private bool _contextSet;

        public event PropertyChangedEventHandler? PropertyChanged;
        public event EventHandler? BindingContextChanged;

        public object? BindingContext
        {
            get => _context;
            set { _contextSet = value is not null; ApplyContext(value); }
        }

        internal void InheritContext(object? context)
        {
            if (!_contextSet) ApplyContext(context);
        }

        private void ApplyContext(object? value)
        {
            if (ReferenceEquals(_context, value)) return;
            _context = value;
            foreach (var bound in _bindings.Values.ToList()) bound.Attach();
            OnBindingContextChanged();
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged() { }

        public object? GetValue(BindableProperty property)
            => _values.TryGetValue(property, out var value) ? value : property.DefaultValue;

        public void SetValue(BindableProperty property, object? value) => SetValueCore(property, value, fromBinding: false);

        private void SetValueCore(BindableProperty property, object? value, bool fromBinding)
        {
            var old = GetValue(property);
            if (Equals(old, value)) return;
            _values[property] = value;
            property.Changed?.Invoke(this, old!, value!);
            OnPropertyChanged(property.PropertyName);
            if (!fromBinding && _bindings.TryGetValue(property, out var bound)) bound.PushBack(value);
        }

        public void SetBinding(BindableProperty property, Binding binding)
        {
            RemoveBinding(property);
            var bound = new BoundValue(this, property, binding);
            _bindings[property] = bound;
            bound.Attach();
        }

        public void SetBinding(BindableProperty property, string path, BindingMode mode = BindingMode.Default,
            IValueConverter? converter = null, object? source = null)
            => SetBinding(property, new Binding(path, mode, converter, source));

        public void RemoveBinding(BindableProperty property)
        {
            if (_bindings.Remove(property, out var old)) old.Detach();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private sealed class BoundValue
        {
            private readonly BindableObject _target;
            private readonly BindableProperty _property;
            private readonly Binding _binding;
            private INotifyPropertyChanged? _source;
            private bool _pushing;

            public BoundValue(BindableObject target, BindableProperty property, Binding binding)
            {
                _target = target;
                _property = property;
                _binding = binding;
            }

            private BindingMode Mode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;
            private object? Root => _binding.Source ?? _target.BindingContext;
            private string[] Parts => _binding.Path is "." or "" ? [] : _binding.Path.Split('.');

            public void Attach()
            {
                Detach();
                _source = Root as INotifyPropertyChanged;
                if (_source is not null) _source.PropertyChanged += OnSourceChanged;
                Pull();
            }

            public void Detach()
            {
                if (_source is not null) _source.PropertyChanged -= OnSourceChanged;
                _source = null;
            }

            private void OnSourceChanged(object? sender, PropertyChangedEventArgs e)
            {
                var parts = Parts;
                // Only a change to the first part of a dotted path, or to all properties, reads
                // the value again; MAUI also listens to every object further along the path.
                if (string.IsNullOrEmpty(e.PropertyName) || (parts.Length > 0 && parts[0] == e.PropertyName)) Pull();
            }

            private void Pull()
            {
                if (Mode == BindingMode.OneWayToSource || _pushing) return;
                object? value = Root;
                foreach (var part in Parts)
                    value = value?.GetType().GetProperty(part)?.GetValue(value);
                if (_binding.Converter is not null)
                    value = _binding.Converter.Convert(value, _property.ReturnType, null, CultureInfo.CurrentCulture);
                _target.SetValueCore(_property, Coerce(value, _property.ReturnType), fromBinding: true);
            }

            public void PushBack(object? value)
            {
                if (Mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource)) return;
                var parts = Parts;
                if (parts.Length == 0) return;
                object? owner = Root;
                foreach (var part in parts[..^1])
                    owner = owner?.GetType().GetProperty(part)?.GetValue(owner);
                var prop = owner?.GetType().GetProperty(parts[^1]);
                if (prop is null || !prop.CanWrite) return;
                if (_binding.Converter is not null)
                    value = _binding.Converter.ConvertBack(value, prop.PropertyType, null, CultureInfo.CurrentCulture);
                _pushing = true;
                try { prop.SetValue(owner, Coerce(value, prop.PropertyType)); }
                finally { _pushing = false; }
            }
        }

        internal static object? Coerce(object? value, Type type)
        {
            if (value is null) return type.IsValueType && Nullable.GetUnderlyingType(type) is null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (target.IsEnum) return Enum.Parse(target, value.ToString()!, true);
            try { return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture); }
            catch (Exception) { return target.IsValueType ? Activator.CreateInstance(target) : null; }
        }
    }

    /// <summary>Anything with a place in the element tree.</summary>
    public class Element : BindableObject
    {
        public Element? Parent { get; private set; }
        public string? StyleId { get; set; }

        internal virtual IEnumerable<Element> LogicalChildren => [];

        internal void Adopt(Element? child)
        {
            if (child is null) return;
            child.Parent = this;
            child.InheritContext(BindingContext);
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren) child.InheritContext(BindingContext);
        }

        /// <summary>The stand-in merges no resource dictionaries: no key resolves, so the property keeps its value.</summary>
        public void SetDynamicResource(BindableProperty property, string key) { }
    }

    public sealed class ElementCollection : ObservableCollection<IView>
    {
        public ElementCollection(Element owner)
            => CollectionChanged += (_, e) =>
            {
                // Items taken out of the collection keep their Parent in this stub, whereas MAUI
                // clears the parent of a child removed from a layout.
                foreach (var item in e.NewItems?.OfType<Element>() ?? []) owner.Adopt(item);
            };
    }
}
