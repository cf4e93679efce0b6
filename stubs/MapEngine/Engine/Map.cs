// Stand-in for the vendor map engine: the map view (state, projection, map objects) and its gestures. Draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Windows.Foundation;

namespace Nokia.CALTATO
{
    public delegate void EmptyEventHandler();
    public delegate void PropertyChangedHandler(string propertyName);

    /// <summary>The view of a map: what it shows and where.</summary>
    public interface IMap
    {
        IGeoCoordinates Center { get; set; }
        float ZoomLevel { get; set; }
        int ZoomScale { get; set; }
        int Heading { get; set; }
        int Pitch { get; set; }
        Rect ViewArea { get; set; }
        void MoveTo(IGeoCoordinates center, int zoomScale, int heading, int pitch, Animation animation);
        void MoveTo(IGeoRect geoRect, Rect pixelRect, Animation animation);
        void AddMapObject(IMapObject mapObject);
        void RemoveMapObject(IMapObject mapObject);
        IGeoCoordinates PixelToGeo(Point pixelPoint);
        Point GeoToPixel(IGeoCoordinates geoPoint);
    }

    /// <summary>The engine side of a map control.</summary>
    public interface IMapExtension : IMap
    {
        bool TrafficVisible { get; set; }
        IList<IMapObject> SelectObjects(Rect rect);
    }

    /// <summary>
    /// The engine's map bound to one map control. Keeps the view state, projects with spherical
    /// mercator (256-pixel tiles) and raises PropertyChanged for each change and AnimationDone after a move.
    /// </summary>
    public class MapExtension : IMapExtension
    {
        private const double TileSize = 256;
        private const double ScaleAtLevelOne = 4096000;
        private readonly List<IMapObject> objects = new List<IMapObject>();
        private readonly List<IRasterTileSource> tileSources = new List<IRasterTileSource>();
        private readonly HashSet<MapTrafficLayer> trafficLayers = new HashSet<MapTrafficLayer>();
        private readonly HashSet<PoiCategory> hiddenPoiCategories = new HashSet<PoiCategory>();
        private readonly object sync = new object();
        private IGeoCoordinates center = new GeoCoordinates(0, 0);
        private float zoomLevel = 2;
        private float? perspectiveFrom, perspectiveTo;
        private bool locked;
        /// <summary>The platform map control this map draws into: both show one view.</summary>
        private readonly Microsoft.Phone.Maps.Controls.Map control;
        private bool syncing;

        public MapExtension(uint controlId)
        {
            control = Microsoft.Phone.Maps.Controls.Map.FromUniqueId((int)controlId);
            if (control != null) control.ViewChanged += (s, e) => FromControl();
            ControlId = controlId;
            MinZoomLevel = 0;
            MaxZoomLevel = 20;
            ViewArea = new Rect(0, 0, 480, 800);
            TransformCenter = new Point(0.5, 0.5);
            Language = "eng";
            PixelDensity = 96;
        }

        /// <summary>The id of the control this map belongs to.</summary>
        public uint ControlId { get; private set; }

        public event PropertyChangedHandler PropertyChanged;
        public event EmptyEventHandler AnimationDone;

