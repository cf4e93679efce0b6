/*
 * Implements RouteProvider on top of NMAARouteCalc. Each CalculateRoute call creates a calc for
 * one mode and keeps it in routeCalculations until it completes, fails to start, or is canceled.
 * Successful routes go into RoutingData under their mode. Listeners hear of results through
 * ResultReceivedEvent and of cancellations through CancelRouteEvent.
 */
using System.Collections.Generic;
using CydeNo.Extensions;

namespace CydeNo.UIComponents.Routes.RouteEngines.NMAA
{
    public class NMAARouteProvider : RouteProvider
    {
        private readonly List<NMAARouteCalc> routeCalculations = new List<NMAARouteCalc>();

        public override event RouteHandler ResultReceivedEvent = delegate { };

        protected override event RouteHandler CancelRouteEvent = delegate { };

        public override void CancelRouteCalculation()
        {
            // Walks the list backwards because OnCalculationCanceled removes each entry from the
            // list being iterated.
            for (int i = routeCalculations.Count - 1; i >= 0; i--)
            {
                OnCalculationCanceled(routeCalculations[i]);
            }
        }

        protected override void OnResultReceived(TransportMode mode, bool failed)
        {
            // The base bookkeeping runs before listeners are notified.
            base.OnResultReceived(mode, failed);
            if (ResultReceivedEvent != null)
            {
                ResultReceivedEvent(this, mode, failed);
            }
        }

        protected override void CalculateRoute(TransportMode mode)
        {
            NMAARouteCalc calc = new NMAARouteCalc(mode);
            routeCalculations.Add(calc);
            // The handler is attached before the calculation starts. If starting fails, the
            // handler is detached, failure is reported, and the calc is dropped from the list.
            calc.CalculationDoneEvent += OnCalculationDoneEvent;
            if (!calc.CalculateRoute(Start, End))
            {
                calc.CalculationDoneEvent -= OnCalculationDoneEvent;
                OnResultReceived(mode, true);
                routeCalculations.Remove(calc);
            }
        }

        private void OnCalculationCanceled(NMAARouteCalc calc)
        {
            if (calc == null)
            {
                return;
            }
            calc.CancelCalculation();
            routeCalculations.Remove(calc);
            if (CancelRouteEvent != null)
            {
                CancelRouteEvent(calc, calc.Mode, false);
            }
        }

        private void OnCalculationDoneEvent(object sender, ManagedRoutingProgressEventArgs routingArgs)
        {
            var calc = sender as NMAARouteCalc;
            if (calc == null)
            {
                return;
            }
            // Detached here so each calc reports at most once.
            calc.CalculationDoneEvent -= OnCalculationDoneEvent;

            routeCalculations.Remove(calc);
            var failure = false;

            if (routingArgs.ErrorCode == ManagedRouterError.NoError)
            {
                // The cache is cleared before the new route is stored. Routes for other modes
                // computed with the old end points are dropped, while this one is kept.
                if (ClearCacheFlag)
                {
                    ClearCache();
                    ClearCacheFlag = false;
                }

                RoutingData[calc.Mode] = routingArgs.Route;
            }
            else
            {
                failure = true;
                // An error after an end point changes also drops every stale mode before the flag
                // is reset.
                if (ClearCacheFlag)
                {
                    ClearCache();
                }
                ClearCacheFlag = false;
            }
            // An error code of -8990 suppresses the notification; the cache handling above still
            // happens.
            if ((int)routingArgs.ErrorCode != -8990 && ResultReceivedEvent != null)
            {
                ResultReceivedEvent(this, calc.Mode, failure);
            }
        }
        
        public NMAARouteProvider()
        {
        }
    }
}
