using System.Device.Location;

using Nokia.CALTATO;


namespace CydeNo.Extensions
{
    /// <summary>
    /// Wraps the concrete native stop type, not an interface, unlike the other wrappers here.
    /// </summary>
    public class ManagedTransitRouteStop
    {

        private readonly TransitRouteStop transitRouteStop;

        internal ManagedTransitRouteStop(TransitRouteStop transitRouteStop)
        {
            this.transitRouteStop = transitRouteStop;
        }

        /// <summary>
        /// Gets additional information about the transit stop.
        /// </summary>
        public ManagedTransitRouteStopAttribute Attributes
        {
            get { return (ManagedTransitRouteStopAttribute)transitRouteStop.Attributes; }
        }

        /// <summary>
        /// Gets the egress location for the stop.
        /// </summary>
        public GeoCoordinate EgressCoordinates
        {
            // Each read makes a new converted GeoCoordinate; this also applies to
            // PlatformCoordinates.
            get { return transitRouteStop.EgressCoordinates.ToDeviceGeoCoordinate(); }
        }

        /// <summary>
        /// Gets the name of the stop.
        /// </summary>
        public string Name
        {
            get { return transitRouteStop.Name; }
        }

        /// <summary>
        /// Gets the location of the platform for the stop.
        /// </summary>
        public GeoCoordinate PlatformCoordinates
        {
            get { return transitRouteStop.PlatformCoordinates.ToDeviceGeoCoordinate(); }
        }

        /// <summary>
        /// Gets the level below ground level (BGL) of the boarding platform for this stop.
        /// </summary>
        public int PlatformLevel
        {
            get { return transitRouteStop.PlatformLevel; }
        }

        /// <summary>
        /// Gets additional information about the transit stop.
        /// </summary>
        public ManagedTransitStopInfo TransitStopInfo
        {
            // A new stop-info wrapper is made on every read.
            get { return new ManagedTransitStopInfo(transitRouteStop.TransitStopInfo); }
        }
    }
}
