/*
 * A polygon map object. It keeps the caller's coordinate list in the base class and pushes a
 * filtered, converted copy to a library polygon, which also holds the line attributes and fill
 * color. Attribute and FillColor convert on every access, so each read returns a new value. Two
 * polygons are equal only with the same points in the same order, an equal fill color and equal
 * line attributes.
 */
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows.Media;
using Nokia.CALTATO;

namespace CydeNo.OneWorld
{
    public class Polygon : PolylineBase
    {
        private readonly IMapPolygon mapPolygon;

        public Polygon()
        {
            mapPolygon = new MapPolygon();
        }

        public override LineAttribute Attribute
        {
            // Each get builds a new LineAttribute, so changing a property on the returned object
            // does not reach the polygon. Assign the object back to apply the change.
            get { return LineAttribute.ConvertFrom(mapPolygon.LineAttributes); }
            set { mapPolygon.LineAttributes = LineAttribute.ConvertFrom(value); }
        }

        public override IList<GeoCoordinate> Points
        {
            get
            {
                return base.Points;
            }

            set
            {
                base.Points = value;
                // Null and Unknown coordinates are dropped only from the copy sent to the map. The
                // base list keeps them, so Points can hold more entries than there are drawn
                // vertices. The value must not be null, because Where throws on a null source.
                mapPolygon.Points = value.Where(point => point != null && point != GeoCoordinate.Unknown).Select(point => point.ToNmaaGeoCoordinate()).ToList();
            }
        }

        public Color FillColor
        {
            get { return ColorConvertFrom(mapPolygon.FillColor); }
            set { mapPolygon.FillColor = ColorConvertFrom(value); }
        }

        public bool IsValid
        {
            get { return mapPolygon.IsValid; }
        }

        internal uint Id
        {
            get { return ((Nokia.CALTATO.IMapObject)mapPolygon).Id; }
        }

        internal override IMapUserObject MapUserObject
        {
            get { return mapPolygon; }
        }

        public override bool Equals(IMapObject other)
        {
            var polygon = other as Polygon;

            if (polygon == null)
            {
                return false;
            }

            // This resolves to the static PolylineBase.Equals, which compares the point lists
            // element by element.
            if (Equals(this, polygon))
            {
                if (FillColor.Equals(polygon.FillColor))
                {
                    return (this.Attribute.Equals(polygon.Attribute));
                }
            }

            return false;
        }
    }
}