        public IGeoCoordinates Center { get { return center; } set { put_Center(value); } }
        public float ZoomLevel { get { return zoomLevel; } set { put_ZoomLevel(value); } }
        public int ZoomScale { get { return ZoomLevelToZoomScale(zoomLevel); } set { put_ZoomScale(value); } }
        public int Heading { get; private set; }
        int IMap.Heading { get { return Heading; } set { put_Heading(value); } }
        public int Pitch { get; private set; }
        int IMap.Pitch { get { return Pitch; } set { put_Pitch(value); } }
        public Rect ViewArea { get; private set; }
        Rect IMap.ViewArea { get { return ViewArea; } set { put_ViewArea(value); } }
        public bool TrafficVisible { get; private set; }
        bool IMapExtension.TrafficVisible { get { return TrafficVisible; } set { put_TrafficVisible(value); } }
        public float MinZoomLevel { get; private set; }
        public float MaxZoomLevel { get; private set; }
        public int MinZoomScale { get { return ZoomLevelToZoomScale(MaxZoomLevel); } }
        public int MaxZoomScale { get { return ZoomLevelToZoomScale(MinZoomLevel); } }
        public bool WatermarkEnabled { get; private set; }
        public ViewType ViewType { get; private set; }
        public MapDetailLevel DetailLevel { get; private set; }
        public bool LandmarksVisibility { get; private set; }
        public bool TransitLayerVisible { get; private set; }
        public TransitLayerMode TransitLayerMode { get; private set; }
        public MapScheme ConfigurationScheme { get; private set; }
        public Point TransformCenter { get; private set; }
        public bool PanoramaCoverageVisible { get; private set; }
        public bool PanoramaStreetVisible { get; private set; }
        public GuidanceUpdateMode GuidanceUpdateMode { get; private set; }
        public bool FadingAnimations { get; private set; }
        public bool ExtrudedBuildingsVisible { get; private set; }
        public bool IsInvalidated { get; private set; }
        public bool IsAnimating { get { return false; } }
        public int PixelDensity { get; private set; }
        public int HorizonYCoordinate { get { return Pitch == 0 ? 0 : (int)(ViewArea.Height * Pitch / 180.0); } }
        public string Language { get; private set; }
        public IList<string> SupportedLanguages { get { return new List<string> { "eng", "ger", "fre", "spa", "ita", "chi" }; } }
        /// <summary>The commute shown on the map, if any.</summary>
        public IMyRoute ShownMyRoute { get; private set; }
        public ICommuteOverview ShownCommuteOverview { get; private set; }

        private void Set<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            Changed(name);
        }

        private void Changed(string name)
        {
            IsInvalidated = true;
            ToControl();
            var h = PropertyChanged;
            if (h != null) h(name);
        }

        public void put_Center(IGeoCoordinates value) { center = new GeoCoordinates(value.Latitude, value.Longitude); Changed("Center"); }
        public void put_ZoomLevel(float value) { var z = Math.Max(MinZoomLevel, Math.Min(MaxZoomLevel, value)); Set(ref zoomLevel, z, "ZoomLevel"); }
        public void put_ZoomScale(int value) { put_ZoomLevel(ZoomScaleToZoomLevel(value)); }
        public void put_Heading(int value) { int h = ((value % 360) + 360) % 360; if (h != Heading) { Heading = h; Changed("Heading"); } }
        public void put_Pitch(int value) { if (value != Pitch) { Pitch = value; Changed("Pitch"); } }
        public void put_ViewArea(Rect value) { ViewArea = value; Changed("ViewArea"); }
        public void put_TrafficVisible(bool value) { if (value != TrafficVisible) { TrafficVisible = value; Changed("TrafficVisible"); } }
        public void put_MinZoomLevel(float value) { MinZoomLevel = value; Changed("MinZoomLevel"); }
        public void put_MaxZoomLevel(float value) { MaxZoomLevel = value; Changed("MaxZoomLevel"); }
        public void put_MinZoomScale(int value) { put_MaxZoomLevel(ZoomScaleToZoomLevel(value)); }
        public void put_MaxZoomScale(int value) { put_MinZoomLevel(ZoomScaleToZoomLevel(value)); }
        public void put_WatermarkEnabled(bool value) { WatermarkEnabled = value; Changed("WatermarkEnabled"); }
        public void put_ViewType(ViewType value) { ViewType = value; Changed("ViewType"); }
        public void put_DetailLevel(MapDetailLevel value) { DetailLevel = value; Changed("DetailLevel"); }
        public void put_LandmarksVisibility(bool value) { LandmarksVisibility = value; Changed("LandmarksVisibility"); }
        public void put_TransitLayerVisible(bool value) { TransitLayerVisible = value; Changed("TransitLayerVisible"); }
        public void put_TransitLayerMode(TransitLayerMode value) { TransitLayerMode = value; Changed("TransitLayerMode"); }
        public void put_ConfigurationScheme(MapScheme value) { ConfigurationScheme = value; Changed("ConfigurationScheme"); }
        public void put_TransformCenter(Point value) { TransformCenter = value; Changed("TransformCenter"); }
        public void put_PanoramaCoverageVisible(bool value) { PanoramaCoverageVisible = value; Changed("PanoramaCoverageVisible"); }
        public void put_PanoramaStreetVisible(bool value) { PanoramaStreetVisible = value; Changed("PanoramaStreetVisible"); }
        public void put_GuidanceUpdateMode(GuidanceUpdateMode value) { GuidanceUpdateMode = value; Changed("GuidanceUpdateMode"); }
        public void put_FadingAnimations(bool value) { FadingAnimations = value; Changed("FadingAnimations"); }
        public void put_ExtrudedBuildingsVisible(bool value) { ExtrudedBuildingsVisible = value; Changed("ExtrudedBuildingsVisible"); }
        public void put_Language(string value) { Language = value; Changed("Language"); }

