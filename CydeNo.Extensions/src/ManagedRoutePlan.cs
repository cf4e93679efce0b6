using System.Device.Location;

using Nokia.CALTATO;
using CydeNo;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Defines a route the <see cref="ManagedRouter"/> class should calculate.
    /// </summary>
    public class ManagedRoutePlan
    {
        /// <summary>
        /// Typed as the interface so the internal constructor can wrap any plan object the engine
        /// hands back.
        /// </summary>
        private readonly IRoutePlan routePlan;

        /// <summary>
        /// Create an empty plan.
        /// </summary>
        public ManagedRoutePlan()
        {
            routePlan = new RoutePlan();
        }

        /// <summary>
        /// Create a managed wrapper for an <see cref="IRoutePlan"/> object.
        /// </summary>
        /// <param name="routePlan">An <see cref="IRoutePlan"/> object.</param>
        internal ManagedRoutePlan(IRoutePlan routePlan)
        {
            // The plan is wrapped, not copied, so edits through this object change the engine's
            // plan.
            this.routePlan = routePlan;
        }

        /// <summary>
        /// Gets the <see cref="IRoutePlan"/> object wrapped by this <see cref="ManagedRoutePlan"/> object.
        /// </summary>
        internal IRoutePlan Plan { get{return routePlan;}}


        /// <summary>
        /// Append a new point to the end of the list of waypoints in the route.
        /// </summary>
        /// <param name="coord">A geographic coordinate.</param>
        public void AddStopover(GeoCoordinate coord)
        {
            // The managed coordinate is converted to the native type for each call; the plan keeps
            // no reference to the managed object.
            routePlan.AddStopover(coord.ToNmaaGeoCoordinate());
        }

        /// <summary>
        /// Gets a <see cref="ManagedRouteOptions"/> object describing a leg of the route
        /// ending at a given point.
        /// </summary>
        /// <param name="index">The index of a waypoint in the route.</param>
        /// <returns>The route-options value.</returns>
        public ManagedRouteOptions GetRouteOptionsAt(int index)
        {
            // Each call returns a new wrapper around the leg's native options, so setting a
            // property on it writes to the native options object the plan returned.
            return new ManagedRouteOptions(routePlan.GetRouteOptionsAt((uint)index));
        }

        /// <summary>
        /// Get the geographic coordinates for a waypoint.
        /// </summary>
        /// <param name="index">The index of a waypoint in the route.</param>
        /// <returns>A geographic coordinate.</returns>
        public GeoCoordinate GetStopoverAt(int index)
        {
            // The index is cast to uint the same way as in GetRouteOptionsAt, so negative values
            // are never a valid position.
            return routePlan.GetStopoverAt((uint)index).ToDeviceGeoCoordinate();
        }

        /// <summary>
        /// Insert a new waypoint into the list of waypoints in the route.
        /// </summary>
        /// <param name="coord">A geographic coordinate.</param>
        /// <param name="index">The index of a waypoint in the route.</param>
        public void InsertStopover(GeoCoordinate coord, int index)
        {
            // The index is passed as uint; a negative index wraps to a very large value instead of
            // meaning "from the end".
            routePlan.InsertStopover(coord.ToNmaaGeoCoordinate(), (uint)index);
        }

        /// <summary>
        /// Remove all waypoints from the list of waypoints in the route.
        /// </summary>
        public void RemoveAllStopovers()
        {
            routePlan.RemoveAllStopovers();
        }

        /// <summary>
        /// Remove a given waypoint from the list of waypoints in the route.
        /// </summary>
        /// <param name="index">The index of a waypoint in the route.</param>
        public void RemoveStopover(int index)
        {
            // The cast follows the same rule as the other index methods: only 0 to
            // StopoversCount() - 1 names a real waypoint.
            routePlan.RemoveStopover((uint)index);
        }

        /// <summary>
        /// Set new route-options settings to all legs of the route.
        /// </summary>
        /// <param name="options">A <see cref="ManagedRouteOptions"/> object</param>
        public void SetAllRouteOptions(ManagedRouteOptions options)
        {
            // Only the wrapped native options are passed, so later changes to that
            // ManagedRouteOptions act on the same native object the plan was given.
            routePlan.SetAllRouteOptions(options.Options);
        }

        /// <summary>
        /// Change the route-options settings on a leg of the route ending at a given waypoint.
        /// </summary>
        /// <param name="options">A <see cref="ManagedRouteOptions"/> object.</param>
        /// <param name="index">The index of a waypoint in the route.</param>
        public void SetRouteOptionsAt(ManagedRouteOptions options, int index)
        {
            // The index names the waypoint where the leg ends, so index 0 has no leg before it.
            routePlan.SetRouteOptionsAt(options.Options, (uint)index);
        }

        /// <summary>
        /// Get the number of waypoints in the route.
        /// </summary>
        /// <returns>A number of waypoints.</returns>
        public int StopoversCount()
        {
            return routePlan.StopoversCount();
        }
    }
}
