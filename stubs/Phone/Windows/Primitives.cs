// Stand-in for the phone platform: System.Windows value types, enums, event arguments and attributes.
using System.Globalization;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextWrapping { Wrap = 1, NoWrap = 2 }
    public enum TextTrimming { None, WordEllipsis }
    public enum LineStackingStrategy { MaxHeight, BlockLineHeight }
    public enum GridUnitType { Auto, Pixel, Star }
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() => X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture);
        public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point a, Point b) => !(a == b);
        public override bool Equals(object o) => o is Point p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Width and Height cannot be negative.");
            Width = width; Height = height;
        }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Size Empty => new Size { Width = double.NegativeInfinity, Height = double.NegativeInfinity };
        public bool IsEmpty => Width < 0;
        public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Size a, Size b) => !(a == b);
        public override bool Equals(object o) => o is Size s && s == this;
        public override int GetHashCode() => Width.GetHashCode() ^ Height.GetHashCode();
        public override string ToString() => Width.ToString(CultureInfo.InvariantCulture) + "," + Height.ToString(CultureInfo.InvariantCulture);
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public Rect(Point a, Point b) : this(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y)) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public static Rect Empty => new Rect(double.PositiveInfinity, double.PositiveInfinity, double.NegativeInfinity, double.NegativeInfinity);
        public bool IsEmpty => Width < 0;
        public bool Contains(Point p) => p.X >= X && p.X <= Right && p.Y >= Y && p.Y <= Bottom;
        public void Intersect(Rect r)
        {
            double l = Math.Max(X, r.X), t = Math.Max(Y, r.Y), ri = Math.Min(Right, r.Right), b = Math.Min(Bottom, r.Bottom);
            this = ri < l || b < t ? Empty : new Rect(l, t, ri - l, b - t);
        }
        public static bool operator ==(Rect a, Rect b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public override bool Equals(object o) => o is Rect r && r == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static bool operator ==(Thickness a, Thickness b) => a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom;
        public static bool operator !=(Thickness a, Thickness b) => !(a == b);
        public override bool Equals(object o) => o is Thickness t && t == this;
        public override int GetHashCode() => Left.GetHashCode() ^ Top.GetHashCode() ^ Right.GetHashCode() ^ Bottom.GetHashCode();
        public override string ToString() => string.Join(",", Left, Top, Right, Bottom);
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft) { TopLeft = topLeft; TopRight = topRight; BottomRight = bottomRight; BottomLeft = bottomLeft; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Pixel;
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static bool operator ==(GridLength a, GridLength b) => a.Value == b.Value && a.GridUnitType == b.GridUnitType;
        public static bool operator !=(GridLength a, GridLength b) => !(a == b);
        public override bool Equals(object o) => o is GridLength g && g == this;
        public override int GetHashCode() => Value.GetHashCode() ^ (int)GridUnitType;
    }

    public struct Duration
    {
        readonly bool automatic;
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; HasTimeSpan = true; automatic = false; }
        Duration(bool automatic) { TimeSpan = TimeSpan.Zero; HasTimeSpan = false; this.automatic = automatic; }
        public TimeSpan TimeSpan { get; }
        public bool HasTimeSpan { get; }
        public static Duration Automatic => new Duration(true);
        public static Duration Forever => new Duration(false);
        public static implicit operator Duration(TimeSpan timeSpan) => new Duration(timeSpan);
        public static bool operator ==(Duration a, Duration b) => a.HasTimeSpan == b.HasTimeSpan && a.TimeSpan == b.TimeSpan && a.automatic == b.automatic;
        public static bool operator !=(Duration a, Duration b) => !(a == b);
        public override bool Equals(object o) => o is Duration d && d == this;
        public override int GetHashCode() => TimeSpan.GetHashCode();
    }

    public struct FontWeight
    {
        internal int Weight;
        public static bool operator ==(FontWeight a, FontWeight b) => a.Weight == b.Weight;
        public static bool operator !=(FontWeight a, FontWeight b) => a.Weight != b.Weight;
        public override bool Equals(object o) => o is FontWeight f && f == this;
        public override int GetHashCode() => Weight;
    }

    public static class FontWeights
    {
        static FontWeight W(int w) => new FontWeight { Weight = w };
        public static FontWeight Thin => W(100);
        public static FontWeight Light => W(300);
        public static FontWeight Normal => W(400);
        public static FontWeight Medium => W(500);
        public static FontWeight SemiBold => W(600);
        public static FontWeight Bold => W(700);
        public static FontWeight Black => W(900);
    }

    public struct FontStretch
    {
        internal int Stretch;
        public override bool Equals(object o) => o is FontStretch f && f.Stretch == Stretch;
        public override int GetHashCode() => Stretch;
    }

    public static class FontStretches
    {
        public static FontStretch SemiCondensed => new FontStretch { Stretch = 4 };
        public static FontStretch Normal => new FontStretch { Stretch = 5 };
        public static FontStretch Expanded => new FontStretch { Stretch = 7 };
    }

    public struct FontStyle
    {
        internal int Style;
        public override bool Equals(object o) => o is FontStyle f && f.Style == Style;
        public override int GetHashCode() => Style;
    }

    public static class FontStyles
    {
        public static FontStyle Normal => new FontStyle { Style = 0 };
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    /// <summary>A routed event, for handlers added with UIElement.AddHandler.</summary>
    public sealed class RoutedEvent
    {
        internal RoutedEvent(string name) { Name = name; }
        internal string Name { get; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException = null) { ErrorException = errorException; }
        public Exception ErrorException { get; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public SizeChangedEventArgs(Size previousSize, Size newSize) { PreviousSize = previousSize; NewSize = newSize; }
        public Size PreviousSize { get; }
        public Size NewSize { get; }
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; }
        public T NewValue { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public sealed class XmlLanguage
    {
        XmlLanguage(string tag) { IetfLanguageTag = tag; }
        public string IetfLanguageTag { get; }
        public static XmlLanguage GetLanguage(string ietfLanguageTag) => new XmlLanguage(ietfLanguageTag);
    }
}
