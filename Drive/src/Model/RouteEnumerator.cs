/*
 * Walks a route one maneuver at a time, as a non-generic IEnumerator. It yields each maneuver,
 * then the traffic events the traffic service reports for that maneuver's route elements, then
 * moves to the next maneuver. Current is therefore either a maneuver or a traffic event.
 */
using Nokia.CALTATO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Drive.Services.Interfaces;

namespace Drive.Model
{
    public class RouteEnumerator : IEnumerator
    {
        private readonly IRoute route;
        private readonly ITrafficService trafficService;
        /// <summary>
        /// A null maneuver enumerator means not started. A null element enumerator means the
        /// current maneuver's elements are not yet opened. A null traffic enumerator means Current
        /// is the maneuver.
        /// </summary>
        private IEnumerator<IManeuver> currentManeuer;
        private IEnumerator<IRouteElement> currentRouteElement;
        private IEnumerator<ITrafficEvent> currentTrafficEvent;

        public RouteEnumerator(IRoute route, ITrafficService trafficService)
        {
            this.route = route;
            this.trafficService = trafficService;
        }

        public object Current
        {
            get
            {
                object result = currentTrafficEvent != null
                ? (object)currentTrafficEvent.Current
                : currentManeuer.Current;
                return result;
            }
        }

        public bool MoveNext()
        {
            // The first call only starts the maneuvers, so an empty route returns false at once.
            if (currentManeuer == null)
            {
                currentManeuer = route.Maneuvers.GetEnumerator();
                return currentManeuer.MoveNext();
            }

            if (currentRouteElement == null)
            {
                currentRouteElement = currentManeuer.Current.RouteElements.GetEnumerator();
            }

            if (currentTrafficEvent != null && currentTrafficEvent.MoveNext())
            {
                return true;
            }

            currentTrafficEvent = null;

            while (currentRouteElement.MoveNext())
            {
                var element = currentRouteElement.Current;
                // Events are looked up per element by its road element and driving direction, and
                // elements with no events are skipped.
                var events = trafficService.RelevantTrafficEvents(element.RoadElement, element.DrivingDirection);
                if (events.Any() && (currentTrafficEvent = events.GetEnumerator()).MoveNext())
                {
                    return true;
                }
            }

            // Setting this to null makes the next call open the next maneuver's elements.
            currentRouteElement = null;

            return currentManeuer.MoveNext();
        }

        /// <summary>
        /// Clears all state, so the next MoveNext starts again from the first maneuver.
        /// </summary>
        public void Reset()
        {
            currentManeuer = null;
            currentRouteElement = null;
            currentTrafficEvent = null;
        }
    }
}
