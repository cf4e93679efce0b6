// Stand-in for the phone platform: the platform map (Microsoft.Phone.Maps.Controls), with geographic rectangles and Web Mercator view math; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Maps
{
    public sealed class MapsApplicationContext
    {
        public string ApplicationId { get; set; }
        public string AuthenticationToken { get; set; }
    }

    public static class MapsSettings
    {
        public static MapsApplicationContext ApplicationContext { get; } = new MapsApplicationContext();
        /// <summary>Whether the user turned maps off on the phone: they are on here.</summary>
        public static bool IsMapsDisabled => false;
    }
}

namespace Microsoft.Phone.Maps.Controls
{
    public enum MapAnimationKind { None, Linear, Parabolic }
    public enum MapCartographicMode { Road, Aerial, Hybrid, Terrain }
    public enum MapColorMode { Light, Dark }

    /// <summary>A rectangle of latitudes and longitudes.</summary>
    public class LocationRectangle
    {
        public LocationRectangle() { }
        public LocationRectangle(double north, double west, double south, double east) { North = north; West = west; South = south; East = east; }
        public LocationRectangle(GeoCoordinate northWest, GeoCoordinate southEast) : this(northWest.Latitude, northWest.Longitude, southEast.Latitude, southEast.Longitude) { }
        public LocationRectangle(GeoCoordinate center, double width, double height)
            : this(center.Latitude + height / 2, center.Longitude - width / 2, center.Latitude - height / 2, center.Longitude + width / 2) { }
        public LocationRectangle(LocationRectangle locationRectangle) : this(locationRectangle.North, locationRectangle.West, locationRectangle.South, locationRectangle.East) { }

        public double North { get; set; }
        public double West { get; set; }
        public double South { get; set; }
        public double East { get; set; }
        public double WidthInDegrees => East >= West ? East - West : East - West + 360;
        public double HeightInDegrees => North - South;
        public GeoCoordinate Northwest => new GeoCoordinate(North, West);
        public GeoCoordinate Northeast => new GeoCoordinate(North, East);
        public GeoCoordinate Southwest => new GeoCoordinate(South, West);
        public GeoCoordinate Southeast => new GeoCoordinate(South, East);
        public GeoCoordinate Center => new GeoCoordinate((North + South) / 2, Normalize(West + WidthInDegrees / 2));
        public bool IsEmpty => HeightInDegrees <= 0 && WidthInDegrees <= 0;

        static double Normalize(double lon) => lon > 180 ? lon - 360 : lon;

        /// <summary>The smallest rectangle holding all the coordinates.</summary>
        public static LocationRectangle CreateBoundingRectangle(IEnumerable<GeoCoordinate> locations)
        {
            var list = locations.Where(l => l != null && !l.IsUnknown).ToList();
            if (list.Count == 0) throw new ArgumentException("No locations.", nameof(locations));
            return new LocationRectangle(list.Max(l => l.Latitude), list.Min(l => l.Longitude), list.Min(l => l.Latitude), list.Max(l => l.Longitude));
        }
        public static LocationRectangle CreateBoundingRectangle(params GeoCoordinate[] locations) => CreateBoundingRectangle((IEnumerable<GeoCoordinate>)locations);

        public bool Intersects(LocationRectangle rect) => rect != null && rect.South <= North && rect.North >= South && rect.West <= East && rect.East >= West;

        /// <summary>The common part of both, or null when they do not meet.</summary>
        public LocationRectangle GetIntersection(LocationRectangle rect)
            => Intersects(rect) ? new LocationRectangle(Math.Min(North, rect.North), Math.Max(West, rect.West), Math.Max(South, rect.South), Math.Min(East, rect.East)) : null;

        public bool Contains(GeoCoordinate c) => c.Latitude <= North && c.Latitude >= South && c.Longitude >= West && c.Longitude <= East;