        /// <summary>Shows this map's view on its control.</summary>
        private void ToControl()
        {
            if (control == null || syncing) return;
            syncing = true;
            try { control.SetView(new System.Device.Location.GeoCoordinate(center.Latitude, center.Longitude), zoomLevel, Heading, Pitch); }
            finally { syncing = false; }
        }

        /// <summary>The control's view was set: this map takes it.</summary>
        private void FromControl()
        {
            if (syncing) return;
            syncing = true;
            try
            {
                put_Center(new GeoCoordinates(control.Center.Latitude, control.Center.Longitude));
                put_ZoomLevel((float)control.ZoomLevel);
                put_Heading((int)Math.Round(control.Heading));
                put_Pitch((int)Math.Round(control.Pitch));
            }
            finally { syncing = false; }
        }

        /// <summary>Moves at once (no frames are drawn) and reports the animation as done.</summary>
        public void MoveTo(IGeoCoordinates center, int zoomScale, int heading, int pitch, Animation animation)
        {
            put_Center(center);
            if (zoomScale > 0) put_ZoomScale(zoomScale);
            put_Heading(heading);
            put_Pitch(pitch);
            Done();
        }

        public void MoveTo(IGeoRect geoRect, Rect pixelRect, int heading, int pitch, Animation animation)
        {
            FitRect(geoRect, pixelRect);
            put_Heading(heading);
            put_Pitch(pitch);
            Done();
        }

        public void MoveTo(IGeoRect geoRect, Rect pixelRect, Animation animation)
        {
            FitRect(geoRect, pixelRect);
            Done();
        }

        private void FitRect(IGeoRect r, Rect pixelRect)
        {
            put_Center(new GeoCoordinates((r.North + r.South) / 2, (r.East + r.West) / 2));
            double w = Math.Max(1, pixelRect.Width > 0 ? pixelRect.Width : ViewArea.Width);
            double h = Math.Max(1, pixelRect.Height > 0 ? pixelRect.Height : ViewArea.Height);
            double dx = Math.Abs(MercX(r.East) - MercX(r.West));
            double dy = Math.Abs(MercY(r.North) - MercY(r.South));
            // World size in pixels needed so that the rectangle fills the pixel rectangle.
            double need = Math.Max(dx > 0 ? w / dx : double.MaxValue, dy > 0 ? h / dy : double.MaxValue);
            if (need < double.MaxValue) put_ZoomLevel((float)Math.Log(need / TileSize, 2));
        }

        private void Done()
        {
            var h = AnimationDone;
            if (h != null) h();
        }

        public void CancelAnimation() { }

        public void AddMapObject(IMapObject mapObject) { lock (sync) { if (!objects.Contains(mapObject)) objects.Add(mapObject); } Changed("MapObjects"); }
        public void RemoveMapObject(IMapObject mapObject) { lock (sync) objects.Remove(mapObject); Changed("MapObjects"); }
        /// <summary>The objects on this map.</summary>
        public IList<IMapObject> MapObjects { get { lock (sync) return objects.ToList(); } }
        public void AddRasterTileSource(IRasterTileSource source) { tileSources.Add(source); Changed("RasterTileSources"); }
        public void RemoveRasterTileSource(IRasterTileSource source) { tileSources.Remove(source); Changed("RasterTileSources"); }

        public bool SetAutomaticPerspective(float fromZoomLevel, float toZoomLevel)
        {
            if (fromZoomLevel > toZoomLevel) return false;
            perspectiveFrom = fromZoomLevel;
            perspectiveTo = toZoomLevel;
            return true;
        }

