// Stand-in for the vendor map engine: objects placed on a map (icons, routes, lines, layers, tile sources).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Windows.UI;
using Windows.Foundation;

namespace Nokia.CALTATO
{
    public interface IMapObject
    {
        uint Id { get; }
        MapObjectType MapObjectType { get; }
    }

    public interface IMapUserObject : IMapObject
    {
        bool Visible { get; set; }
        uint ZIndex { get; set; }
        void put_Visible(bool value);
    }

    /// <summary>Common state of the map objects of the engine.</summary>
    public abstract class MapUserObject : IMapUserObject
    {
        private static int lastId;

        protected MapUserObject(MapObjectType type)
        {
            Id = (uint)Interlocked.Increment(ref lastId);
            MapObjectType = type;
            Visible = true;
        }

        public uint Id { get; private set; }
        public MapObjectType MapObjectType { get; private set; }
        public bool Visible { get; set; }
        public uint ZIndex { get; set; }
        public void put_Visible(bool value) { Visible = value; }
        public void put_ZIndex(uint value) { ZIndex = value; }
    }

    public interface IMapIcon : IMapUserObject
    {
        Point AnchorPoint { get; set; }
        Size IconSize { get; set; }
        IGeoCoordinates Location { get; set; }
        string Svg { get; set; }
        void SetData(byte[] data);
        void put_AnchorPoint(Point value);
        void put_IconSize(Size value);
    }

    /// <summary>An image standing at a position; the image bytes or SVG are kept as given.</summary>
    public class MapIcon : MapUserObject, IMapIcon
    {
        public MapIcon() : base(MapObjectType.ICON) { }

        public Point AnchorPoint { get; set; }
        public Size IconSize { get; set; }
        public IGeoCoordinates Location { get; set; }
        public string Svg { get; set; }
        /// <summary>The bitmap last given with SetData.</summary>
        public byte[] Data { get; private set; }
        public void SetData(byte[] data) { Data = data; }
        public void put_AnchorPoint(Point value) { AnchorPoint = value; }
        public void put_IconSize(Size value) { IconSize = value; }
        public void put_Location(IGeoCoordinates value) { Location = value; }

        public static MapIcon CreateMapIcon() { return new MapIcon(); }
        public static MapIcon CreateMapIcon(byte[] bitmap) { var icon = new MapIcon(); icon.SetData(bitmap); return icon; }
        public static MapIcon CreateMapIcon(string svg) { return new MapIcon { Svg = svg }; }
        public static MapIcon CreateMapIcon(IIcon icon) { return CreateMapIcon(icon.BitmapSource()); }

        /// <summary>An icon of a map category (its number kept as the icon's category).</summary>
        public static MapIcon CreateMapIcon(uint category) { return new MapIcon { Category = category }; }

        /// <summary>An icon from a pixel buffer of the given size.</summary>
        public static MapIcon CreateMapIcon(uint width, uint height, byte[] data)
        {
            var pixels = new int[width * height];
            Buffer.BlockCopy(data, 0, pixels, 0, Math.Min(data.Length, pixels.Length * 4));
            var icon = CreateMapIcon(ImageUtils.BufferToBitmap(pixels, width, height));
            icon.IconSize = new Size(width, height);
            return icon;
        }

        public uint Category { get; private set; }
    }

    public interface IMapRoute : IMapUserObject
    {
        IRoute Route { get; set; }
        Color Color { get; set; }
        bool TrafficAlongRouteDisplayed { get; set; }
    }

    public class MapRoute : MapUserObject, IMapRoute
    {
        public MapRoute() : base(MapObjectType.ROUTE) { }

        public IRoute Route { get; set; }
        public Color Color { get; set; }
        public bool TrafficAlongRouteDisplayed { get; set; }
        public bool ManeuverNumberDisplayed { get; set; }
        public bool OutlineVisible { get; set; }
    }

    public interface ILineAttributes
    {
        uint Width { get; set; }
        Color Color { get; set; }
        CapStyle CapStyle { get; set; }
        JointStyle JointStyle { get; set; }
        void put_Width(uint value);
    }

    public class LineAttributes : ILineAttributes
    {
        public void put_Width(uint value) { Width = value; }
        public uint Width { get; set; }
        public Color Color { get; set; }
        public CapStyle CapStyle { get; set; }
        public JointStyle JointStyle { get; set; }
    }

    public interface IMapPolyline : IMapUserObject
    {
        ILineAttributes LineAttributes { get; set; }
        IList<IGeoCoordinates> Points { get; set; }
    }

    public interface IMapPolygon : IMapPolyline
    {
        Color FillColor { get; set; }
        bool IsValid { get; }
    }

    public class MapPolyline : MapUserObject, IMapPolyline
    {
        public MapPolyline() : base(MapObjectType.POLYLINE) { LineAttributes = new LineAttributes(); }
        protected MapPolyline(MapObjectType type) : base(type) { LineAttributes = new LineAttributes(); }
        public ILineAttributes LineAttributes { get; set; }
        public IList<IGeoCoordinates> Points { get; set; }
    }

    public class MapPolygon : MapPolyline, IMapPolygon
    {
        public MapPolygon() : base(MapObjectType.POLYGON) { }
        public Color FillColor { get; set; }
        /// <summary>A polygon needs three corners.</summary>
        public bool IsValid { get { return Points != null && Points.Count >= 3; } }
    }

    public interface IMapTrafficEvent : IMapObject
    {
        ITrafficEvent TrafficEvent { get; }
        IGeoCoordinates Position { get; }
    }

    public interface IMapTransitAccess : IMapObject
    {
        IGeoCoordinates Position { get; }
        ITransitAccessInfo TransitAccessInfo { get; }
    }

    public interface IMapTransitStop : IMapObject
    {
        ITransitStopInfo TransitStopInfo { get; }
    }

    /// <summary>A group of map objects shown and hidden together.</summary>
    public class MapLayer : MapUserObject
    {
        private readonly List<IMapUserObject> objects = new List<IMapUserObject>();

        public MapLayer() : base(MapObjectType.LAYER) { }

        public IList<IMapUserObject> Objects { get { lock (objects) return objects.ToList(); } }
        public void AddMapObject(IMapUserObject mapObject) { lock (objects) objects.Add(mapObject); }
        public void RemoveMapObject(IMapUserObject mapObject) { lock (objects) objects.Remove(mapObject); }
        public void RemoveAllMapObjects() { lock (objects) objects.Clear(); }
    }

    public interface IRasterTileUrlProvider
    {
        string ProvideTileUrl(uint x, uint y, uint zoomLevel);
    }

    public interface IRasterTileSource
    {
        string Name { get; }
    }

    /// <summary>Tiles drawn over the map from the URLs a provider gives: the stand-in map draws none, so only the settings are kept.</summary>
    public class RasterTileSource : IRasterTileSource
    {
        public RasterTileSource(string name, IRasterTileUrlProvider provider)
        {
            Name = name;
            MaxZoomLevel = 20;
        }

        public string Name { get; private set; }
        public RasterTileType Type { get; set; }
        public uint CacheTime { get; set; }
        public bool CoordinateShift { get; set; }
        public uint MinZoomLevel { get; private set; }
        public uint MaxZoomLevel { get; private set; }

        public void SetZoomLevelRange(uint minZoomLevel, uint maxZoomLevel)
        {
            MinZoomLevel = minZoomLevel;
            MaxZoomLevel = maxZoomLevel;
        }

        public void ClearCache(GeoRect area, uint minZoomLevel, uint maxZoomLevel) { }
        public void ResetNonExistingTiles() { }
    }
}
