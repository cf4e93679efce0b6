// Stand-in for the WinRT value types of Windows.Foundation that the engine's signatures use, until the phone stand-in has them.
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static implicit operator global::System.Windows.Point(Point p) { return new global::System.Windows.Point(p.X, p.Y); }
        public static implicit operator Point(global::System.Windows.Point p) { return new Point(p.X, p.Y); }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static implicit operator global::System.Windows.Size(Size s) { return new global::System.Windows.Size(s.Width, s.Height); }
        public static implicit operator Size(global::System.Windows.Size s) { return new Size(s.Width, s.Height); }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static implicit operator global::System.Windows.Rect(Rect r) { return new global::System.Windows.Rect(r.X, r.Y, r.Width, r.Height); }
        public static implicit operator Rect(global::System.Windows.Rect r) { return new Rect(r.X, r.Y, r.Width, r.Height); }
    }
}
