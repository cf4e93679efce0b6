// Stand-in for the phone platform: writable bitmaps, path geometry and video brushes (System.Windows.Media), touch frames (System.Windows.Input), camera capture (Windows.Phone.Media.Capture).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Windows.Foundation;

namespace System.Windows.Media.Imaging
{
    /// <summary>A bitmap whose pixels (premultiplied ARGB, one int each) the program reads and writes.</summary>
    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight) { Resize(pixelWidth, pixelHeight); }
        public WriteableBitmap(BitmapSource source)
        {
            Resize(source.PixelWidth, source.PixelHeight);
            if (source is WriteableBitmap w) Array.Copy(w.Pixels, Pixels, Pixels.Length);
        }
        /// <summary>An element's picture: the size of the element (nothing is drawn, the pixels stay clear).</summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this(Math.Max(1, (int)((element as FrameworkElement)?.ActualWidth ?? 1)), Math.Max(1, (int)((element as FrameworkElement)?.ActualHeight ?? 1))) { }

        public int[] Pixels { get; private set; }

        void Resize(int w, int h) { PixelWidth = w; PixelHeight = h; Pixels = new int[Math.Max(0, w * h)]; }

        public override void SetSource(Stream streamSource)
        {
            base.SetSource(streamSource);
            Pixels = new int[PixelWidth * PixelHeight];
        }

        /// <summary>No render engine: an element draws nothing into the bitmap.</summary>
        public void Render(UIElement element, Transform transform) { }
        public void Invalidate() { }
    }

    public static class Extensions
    {
        /// <summary>Writes the bitmap's pixels scaled to the target size. The stand-in writes them as a lossless PNG picture.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < targetHeight; y++)
            {
                raw.WriteByte(0);
                int sy = bitmap.PixelHeight == 0 ? 0 : y * bitmap.PixelHeight / targetHeight;
                for (int x = 0; x < targetWidth; x++)
                {
                    int sx = bitmap.PixelWidth == 0 ? 0 : x * bitmap.PixelWidth / targetWidth;
                    int p = bitmap.Pixels.Length == 0 ? 0 : bitmap.Pixels[sy * bitmap.PixelWidth + sx];
                    raw.WriteByte((byte)(p >> 16)); raw.WriteByte((byte)(p >> 8)); raw.WriteByte((byte)p); raw.WriteByte((byte)(p >> 24));
                }
            }
            var w = new BinaryWriter(targetStream);
            w.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new MemoryStream();
            WriteBig(header, targetWidth); WriteBig(header, targetHeight);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(targetStream, "IHDR", header.ToArray());
            var zipped = new MemoryStream();
            using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true)) raw.WriteTo(z);
            Chunk(targetStream, "IDAT", zipped.ToArray());
            Chunk(targetStream, "IEND", new byte[0]);
        }

        static void WriteBig(Stream s, int v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBig(s, data.Length);
            var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(td, 0, td.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var b in td)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteBig(s, (int)~crc);
        }
    }
}

namespace System.Windows.Media
{
    public enum SweepDirection { Counterclockwise, Clockwise }
    public enum FillRule { EvenOdd, Nonzero }

    public abstract class PathSegment : DependencyObject { }
    public sealed class LineSegment : PathSegment { public Point Point { get; set; } }
    public sealed class ArcSegment : PathSegment
    {
        public Point Point { get; set; }
        public Size Size { get; set; }
        public bool IsLargeArc { get; set; }
        public SweepDirection SweepDirection { get; set; }
    }
    public sealed class PathSegmentCollection : Collection<PathSegment> { }

    [ContentProperty("Segments")]
    public sealed class PathFigure : DependencyObject
    {
        public Point StartPoint { get; set; }
        public bool IsClosed { get; set; }
        public PathSegmentCollection Segments { get; set; } = new PathSegmentCollection();
    }
    public sealed class PathFigureCollection : Collection<PathFigure> { }

    [ContentProperty("Figures")]
    public sealed class PathGeometry : Geometry
    {
        public PathFigureCollection Figures { get; set; } = new PathFigureCollection();
        public FillRule FillRule { get; set; }
    }

    public sealed class EllipseGeometry : Geometry
    {
        public Point Center { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    public abstract class TileBrush : Brush { public Stretch Stretch { get; set; } = Stretch.Fill; }
    public sealed class ImageBrush : TileBrush { public ImageSource ImageSource { get; set; } }
    /// <summary>A brush showing a video source (the camera preview); nothing is shown here.</summary>
    public sealed class VideoBrush : TileBrush
    {
        public object Source { get; private set; }
        public void SetSource(object source) => Source = source;
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }
    public sealed class GradientStopCollection : Collection<GradientStop> { }

    [ContentProperty("GradientStops")]
    public sealed class LinearGradientBrush : Brush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; } = new Point(1, 1);
        public GradientStopCollection GradientStops { get; set; } = new GradientStopCollection();
    }
}

namespace System.Windows.Input
{
    public sealed class TouchDevice
    {
        public int Id { get; internal set; }
        public UIElement DirectlyOver { get; internal set; }
    }

