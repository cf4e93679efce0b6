/*
 * Helpers that read route geometry and maneuvers and measure along them. ExtractElementIds and
 * ExtractManeuverInfo copy route data into plain arrays; they return empty arrays on non-Apollo
 * builds or when a COMException occurs. FindFirstCommonRouteElement compares a stored id array
 * with a live element list from the end to find where two routes converge, and reports the meeting
 * point through out indexes. The length, duration and distance methods all walk polylines through
 * CalculateLength. Maneuver lookups match points through SimpleGeoCoordinatesEqual rather than by
 * reference.
 */
using System.Runtime.InteropServices;

using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Linq;
using Drive.Entities;
using HERE.Common;

namespace Drive.Utils
{
    public static class RoutingGeoHelper
    {
        public static string[] ExtractElementIds(IList<IRouteElement> routeElements)
        {
            if (!Drive.FrameworkExtensions.Device.HasApolloBuild)
            {
                return new string[0];
            }

            try
            {
                // ToArray runs the whole enumeration inside the try, so a COMException thrown
                // while reading any element is caught here instead of later in the caller.
                return routeElements.Select(it => it.Id).ToArray();
            }
            catch (COMException)
            {
                return new string[0];
            }
        }

        public static SimpleManeuverInfo[] ExtractManeuverInfo(IRoute route)
        {
            if (!Drive.FrameworkExtensions.Device.HasApolloBuild)
            {
                return new SimpleManeuverInfo[0];
            }

            try
            {
                // Each SimpleManeuverInfo is built from the route and one maneuver, fully read
                // before returning, so later work uses the array rather than the COM objects.
                return route.Maneuvers.Select(it => new SimpleManeuverInfo(route, it)).ToArray();
            }
            catch (COMException)
            {
                return new SimpleManeuverInfo[0];
            }
        }

        private static void PrintListInverted(String[] array)
        {
            for (int i = array.Length - 1; i >= 0; --i)
            {
            }
        }

        /// <summary>
        /// Minimum geometry length, in the units CalculateLength returns, that
        /// FindFirstDecentRouteElementAfter needs before it accepts an element.
        /// </summary>
        private const double DECENCY_THRESHOLD = 200;

        /// <summary>
        /// Finds the start of the shared tail of two routes. Example: A = [a,b,c,d] and B = [x,c,d]
        /// match d and c, then b differs from x. Both indexes step forward again, so the method
        /// returns c with routeAidx 2 and routeBidx 1. If the last elements differ, or either list
        /// is empty, it returns null with both indexes -1.
        /// </summary>
        public static IRouteElement FindFirstCommonRouteElement(String[] elementsRouteA, IList<IRouteElement> elementsRouteB, out int routeAidx, out int routeBidx)
        {
            IRouteElement elementInB;
            Boolean elementDoesNotExists = false;

            // Start from back of route and go back to 0 to find first common element. 
            routeAidx = elementsRouteA.Length - 1;
            routeBidx = elementsRouteB.Count - 1;
            while (routeAidx >= 0 && routeBidx >= 0)
            {
                elementInB = elementsRouteB[routeBidx];
                if (elementsRouteA[routeAidx] != elementInB.Id)
                {
                    // This holds only after at least one pair matched, so stepping back by one
                    // lands on the earliest matching pair.
                    if (((routeAidx + 1) < elementsRouteA.Length) && ((routeBidx + 1) < elementsRouteB.Count))
                    {
                        routeAidx++;
                        routeBidx++;
                        return elementsRouteB[routeBidx];
                    }
                    
                    // The very last elements differ, so the routes share no tail; the flag keeps
                    // the check after the loop from returning anything.
                    elementDoesNotExists = true;
                    routeAidx = -1;
                    routeBidx = -1;
                    break;
                }

                routeAidx--;
                routeBidx--;
            }

            // One list ran out while every compared pair matched; the loop left both indexes one
            // before the first shared element.
            if (!elementDoesNotExists && ((routeAidx + 1) < elementsRouteA.Length) && ((routeBidx + 1) < elementsRouteB.Count))
            {
                routeAidx++;
                routeBidx++;
                return elementsRouteB[routeBidx];
            }
            routeAidx = -1;
            routeBidx = -1;
            return null;
        }


        /// <summary>
        /// Scans forward from routeElementStartIndex, inclusive, and returns the first element
        /// whose geometry length reaches DECENCY_THRESHOLD. If none does, it returns null and sets
        /// the out index to -1.
        /// </summary>
        public static IRouteElement FindFirstDecentRouteElementAfter(IList<IRouteElement> routeElements, int routeElementStartIndex, out int decentElementIndex)
        {
            IRouteElement routeElement;
            double length = 0;
            for (decentElementIndex = routeElementStartIndex; decentElementIndex < routeElements.Count; decentElementIndex++)
            {
                routeElement = routeElements[decentElementIndex];
                length = CalculateLength(routeElement.Geometry);

                if (length >= DECENCY_THRESHOLD)
                {
                    return routeElement;
                }
            }

            decentElementIndex = -1;
            return null;
        }

        public static double CalculateDuration(IList<IRouteElement> routeElements)
        {
            return CalculateDurationAfter(routeElements, 0);
        }

        /// <summary>
        /// Sums the length divided by the road's average speed for each element from the start
        /// index on. A start index past the end gives 0.
        /// </summary>
        public static double CalculateDurationAfter(IList<IRouteElement> routeElements, int routeElementStartIndex)
        {
            return routeElements.Skip(routeElementStartIndex).Select(CalculateDuration).Sum();
        }

