using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using Drive.Services.Interfaces;
using Drive.Model.Interfaces;
using Nokia.CALTATO;

namespace Drive.Utils
{
    public static class TrafficHelper
    {
        /// <summary>
        /// Calculates the length of the road element in meters
        /// </summary>
        /// <param name="roadElement">The road element</param>
        /// <returns>Length in meters</returns>
        public static double CalculateLength(this IRoadElement roadElement)
        {
            // Sums the distances between consecutive geometry points, assuming Scan pairs
            // neighbours. One point or none gives 0.
            return roadElement.Geometry.Scan((f, s) => f.DistanceTo(s)).Sum();
        }

        /// <summary>
        /// Calculates the speed limit in kilometer per hour
        /// </summary>
        /// <param name="trafficService">Traffic service</param>
        /// <param name="route">Route in question</param>
        /// <param name="roadElement">Required road element</param>
        /// <returns>Speed limit in kilometers per hour</returns>
        public static double CalculateSpeedLimit(this ITrafficService trafficService, IRoute route, IRoadElement roadElement)
        {
            // Only forward-direction events that lie on this route count toward the limit.
            var relevantTrafficEvents = trafficService.RelevantTrafficEvents(roadElement, DrivingDirection.Forwards).Where(x => x.IsOnRoute(route));

            return CalculateSpeedLimit(relevantTrafficEvents);
        }

        /// <summary>
        /// Calculates the speed limit in kilometer per hour
        /// </summary>
        /// <param name="events">Related traffic events</param>
        /// <returns>Speed limit in kilometers per hour</returns>
        public static double CalculateSpeedLimit(IEnumerable<ITrafficEvent> events)
        {
            // 0 means no limit is known, and callers treat 0 as "skip".
            var limit = 0d;
            foreach (var @event in events)
            {
                var speedLimit = @event.SpeedLimit;
                // A reported limit wins; the estimate is used only when the reported one is 0.
                if (speedLimit == 0)
                {
                    speedLimit = @event.EstimatedSpeedLimit;
                }

                // Keeps the lowest non-zero limit across events. Events that give 0 either way are
                // ignored.
                if (speedLimit != 0 && limit != 0)
                {
                    limit = Math.Min(speedLimit, limit);
                }
                else if (speedLimit != 0)
                {
                    limit = speedLimit;
                }
            }
            return limit;
        }

        /// <summary>
        /// Calculates the driving delay on a specific road element
        /// </summary>
        /// <param name="trafficService">Application traffic service</param>
        /// <param name="route">The route to get traffic events</param>
        /// <param name="roadElement">Interested road element</param>
        /// <returns>Calculated delay in seconds</returns>
        /// <remarks>
        /// Multiple conditions affect this method, but I'll explain the delayed portion of the route instead:
        /// When the driving speed drops below the recommended speed for a road element, the delay becomes apparent.
        /// The difference in times between driving at the speed limit and the current speed becomes the delay time on 
        /// that road element.
        /// </remarks>
        public static double CalculateDelay(this ITrafficService trafficService, IRoute route, IRoadElement roadElement)
        {
            var speedLimitKmh = trafficService.CalculateSpeedLimit(route, roadElement);

            return CalculateDelay(trafficService, roadElement, speedLimitKmh);
        }

        /// <summary>
        /// Calculates the driving delay on a specific road element, based on the speed limit provided as parameter
        /// </summary>
        /// <param name="trafficService">Application traffic service</param>
        /// <param name="roadElement">Interested road element</param>
        /// <param name="speedLimit">Speed limit for the road element</param>
        public static double CalculateDelay(this ITrafficService trafficService, IRoadElement roadElement, double speedLimit)
        {
            // Without a known limit there is no reference time, so no delay is reported.
            if (speedLimit == 0)
            {
                return 0;
            }

            // Convert speed limit to meters per second
            speedLimit = speedLimit / MeasureHelper.UNIT_MPS_TO_KPH;

            var length = roadElement.CalculateLength();
            // The max fixes the scenario where the delay goes under zero
            var delay = Math.Max(length / speedLimit - roadElement.TravelTime, 0);

            return delay;
        }

