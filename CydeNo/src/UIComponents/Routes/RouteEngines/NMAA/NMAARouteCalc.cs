/*
 * Runs one route calculation for a single transport mode through its own ManagedRouter. The
 * constructor subscribes to the router's progress event. CalculateRoute builds a two-stop plan
 * with mode-specific options and starts the router. The progress handler forwards only the final,
 * non-progress notification through CalculationDoneEvent, with this object as sender.
 * CancelCalculation and the finalizer stop the router.
 */
using CydeNo.Extensions;
using CydeNo.Services.Entities.Place;

namespace CydeNo.UIComponents.Routes.RouteEngines.NMAA
{
    internal class NMAARouteCalc
    {
        public RouteProvider.TransportMode Mode { get; private set; }
        /// <summary>
        /// Raised with the router's own arguments once a calculation stops reporting progress.
        /// NMAARouteProvider casts the sender back to this type.
        /// </summary>
        public event RouteCalculationResultHandler CalculationDoneEvent; 
        private readonly ManagedRouter router;

        public NMAARouteCalc(RouteProvider.TransportMode mode)
        {
            router = new ManagedRouter();
            router.RoutingProgressChanged += RouterRoutingProgressChanged;
            Mode = mode;
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object. It detaches the progress
        /// handler and cancels any running calculation.
        /// </summary>
        ~NMAARouteCalc()
        {
            router.RoutingProgressChanged -= RouterRoutingProgressChanged;
            CancelCalculation();
        }

        public void CancelCalculation()
        {
            router.Cancel();
        }

        /// <summary>
        /// Both search results must be non-null, because their Location is read directly. Returns
        /// the router's answer; NMAARouteProvider treats false as an immediate failure.
        /// </summary>
        public bool CalculateRoute(SearchResult start, SearchResult end)
        {
            var routePlan = new ManagedRoutePlan();
            routePlan.AddStopover(start.Location);
            routePlan.AddStopover(end.Location);

            // Car is the default, so Car and any mode not listed in the switch keep it.
            var mode = ManagedTRouteMode.Car;
            switch (Mode)
            {
                case RouteProvider.TransportMode.Walk:
                    mode = ManagedTRouteMode.Pedestrian;
                    break;
                case RouteProvider.TransportMode.Pt:
                    mode = ManagedTRouteMode.PublicTransport;
                    break;
            }

            var ropts = new ManagedRouteOptions
                            {
                                RouteMode = mode,
                                RouteType = ManagedTRouteType.Fastest
                            };
            // Every transit type listed here is allowed, whatever the transport mode.
            ropts.SetTransitTypeAllowed(ManagedTransitType.Metro, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.Tram, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.Bus, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.Ship, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.Train, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.Subway, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.LightRail, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.Funicular, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.HighSpeed, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.Cable, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.GondolaLift, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.Chairlift, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.Aerial, true);
            ropts.SetTransitTypeAllowed(ManagedTransitType.Monorail, true);
            // Pt requests use a transit walk time multiplier of 2; all other modes use 1.0.
            ropts.TransitWalkTimeMultiplier = Mode == RouteProvider.TransportMode.Pt ? 2 : 1.0;
            routePlan.SetAllRouteOptions(ropts);
            return router.Calculate(routePlan);
        }

        private void RouterRoutingProgressChanged(object sender, ManagedRoutingProgressEventArgs routingArgs)
        {
            // Null arguments and intermediate progress reports are dropped, so subscribers see
            // only the final result.
            if (routingArgs == null || routingArgs.InProgress)
            {
                return;
            }

            if (CalculationDoneEvent != null)
            {
                CalculationDoneEvent(this, routingArgs);
            }
        }
    }
}