        public bool GetAutomaticPerspective(out float fromZoomLevel, out float toZoomLevel)
        {
            fromZoomLevel = perspectiveFrom ?? 0;
            toZoomLevel = perspectiveTo ?? 0;
            return perspectiveFrom.HasValue;
        }

        public void ResetAutomaticPerspective() { perspectiveFrom = perspectiveTo = null; }

        /// <summary>Objects, also those in layers, whose position lies within a finger's reach (20 px) of the point.</summary>
        public IList<IMapObject> SelectObjects(uint x, uint y)
        {
            return SelectObjects(new Rect(x - 20.0, y - 20.0, 40, 40));
        }

        public IList<IMapObject> SelectObjects(Rect rect)
        {
            var found = new List<IMapObject>();
            foreach (var o in MapObjects.SelectMany(m => m is MapLayer ? ((MapLayer)m).Objects.Cast<IMapObject>() : new[] { m }))
            {
                var at = PositionOf(o);
                if (at == null) continue;
                var p = GeoToPixel(at);
                if (p.X >= rect.X && p.X <= rect.X + rect.Width && p.Y >= rect.Y && p.Y <= rect.Y + rect.Height) found.Add(o);
            }
            return found;
        }

        private static IGeoCoordinates PositionOf(IMapObject o)
        {
            var icon = o as IMapIcon;
            if (icon != null) return icon.Location;
            var located = o as ILocatedMapObject;
            return located != null ? located.Position : null;
        }