        /// <summary>
        /// Parses a route into a series of vicinities along this route depending upon certain parameters.
        /// </summary>
        /// <param name="route">The route for which vicinities are needed.</param>
        /// <param name="positionOnRoute">Current position of the driver to help calculate starting points correctly.</param>
        /// <param name="radius">Radius within which area should be covered from route</param>
        /// <param name="distance">Distance between two vicinity areas to be placed along the route</param>
        /// <returns>Returns the list of vicinity areas along the route compliant with the parameters passed into this method.</returns>
        public static IList<IVicinity> RouteToVicinity(IRoute route, GeoCoordinate positionOnRoute, uint radius, uint distance)
        {
            // Both this line and position.DistanceTo below use positionOnRoute before the null
            // check.
            GeoCoordinates position = GeoHelper.ToNMAACoordinates(positionOnRoute);
            double distanceCovered = 0;

            IList<IGeoCoordinates> routeGeo = route.Geometry;
            List<IVicinity> vicinityList = new List<IVicinity>();
            int carPositionIndex = 0;

            if (positionOnRoute != null)
            {
                // Skipping the route points which are more than a km from the driver's current position.
                while (carPositionIndex < routeGeo.Count() && routeGeo[carPositionIndex].DistanceTo(position) > 1000)
                {
                    carPositionIndex++;
                }
            }

            // The first point is always added. After that, points are added until the summed
            // spacing reaches `distance`, and the last route point is never reached by the spacing
            // check.
            for (int index = carPositionIndex; index < routeGeo.Count() && distance > distanceCovered; index++)
            {
                if (index > carPositionIndex && index < routeGeo.Count() - 1)
                {
                    var lastAddedVicinity = vicinityList.Last();
                    var nextRoutePoint = routeGeo[index + 1];
                    var nextDistance = lastAddedVicinity.GeoCoordinates.DistanceTo(nextRoutePoint);

                    // 1.154 is about 2/sqrt(3). Points closer than this factor times the radius to
                    // the last vicinity are skipped, so circles are not packed too tightly.
                    if (nextDistance < 1.154 * radius)
                    {
                        continue;
                    }

                    distanceCovered += nextDistance;
                }

                // The vicinity takes whole kilometres, rounded up so it covers the radius: 500 gives
                // 1, and 1500 gives 2.
                Vicinity vicinity = new Vicinity(routeGeo[index], (uint)Math.Ceiling(radius / 1000.0));
                vicinityList.Add(vicinity);
            }

            return vicinityList;
        }

        /// <summary>
        /// Calculates the driving delay on a specific traffic event
        /// </summary>
        /// <param name="trafficService">Application traffic service</param>
        /// <param name="trafficEvent">Traffic event to observe</param>
        /// <param name="route">The route to get traffic events</param>
        /// <param name="speedLimit">Worst speed limit, i.e. Lowest speed limit along the route.</param>
        public static double CalculateDelay(this ITrafficService trafficService, ITrafficEvent trafficEvent, IRoute route, out double speedLimit)
        {
            // These are the route elements whose road element Id matches one the event affects.
            var affectedElements = trafficService.GetAffectedRoadElements(trafficEvent, route);

            // Let's calculate the delay along the route
            double totalDelay = 0;
            // Remains double.MaxValue if no affected element has a known limit. The delay is then
            // 0.
            speedLimit = double.MaxValue;
            foreach (var element in affectedElements)
            {
                var tmpSpeedLimit = trafficService.CalculateSpeedLimit(route, element.RoadElement);
                if (tmpSpeedLimit != 0)
                {
                    speedLimit = Math.Min(tmpSpeedLimit, speedLimit);
                    // Passing the limit just found avoids a second event lookup inside
                    // CalculateDelay.
                    totalDelay += trafficService.CalculateDelay(element.RoadElement, tmpSpeedLimit);
                }
            }

            return totalDelay;
        }

        /// <summary>
        /// Gets the affected road elements of the traffic event
        /// </summary>
        /// <param name="trafficService">Traffic service</param>
        /// <param name="trafficEvent">Traffic event to observe</param>
        /// <param name="route">Route to observe</param>
        /// <returns>Route elements that have true assertion for the matching and direction criteria</returns>
        private static IRouteElement[] GetAffectedRoadElements(this ITrafficService trafficService, ITrafficEvent trafficEvent, IRoute route)
        {
            // This is an inner join on the road element Id. Route order is kept, and a route
            // element is repeated if the event lists its Id more than once.
            var affectedElements = route.RouteElements.Join(
                trafficEvent.AffectedRoadElements,
                r => r.RoadElement.Id, tr => tr.Id,
                (r, tr) => r).ToArray();

            return affectedElements;
        }
    }
}
