// Stand-in for the phone platform: System.Windows.Media (colors, brushes, transforms, images, VisualTreeHelper).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public static bool operator ==(Color x, Color y) => x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
        public static Color Blue => Color.FromArgb(255, 0, 0, 255);
        public static Color Gray => Color.FromArgb(255, 128, 128, 128);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
    }

    public abstract class Brush : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(Brush), new PropertyMetadata(1.0));
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public override string ToString() => Color.ToString();
    }

    public sealed class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
        public override bool Equals(object o) => o is FontFamily f && f.Source == Source;
        public override int GetHashCode() => Source?.GetHashCode() ?? 0;
    }

    public abstract class ImageSource : DependencyObject { }
    public abstract class CacheMode : DependencyObject { }
    public sealed class BitmapCache : CacheMode { }
    public abstract class Projection : DependencyObject { }

    public sealed class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty = DependencyProperty.Register("RotationX", typeof(double), typeof(PlaneProjection), null);
        public static readonly DependencyProperty RotationYProperty = DependencyProperty.Register("RotationY", typeof(double), typeof(PlaneProjection), null);
        public static readonly DependencyProperty RotationZProperty = DependencyProperty.Register("RotationZ", typeof(double), typeof(PlaneProjection), null);
        public static readonly DependencyProperty CenterOfRotationXProperty = DependencyProperty.Register("CenterOfRotationX", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.5));
        public static readonly DependencyProperty CenterOfRotationYProperty = DependencyProperty.Register("CenterOfRotationY", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.5));
        public static readonly DependencyProperty GlobalOffsetXProperty = DependencyProperty.Register("GlobalOffsetX", typeof(double), typeof(PlaneProjection), null);
        public static readonly DependencyProperty GlobalOffsetZProperty = DependencyProperty.Register("GlobalOffsetZ", typeof(double), typeof(PlaneProjection), null);
        public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }
        public double RotationY { get => (double)GetValue(RotationYProperty); set => SetValue(RotationYProperty, value); }
        public double RotationZ { get => (double)GetValue(RotationZProperty); set => SetValue(RotationZProperty, value); }
        public double CenterOfRotationX { get => (double)GetValue(CenterOfRotationXProperty); set => SetValue(CenterOfRotationXProperty, value); }
        public double CenterOfRotationY { get => (double)GetValue(CenterOfRotationYProperty); set => SetValue(CenterOfRotationYProperty, value); }
        public double GlobalOffsetX { get => (double)GetValue(GlobalOffsetXProperty); set => SetValue(GlobalOffsetXProperty, value); }
        public double GlobalOffsetZ { get => (double)GetValue(GlobalOffsetZProperty); set => SetValue(GlobalOffsetZProperty, value); }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public Point Transform(Point point) => TransformCore(point);
        internal virtual Point TransformCore(Point p) => p;
    }

    public abstract class Transform : GeneralTransform { }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), null);
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), null);
        public double X { get => (double)GetValue(XProperty); set => SetValue(XProperty, value); }
        public double Y { get => (double)GetValue(YProperty); set => SetValue(YProperty, value); }
        internal override Point TransformCore(Point p) => new Point(p.X + X, p.Y + Y);
    }

    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(ScaleTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(ScaleTransform), null);
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double CenterX { get => (double)GetValue(CenterXProperty); set => SetValue(CenterXProperty, value); }
        public double CenterY { get => (double)GetValue(CenterYProperty); set => SetValue(CenterYProperty, value); }
        internal override Point TransformCore(Point p) => new Point(CenterX + (p.X - CenterX) * ScaleX, CenterY + (p.Y - CenterY) * ScaleY);
    }

    public sealed class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), null);
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(RotateTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(RotateTransform), null);
        public double Angle { get => (double)GetValue(AngleProperty); set => SetValue(AngleProperty, value); }
        public double CenterX { get => (double)GetValue(CenterXProperty); set => SetValue(CenterXProperty, value); }
        public double CenterY { get => (double)GetValue(CenterYProperty); set => SetValue(CenterYProperty, value); }
        internal override Point TransformCore(Point p)
        {
            double a = Angle * Math.PI / 180, dx = p.X - CenterX, dy = p.Y - CenterY;
            return new Point(CenterX + dx * Math.Cos(a) - dy * Math.Sin(a), CenterY + dx * Math.Sin(a) + dy * Math.Cos(a));
        }
    }

    public sealed class CompositeTransform : Transform
    {
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(CompositeTransform), null);
        public double TranslateX { get => (double)GetValue(TranslateXProperty); set => SetValue(TranslateXProperty, value); }
        public double TranslateY { get => (double)GetValue(TranslateYProperty); set => SetValue(TranslateYProperty, value); }
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double CenterX { get => (double)GetValue(CenterXProperty); set => SetValue(CenterXProperty, value); }
        public double CenterY { get => (double)GetValue(CenterYProperty); set => SetValue(CenterYProperty, value); }
        internal override Point TransformCore(Point p)
        {
            var s = new ScaleTransform { ScaleX = ScaleX, ScaleY = ScaleY, CenterX = CenterX, CenterY = CenterY }.Transform(p);
            var r = new RotateTransform { Angle = Rotation, CenterX = CenterX, CenterY = CenterY }.Transform(s);
            return new Point(r.X + TranslateX, r.Y + TranslateY);
        }
    }

    public sealed class TransformGroup : Transform
    {
        public List<Transform> Children { get; set; } = new List<Transform>();
        internal override Point TransformCore(Point p) => Children.Aggregate(p, (q, t) => t.Transform(q));
    }

    public abstract class Geometry : DependencyObject { }

    public sealed class PointCollection : List<Point> { }

    public sealed class RectangleGeometry : Geometry
    {
        public static readonly DependencyProperty RectProperty = DependencyProperty.Register("Rect", typeof(Rect), typeof(RectangleGeometry), null);
        public Rect Rect { get => (Rect)GetValue(RectProperty); set => SetValue(RectProperty, value); }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    /// <summary>The element tree as the platform exposes it: the stand-in's tree is one (parents and children).</summary>
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference) => (reference as UIElement)?.ParentObject;
        public static int GetChildrenCount(DependencyObject reference) => (reference as UIElement)?.VisualChildren.Count() ?? 0;
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((UIElement)reference).VisualChildren.ElementAt(childIndex);
        /// <summary>No layout engine: every visible element of the subtree counts as hit.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
            => subtree.Descendants().Prepend(subtree).Where(u => u.Visibility == Visibility.Visible).Reverse();
    }

    /// <summary>Frame rendering: the stand-in raises Rendering only when the host asks (no render loop).</summary>
    public static class CompositionTarget
    {
        public static event EventHandler Rendering;
        internal static void RaiseRendering() => Rendering?.Invoke(null, EventArgs.Empty);
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8, BackgroundCreation = 16 }

    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Reads the picture's size from its header (PNG, JPEG), from the stream's start as the phone does; the pixels are not decoded.</summary>
        public virtual void SetSource(Stream streamSource)
        {
            if (streamSource.CanSeek) streamSource.Position = 0;
            var head = new byte[64 * 1024];
            int n = streamSource.Read(head, 0, head.Length);
            if (n > 24 && head[0] == 0x89 && head[1] == (byte)'P')
            {
                PixelWidth = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
                PixelHeight = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
                return;
            }
            for (int i = 2; i + 8 < n; )
            {
                if (head[i] != 0xFF) break;
                byte marker = head[i + 1];
                int len = (head[i + 2] << 8) | head[i + 3];
                if (marker >= 0xC0 && marker <= 0xC2)
                {
                    PixelHeight = (head[i + 5] << 8) | head[i + 6];
                    PixelWidth = (head[i + 7] << 8) | head[i + 8];
                    return;
                }
                i += 2 + len;
            }
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
        public int DecodePixelWidth { get; set; }
        public int DecodePixelHeight { get; set; }
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }
}
