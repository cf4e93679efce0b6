using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using GeoCoordinate = System.Device.Location.GeoCoordinate;
using Microsoft.Phone.Maps.Controls;

namespace CydeNo.Extensions
{
    /// <summary>
    /// The managed route object that includes route geometry and metadata.
    /// </summary>
    public class ManagedRoute
    {
        private readonly Nokia.CALTATO.IRoute route;

        /// <summary>
        /// A null route is allowed; the members below report -1 or null instead of throwing.
        /// </summary>
        internal ManagedRoute(Nokia.CALTATO.IRoute route)
        {
            this.route = route;
        }

        /// <summary>
        /// Gets the journey duration expressed in seconds.
        /// </summary>
        public int Duration 
        { 
            // Returns -1 when no route is wrapped, so callers can tell a missing route from a
            // zero-length trip.
            get 
            { return this.route == null ? -1 : (int)this.route.Duration; } 
        }

        /// <summary>
        /// Gets the total route length expressed in meters.
        /// </summary>
        public int Length 
        { 
            get 
            { return this.route == null ? -1 : (int)this.route.Length; } 
        }

        /// <summary>
        /// Gets the list of geographic coordinates that define the route geometry.
        /// </summary>
        public IEnumerable<GeoCoordinate> Geometry
        {
            // Unlike the members below, a null Geometry on a present route is not checked and
            // throws.
            get 
            { return this.route == null ? null : this.route.Geometry.Select(x => x.ToDeviceGeoCoordinate()); }
        }

        /// <summary>
        /// Gets the rectangular area that encapsulates the route.
        /// </summary>
        public LocationRectangle BoundingBox 
        {
            get 
            { return this.route == null || this.route.BoundingBox == null ? null : this.route.BoundingBox.ToDeviceLocationRectangle(); }
        }

        /// <summary>
        /// Gets the list of maneuvers that are part of the route.
        /// </summary>
        public IEnumerable<ManagedManeuver> Maneuvers 
        {
            get 
            { return this.route == null || this.route.Maneuvers == null ? null : this.route.Maneuvers.Select(x => new ManagedManeuver(x)); }
        }

        /// <summary>
        /// Gets the list of route elements that are part of the route.
        /// </summary>
        public IEnumerable<ManagedRouteElement> RouteElements 
        {
            get 
            { return this.route == null || this.route.RouteElements == null ? null : this.route.RouteElements.Select(x => new ManagedRouteElement(x)); }
        }

        /// <summary>
        /// Gets the <see cref="Nokia.NMAA.IRoute"/> this instance is built upon.
        /// </summary>
        internal Nokia.CALTATO.IRoute Route
        {
            get { return this.route; }
        }

        /// <summary>
        /// Gets the index of the given maneuver in the list of returned maneuvers.
        /// </summary>
        /// <param name="maneuver">The maneuver whose index you want to retrieve.</param>
        /// <returns>The index of the given maneuver in the list of returned maneuvers.</returns>
        public int GetManeuverIndex(ManagedManeuver maneuver)
        {
            // Lookup uses the native maneuver object, so a wrapper of a maneuver from another
            // route returns -1. A null maneuver throws.
            return this.route == null || this.route.Maneuvers == null ? -1 : this.route.Maneuvers.IndexOf(maneuver.Maneuver);
        }
    }
}
