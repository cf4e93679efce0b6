/*
 * Static helpers that turn route maneuvers, places and raw numbers into localized direction text
 * and into routing decisions. Maneuver text comes from GetManeuverAction. It switches on the
 * maneuver's action id and uses the IsStart, IsTransfer and IsEnd PtManeuver checks to tell
 * boarding, changing and leaving public transport apart. It then falls back to
 * GetRoadsideTranslation, GetLocalizedOrientation or a resource lookup. Distances and durations
 * are formatted from whole numbers through resource templates, and GetLocalizedDistance reads the
 * current map control's settings. GetSmartMode and CanRoute look at two search results to decide
 * which transport mode to suggest and whether a route request can go ahead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using CydeNo.Extensions;
using CydeNo.i18n;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.Routes;
using CydeNo.UIComponents.Routes.RouteEngines.NMAA;
using static CydeNo.UIComponents.Routes.RouteEngines.RouteProvider;
using RoadTrafficInfo = CydeNo.Extensions.ManagedTrafficEvent;
using Maneuver = CydeNo.Extensions.ManagedManeuver;



namespace CydeNo.UIComponents.Helper
{
    [SuppressMessage("ReSharper", "PartialTypeWithSinglePart")]
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    [SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed")]
    public class DirectionsHelper
    {
        /// <summary>
        /// Thresholds in meters, because GetDistanceTo returns meters. They are compared with a
        /// strict less-than, so exactly 1000 is no longer walking distance.
        /// </summary>
        public const int MaxWalkDistance = 1000;
        public const int MaxPtDistance = 5000;

        #region creating speach translations for roadside

        /// <summary>
        /// Picks the left or right arrival text by comparing the destination's longitude with the
        /// maneuver point's longitude. A start angle within 0–90 or 270–360, as ValueInRange
        /// judges, keeps "further east" as right; any other angle flips the mapping. Returns empty
        /// when the maneuver, its coordinate or the destination is missing or unknown.
        /// </summary>
        public static string GetRoadsideTranslation(Maneuver currentManeuver, GeoCoordinate destination)
        {
            if (currentManeuver == null || currentManeuver.GeoCoordinates == null ||
                destination == null || destination.IsUnknown)
            {
                return String.Empty;
            }

            //Direction information
            bool clockwise = MapMathHelper.ValueInRange(currentManeuver.StartAngle, 0, 90) ||
                             MapMathHelper.ValueInRange(currentManeuver.StartAngle, 270, 360);

            if (clockwise)
            {
                // Example: at heading 45, a destination at longitude 13.5 with the maneuver at
                // 13.4 yields the right-side text. Equal longitudes fall through to the left-side
                // text.
                return destination.Longitude > currentManeuver.GeoCoordinates.Longitude ? LocalizedResourceStrings.DIRECTIONS_MANEUVER_ARRIVAL_RIGHT : LocalizedResourceStrings.DIRECTIONS_MANEUVER_ARRIVAL_LEFT;
            }

            // Headings between the two ranges mirror the mapping, so a destination further east is
            // announced on the left.
            return destination.Longitude > currentManeuver.GeoCoordinates.Longitude ? LocalizedResourceStrings.DIRECTIONS_MANEUVER_ARRIVAL_LEFT : LocalizedResourceStrings.DIRECTIONS_MANEUVER_ARRIVAL_RIGHT;
        }

        #endregion

        /// <summary>
        /// Prefers the place's own title, then the first line of its formatted address. Only when
        /// no place is given at all does it fall back to the previous maneuver's road name. A place
        /// with neither a title nor an address yields empty, not the road name.
        /// </summary>
        public static string GetDirectionsPlaceTitle(SearchResult place, Maneuver previousManeuver = null)
        {
            if (place != null)
            {
                if (!String.IsNullOrEmpty(place.PlaceTitle)) // if user has already changed the text (typed)
                {
                    return place.PlaceTitle;
                }

                if (place.Address != null) // else make a formated address from address object
                {
                    // Only element 0 of the formatted address is used, and embedded newlines
                    // become spaces so the title is a single line.
                    return Address.GetFormattedAddress(place.Address, "PlacesHeaderAddress")[0].Replace(Environment.NewLine, " ");
                }
            }
            else if (previousManeuver != null && !String.IsNullOrEmpty(previousManeuver.RoadName))
            {
                return previousManeuver.RoadName;
            }
            return String.Empty;
        }

        /// <summary>
        /// Sums GetDistanceTo over each consecutive pair of points, giving the path length in
        /// meters. A null, empty or single-point list gives 0.
        /// </summary>
        public static double GetDistanceFromGeometry(IList<GeoCoordinate> geometry)
        {
            if (geometry != null)
            {
                double totalDistance = 0;
                for (int p = 1; p < geometry.Count; p++)
                {
                    totalDistance += geometry[p - 1].GetDistanceTo(geometry[p]);
                }

                return totalDistance;
            }

            return 0;
        }

        /// <summary>
        /// Formats a duration in seconds using at most two units: days and hours, hours and
        /// minutes, or minutes alone. Negative input returns empty.
        /// </summary>
        public static String GetLocalizedBaseTime(int baseTime, bool useUpperCase = false)
        {
            if (baseTime < 0)
            {
                return String.Empty;
            }

            // TimeSpan splits the seconds, so Days, Hours and Minutes are remainders, and leftover
            // seconds are dropped. Example: 90061 s gives 1 day, 1 hour and 1 minute. The result
            // is the one-day and one-hour strings joined by the comma template; the minute is
            // dropped because days are present.
            TimeSpan baseTimeSpawn = new TimeSpan(0, 0, baseTime);
            var min = baseTimeSpawn.Minutes;
            var hours = baseTimeSpawn.Hours;
            var days = baseTimeSpawn.Days;
            string result;
            var daysTemplate = useUpperCase ? LocalizedResourceStrings.TIME_DAYS_TEMPLATE_UPPERCASE : LocalizedResourceStrings.TIME_DAYS_TEMPLATE;
            var hoursTemplate = useUpperCase ? LocalizedResourceStrings.TIME_HOURS_TEMPLATE_UPPERCASE : LocalizedResourceStrings.TIME_HOURS_TEMPLATE;
            var minutesTemplate = useUpperCase ? LocalizedResourceStrings.TIME_MINUTES_TEMPLATE_UPPERCASE : LocalizedResourceStrings.TIME_MINUTES_TEMPLATE;
            var oneDayStr = useUpperCase ? LocalizedResourceStrings.TIME_ONE_DAY_UPPERCASE : LocalizedResourceStrings.TIME_ONE_DAY;
            var oneHourStr = useUpperCase ? LocalizedResourceStrings.TIME_ONE_HOUR_UPPERCASE : LocalizedResourceStrings.TIME_ONE_HOUR;

            // A count of exactly one day or one hour uses the dedicated singular string; any other
            // count goes through the numeric template.
            var dayPart = days == 1 ? oneDayStr : String.Format(daysTemplate, days);
            var hourPart = hours == 1 ? oneHourStr : String.Format(hoursTemplate, hours);

            if (days > 0)
            {
                // Minutes are never shown once days are present, and zero hours leaves only the
                // day part.
                result = hours == 0 ? dayPart : String.Format(LocalizedResourceStrings.COMMA_SEPARATED_VARIABLES, dayPart, hourPart);
            }
            else if (hours > 0)
            {
                result = min == 0 ? hourPart : String.Format(LocalizedResourceStrings.COMMA_SEPARATED_VARIABLES, hourPart, String.Format(minutesTemplate, min));
            }
            else
            {
                // Under an hour, the minute count is raised to at least 1. So any value from 0 to
                // 119 seconds shows as 1 minute, formatted with the template rather than a
                // singular string.
                result = String.Format(minutesTemplate, min > 1 ? min : 1);
            }
            return result;
        }

        /// <summary>
        /// Returns the distance alone when there are no transfers. Otherwise it puts the distance
        /// and the transfer count into the singular or plural transfer template. If the distance
        /// cannot be formatted (for example, a negative value), the result is empty even when
        /// transfers exist.
        /// </summary>
        public static String GetLocalizedInfo(int transfers, int distance)
        {
            if (transfers <= 0)
            {
                return GetLocalizedDistance(distance);
            }

            var loc = GetLocalizedDistance(distance);
            if (!string.IsNullOrEmpty(loc))
            {
                return String.Format(transfers == 1 ? LocalizedResourceStrings.DIRECTIONS_HEADER_ROUTE_INFO_TRANSFER_TEMPLATE : LocalizedResourceStrings.DIRECTIONS_HEADER_ROUTE_INFO_TRANSFERS_TEMPLATE, loc, transfers);
            }

            return String.Empty;
        }

        /// <summary>
        /// Converts the distance to translated text with a converter built from
        /// MapService.Current's map control settings, so MapService.Current and its MapControl must
        /// be set. A negative distance or a null converter result gives empty.
        /// </summary>
        public static String GetLocalizedDistance(int dist)
        {
            if (dist < 0)
            {
                return String.Empty;
            }

            var settings = MapService.Current.MapControl.Settings;
            var converter = new DistanceValueUnitObjectConverter(settings);
            var result = (ValueUnit)converter.Convert(dist, null, DistanceValueUnitObjectConverter.ConvertType.Default, null);
            if (result != null)
            {
                return result.Translation;
            }

            return String.Empty;
        }

        /// <summary>
        /// Maps a compass angle from 0 to 360 inclusive onto eight orientation strings, using
        /// 45-degree sectors whose edges sit at 23, 68, 113 and so on. Each sector includes its
        /// lower edge. Example: 67 is north-east and 68 is east. Angles outside 0–360 return empty.
        /// </summary>
        public static String GetLocalizedOrientation(int angle)
        {
            if (angle < 0 || 360 < angle)
            {
                return String.Empty;
            }

            string result = String.Empty;
            if (angle < 23)
            {
                result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_ORIENTATION_NORTH;
            }
            else if (angle < 68)
            {
                result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_ORIENTATION_NORTH_EAST;
            }
            else if (angle < 113)
            {
                result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_ORIENTATION_EAST;
            }
            else if (angle < 158)
            {
                result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_ORIENTATION_SOUTH_EAST;
            }
            else if (angle < 203)
            {
                result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_ORIENTATION_SOUTH;
            }
            else if (angle < 248)
            {
                result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_ORIENTATION_SOUTH_WEST;
            }
            else if (angle < 293)
            {
                result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_ORIENTATION_WEST;
            }
            else if (angle < 338)
            {
                result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_ORIENTATION_NORTH_WEST;
            }
            else if (angle <= 360)
            {
                result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_ORIENTATION_NORTH;
            }
            return result;
        }

        /// <summary>
        /// Suggests a transport mode from the straight-line distance between two search results. Pt
        /// is returned, regardless of the flags, whenever either result or its location is missing
        /// or unknown.
        /// </summary>
        public static TransportMode GetSmartMode(SearchResult start, SearchResult end, bool usePt = true, bool useWalk = true)
        {
            TransportMode transportMode = TransportMode.Pt;
            if (start != null && start.Location != null && end != null && end.Location != null && !start.Location.IsUnknown && !end.Location.IsUnknown)
            {
                var distance = start.Location.GetDistanceTo(end.Location);
                // Walking is chosen for trips under MaxWalkDistance when allowed; otherwise Pt is
                // used under MaxPtDistance.
                if (useWalk && distance < MaxWalkDistance)
                {
                    transportMode = TransportMode.Walk;
                }
                else if (usePt && distance < MaxPtDistance)
                {
                    transportMode = TransportMode.Pt;
                }
                else
                {
                    // Example: a 3000 m trip with usePt false, or any trip of at least 5000 m,
                    // falls through to car.
                    transportMode = TransportMode.Car;
                }
            }
            return transportMode;
        }

        /// <summary>
        /// A transfer is a transit maneuver that follows another transit maneuver with a different
        /// route name. A current maneuver that is not transit never counts.
        /// </summary>
        public static bool IsTransferManeuver(Maneuver currentManeuver, Maneuver previousManeuver)
        {
            if (currentManeuver == null || previousManeuver == null || currentManeuver.ActionId != ManagedActionId.Transit)
            {
                return false;
            }
            return previousManeuver.RouteName != currentManeuver.RouteName && previousManeuver.ActionId == ManagedActionId.Transit;
        }

        /// <summary>
        /// True at the first non-transit maneuver directly after a transit one, which is where the
        /// rider leaves public transport.
        /// </summary>
        public static bool IsEndPtManeuver(Maneuver currentManeuver, Maneuver previousManeuver)
        {
            return (currentManeuver != null && previousManeuver != null && previousManeuver.ActionId == ManagedActionId.Transit && currentManeuver.ActionId != ManagedActionId.Transit);
        }

        /// <summary>
        /// True for a transit maneuver that has no predecessor or follows a non-transit action. Two
        /// consecutive transit maneuvers never count as a start, even on different routes;
        /// IsTransferManeuver covers that case.
        /// </summary>
        public static bool IsStartPtManeuver(Maneuver currentManeuver, Maneuver previousManeuver)
        {
            return (currentManeuver != null && currentManeuver.ActionId == ManagedActionId.Transit && (previousManeuver == null || currentManeuver.ActionId != previousManeuver.ActionId));
        }

        /// <summary>
        /// Chooses the instruction text for a UI maneuver by its action id. Returns null for a
        /// missing maneuver, and stays null for departures and transit steps that do not qualify
        /// below.
        /// </summary>
        public static string GetManeuverAction(UIManeuver maneuver)
        {
            string maneuverAction = null;
            if (maneuver == null || maneuver.CurrentManeuver == null)
            {
                return maneuverAction;
            }

            switch (maneuver.CurrentManeuver.ActionId)
            {
                case ManagedActionId.Departure:
                    {
                        // Only a departure that is the first maneuver and has a successor gets a
                        // "head to" text. Its start angle is rounded by Convert.ToInt32 and mapped
                        // to a compass direction.
                        if ((maneuver.PreviousManeuver == null) && (maneuver.NextManeuver != null))
                        {
                            string maneuverHead = DirectionsHelper.GetLocalizedOrientation(Convert.ToInt32(maneuver.CurrentManeuver.StartAngle));
                            maneuverAction = String.Format(CultureInfo.InvariantCulture, LocalizedResourceStrings.DIRECTIONS_MANEUVER_HEAD_TO, maneuverHead);
                        }

                        break;
                    }

                case ManagedActionId.Drive:
                    {
                        // A drive step right after a transit leg reads as getting off; otherwise
                        // it tells on which side the destination lies.
                        maneuverAction = (IsEndPtManeuver(maneuver.CurrentManeuver, maneuver.PreviousManeuver)) ? LocalizedResourceStrings.DIRECTIONS_MANEUVER_PT_GET_OFF_SIMPLIFIED : DirectionsHelper.GetRoadsideTranslation(maneuver.CurrentManeuver, maneuver.DestinationCoordinates);
                        break;
                    }

                case ManagedActionId.Transit:
                    {
                        if (IsTransferManeuver(maneuver.CurrentManeuver, maneuver.PreviousManeuver) || IsStartPtManeuver(maneuver.CurrentManeuver, maneuver.PreviousManeuver)) // Allow to see where to get in instead of get out
                        {
                            // Missing line data gives empty text. A missing destination uses the
                            // line name alone; otherwise both line and destination are filled in.
                            var transitRouteInfo = NMAAHelper.GetTransitRouteElement(maneuver.CurrentManeuver);
                            maneuverAction = transitRouteInfo == null ? string.Empty : (string.IsNullOrEmpty(transitRouteInfo.Destination) ? 
                                String.Format(CultureInfo.InvariantCulture, LocalizedResourceStrings.DIRECTIONS_MANEUVER_PT_TRAVEL_START, transitRouteInfo.LineName) : 
                                String.Format(CultureInfo.InvariantCulture, LocalizedResourceStrings.DIRECTIONS_MANEUVER_PT_TRAVEL_SIMPLIFIED, transitRouteInfo.LineName, transitRouteInfo.Destination));
                        }
                        break;
                    }
            

                default:
                    {
                        // Other actions also use the get-off text right after transit. Otherwise
                        // they look up the resource key that NMAAHelper returns for the maneuver.
                        maneuverAction = (IsEndPtManeuver(maneuver.CurrentManeuver, maneuver.PreviousManeuver)) ? LocalizedResourceStrings.DIRECTIONS_MANEUVER_PT_GET_OFF_SIMPLIFIED : LocalizedResourceStrings.GetString(NMAAHelper.GetManeuverText(maneuver.CurrentManeuver));
                        break;
                    }
            }

            return maneuverAction;
        }

        /// <summary>
        /// Returns the next road name, or the next route name when the road name is empty. Signpost
        /// exit directions, if any, are joined with "/" and appended through the same template the
        /// transit text uses. Example: road "A1" with exits "North" and "Centre" formats as the
        /// template with "A1" and "North/Centre".
        /// </summary>
        public static string GetManeuverStreetDirections(Maneuver currentManeuver)
        {
            if (currentManeuver == null)
            {
                return string.Empty;
            }

            var maneuverStreetInfo = string.IsNullOrEmpty(currentManeuver.NextRoadName) ? currentManeuver.NextRouteName : currentManeuver.NextRoadName;

            if (currentManeuver.Signpost != null && currentManeuver.Signpost.ExitDirectionCount > 0)
            {
                var posts = new string[currentManeuver.Signpost.ExitDirectionCount];
                for (int i = 0; i < currentManeuver.Signpost.ExitDirectionCount; i++)
                {
                    posts[i] = currentManeuver.Signpost.ExitDirectionAt(i);
                }

                maneuverStreetInfo = String.Format(CultureInfo.InvariantCulture, LocalizedResourceStrings.DIRECTIONS_MANEUVER_PT_TRAVEL_SIMPLIFIED, maneuverStreetInfo, String.Join("/", posts));
            }

            return maneuverStreetInfo;
        }

        /// <summary>
        /// A result qualifies when it has a known location. A preserved result qualifies only when
        /// acceptPreservedLocations is set.
        /// </summary>
        public static bool CanUseAsWaypoint(SearchResult result, bool acceptPreservedLocations = false)
        {
            if (result != null && result.Location != null && !result.Location.IsUnknown)
            {
                if (result.IsPreserved)
                {
                    return acceptPreservedLocations;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns one of three answers. True means the route can be requested, and false means it
        /// cannot. Null means one end is the user's own position and acceptPreservedLocations is
        /// false. The user's position passes the first checks even without a known location.
        /// </summary>
        public static bool? CanRoute(SearchResult start, SearchResult end, bool acceptPreservedLocations = false)
        {
            bool startCanBeWaypointOrIsMyPos = CanUseAsWaypoint(start, acceptPreservedLocations) || (start != null && start.IsMyPosition && !start.IsPreserved);
            bool endCanBeWaypointOrIsMyPosition = CanUseAsWaypoint(end, acceptPreservedLocations) || (end != null && end.IsMyPosition && !end.IsPreserved);

            if (startCanBeWaypointOrIsMyPos && endCanBeWaypointOrIsMyPosition) // exclude wait for route
            {
                // The same object on both ends, or the user's position on both ends, is never
                // routable.
                if ((object)start == (object)end) // same instance?
                {
                    return false;
                }
                if (start.IsMyPosition && end.IsMyPosition)
                {
                    return false;
                }
                // When preserved locations are accepted, the user's position is treated as ready
                // and true is returned outright.
                if (acceptPreservedLocations)
                {
                    return true;
                }

                return start.IsMyPosition || end.IsMyPosition ? (bool?)null : true;
            }

            return false;
        }
    }
}
