// Stand-in for Xamarin.Forms: bindable objects, bindable properties, bindings and value conversion.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        private BindableProperty()
        {
        }

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed { get; private set; }

        /// <summary>
        /// Unlike Xamarin.Forms, Create here takes no validateValue, propertyChanging, coerceValue
        /// or defaultValueCreator arguments, so a value is never validated or coerced before it is
        /// stored.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType)
            {
                defaultValue = Activator.CreateInstance(returnType);
            }
            return new BindableProperty
            {
                PropertyName = propertyName,
                ReturnType = returnType,
                DeclaringType = declaringType,
                DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode,
                Changed = propertyChanged
            };
        }

        public override string ToString() => DeclaringType.Name + "." + PropertyName;
    }

    /// <summary>
    /// Unlike Xamarin.Forms, this BindableObject raises no PropertyChanging event before a value
    /// changes. Only the property's changed callback and PropertyChanged run.
    /// </summary>
    public class BindableObject : INotifyPropertyChanged
    {
        private readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        private readonly Dictionary<BindableProperty, BindingExpression> _bindings = new Dictionary<BindableProperty, BindingExpression>();
        private object _bindingContext;
        private bool _bindingContextIsLocal;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => _bindingContext;
            set
            {
                _bindingContextIsLocal = true;
                ChangeBindingContext(value);
            }
        }

        public object GetValue(BindableProperty property) => _values.TryGetValue(property, out var value) ? value : property.DefaultValue;

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, false);

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            var expression = new BindingExpression(this, targetProperty, (Binding)binding);
            _bindings[targetProperty] = expression;
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (_bindings.TryGetValue(property, out var old))
            {
                old.Detach();
                _bindings.Remove(property);
            }
        }

        internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, true);

        private void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            if (!TypeConversion.TryConvert(value, property.ReturnType, out var converted))
            {
                throw new ArgumentException($"Cannot convert \"{value}\" to {property.ReturnType.Name} for {property}");
            }
            _bindings.TryGetValue(property, out var binding);
            if (!fromBinding && binding != null && (binding.Mode == BindingMode.OneWay || binding.Mode == BindingMode.OneTime))
            {
                RemoveBinding(property);
                binding = null;
            }
            var old = GetValue(property);
            _values[property] = converted;
            if (Equals(old, converted))
            {
                return;
            }
            property.Changed?.Invoke(this, old, converted);
            OnPropertyChanged(property.PropertyName);
            if (!fromBinding)
            {
                binding?.OnTargetChanged();
            }
        }

        internal void SetInheritedBindingContext(object context)
        {
            if (!_bindingContextIsLocal)
            {
                ChangeBindingContext(context);
            }
        }

        private void ChangeBindingContext(object context)
        {
            if (ReferenceEquals(_bindingContext, context))
            {
                return;
            }
            _bindingContext = context;
            foreach (var binding in _bindings.Values.ToList())
            {
                binding.Apply();
            }
            OnPropertyChanged(nameof(BindingContext));
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null) =>
            self.SetBinding(targetProperty, new Binding(path, mode, converter));
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
    }

    /// <summary>
    /// Unlike Xamarin.Forms, this Binding has no ConverterParameter, StringFormat, FallbackValue or
    /// TargetNullValue, so converters below always receive a null parameter.
    /// </summary>
    public sealed class Binding : BindingBase
    {
        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object Source { get; set; }
    }

    // One binding at work: a target property tied to one property of the source (Binding.Source or the BindingContext).
    internal sealed class BindingExpression
    {
        private readonly BindableObject _target;
        private readonly BindableProperty _property;
        private readonly Binding _binding;
        private object _source;
        private INotifyPropertyChanged _observed;
        private bool _updating;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
        }

        public BindingMode Mode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;

        private bool IsSelf => string.IsNullOrEmpty(_binding.Path) || _binding.Path == ".";

        public void Apply()
        {
            Detach();
            _source = _binding.Source ?? _target.BindingContext;
            if (_source == null)
            {
                return;
            }
            if (Mode == BindingMode.OneWayToSource)
            {
                ApplyToSource();
                return;
            }
            if (Mode != BindingMode.OneTime && _source is INotifyPropertyChanged observed)
            {
                _observed = observed;
                _observed.PropertyChanged += OnSourcePropertyChanged;
            }
            ApplyToTarget();
        }

        public void Detach()
        {
            if (_observed != null)
            {
                _observed.PropertyChanged -= OnSourcePropertyChanged;
                _observed = null;
            }
            _source = null;
        }

        public void OnTargetChanged()
        {
            if (!_updating && _source != null && (Mode == BindingMode.TwoWay || Mode == BindingMode.OneWayToSource))
            {
                ApplyToSource();
            }
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_updating && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _binding.Path))
            {
                ApplyToTarget();
            }
        }

        /// <summary>
        /// The whole Path is looked up as a single property name. A dotted path such as "Item.Name"
        /// or an indexer path therefore finds no property, and the binding neither reads nor
        /// writes, whereas Xamarin.Forms walks each part of the path.
        /// </summary>
        private PropertyInfo SourceProperty => IsSelf ? null : TypeConversion.FindProperty(_source.GetType(), _binding.Path);

        private void ApplyToTarget()
        {
            object value;
            if (IsSelf)
            {
                value = _source;
            }
            else
            {
                var property = SourceProperty;
                // A missing or unreadable source property leaves the target as it is, with no
                // message. Xamarin.Forms reports such a binding error in the debug output.
                if (property == null || !property.CanRead)
                {
                    return;
                }
                value = property.GetValue(_source);
            }
            if (_binding.Converter != null)
            {
                value = _binding.Converter.Convert(value, _property.ReturnType, null, CultureInfo.CurrentUICulture);
            }
            if (!TypeConversion.TryConvert(value, _property.ReturnType, out var converted))
            {
                System.Diagnostics.Debug.WriteLine($"Binding: cannot convert \"{value}\" to {_property}");
                return;
            }
            Guarded(() => _target.SetValueFromBinding(_property, converted));
        }

        private void ApplyToSource()
        {
            var property = SourceProperty;
            if (property == null || !property.CanWrite)
            {
                return;
            }
            var value = _target.GetValue(_property);
            if (_binding.Converter != null)
            {
                value = _binding.Converter.ConvertBack(value, property.PropertyType, null, CultureInfo.CurrentUICulture);
            }
            if (TypeConversion.TryConvert(value, property.PropertyType, out var converted))
            {
                Guarded(() => property.SetValue(_source, converted));
            }
        }

        private void Guarded(Action action)
        {
            _updating = true;
            try
            {
                action();
            }
            finally
            {
                _updating = false;
            }
        }
    }

    // Converts values as Xamarin.Forms does: strings through the XAML type converters,
    // implicit/explicit operators, enums and Convert.ChangeType for primitives.
    internal static class TypeConversion
    {
        public static PropertyInfo FindProperty(Type type, string name) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);

        public static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                result = type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
                return true;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            type = underlying ?? type;
            try
            {
                // Xamarin.Forms picks a string converter through the TypeConverter attribute on
                // the target type. Here the set of parsed types in TryParse is fixed, so any other
                // type converts from a string only through a conversion operator or a static
                // member of that name.
                if (value is string text && TryParse(text, type, out result))
                {
                    return true;
                }
                var op = FindOperator(value.GetType(), value.GetType(), type) ?? FindOperator(type, value.GetType(), type);
                if (op != null)
                {
                    result = op.Invoke(null, new[] { value });
                    return true;
                }
                if (type == typeof(string))
                {
                    result = value.ToString();
                    return true;
                }
                if (type.IsEnum && value is IConvertible)
                {
                    result = Enum.ToObject(type, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    result = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
            }
            result = null;
            return false;
        }

        private static MethodInfo FindOperator(Type declaring, Type from, Type to) =>
            declaring.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == to)
                .OrderBy(m => m.Name == "op_Implicit" ? 0 : 1)
                .FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        // The XAML attribute converters.
        private static bool TryParse(string text, Type type, out object result)
        {
            var s = text.Trim();
            var parts = s.Split(',').Select(p => p.Trim()).ToArray();
            result = null;
            if (type.IsEnum)
            {
                result = Enum.Parse(type, s, true);
            }
            else if (type == typeof(Color))
            {
                result = s.StartsWith("#") ? Color.FromHex(s) : StaticMember(type, s) ?? FromKnownColor(s);
            }
            else if (type == typeof(Thickness))
            {
                var n = parts.Select(Number).ToArray();
                // For a Thickness, three comma parts give null here, and the conversion then
                // reports failure instead of throwing as the Xamarin.Forms converter does.
                result = n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : n.Length == 4 ? new Thickness(n[0], n[1], n[2], n[3]) : (object)null;
            }
            else if (type == typeof(Rectangle) && parts.Length == 4)
            {
                result = new Rectangle(Number(parts[0]), Number(parts[1]), Number(parts[2]), Number(parts[3]));
            }
            else if (type == typeof(GridLength))
            {
                result = s.Equals("Auto", StringComparison.OrdinalIgnoreCase) ? GridLength.Auto
                    : s.EndsWith("*") ? new GridLength(s.Length == 1 ? 1 : Number(s.TrimEnd('*')), GridUnitType.Star)
                    : new GridLength(Number(s));
            }
            else if (type == typeof(Font))
            {
                var font = new Font();
                foreach (var part in parts)
                {
                    if (double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out var size))
                    {
                        font = font.WithSize(size);
                    }
                    else if (Enum.TryParse(part, true, out FontAttributes attributes))
                    {
                        font = font.WithAttributes(attributes);
                    }
                    else
                    {
                        font = font.WithFamily(part);
                    }
                }
                result = font;
            }
            else if (type.IsPrimitive || type == typeof(decimal))
            {
                result = System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            }
            else if (FindOperator(type, typeof(string), type) == null)
            {
                result = StaticMember(type, s);
            }
            return result != null;
        }

        private static double Number(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static object StaticMember(Type type, string name)
        {
            name = name.StartsWith(type.Name + ".") ? name.Substring(type.Name.Length + 1) : name;
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field != null && field.FieldType == type)
            {
                return field.GetValue(null);
            }
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            return property != null && property.PropertyType == type ? property.GetValue(null) : null;
        }

        private static object FromKnownColor(string name)
        {
            var known = System.Drawing.Color.FromName(name);
            return known.ToArgb() != 0 ? (Color)known : (object)null; // an unknown name gives 0
        }
    }
}
