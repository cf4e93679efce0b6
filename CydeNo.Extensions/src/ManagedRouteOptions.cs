using Nokia.CALTATO;
using CydeNo;

namespace CydeNo.Extensions
{
    /// <summary>
    /// A single set of route constraints describing how a route is to be calculated.
    ///
    /// A RouteOptions object is passed as argument to the Router class for calculating routes.
    /// </summary>
    public class ManagedRouteOptions
    {
        /// <summary>
        /// Every property reads and writes straight through to this native object, so changes made
        /// here are seen by any route plan that holds the same object.
        /// </summary>
        private readonly RouteOptions routeOptions;

        /// <summary>
        /// Create an empty route-options object.
        /// </summary>
        public ManagedRouteOptions()
        {
            // A new native RouteOptions starts with the engine's own defaults; no managed default
            // is applied here.
            routeOptions = new RouteOptions();
        }

        /// <summary>
        /// Create a managed wrapper for a RouteOptions object.
        /// </summary>
        /// <param name="routeOptions">A RouteOptions object.</param>
        internal ManagedRouteOptions(RouteOptions routeOptions)
        {
            // The instance is shared, not copied, so setters on this wrapper change the options
            // the route plan itself uses.
            this.routeOptions = routeOptions;
        }

        /// <summary>
        /// Gets and sets whether low-quality, unpaved roads are allowed on the route.
        /// </summary>
        public bool AllowDirtRoads
        {
            get { return routeOptions.AllowDirtRoads; }
            set { routeOptions.put_AllowDirtRoads(value); }
        }

        /// <summary>
        /// Gets and sets whether the route can include ferries.
        /// </summary>
        public bool AllowFerries
        {
            get { return routeOptions.AllowFerries; }
            set { routeOptions.put_AllowFerries(value); }
        }

        /// <summary>
        /// Gets and sets whether the route can include highways.
        /// </summary>
        public bool AllowHighways
        {
            get { return routeOptions.AllowHighways; }
            set { routeOptions.put_AllowHighways(value); }
        }

        /// <summary>
        /// Gets and sets whether the route is allowed through parks.
        /// </summary>
        public bool AllowParks
        {
            get { return routeOptions.AllowParks; }
            set { routeOptions.put_AllowParks(value); }
        }

        /// <summary>
        /// Gets and sets whether train and car ferries are allowed on the route.
        /// </summary>
        public bool AllowRailFerries
        {
            get { return routeOptions.AllowRailFerries; }
            set { routeOptions.put_AllowRailFerries(value); }
        }

        /// <summary>
        /// Gets and sets whether the route is allowed through toll roads.
        /// </summary>
        public bool AllowTollRoads
        {
            get { return routeOptions.AllowTollRoads; }
            set { routeOptions.put_AllowTollRoads(value); }
        }

        /// <summary>
        /// Gets and sets whether tunnels are allowed on the route.
        /// </summary>
        public bool AllowTunnels
        {
            get { return routeOptions.AllowTunnels; }
            set { routeOptions.put_AllowTunnels(value); }
        }

        /// <summary>
        /// Gets and sets the routing mode, for example fastest, shortest, and so on.
        /// </summary>
        public ManagedTRouteMode RouteMode
        {
            get { return (ManagedTRouteMode)routeOptions.RouteMode; }
            set { routeOptions.put_RouteMode((TRouteMode)value); }
        }
            
        /// <summary>
        /// Gets and sets the route type, for example pedestrian, car, and so on.
        /// </summary>
        public ManagedTRouteType RouteType
        {
            get { return (ManagedTRouteType)routeOptions.RouteType; }
            set { routeOptions.put_RouteType((TRouteType)value); }
        }

        /// <summary>
        /// Gets and sets the direction the travel vehicle is heading ("heading").
        /// </summary>
        public int StartDirection
        {
            get { return routeOptions.StartDirection; }
            set { routeOptions.put_StartDirection(value); }
        }

        /// <summary>
        /// Gets and sets the maximum number of transit changes allowed on a transit route.
        /// </summary>
        public int TransitMaximumChanges
        {
            // The native count is unsigned; a value above int.MaxValue would come back negative
            // from this cast.
            get { return (int)routeOptions.TransitMaximumChanges; }
            // A negative value cast to uint wraps to a very large count, for example -1 becomes
            // 4294967295, so callers should pass zero or more.
            set { routeOptions.put_TransitMaximumChanges((uint)value); }
        }
            
        /// <summary>
        /// Gets and sets the smallest allowed time allowance for a change from one mode of transport to another.
        /// </summary>
        public int TransitMinimumChangeTime
        {
            // The native value is unsigned, and this cast goes back to int the same way as
            // TransitMaximumChanges.
            get { return (int)routeOptions.TransitMinimumChangeTime; }
            // A negative value wraps when cast to uint, for example -1 becomes 4294967295, instead
            // of being rejected.
            set { routeOptions.put_TransitMinimumChangeTime((uint)value); }
        }

        /// <summary>
        /// Gets and sets the value for how the time spent walking is weighted in per-leg time estimates on a transit route.
        /// </summary>
        public double TransitWalkTimeMultiplier
        {
            get { return routeOptions.TransitWalkTimeMultiplier; }
            set { routeOptions.put_TransitWalkTimeMultiplier(value); }
        }

        /// <summary>
        /// Gets the RouteOptions object wrapped by this ManagedRouteOptions object.
        /// </summary>
        internal RouteOptions Options { get { return routeOptions; } }
        
        /// <summary>
        /// Returns whether a transit option, such as bus routes or rail paths, is allowed on the route.
        /// </summary>
        /// <param name="transitOption">A transit option.</param>
        /// <returns>True if the transit option is allowed on the route.</returns>
        public bool GetTransitOption(ManagedTransitOption transitOption)
        {
            // The managed enum is converted implicitly to the native TransitOption before the
            // engine is called.
            TransitOption option = (TransitOption)transitOption;

            return routeOptions.GetTransitOption(option);
        }
        

        /// <summary>
        /// Returns whether a transit type, for example buses or trams, is allowed on the route.
        /// </summary>
        /// <param name="transitType">A transit type.</param>
        /// <returns>True if the transit type is allowed on the route.</returns>
        public bool GetTransitTypeAllowed(ManagedTransitType transitType)
        {
            // The managed enum is converted implicitly to the native TransitType before the engine
            // is called.
            TransitType type = (TransitType)transitType;

            return routeOptions.GetTransitTypeAllowed(type);
        }
        
        /// <summary>
        /// Sets whether a transit option, such as bus routes or rail paths, is allowed on the route.
        /// </summary>
        /// <param name="transitOption">A transit option.</param>
        /// <param name="allow">A new value for the allowed property of the transit option.</param>
        public void SetTransitOption(ManagedTransitOption transitOption, bool allow)
        {
            // The option is converted the same way as in GetTransitOption, so a round trip through
            // set and get uses one mapping.
            TransitOption option = (TransitOption)transitOption;

            routeOptions.SetTransitOption(option, allow);
        }
        

        /// <summary>
        /// Sets whether a transit type, such as buses and trams, is allowed
        /// on the route.
        /// </summary>
        /// <param name="transitType">A transit type.</param>
        /// <param name="allow">A new value for the allowed property of the transit type.</param>
        public void SetTransitTypeAllowed(ManagedTransitType transitType, bool allow)
        {
            // The transit type is converted the same way as in GetTransitTypeAllowed.
            TransitType type = (TransitType)transitType;

            routeOptions.SetTransitTypeAllowed(type, allow);
        }
    }
}
