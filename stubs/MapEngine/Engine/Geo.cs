// Stand-in for the vendor map engine: coordinates, rectangles and small vector types.
using System;

namespace Nokia.CALTATO
{
    /// <summary>A position on the earth with the fix data that came with it.</summary>
    public interface IGeoCoordinates
    {
        double Latitude { get; set; }
        double Longitude { get; set; }
        double Altitude { get; set; }
        double Course { get; set; }
        double Speed { get; set; }
        double HorizontalAccuracy { get; set; }
        double VerticalAccuracy { get; set; }
        bool IsUnknown { get; set; }
        double DistanceTo(IGeoCoordinates other);
        double GetMostPreciseDistanceBetween(IGeoCoordinates other);
    }

    public class GeoCoordinates : IGeoCoordinates
    {
        /// <summary>Mean earth radius in metres used for all distances of the engine.</summary>
        public const double EarthRadius = 6371000.0;

        public GeoCoordinates() { }

        public GeoCoordinates(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Course { get; set; }
        public double Speed { get; set; }
        public double HorizontalAccuracy { get; set; }
        public double VerticalAccuracy { get; set; }
        public bool IsUnknown { get; set; }

        /// <summary>Great-circle distance in metres (haversine).</summary>
        public double DistanceTo(IGeoCoordinates other)
        {
            return Distance(Latitude, Longitude, other.Latitude, other.Longitude);
        }

        /// <summary>The same great-circle distance; the engine has no finer model.</summary>
        public double GetMostPreciseDistanceBetween(IGeoCoordinates other)
        {
            return DistanceTo(other);
        }

        internal static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double p1 = lat1 * Math.PI / 180, p2 = lat2 * Math.PI / 180;
            double dp = p2 - p1, dl = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Sin(dp / 2) * Math.Sin(dp / 2) + Math.Cos(p1) * Math.Cos(p2) * Math.Sin(dl / 2) * Math.Sin(dl / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>Initial bearing in degrees [0,360) from the first point to the second.</summary>
        internal static double Bearing(IGeoCoordinates from, IGeoCoordinates to)
        {
            double p1 = from.Latitude * Math.PI / 180, p2 = to.Latitude * Math.PI / 180;
            double dl = (to.Longitude - from.Longitude) * Math.PI / 180;
            double y = Math.Sin(dl) * Math.Cos(p2);
            double x = Math.Cos(p1) * Math.Sin(p2) - Math.Sin(p1) * Math.Cos(p2) * Math.Cos(dl);
            return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
        }

        /// <summary>The point a fraction of the way along the straight line between two points.</summary>
        internal static GeoCoordinates Between(IGeoCoordinates a, IGeoCoordinates b, double fraction)
        {
            return new GeoCoordinates(a.Latitude + (b.Latitude - a.Latitude) * fraction, a.Longitude + (b.Longitude - a.Longitude) * fraction);
        }
    }

    public interface IGeoRect
    {
        double North { get; set; }
        double South { get; set; }
        double East { get; set; }
        double West { get; set; }
    }

    public class GeoRect : IGeoRect
    {
        public double North { get; set; }
        public double South { get; set; }
        public double East { get; set; }
        public double West { get; set; }

        /// <summary>The smallest rectangle holding all given points.</summary>
        internal static GeoRect Around(System.Collections.Generic.IEnumerable<IGeoCoordinates> points)
        {
            GeoRect r = null;
            foreach (var p in points)
            {
                if (r == null) r = new GeoRect { North = p.Latitude, South = p.Latitude, East = p.Longitude, West = p.Longitude };
                r.North = Math.Max(r.North, p.Latitude); r.South = Math.Min(r.South, p.Latitude);
                r.East = Math.Max(r.East, p.Longitude); r.West = Math.Min(r.West, p.Longitude);
            }
            return r;
        }
    }

    public struct Vector2f { public float X; public float Y; }
    public struct Vector3f { public float X; public float Y; public float Z; }
    public struct Vector2s { public short x; public short y; }
    public struct Vector2us { public ushort x; public ushort y; }
    public struct ScreenSize { public uint Width; public uint Height; }
}