        /// <summary>
        /// The length of the element that ends at the maneuver's location is included before the
        /// loop stops. If no element ends there, the distance runs to the end of the list.
        /// </summary>
        public static double CalculateDistanceToManeuver(IList<IRouteElement> routeElements, int routeElementStartIndex, SimpleManeuverInfo maneuver)
        {
            IRouteElement routeElement;
            double distance = 0;

            for (int i = routeElementStartIndex; i < routeElements.Count; i++)
            {
                routeElement = routeElements[i];

                distance += CalculateLength(routeElement);

                if (routeElement.Geometry[routeElement.Geometry.Count-1].SimpleGeoCoordinatesEqual(maneuver.Location))
                {
                    break;
                }
            }

            return distance;
        }

        /// <summary>
        /// Skips element ids up to and including startElementId, then for each later id looks for a
        /// maneuver whose RouteElementIds contain it, and takes the first hit. If startElementId is
        /// absent, nothing is left to search and the default value is returned.
        /// </summary>
        public static SimpleManeuverInfo FindFirstManeuverAfter(SimpleManeuverInfo[] maneuverInfoList, string[] routeElements, string startElementId)
        {
            return routeElements.SkipWhile(it => it != startElementId).Skip(1)
                .Choose(routeElement => maneuverInfoList.TryFirst(it => it.RouteElementIds.Contains(routeElement)))
                .FirstOrDefault();
        }

        /// <summary>
        /// Walks the segments until the next one would reach half the total length, then projects
        /// along that segment's bearing from its start point. Example: segments of 100 and 300 give
        /// a half length of 200; the first segment is passed, and the point lies 100 along the
        /// second. A geometry with one point returns null.
        /// </summary>
        public static IGeoCoordinates FindMiddlePoint(IRouteElement routeElement)
        {
            var geoCoordinates = routeElement.Geometry;
            var totalDistance = CalculateLength(geoCoordinates);
            double currentDistance = 0;

            var previous = geoCoordinates[0];

            for (int i = 1; i < geoCoordinates.Count; ++i)
            {
                var current = geoCoordinates[i];
                var tempDistance = previous.GetPreciseDistanceBetween(current);

                if (tempDistance + currentDistance < totalDistance / 2)
                {
                    currentDistance += tempDistance;
                    previous = current;
                    continue;
                }

                var angle = previous.GetAngleBetween(current);
                var distance = totalDistance / 2 - currentDistance;
                
                return previous.GetCoordinatesByDistance(angle, distance);
            }

            return null;
        }

        public static double CalculateDuration(IRouteElement element)
        {
            var length = CalculateLength(element.Geometry);

            return length / element.RoadElement.AverageSpeed;
        }

        public static double CalculateLength(IRouteElement element)
        {
            return CalculateLength(element.Geometry);
        }

        /// <summary>
        /// A null geometry or one with fewer than two points measures 0; otherwise the result is
        /// the sum of the distances between consecutive points.
        /// </summary>
        public static double CalculateLength(IList<IGeoCoordinates> geoCoordinates)
        {
            double length = 0;

            if (geoCoordinates == null || geoCoordinates.Count < 2)
            {
                return 0;
            }

            var previous = geoCoordinates[0];
            for (int i = 1; i < geoCoordinates.Count; ++i)
            {
                var current = geoCoordinates[i];
                length += previous.GetMostPreciseDistanceBetween(current);
                previous = current;
            }

            return length;
        }

        /// <summary>
        /// Finds maneuver1 by location, using index 0 if there is no match. It then adds
        /// DistanceFromPrevious for each later maneuver up to and including the one at maneuver2's
        /// location. Example: distances [0,50,70,30] with maneuver1 at index 1 and maneuver2 at
        /// index 3 give 70 + 30 = 100. If maneuver2 is never matched, the sum runs to the end.
        /// </summary>
        public static int CalculateLengthBetween(SimpleManeuverInfo maneuver1,
                                                                SimpleManeuverInfo maneuver2,
                                                                SimpleManeuverInfo[] maneuvers)
        {
            var maneuver1Idx = 0;
            var distance = 0;

            for (int i = 0; i < maneuvers.Length; i++)
            {
                if (maneuvers[i].Location.SimpleGeoCoordinatesEqual(maneuver1.Location))
                {
                    maneuver1Idx = i;
                    break;
                }
            }

            for (int i = maneuver1Idx + 1; i < maneuvers.Length; i++)
            {
                distance += maneuvers[i].DistanceFromPrevious;
                if (maneuvers[i].Location.SimpleGeoCoordinatesEqual(maneuver2.Location))
                {
                    break;
                }
            }

            return distance;
        }

        /// <summary>
        /// Returns the maneuver after the first one at the same location. It returns null when that
        /// maneuver is the last one or no maneuver matches.
        /// </summary>
        public static IManeuver GetNextManeuver(IRoute route, IManeuver maneuver)
        {
            IManeuver nextManeuver = null;

            var maneuvers = route.Maneuvers;
            for (int i = 0; i < maneuvers.Count; i++)
            {
                if (maneuvers[i].GeoCoordinates.SimpleGeoCoordinatesEqual(maneuver.GeoCoordinates))
                {
                    // i greater than Count - 2 means i is the last index, so there is no following
                    // maneuver.
                    if (i > (maneuvers.Count - 2))
                    {
                        break;
                    }
                    nextManeuver = maneuvers[i + 1];
                    break;
                }
            }

            return nextManeuver;
        }
    }
}
