// Stand-in for Xamarin.Forms: value types, enums and event arguments.
using System;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Defines the value types, enums and event argument classes that the UI code and the XAML
    /// loader share. Colours are held as channels from 0 to 1, built from hex or 0–255 values.
    /// Thickness, GridLength and Rectangle parse comma-separated or keyword strings with the
    /// invariant culture, and the loader calls these parsers when it converts attribute text.
    /// Keyboard and Easing expose fixed named instances.
    /// </summary>
    public struct Color
    {
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        readonly bool isSet;

        public Color(double r, double g, double b, double a = 1)
        {
            R = r; G = g; B = b; A = a;
            isSet = true;
        }

        public static Color Default => default(Color);
        public static Color Transparent => new Color(1, 1, 1, 0);
        public static Color Black => FromHex("#000000");
        public static Color White => FromHex("#FFFFFF");
        public static Color Gray => FromHex("#808080");
        public static Color Red => FromHex("#FF0000");
        public static Color Green => FromHex("#008000");
        public static Color Blue => FromHex("#0000FF");
        public static Color Yellow => FromHex("#FFFF00");
        public static Color Purple => FromHex("#800080");

        public static Color FromRgb(int r, int g, int b)
        {
            return new Color(r / 255.0, g / 255.0, b / 255.0);
        }

        /// <summary>
        /// Hex strings of three, six or eight digits are read as RGB, RRGGBB or AARRGGBB. Any other
        /// length goes through the eight-digit branch, and non-hex text throws from uint.Parse.
        /// Xamarin.Forms also reads four digits as #ARGB and returns Color.Default for lengths it
        /// does not handle.
        /// </summary>
        public static Color FromHex(string hex)
        {
            var h = hex.TrimStart('#');
            if (h.Length == 3)
                h = string.Concat(h.Select(c => new string(c, 2)));
            uint v = uint.Parse(h, NumberStyles.HexNumber);
            if (h.Length == 6)
                return new Color((v >> 16 & 255) / 255.0, (v >> 8 & 255) / 255.0, (v & 255) / 255.0);
            return new Color((v >> 16 & 255) / 255.0, (v >> 8 & 255) / 255.0, (v & 255) / 255.0, (v >> 24 & 255) / 255.0);
        }

        public static Color Parse(string value)
        {
            if (value.StartsWith("#"))
                return FromHex(value);
            var property = typeof(Color).GetProperty(value.Trim());
            if (property == null)
                throw new FormatException("Unknown color " + value);
            return (Color)property.GetValue(null);
        }

        public string ToHex()
        {
            int b(double c) => (int)Math.Round(c * 255);
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", b(A), b(R), b(G), b(B));
        }

        /// <summary>
        /// This gives the #AARRGGBB hex form, or "Default" for an unset colour. Xamarin.Forms
        /// instead formats a bracketed list of the components, hue, saturation and luminosity.
        /// </summary>
        public override string ToString()
        {
            return isSet ? ToHex() : "Default";
        }

        /// <summary>
        /// Equality compares the rounded eight-bit hex form plus whether the colour was set.
        /// Channels that differ by less than 1/255 therefore compare equal, whereas Xamarin.Forms
        /// compares the double components and the colour mode.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Color c && c.isSet == isSet && c.ToHex() == ToHex();
        }

        public override int GetHashCode()
        {
            return ToHex().GetHashCode();
        }

        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
    }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

        public static Thickness Parse(string value)
        {
            var p = value.Split(',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return p.Length == 1 ? new Thickness(p[0]) : p.Length == 2 ? new Thickness(p[0], p[1]) : new Thickness(p[0], p[1], p[2], p[3]);
        }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public GridLength(double value) : this(value, GridUnitType.Absolute) { }

        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public static GridLength Parse(string value)
        {
            value = value.Trim();
            if (value.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                return Auto;
            if (value.EndsWith("*"))
                return new GridLength(value == "*" ? 1 : double.Parse(value.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(value, CultureInfo.InvariantCulture));
        }

        public override string ToString() => IsAuto ? "Auto" : IsStar ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    public struct Rectangle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Rectangle(double x, double y, double width, double height)
        {
            X = x; Y = y; Width = width; Height = height;
        }

        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;

        public bool Contains(Point p) => p.X >= X && p.X <= Right && p.Y >= Y && p.Y <= Bottom;

        public static Rectangle Parse(string value)
        {
            var p = value.Split(',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return new Rectangle(p[0], p[1], p[2], p[3]);
        }
    }

    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum TextAlignment { Start, Center, End }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum TextType { Text, Html }
    public enum Aspect { AspectFit, AspectFill, Fill }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }

    public class Keyboard
    {
        readonly string name;
        Keyboard(string name) { this.name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public override string ToString() => name;
    }

    /// <summary>
    /// Each instance holds only a name. Xamarin.Forms Easing wraps a curve function that animations
    /// evaluate through Ease.
    /// </summary>
    public class Easing
    {
        readonly string name;
        Easing(string name) { this.name = name; }
        public static readonly Easing Linear = new Easing("Linear");
        public static readonly Easing SinIn = new Easing("SinIn");
        public static readonly Easing SinOut = new Easing("SinOut");
        public static readonly Easing SinInOut = new Easing("SinInOut");
        public static readonly Easing CubicIn = new Easing("CubicIn");
        public static readonly Easing CubicOut = new Easing("CubicOut");
        public override string ToString() => name;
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

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public double OldValue { get; }
        public double NewValue { get; }
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }

        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }
}
