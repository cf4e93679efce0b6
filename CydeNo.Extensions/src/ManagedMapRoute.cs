/*
 * Wraps a MapRoute and forwards its display settings to it: colour, visibility, outline, the
 * traffic and maneuver-number flags, and z-order. The route itself crosses as a ManagedRoute;
 * reading wraps the library route in a new object each time, and writing unwraps it. The public
 * constructor creates a new MapRoute, while assembly code can wrap an existing one and get it back
 * through MapRoute.
 */
using Nokia.CALTATO;
using Windows.UI;

namespace CydeNo.Extensions
{
    public class ManagedMapRoute
    {
        private readonly MapRoute mapRoute;
        public ManagedMapRoute()
        {
            mapRoute = new MapRoute();
        }

        internal ManagedMapRoute(MapRoute mapRoute)
        {
            this.mapRoute = mapRoute;
        }
        public Color Color
        {
            get { return mapRoute.Color; }
            set { mapRoute.Color = value; }
        }

        public int Id
        {
            get { return (int)mapRoute.Id; }
        }

        public bool ManeuverNumberDisplayed
        {
            get { return mapRoute.ManeuverNumberDisplayed; }
            set { mapRoute.ManeuverNumberDisplayed = value; }
        }

        public bool OutlineVisible
        {
            get { return mapRoute.OutlineVisible; }
            set { mapRoute.OutlineVisible = value; }
        }

        public ManagedRoute Route
        {
            get { return new ManagedRoute(mapRoute.Route); }
            // Stores value.Route, so assigning null throws NullReferenceException.
            set { mapRoute.Route = value.Route; }
            
        }

        public bool TrafficAlongRouteDisplayed
        {
            get { return mapRoute.TrafficAlongRouteDisplayed; }
            set { mapRoute.TrafficAlongRouteDisplayed = value; }
        }

        public bool Visible 
        {
            get { return mapRoute.Visible; }
            set { mapRoute.Visible = value; }
        }

        public int ZIndex
        {
            get { return (int)mapRoute.ZIndex; }
            // Negative values wrap in the unchecked cast to uint; for example, -1 becomes
            // 4294967295.
            set { mapRoute.ZIndex = (uint)value; }
        }

        internal MapRoute MapRoute
        {
            get { return mapRoute; }
        }
    }
}
