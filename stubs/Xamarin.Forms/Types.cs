// Stand-in for Xamarin.Forms: value types, enums, commands, event args, templates and the small helper types the XAML names.
using System;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public struct Color : IEquatable<Color>
    {
        public static readonly Color Transparent = new Color(1, 1, 1, 0);

        /// <summary>
        /// Components are stored as given, so values outside 0 to 1 are kept here, whereas
        /// Xamarin's Color constructor clamps each component into that range.
        /// </summary>
        public Color(double r, double g, double b, double a = 1)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        // "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" (the '#' may be left out); anything else gives the default colour.
        public static Color FromHex(string hex)
        {
            hex = (hex ?? "").Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            }
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
            {
                // The default(Color) returned here has all four components at 0, which is
                // transparent black, while Xamarin's FromHex returns Color.Default, whose
                // components are -1.
                return default(Color);
            }
            if (hex.Length == 6)
            {
                argb |= 0xFF000000;
            }
            return new Color(((argb >> 16) & 0xFF) / 255.0, ((argb >> 8) & 0xFF) / 255.0, (argb & 0xFF) / 255.0, (argb >> 24) / 255.0);
        }

        public static implicit operator System.Drawing.Color(Color color) =>
            System.Drawing.Color.FromArgb(Byte(color.A), Byte(color.R), Byte(color.G), Byte(color.B));

        public static implicit operator Color(System.Drawing.Color color) =>
            new Color(color.R / 255.0, color.G / 255.0, color.B / 255.0, color.A / 255.0);

        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        /// <summary>
        /// Equality compares components after clamping them and rounding them to 0–255, so colours
        /// within about half a step of 1/255 on every channel count as equal here, whereas Xamarin
        /// compares the stored values themselves.
        /// </summary>
        public bool Equals(Color other) => Byte(R) == Byte(other.R) && Byte(G) == Byte(other.G) && Byte(B) == Byte(other.B) && Byte(A) == Byte(other.A);
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => ((System.Drawing.Color)this).ToArgb();
        public override string ToString() => $"#{Byte(A):X2}{Byte(R):X2}{Byte(G):X2}{Byte(B):X2}";

        private static int Byte(double component) => (int)Math.Round(Math.Max(0, Math.Min(1, component)) * 255);
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform)
        {
        }

        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }

        public static implicit operator Thickness(double uniform) => new Thickness(uniform);
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    public struct LayoutOptions
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto
    }

    public struct GridLength
    {
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);

        public GridLength(double value, GridUnitType type = GridUnitType.Absolute)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static implicit operator GridLength(double absolute) => new GridLength(absolute);
    }

    public sealed class RowDefinition
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    public struct Font
    {
        public string FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }

        internal Font WithSize(double size) => new Font { FontFamily = FontFamily, FontSize = size, FontAttributes = FontAttributes };
        internal Font WithAttributes(FontAttributes attributes) => new Font { FontFamily = FontFamily, FontSize = FontSize, FontAttributes = attributes };
        internal Font WithFamily(string family) => new Font { FontFamily = family, FontSize = FontSize, FontAttributes = FontAttributes };
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End
    }

    public enum Aspect
    {
        AspectFit,
        AspectFill,
        Fill
    }

    public enum SeparatorVisibility
    {
        Default,
        None
    }

    public enum MasterBehavior
    {
        Default,
        SplitOnLandscape,
        Split,
        Popover,
        SplitOnPortrait
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = 3,
        SizeProportional = 12,
        All = 15
    }

    [Flags]
    public enum KeyboardFlags
    {
        None = 0,
        CapitalizeSentence = 1,
        Spellcheck = 2,
        Suggestions = 4,
        All = 7
    }

    public class Keyboard
    {
        private Keyboard(KeyboardFlags flags)
        {
            Flags = flags;
        }

        public static Keyboard Default { get; } = new Keyboard(KeyboardFlags.None);

        internal KeyboardFlags Flags { get; }

        public static Keyboard Create(KeyboardFlags flags) => new Keyboard(flags);
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        /// <summary>
        /// Every non-null string becomes a FileImageSource here, whereas Xamarin turns an absolute
        /// URI whose scheme is not file into a UriImageSource.
        /// </summary>
        public static implicit operator ImageSource(string source) => source == null ? null : FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public static implicit operator FileImageSource(string file) => file == null ? null : new FileImageSource { File = file };

        public override string ToString() => File;
    }

    public abstract class WebViewSource
    {
        public static implicit operator WebViewSource(string url) => url == null ? null : new UrlWebViewSource { Url = url };
    }

    public sealed class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }

        public override string ToString() => Url;
    }

    public class Command : ICommand
    {
        private readonly Action<object> _execute;

        public Command(Action execute) : this(_ => execute())
        {
        }

        public Command(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        /// <summary>
        /// Handlers added to CanExecuteChanged are dropped, and CanExecute below always returns
        /// true, whereas Xamarin's Command can take a canExecute delegate and raises this event
        /// from ChangeCanExecute.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(o == null ? default(T) : (T)o))
        {
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item)
        {
            Group = group;
            Item = item;
        }

        public object Group { get; }
        public object Item { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public enum ConstraintType
    {
        RelativeToParent,
        RelativeToView,
        Constant
    }

    // A RelativeLayout constraint, kept as written (there is no layout pass).
    public sealed class Constraint
    {
        private readonly string _expression;

        internal Constraint(string expression)
        {
            _expression = expression;
        }

        public override string ToString() => _expression;
    }

    public class ConstraintExpression : IMarkupExtension
    {
        public ConstraintType Type { get; set; }
        public string Property { get; set; }
        public double Factor { get; set; } = 1;
        public double Constant { get; set; }

        /// <summary>
        /// The constraint keeps only formatted text: Type RelativeToParent, Property Width and
        /// Factor 2 give "RelativeToParent Width * 2 + 0", whereas in Xamarin the constraint
        /// computes a size from the parent or the named view.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => new Constraint($"{Type} {Property} * {Factor} + {Constant}");
    }

    public class OnPlatform<T>
    {
        public T Android { get; set; }
        public T iOS { get; set; }

        /// <summary>
        /// Any platform other than iOS gets the Android value here.
        /// </summary>
        public static implicit operator T(OnPlatform<T> onPlatform) =>
            Device.RuntimePlatform == Device.iOS ? onPlatform.iOS : onPlatform.Android;
    }

    public class DataTemplate
    {
        private readonly Func<object> _loadTemplate;

        protected DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            _loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        }

        public object CreateContent() => _loadTemplate?.Invoke() ?? throw new InvalidOperationException("This DataTemplate has no content to create.");
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }
}