    public sealed class TouchPoint
    {
        public TouchPoint(TouchDevice device, Point position, TouchAction action) { TouchDevice = device; Position = position; Action = action; }
        public TouchDevice TouchDevice { get; }
        public Point Position { get; }
        public TouchAction Action { get; }
        public Size Size => new Size(1, 1);
    }

    public sealed class TouchPointCollection : Collection<TouchPoint> { }

    public sealed class TouchFrameEventArgs : EventArgs
    {
        readonly TouchPointCollection points;
        internal TouchFrameEventArgs(TouchPointCollection points, int timestamp) { this.points = points; Timestamp = timestamp; }
        public int Timestamp { get; }
        public TouchPoint GetPrimaryTouchPoint(UIElement relativeTo) => points.FirstOrDefault();
        public TouchPointCollection GetTouchPoints(UIElement relativeTo) => points;
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    /// <summary>Raw touch frames; the host reports them (PhoneHost gestures do not).</summary>
    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;

        /// <summary>Reports one touch frame of the given points over the element.</summary>
        public static void Report(UIElement over, params (Point position, TouchAction action)[] points)
        {
            var c = new TouchPointCollection();
            int id = 0;
            foreach (var p in points) c.Add(new TouchPoint(new TouchDevice { Id = id++, DirectlyOver = over }, p.position, p.action));
            FrameReported?.Invoke(null, new TouchFrameEventArgs(c, System.Environment.TickCount));
            // The primary point then reaches the element as the mouse and a manipulation: a finger put down enters it and presses,
            // a moved finger moves the mouse, a finger lifted releases and leaves it.
            if (c.Count == 0) return;
            var at = c[0].Position;
            if (c[0].Action == TouchAction.Down)
            {
                over.RaiseMouseEnter(new MouseEventArgs { OriginalSource = over, Position = at });
                over.RaiseMouseLeftButtonDown(new MouseButtonEventArgs { OriginalSource = over, Position = at });
                over.RaiseManipulationStarted(new ManipulationStartedEventArgs { OriginalSource = over, ManipulationContainer = over, ManipulationOrigin = at });
            }
            if (c[0].Action == TouchAction.Move) over.RaiseMouseMove(new MouseEventArgs { OriginalSource = over, Position = at });
            if (c[0].Action == TouchAction.Up)
            {
                over.RaiseMouseLeftButtonUp(new MouseButtonEventArgs { OriginalSource = over, Position = at });
                over.RaiseManipulationCompleted(new ManipulationCompletedEventArgs { OriginalSource = over, ManipulationContainer = over, ManipulationOrigin = at });
                over.RaiseMouseLeave(new MouseEventArgs { OriginalSource = over, Position = at });
            }
        }
    }
}

namespace Windows.Phone.Media.Capture
{
    public enum CameraSensorLocation { Back, Front }
    public enum CameraFocusStatus { NotLocked, Locked }

    public static class KnownCameraPhotoProperties
    {
        public static Guid LockedAutoFocusParameters { get; } = new Guid("b8b3f5f1-2b6e-4e1e-a6a1-0c6a6c6e0001");
    }

    /// <summary>A camera that delivers preview frames.</summary>
    public interface ICameraCaptureDevice
    {
        event TypedEventHandler<ICameraCaptureDevice, object> PreviewFrameAvailable;
        uint GetPreviewBufferYCbCr(byte[] pixels);
    }

    /// <summary>No camera on the host: no sensor location is available and opening fails.</summary>
    public sealed class PhotoCaptureDevice : ICameraCaptureDevice, IDisposable
    {
        readonly Dictionary<Guid, object> properties = new Dictionary<Guid, object>();
        public Windows.Foundation.Size CaptureResolution { get; private set; }
        public Windows.Foundation.Size PreviewResolution { get; private set; }
        public double SensorRotationInDegrees => 90;
        public event TypedEventHandler<ICameraCaptureDevice, object> PreviewFrameAvailable;
        public IAsyncAction SetPreviewResolutionAsync(Windows.Foundation.Size value)
            => global::System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(c => { PreviewResolution = value; return Task.CompletedTask; });
        public IAsyncOperation<CameraFocusStatus> ResetFocusAsync() => Task.FromResult(CameraFocusStatus.NotLocked).AsAsyncOperation();
        public void SetProperty(Guid propertyId, object value) => properties[propertyId] = value;
        /// <summary>Copies the last preview frame: no frame was ever taken, so nothing is copied.</summary>
        public uint GetPreviewBufferYCbCr(byte[] pixels) => 0;
        public static IReadOnlyList<CameraSensorLocation> AvailableSensorLocations => new CameraSensorLocation[0];
        public static bool IsFocusSupported(CameraSensorLocation sensor) => false;
        public static IAsyncOperation<PhotoCaptureDevice> OpenAsync(CameraSensorLocation sensor, Windows.Foundation.Size initialResolution)
            => global::System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run<PhotoCaptureDevice>(c => Task.FromException<PhotoCaptureDevice>(new InvalidOperationException("No camera.")));
        public void Dispose() { }
    }
}
