using System.Device.Location;
using System.Collections.Generic;
using Windows.UI;
using System.Linq;

using Nokia.CALTATO;


namespace CydeNo.Extensions
{
    /// <summary>
    /// Read-only view of one transit leg; the stop, icon and line info properties each make a new
    /// wrapper on every read.
    /// </summary>
    public class ManagedTransitRouteElement
    {

        private readonly ITransitRouteElement transitRouteElement;

        internal ManagedTransitRouteElement(ITransitRouteElement transitRouteElement)
        {
            this.transitRouteElement = transitRouteElement;
        }

        /// <summary>
        /// Gets the first station that you arrive at when taking this route element.
        /// </summary>
        public ManagedTransitRouteStop ArrivalStation
        {
            // A new stop wrapper is made on every read.
            get { return new ManagedTransitRouteStop(transitRouteElement.ArrivalStation); }
        }

        /// <summary>
        /// Gets the estimated arrival time (first published time available).
        /// </summary>
        public System.DateTimeOffset ArrivalTime
        {
            get { return transitRouteElement.ArrivalTime; }
        }

        /// <summary>
        /// Gets the last station that you depart from when taking this route element.
        /// </summary>
        public ManagedTransitRouteStop DepartureStation
        {
            get { return new ManagedTransitRouteStop(transitRouteElement.DepartureStation); }
        }

        /// <summary>
        /// Gets the estimated departure time (first published time available).
        /// </summary>
        public System.DateTimeOffset DepartureTime
        {
            get { return transitRouteElement.DepartureTime; }
        }

        /// <summary>
        /// Gets the destination (sequence of stops) for a line.
        /// </summary>
        public string Destination
        {
            get { return transitRouteElement.Destination; }
        }

        /// <summary>
        /// Gets additional information about the transit route element.
        /// </summary>
        public ManagedTransitRouteElementAttribute ElementAttributes
        {
            get { return (ManagedTransitRouteElementAttribute)transitRouteElement.ElementAttributes; }
        }

        /// <summary>
        /// Gets the approximate geometry of the segment of the route between the two stops.
        /// </summary>
        public IEnumerable<GeoCoordinate> LineGeometry
        {
            // Lazy projection: each enumeration converts the native coordinates again and yields
            // new GeoCoordinate objects; call ToList to convert only once.
            get { return transitRouteElement.LineGeometry.Select(x => x.ToDeviceGeoCoordinate()); }
        }

        /// <summary>
        /// Gets the official name of the transit line.
        /// </summary>
        public string LineName
        {
            get { return transitRouteElement.LineName; }
        }

        /// <summary>
        /// Gets the visual style of the line.
        /// </summary>
        public ManagedTransitRouteElementLineStyle LineStyle
        {
            get { return (ManagedTransitRouteElementLineStyle)transitRouteElement.LineStyle; }
        }

        /// <summary>
        /// Gets the primary color of the line.
        /// </summary>
        public Color PrimaryLineColor
        {
            get { return transitRouteElement.PrimaryLineColor; }
        }

        /// <summary>
        /// Gets the secondary color of the line.
        /// </summary>
        public Color SecondaryLineColor
        {
            get { return transitRouteElement.SecondaryLineColor; }
        }

        /// <summary>
        /// Gets the system access logo.
        /// </summary>
        public ManagedIcon SystemAccessLogo
        {
            // A new icon wrapper is made on every read, like the other logo properties.
            get { return new ManagedIcon(transitRouteElement.SystemAccessLogo); }
        }

        /// <summary>
        /// Gets the transit system logo.
        /// </summary>
        public ManagedIcon SystemLogo
        {
            get { return new ManagedIcon(transitRouteElement.SystemLogo); }
        }

        /// <summary>
        /// Gets the full name of the transit system.
        /// </summary>
        public string SystemOfficialName
        {
            get { return transitRouteElement.SystemOfficialName; }
        }

        /// <summary>
        /// Gets the short name of the transit system, if one is available.
        /// </summary>
        public string SystemShortName
        {
            get { return transitRouteElement.SystemShortName; }
        }

        /// <summary>
        /// Gets transit information about the line.
        /// </summary>
        public ManagedTransitLineInfo TransitLineInfo
        {
            get { return new ManagedTransitLineInfo(transitRouteElement.TransitLineInfo); }
        }

        /// <summary>
        /// Gets the type of transit method used to travel in this route element.
        /// </summary>
        public ManagedTransitType TransitType
        {
            get { return (ManagedTransitType)transitRouteElement.TransitType; }
        }

        /// <summary>
        /// Gets a displayable, human-readable transit type.
        /// </summary>
        public string TransitTypeName
        {
            get { return transitRouteElement.TransitTypeName; }
        }

        /// <summary>
        /// Gets the estimated travel time for the route element in seconds.
        /// </summary>
        public int TravelTime
        {
            // In seconds; 1800 means 30 minutes.
            get { return (int)transitRouteElement.TravelTime; }
        }

        /// <summary>
        /// Gets an estimate of the time spent in the vehicle as if the vehicle were not delayed by traffic.
        /// </summary>
        public int VehicleTime
        {
            // Cast to int in the same way as TravelTime, with no traffic delay included.
            get { return (int)transitRouteElement.VehicleTime; }
        }
    }
}
