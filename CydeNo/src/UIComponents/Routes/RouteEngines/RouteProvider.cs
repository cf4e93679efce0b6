/*
 * Base class for route engines. It holds the start and end search results, a per-mode route cache,
 * and a flag marking that cache as stale. CalculateRoutes asks for every mode in an order led by
 * the preferred one. RequestRoute answers each mode from the cache, reports failure for a
 * disallowed mode, or hands it to the derived CalculateRoute. Moving Start or End sets
 * ClearCacheFlag, which hides cached routes from GetRoute until the derived class clears the cache
 * and resets the flag.
 */
using System;
using System.Collections.Generic;
using CydeNo.Services.Entities.Place;
using CydeNo.Extensions;
using CydeNo.OneWorld;

namespace CydeNo.UIComponents.Routes.RouteEngines
{
    public abstract class RouteProvider
    {
        public enum TransportMode
        {
            Car,
            Walk,
            Pt
        }

        #region consts

        /// <summary>
        /// Exclusive upper bounds on the start-to-end distance returned by GetDistanceTo, for
        /// walking and for public transport.
        /// </summary>
        private const int MaxWalkDistanceAllowed = 50000;
        private const int MaxPtDistanceAllowed = 100000;

        #endregion

        #region members

        private SearchResult start;
        private SearchResult end;

        /// <summary>
        /// Values are whatever route object the derived engine stores for each mode.
        /// </summary>
        protected readonly Dictionary<TransportMode, object> RoutingData = new Dictionary<TransportMode, object>();
        /// <summary>
        /// RequestRoute skips any mode listed here. OnResultReceived removes a mode once its result
        /// is reported.
        /// </summary>
        private readonly List<TransportMode> pendingRequests = new List<TransportMode>();

        #endregion

        #region events
        public abstract event RouteHandler ResultReceivedEvent; // May be raised only by derived class.

        protected abstract event RouteHandler CancelRouteEvent; // May be raised only by derived class.
        #endregion

        #region public functions

        // route engine required implementation
        public abstract void CancelRouteCalculation();

        // route engine required implementation
        protected abstract void CalculateRoute(TransportMode mode);

        public SearchResult Start
        {
            get { return start; }
            set
            {
                // Marks the cache stale when the new value is null, when there was no previous
                // start, or when ComparePositions reports the positions differ. The flag is never
                // cleared here.
                if (value == null ||
                    start == null ||
                    !CydeNo.OneWorld.MapMathHelper.ComparePositions(start.Location, value.Location, 3))
                {
                    ClearCacheFlag = true;
                }
                start = value;
            }
        }

        public SearchResult End
        {
            get { return end; }
            set
            {
                if (value == null ||
                    end == null ||
                    !CydeNo.OneWorld.MapMathHelper.ComparePositions(end.Location, value.Location, 3))
                {
                    ClearCacheFlag = true;
                }
                end = value;
            }
        }

        public bool ClearCacheFlag { get; set; }

        public TransportMode CurrentMode { get; set; }

        /// <summary>
        /// Counts entries regardless of ClearCacheFlag, so it can be false while GetRoute returns
        /// null.
        /// </summary>
        public bool CacheEmpty
        {
            get { return RoutingData.Count == 0; }
        }

        /// <summary>
        /// Does nothing unless both end points are set. A result flagged IsMyPosition and not
        /// IsPreserved is replaced by its Clone(). The backing fields are written directly, so the
        /// setters' cache check does not run. Example: priorityMode Car requests Car, then Pt, then
        /// Walk.
        /// </summary>
        public void CalculateRoutes(TransportMode priorityMode = TransportMode.Walk)
        {
            if (Start == null || End == null)
            {
                return;
            }

            if(start.IsMyPosition && !start.IsPreserved)
                start = start.Clone();
            if(end.IsMyPosition && !end.IsPreserved)
                end = end.Clone();

            foreach (TransportMode mode in GetPriorityQueue(priorityMode))
            {
                RequestRoute(mode);
            }
        }

        public void RequestRoute(TransportMode mode)
        {
            // already requested;
            if (pendingRequests.Contains(mode))
            {
                return;
            }

            if (!ModeAllowed(mode))
            {
                OnResultReceived(mode, true);
                return;
            }


            // A cached route is reported as a success without recalculating. A disallowed mode,
            // checked just above, is reported as failed without ever reaching the engine.
            if (GetRoute(mode) != null)
            {
                OnResultReceived(mode, false);
                return;
            }

            CalculateRoute(mode);
        }

        /// <summary>
        /// Returns null when no entry exists, and also while ClearCacheFlag is set even if an entry
        /// is present.
        /// </summary>
        public object GetRoute(TransportMode mode)
        {
            if (RoutingData.ContainsKey(mode) && !ClearCacheFlag)
            {
                return RoutingData[mode];
            }
            return null;
        }

        public void RemoveRoute(TransportMode mode)
        {
            if (RoutingData.ContainsKey(mode))
            {
                RoutingData[mode] = null;
                RoutingData.Remove(mode);
            }
        }

        #endregion

        protected virtual bool ModeAllowed(TransportMode mode)
        {
            // Any missing or unknown location disallows every mode, Car included. Example: a
            // distance of 60000 blocks Walk but allows Pt and Car.
            if (Start == null || End == null || 
                Start.Location == null || End.Location == null || 
                Start.Location.IsUnknown || End.Location.IsUnknown)
            {
                return false;
            }

            double distance = Start.Location.GetDistanceTo(End.Location);

            switch (mode)
            {
                case TransportMode.Walk:
                    return (distance < MaxWalkDistanceAllowed);
                case TransportMode.Pt:
                    return (distance < MaxPtDistanceAllowed);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Overrides must call this base so the mode leaves pendingRequests.
        /// </summary>
        protected virtual void OnResultReceived(TransportMode mode, bool failed)
        {
            pendingRequests.Remove(mode);
        }

        protected void ClearCache()
        {
            RoutingData.Clear();
        }
        #region private functions

        private static IEnumerable<TransportMode> GetPriorityQueue(TransportMode priorityMode)
        {
            switch (priorityMode)
            {
                case TransportMode.Pt:
                    return new[] { TransportMode.Pt, TransportMode.Car, TransportMode.Walk };
                case TransportMode.Car:
                    return new[] { TransportMode.Car, TransportMode.Pt, TransportMode.Walk };
                case TransportMode.Walk:
                default:
                    return new[] { TransportMode.Walk, TransportMode.Pt, TransportMode.Car };
            }
        }

        #endregion
    }
}
