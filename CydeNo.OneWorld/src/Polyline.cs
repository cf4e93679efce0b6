/*
 * A polyline map object. The base class keeps the caller's coordinate list, and a filtered,
 * converted copy goes to the library polyline. Line attributes are converted on each access, and
 * equality compares points only.
 */
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using Nokia.CALTATO;
using RefMapPolyline = Nokia.CALTATO.MapPolyline;

namespace CydeNo.OneWorld
{
    public class Polyline : PolylineBase
    {
        public Polyline()
        {
            MapPolyline = new RefMapPolyline();
        }

        public override LineAttribute Attribute
        {
            get { return LineAttribute.ConvertFrom(MapPolyline.LineAttributes); }
            set { MapPolyline.LineAttributes = LineAttribute.ConvertFrom(value); }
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
                // Null and Unknown coordinates are left out of the map's copy but stay in the base
                // list.
                MapPolyline.Points = value.Where(point => point != null && point != GeoCoordinate.Unknown).Select(point => point.ToNmaaGeoCoordinate()).ToList();
            }
        }

        internal override IMapUserObject MapUserObject
        {
            get { return MapPolyline; }
        }

        private IMapPolyline MapPolyline { get; set; }

        public override bool Equals(IMapObject mapObj)
        {
            // Any PolylineBase, including a Polygon, counts as equal when its points match,
            // because attributes and fill color are not compared.
            var polyline = mapObj as PolylineBase;

            return polyline != null && Equals(this, polyline);
        }
    }
}
