using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Event data for ManagedRouter.RoutingProgressChanged; every property reads the wrapped native
    /// args when it is accessed.
    /// </summary>
    public class ManagedRoutingProgressEventArgs : System.EventArgs
    {
        private readonly IRoutingProgressArgs args;

        internal ManagedRoutingProgressEventArgs(IRoutingProgressArgs args)
        {
            this.args = args;
        }

        /// <summary>
        /// Gets an error code the route calculation has returned when finished.
        /// </summary>
        public ManagedRouterError ErrorCode
        {
            get { return (ManagedRouterError)args.ErrorCode; }
        }

        /// <summary>
        /// Gets whether the route calculation is still being updated.
        /// </summary>
        public bool InProgress
        {
            get { return args.InProgress; }
        }


        /// <summary>
        /// Gets the progress value the engine reports, passed through without scaling.
        /// </summary>
        public int ProgressValue
        {
            get { return args.ProgressValue; }
        }

        /// <summary>
        ///  Gets the calculated route.
        /// </summary>
        public ManagedRoute Route
        {
            // A new ManagedRoute wrapper is made on every read, so two reads give two separate
            // objects.
            get { return new ManagedRoute(args.Route); }
        }

        /// <summary>
        /// Gets a bit mask that specifies what route options (settings in the RouteOptions object)
        /// are unsatisfiable on the route.
        ///
        /// If a route option cannot be satisfied, the route will be returned anyway, with unsatisfiable
        /// options turned off as needed. For example, if the route-plan contains a transit route option,
        /// but there is no transit system covering the area between two route points, that leg of
        /// the route will turn transit routing off. In that case, the bit mask would include the
        /// ManagedRouteOptionViolated.AllowTransit bit.
        /// </summary>
        public ManagedViolatedOptions ViolatedOptions
        {
            get { return (ManagedViolatedOptions)args.ViolatedOptions; }
        }
    }
}
