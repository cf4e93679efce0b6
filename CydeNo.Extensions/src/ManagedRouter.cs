using System;

using Nokia.CALTATO;
using CydeNo;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Calculates routes from a route plan.
    /// </summary>
    public class ManagedRouter
    {
        /// <summary>
        /// One native router per wrapper; its progress event is forwarded for the whole lifetime of
        /// this object.
        /// </summary>
        private readonly IRouter router;

        /// <summary>
        /// Create a Managed Router object.
        /// </summary>
        public ManagedRouter()
        {            
            router = new Router();
            // The handler is attached in the constructor so progress from the first Calculate call
            // is never missed, and it is never detached.
            router.RoutingProgressChanged += OnRoutingProgressChanged;
        }

        /// <summary>
        /// Raised periodically to monitor the progress of the online route calculations.
        /// </summary>
        public event EventHandler<ManagedRoutingProgressEventArgs> RoutingProgressChanged = delegate{};

        /// <summary>
        /// Gets and sets whether the Router object should always run in online mode, even
        /// if offline map data is available.
        /// </summary>
        public bool ForceOnline
        {
            get { return router.ForceOnline; }
            set { router.put_ForceOnline(value); }
        }
        
        /// <summary>
        /// Gets and sets whether the route should be calculated based on current traffic
        /// conditions.
        /// </summary>
        public bool UseTraffic
        {
            get { return router.UseTraffic; }
            set { router.put_UseTraffic(value); }
        }
        
        /// <summary>
        /// Calculate a route.
        /// </summary>
        /// <param name="plan">The RoutePlan object from which to produce the route.</param>
        /// <returns>
        /// True if calculating the route was successful. Failures can be due to lack of network access,
        /// data, or memory. The called method raises events to report success.
        /// </returns>
        public bool Calculate(ManagedRoutePlan plan)
        {
            // The result only says whether the calculation started or finished without an
            // immediate failure; the route itself comes through RoutingProgressChanged.
            return router.Calculate(plan.Plan);
        }
        
        /// <summary>
        /// Cancel an ongoing route calculation.
        /// </summary>
        public void Cancel()
        {
            router.Cancel();
        }
        
        /// <summary>
        /// Called periodically during the online route calculation to monitor the progress
        /// of the calculation.
        /// </summary>
        /// <param name="sender">The Router object that has raised the event.</param>
        /// <param name="args">The RoutingProgressArgs object containing routing progress data.</param>
        protected void OnRoutingProgressChanged(IRouter sender, IRoutingProgressArgs args)
        { 
            // Each native progress report is wrapped in new event args, with this wrapper, not the
            // native router, as the sender.
            RoutingProgressChanged(this, new ManagedRoutingProgressEventArgs(args));           
        }
    }
}
