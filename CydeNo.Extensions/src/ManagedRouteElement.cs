using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Device.Location;
using Microsoft.Phone.Maps.Controls;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Represents a route element that is part of a route calculated by RoutingManager. 
    /// A route element represents a part of a road.
    /// </summary>
    public class ManagedRouteElement
    {
        private readonly Nokia.CALTATO.IRouteElement routeElement;

        internal ManagedRouteElement(Nokia.CALTATO.IRouteElement routeElement)
        {
            this.routeElement = routeElement;
        }

        /// <summary>
        /// Gets the type of route element.
        /// </summary>
        public ManagedRouteElementType ElementType
        {
            get { return (ManagedRouteElementType)this.routeElement.ElementType; }
        }

        /// <summary>
        /// Gets the list of geographic coordinates that define the route element geometry.
        /// </summary>
        public IEnumerable<GeoCoordinate> Geometry
        {
            get
            {
                // A deferred query: coordinates are converted on each enumeration, and a null
                // native geometry throws.
                return this.routeElement.Geometry.Select(x => x.ToDeviceGeoCoordinate());
            }
        }

        /// <summary>
        /// Gets an identifier that can be used to look up information about the route element.
        /// </summary>
        public string Id
        {
            get { return this.routeElement.Id; }
        }

        /// <summary>
        /// Gets data about the road element.
        /// </summary>
        public ManagedRoadElement RoadElement
        {
            // No null check is made; an element without road data still yields a wrapper, which
            // may fail when its members are read.
            get { return new ManagedRoadElement(this.routeElement.RoadElement); }
        }

        /// <summary>
        /// Gets data about the transit element.
        /// </summary>
        public ManagedTransitRouteElement TransitRouteElement
        {
            // Likewise wrapped without a null check; road elements may carry no transit data.
            get { return new ManagedTransitRouteElement(this.routeElement.TransitRouteElement); }
        }

        /// <summary>
        /// Gets the <see cref="Nokia.NMAA.IRouteElement"/> instance that this instance is built upon.
        /// </summary>
        internal Nokia.CALTATO.IRouteElement RouteElement
        {
            get { return this.routeElement; }
        }
    }
}