        public override bool Equals(object obj) => obj is LocationRectangle r && r.North == North && r.South == South && r.East == East && r.West == West;
        public override int GetHashCode() => North.GetHashCode() ^ South.GetHashCode() ^ East.GetHashCode() ^ West.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:G}, {1:G}, {2:G}, {3:G}", North, West, South, East);
    }

    public sealed class GeoCoordinateCollection : Collection<GeoCoordinate> { }

    public abstract class MapElement : DependencyObject { }

    public sealed class MapPolyline : MapElement
    {
        public GeoCoordinateCollection Path { get; set; } = new GeoCoordinateCollection();
        public System.Windows.Media.Color StrokeColor { get; set; }
        public double StrokeThickness { get; set; }
    }

    public sealed class MapPolygon : MapElement
    {
        public GeoCoordinateCollection Path { get; set; } = new GeoCoordinateCollection();
        public System.Windows.Media.Color FillColor { get; set; }
        public System.Windows.Media.Color StrokeColor { get; set; }
        public double StrokeThickness { get; set; }
    }

    [System.Windows.Markup.ContentProperty("Content")]
    public sealed class MapOverlay : DependencyObject
    {
        public object Content { get; set; }
        public GeoCoordinate GeoCoordinate { get; set; }
        public Point PositionOrigin { get; set; }
        public DataTemplate ContentTemplate { get; set; }
    }

    public sealed class MapLayer : ObservableCollection<MapOverlay> { }

    public class MapCenterChangedEventArgs : EventArgs { }
    public class MapZoomLevelChangedEventArgs : EventArgs { }
    public class MapHeadingChangedEventArgs : EventArgs { }
    public class MapPitchChangedEventArgs : EventArgs { }
    public class MapTransformCenterChangedEventArgs : EventArgs { }
    public class MapResolveCompletedEventArgs : EventArgs { }
    public class MapViewChangedEventArgs : EventArgs
    {
        /// <summary>Whether the change was broken off before it ended (none is broken off here).</summary>
        public bool Canceled { get; internal set; }
    }
    public class MapViewChangingEventArgs : EventArgs { }

    /// <summary>
    /// The platform map: keeps its view (center, zoom, heading, pitch) and converts between coordinates and
    /// points of its viewport in Web Mercator (256 pixels for the world at zoom 0). It draws nothing; its layers' overlays show their content within it.
    /// </summary>
    public class Map : Control
    {
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(GeoCoordinate), typeof(Map), new PropertyMetadata(new GeoCoordinate(0, 0), (d, e) => ((Map)d).Changed(() => ((Map)d).CenterChanged?.Invoke(d, new MapCenterChangedEventArgs()))));
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(double), typeof(Map), new PropertyMetadata(1.0, (d, e) => ((Map)d).Changed(() => ((Map)d).ZoomLevelChanged?.Invoke(d, new MapZoomLevelChangedEventArgs()))));
        public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register("Heading", typeof(double), typeof(Map), new PropertyMetadata(0.0, (d, e) => ((Map)d).Changed(() => ((Map)d).HeadingChanged?.Invoke(d, new MapHeadingChangedEventArgs()))));
        public static readonly DependencyProperty PitchProperty = DependencyProperty.Register("Pitch", typeof(double), typeof(Map), new PropertyMetadata(0.0, (d, e) => ((Map)d).Changed(() => ((Map)d).PitchChanged?.Invoke(d, new MapPitchChangedEventArgs()))));
        public static readonly DependencyProperty CartographicModeProperty = DependencyProperty.Register("CartographicMode", typeof(MapCartographicMode), typeof(Map), null);
        public static readonly DependencyProperty ColorModeProperty = DependencyProperty.Register("ColorMode", typeof(MapColorMode), typeof(Map), null);

        public GeoCoordinate Center { get => (GeoCoordinate)GetValue(CenterProperty); set => SetValue(CenterProperty, value); }
        public double ZoomLevel { get => (double)GetValue(ZoomLevelProperty); set => SetValue(ZoomLevelProperty, Math.Max(1, Math.Min(20, value))); }
        public double Heading { get => (double)GetValue(HeadingProperty); set => SetValue(HeadingProperty, ((value % 360) + 360) % 360); }
        public double Pitch { get => (double)GetValue(PitchProperty); set => SetValue(PitchProperty, value); }
        public MapCartographicMode CartographicMode { get => (MapCartographicMode)GetValue(CartographicModeProperty); set => SetValue(CartographicModeProperty, value); }
        public MapColorMode ColorMode { get => (MapColorMode)GetValue(ColorModeProperty); set => SetValue(ColorModeProperty, value); }
        /// <summary>The pitch the map shows now: the set one, as nothing animates here.</summary>
        public double ActualPitch => Pitch;
        /// <summary>A number of its own for each map control.</summary>
        public int UniqueId { get; }
        static int ids;
        static readonly List<WeakReference<Map>> maps = new List<WeakReference<Map>>();

        public Map()
        {
            UniqueId = System.Threading.Interlocked.Increment(ref ids);
            lock (maps) { maps.RemoveAll(r => !r.TryGetTarget(out _)); maps.Add(new WeakReference<Map>(this)); }
        }

        /// <summary>The map control of that number (the engine's map draws into it and shows the same view), or null.</summary>
        public static Map FromUniqueId(int uniqueId)
        {
            lock (maps) return maps.Select(r => r.TryGetTarget(out var m) ? m : null).FirstOrDefault(m => m?.UniqueId == uniqueId);
        }
        public bool PedestrianFeaturesEnabled { get; set; }
        Point transformCenter = new Point(0.5, 0.5);
        /// <summary>The point of the viewport (fractions of its size) that the center is shown at; a change raises TransformCenterChanged.</summary>
        public Point TransformCenter
        {
            get => transformCenter;
            set { if (transformCenter == value) return; transformCenter = value; Changed(() => TransformCenterChanged?.Invoke(this, new MapTransformCenterChangedEventArgs())); }
        }
        public List<MapLayer> Layers { get; } = new List<MapLayer>();
        internal override IEnumerable<UIElement> VisualChildren => base.VisualChildren.Concat(Layers.SelectMany(l => l).Select(o => o.Content).OfType<UIElement>());

        public event EventHandler<MapCenterChangedEventArgs> CenterChanged;
        public event EventHandler<MapZoomLevelChangedEventArgs> ZoomLevelChanged;
        public event EventHandler<MapHeadingChangedEventArgs> HeadingChanged;
        public event EventHandler<MapPitchChangedEventArgs> PitchChanged;
        public event EventHandler<MapTransformCenterChangedEventArgs> TransformCenterChanged;
        public event EventHandler<MapResolveCompletedEventArgs> ResolveCompleted;
        public event EventHandler<MapViewChangedEventArgs> ViewChanged;
        public event EventHandler<MapViewChangingEventArgs> ViewChanging;

        bool resolvePending;
        /// <summary>Set while an animated SetView changes the view: its ViewChanged waits for the animation's end.</summary>
        bool animating, animated;

        /// <summary>A view property changed: its own event now; ViewChanged and one ResolveCompleted after the change settles.</summary>
        void Changed(Action raise)
        {
            ViewChanging?.Invoke(this, new MapViewChangingEventArgs());
            raise();
            if (animating) animated = true;
            else ViewChanged?.Invoke(this, new MapViewChangedEventArgs());
            Resolve();
        }

        /// <summary>The map is shown: its first draw ends with ResolveCompleted too.</summary>
        internal override void OnLoadedCore()
        {
            base.OnLoadedCore();
            Resolve();
        }

        /// <summary>One ResolveCompleted (drawing finished) once the UI thread is free.</summary>
        void Resolve()
        {
            if (resolvePending) return;
            resolvePending = true;
            Dispatcher.BeginInvoke(() => { resolvePending = false; ResolveCompleted?.Invoke(this, new MapResolveCompletedEventArgs()); });
        }

        public void SetView(GeoCoordinate center, double zoomLevel) => SetView(center, zoomLevel, Heading, Pitch, MapAnimationKind.None);
        public void SetView(GeoCoordinate center, double zoomLevel, MapAnimationKind animationKind) => SetView(center, zoomLevel, Heading, Pitch, animationKind);
        public void SetView(GeoCoordinate center, double zoomLevel, double heading) => SetView(center, zoomLevel, heading, Pitch, MapAnimationKind.None);
        public void SetView(GeoCoordinate center, double zoomLevel, double heading, MapAnimationKind animationKind) => SetView(center, zoomLevel, heading, Pitch, animationKind);
        public void SetView(GeoCoordinate center, double zoomLevel, double heading, double pitch) => SetView(center, zoomLevel, heading, pitch, MapAnimationKind.None);
        /// <summary>Shows the view; animated, the view is set at once and the change ends (ViewChanged) once the UI thread is free, as an animation ends later.</summary>
        public void SetView(GeoCoordinate center, double zoomLevel, double heading, double pitch, MapAnimationKind animationKind)
        {
            animating = animationKind != MapAnimationKind.None;
            try { Center = center; ZoomLevel = zoomLevel; Heading = heading; Pitch = pitch; }
            finally { animating = false; }
            if (!animated) return;
            animated = false;
            Dispatcher.BeginInvoke(() => ViewChanged?.Invoke(this, new MapViewChangedEventArgs()));
        }
        public void SetView(LocationRectangle boundingRectangle) => SetView(boundingRectangle, new Thickness(), MapAnimationKind.None);
        public void SetView(LocationRectangle boundingRectangle, MapAnimationKind animationKind) => SetView(boundingRectangle, new Thickness(), animationKind);
        public void SetView(LocationRectangle boundingRectangle, Thickness margin) => SetView(boundingRectangle, margin, MapAnimationKind.None);

        /// <summary>Centers the rectangle and takes the largest zoom at which it fits inside the margins.</summary>
        public void SetView(LocationRectangle boundingRectangle, Thickness margin, MapAnimationKind animationKind)
        {
            double w = Math.Max(1, Size.Width - margin.Left - margin.Right), h = Math.Max(1, Size.Height - margin.Top - margin.Bottom);
            double dx = Math.Abs(X(boundingRectangle.East) - X(boundingRectangle.West)), dy = Math.Abs(Y(boundingRectangle.South) - Y(boundingRectangle.North));
            double zoom = Math.Log(Math.Min(w / Math.Max(dx, 1e-12), h / Math.Max(dy, 1e-12)) / 256, 2);
            SetView(boundingRectangle.Center, Math.Max(1, Math.Min(20, zoom)), Heading, Pitch, animationKind);
        }

        Size Size => new Size(ActualWidth > 0 ? ActualWidth : 480, ActualHeight > 0 ? ActualHeight : 800);
        double Scale => 256 * Math.Pow(2, ZoomLevel);
        static double X(double lon) => (lon + 180) / 360;
        static double Y(double lat)
        {
            double s = Math.Sin(Math.Max(-85.05112878, Math.Min(85.05112878, lat)) * Math.PI / 180);
            return 0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI);
        }

        public Point ConvertGeoCoordinateToViewportPoint(GeoCoordinate geoCoordinate)
        {
            double dx = (X(geoCoordinate.Longitude) - X(Center.Longitude)) * Scale, dy = (Y(geoCoordinate.Latitude) - Y(Center.Latitude)) * Scale;
            double a = -Heading * Math.PI / 180;
            return new Point(Size.Width * TransformCenter.X + dx * Math.Cos(a) - dy * Math.Sin(a), Size.Height * TransformCenter.Y + dx * Math.Sin(a) + dy * Math.Cos(a));
        }

        public GeoCoordinate ConvertViewportPointToGeoCoordinate(Point viewportPoint)
        {
            double px = viewportPoint.X - Size.Width * TransformCenter.X, py = viewportPoint.Y - Size.Height * TransformCenter.Y;
            double a = Heading * Math.PI / 180;
            double dx = px * Math.Cos(a) - py * Math.Sin(a), dy = px * Math.Sin(a) + py * Math.Cos(a);
            double x = X(Center.Longitude) + dx / Scale, y = Y(Center.Latitude) + dy / Scale;
            double lon = x * 360 - 180, lat = 90 - 360 * Math.Atan(Math.Exp((y - 0.5) * 2 * Math.PI)) / Math.PI;
            if (lat > 90 || lat < -90 || lon > 180 || lon < -180) return null;
            return new GeoCoordinate(lat, lon);
        }
    }
}
