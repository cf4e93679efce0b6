/*
 * Holds a MapLayer that collects polylines through AddMapObject;
 * ManagedCoreMapProvider.AddMapObject hands the whole layer to the map provider through Layer.
 */
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedMapLayer
    {
        private readonly MapLayer layer;
        public ManagedMapLayer()
        {
            layer = new MapLayer();
        }

        internal MapLayer Layer
        {
            get { return layer; }
        }

        public void AddMapObject(OneWorld.PolylineBase polyline)
        {
            layer.AddMapObject(polyline.MapUserObject);
        }
    }
}