        private double WorldSize { get { return TileSize * Math.Pow(2, zoomLevel); } }
        private static double MercX(double lon) { return (lon + 180) / 360; }
        private static double MercY(double lat)
        {
            lat = Math.Max(-85.05112878, Math.Min(85.05112878, lat));
            double s = Math.Sin(lat * Math.PI / 180);
            return 0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI);
        }

        public IGeoCoordinates PixelToGeo(Point pixelPoint)
        {
            double cx = ViewArea.X + ViewArea.Width * TransformCenter.X, cy = ViewArea.Y + ViewArea.Height * TransformCenter.Y;
            double x = MercX(center.Longitude) + (pixelPoint.X - cx) / WorldSize;
            double y = MercY(center.Latitude) + (pixelPoint.Y - cy) / WorldSize;
            double lon = x * 360 - 180;
            double lat = 90 - 360 * Math.Atan(Math.Exp((y - 0.5) * 2 * Math.PI)) / Math.PI;
            return new GeoCoordinates(lat, lon);
        }

        public Point GeoToPixel(IGeoCoordinates geoPoint)
        {
            double cx = ViewArea.X + ViewArea.Width * TransformCenter.X, cy = ViewArea.Y + ViewArea.Height * TransformCenter.Y;
            return new Point(cx + (MercX(geoPoint.Longitude) - MercX(center.Longitude)) * WorldSize,
                             cy + (MercY(geoPoint.Latitude) - MercY(center.Latitude)) * WorldSize);
        }

        public bool HasValidGeoCoordinates(IGeoCoordinates geoPoint)
        {
            return geoPoint != null && !geoPoint.IsUnknown && Math.Abs(geoPoint.Latitude) <= 90 && Math.Abs(geoPoint.Longitude) <= 180;
        }

        public void UpdateFromDiskcache() { Changed("Tiles"); }
        public void SelectTransitLine(ITransitLineInfo transitLineInfo) { SelectedTransitLine = transitLineInfo; Changed("TransitSelection"); }
        public void ClearTransitSelection() { SelectedTransitLine = null; Changed("TransitSelection"); }
        /// <summary>The transit line picked out on the map.</summary>
        public ITransitLineInfo SelectedTransitLine { get; private set; }

        public void ShowPoiCategory(PoiCategory category, bool visible)
        {
            if (visible) hiddenPoiCategories.Remove(category); else hiddenPoiCategories.Add(category);
            Changed("PoiCategories");
        }

        public int ZoomLevelToZoomScale(float zoomLevel) { return (int)Math.Round(ScaleAtLevelOne / Math.Pow(2, zoomLevel - 1)); }
        public float ZoomScaleToZoomLevel(int zoomScale) { return zoomScale <= 0 ? zoomLevel : (float)(1 + Math.Log(ScaleAtLevelOne / zoomScale, 2)); }

        public void Invalidate() { IsInvalidated = true; }
        public void ShowMyRoute(IMyRoute myRoute) { ShownMyRoute = myRoute; Changed("MyRoute"); }
        public void HideMyRoute(IMyRoute myRoute) { if (ShownMyRoute == myRoute) ShownMyRoute = null; Changed("MyRoute"); }
        public void ShowMyRouteCommuteOverview(ICommuteOverview myRouteOverview) { ShownCommuteOverview = myRouteOverview; Changed("MyRoute"); }
        public void SetTrafficLayerEnabled(MapTrafficLayer layer, bool enabled) { if (enabled) trafficLayers.Add(layer); else trafficLayers.Remove(layer); Changed("TrafficLayer"); }
        public bool IsTrafficLayerEnabled(MapTrafficLayer layer) { return trafficLayers.Contains(layer); }

        public bool TryLock() { lock (sync) { if (locked) return false; locked = true; return true; } }
        public void Lock() { while (!TryLock()) System.Threading.Thread.Sleep(1); }
        public void Unlock() { lock (sync) locked = false; }
    }

    /// <summary>A map object that stands at one position (used to pick objects by pixel).</summary>
    public interface ILocatedMapObject
    {
        IGeoCoordinates Position { get; }
    }

    /// <summary>One finger on the screen as the gesture engine gets it.</summary>
    public struct Touch_Point
    {
        public int id;
        public TouchAction action;
        public int posX;
        public int posY;
        public int touchRectWidth;
        public int touchRectHeight;
    }

    public class MapTapEventArgs : EventArgs { public Point Position { get; internal set; } }
    public class MapDoubleTapEventArgs : EventArgs { public Point Position { get; internal set; } }
    public class MapTouchAndHoldEventArgs : EventArgs { public Point Position { get; internal set; } }
    public class MapTwoFingerTapEventArgs : EventArgs { public Point Position { get; internal set; } }
    public class MapPanEventArgs : EventArgs { public Point Delta { get; internal set; } }
    public class MapFlickEventArgs : EventArgs { }
    public class MapPinchEventArgs : EventArgs { public double Scale { get; internal set; } }
    public class MapTwoFingerActiveEventArgs : EventArgs { public Point Position { get; internal set; } }

    /// <summary>
    /// Gesture recogniser: turns touch frames into taps, double taps, touch-and-hold, pans and pinches,
    /// moves the map for pans and pinches and raises the gesture events.
    /// </summary>
    public class Gesture
    {
        private const double MoveSlop = 10;
        private readonly IMapExtension map;
        private readonly Dictionary<MapGesture, MapGestureBehavior> behaviors = new Dictionary<MapGesture, MapGestureBehavior>();
        private Point down, last;
        private DateTime downTime, lastTapTime;
        private Point lastTap;
        private bool moved;
        private double pinchDistance;
        private int fingers;

        public Gesture(IMapExtension mapExtension) { map = mapExtension; }

        public event TypedEventHandler<Gesture, MapPanEventArgs> PanTriggered;
        public event TypedEventHandler<Gesture, MapPinchEventArgs> PinchTriggered;
        public event TypedEventHandler<Gesture, MapFlickEventArgs> FlickTriggered;
        public event TypedEventHandler<Gesture, MapTapEventArgs> TapTriggered;
        public event TypedEventHandler<Gesture, MapDoubleTapEventArgs> DoubleTapTriggered;
        public event TypedEventHandler<Gesture, MapTouchAndHoldEventArgs> TouchAndHoldTriggered;
        public event TypedEventHandler<Gesture, MapTwoFingerTapEventArgs> TwoFingerTapTriggered;
        public event TypedEventHandler<Gesture, MapTwoFingerActiveEventArgs> TwoFingerActiveTriggered;
        public event EmptyEventHandler GestureEnded;

        public void ConfigureGesture(MapGesture gesture, MapGestureBehavior behavior) { behaviors[gesture] = behavior; }

        public MapGestureBehavior GestureConfigured(MapGesture gesture)
        {
            MapGestureBehavior b;
            return behaviors.TryGetValue(gesture, out b) ? b : MapGestureBehavior.Default;
        }

        private bool Enabled(MapGesture g) { return GestureConfigured(g) != MapGestureBehavior.Disabled; }

        public void CancelKineticEngine() { }

        public void SetTouchPoints(Touch_Point[] points)
        {
            if (points == null || points.Length == 0) return;
            var p = new Point(points[0].posX, points[0].posY);
            if (points.Length >= 2)
            {
                var q = new Point(points[1].posX, points[1].posY);
                double dist = Math.Sqrt((p.X - q.X) * (p.X - q.X) + (p.Y - q.Y) * (p.Y - q.Y));
                var mid = new Point((p.X + q.X) / 2, (p.Y + q.Y) / 2);
                fingers = 2;
                if (points.Any(t => t.action == TouchAction.Up))
                {
                    if (!moved && Enabled(MapGesture.TwoFingerTap)) Raise(TwoFingerTapTriggered, new MapTwoFingerTapEventArgs { Position = mid });
                    End();
                    return;
                }
                if (pinchDistance > 0 && dist > 0 && Math.Abs(dist - pinchDistance) > MoveSlop && Enabled(MapGesture.Pinch))
                {
                    double scale = dist / pinchDistance;
                    moved = true;
                    map.ZoomLevel = (float)(map.ZoomLevel + Math.Log(scale, 2));
                    Raise(PinchTriggered, new MapPinchEventArgs { Scale = scale });
                    pinchDistance = dist;
                }
                else if (pinchDistance <= 0) pinchDistance = dist;
                Raise(TwoFingerActiveTriggered, new MapTwoFingerActiveEventArgs { Position = mid });
                return;
            }
            switch (points[0].action)
            {
                case TouchAction.Down:
                    down = last = p; downTime = DateTime.UtcNow; moved = false; pinchDistance = 0; fingers = 1;
                    break;
                case TouchAction.Move:
                    if (fingers != 1) break;
                    if (!moved && Math.Abs(p.X - down.X) < MoveSlop && Math.Abs(p.Y - down.Y) < MoveSlop)
                    {
                        if ((DateTime.UtcNow - downTime).TotalMilliseconds > 800 && Enabled(MapGesture.HoldingTouch))
                        {
                            Raise(TouchAndHoldTriggered, new MapTouchAndHoldEventArgs { Position = p });
                            moved = true;
                        }
                        break;
                    }
                    moved = true;
                    if (Enabled(MapGesture.Drag))
                    {
                        // The point under the finger stays under the finger.
                        var from = map.PixelToGeo(last);
                        var to = map.PixelToGeo(p);
                        var c = map.Center;
                        map.Center = new GeoCoordinates(c.Latitude + from.Latitude - to.Latitude, c.Longitude + from.Longitude - to.Longitude);
                        Raise(PanTriggered, new MapPanEventArgs { Delta = new Point(p.X - last.X, p.Y - last.Y) });
                    }
                    last = p;
                    break;
                case TouchAction.Up:
                    if (fingers == 1 && !moved)
                    {
                        bool twice = (DateTime.UtcNow - lastTapTime).TotalMilliseconds < 400 && Math.Abs(lastTap.X - p.X) < 30 && Math.Abs(lastTap.Y - p.Y) < 30;
                        if (twice && Enabled(MapGesture.DoubleTap))
                        {
                            lastTapTime = DateTime.MinValue;
                            map.ZoomLevel = map.ZoomLevel + 1;
                            Raise(DoubleTapTriggered, new MapDoubleTapEventArgs { Position = p });
                        }
                        else if (Enabled(MapGesture.Tap))
                        {
                            lastTapTime = DateTime.UtcNow; lastTap = p;
                            Raise(TapTriggered, new MapTapEventArgs { Position = p });
                        }
                    }
                    End();
                    break;
            }
        }

        private void End()
        {
            fingers = 0; pinchDistance = 0;
            var h = GestureEnded;
            if (h != null) h();
        }

        private void Raise<T>(TypedEventHandler<Gesture, T> handler, T args)
        {
            if (handler != null) handler(this, args);
        }
    }
}
