/*
 * Turns a bound UIManeuver into the display text for one route step in a WPF binding. The
 * converter parameter is a dash-separated list of options that chooses the kind of text (action,
 * orientation or name). It can also move to the previous or next maneuver before any text is
 * built. Name text comes from GetManeuverName, which tests the public-transport end, start and
 * transfer cases in that order before falling back to street directions. Conversion runs one way
 * only.
 */
using CydeNo.Extensions;
using CydeNo.i18n;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.Routes;
using CydeNo.UIComponents.Routes.RouteEngines.NMAA;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace CydeNo.UIProcess.Converters
{
    public class ManeuverStationTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value, or one that is not a UIManeuver, gives an empty string.
            String result = String.Empty;

            UIManeuver maneuver = value as UIManeuver;
            if (maneuver != null)
            {
                bool action_only = false;
                bool orientation_only = false;
                bool original_value_only = false;
                String splitString = parameter as String;
                if (splitString != null)
                {
                    // Options are matched as whole tokens. For example, "action-previous" splits
                    // into {"action", "previous"} and gives the action text of the preceding step.
                    // Unknown tokens are ignored.
                    String[] options = splitString.Split(new Char[] { '-' });

                    action_only = options.Contains("action");
                    orientation_only = options.Contains("orientation");
                    original_value_only = options.Contains("original");

                    // Shifting to the previous or next maneuver builds a new wrapper so the
                    // shifted step still has its previous neighbour for the transit checks; for the
                    // previous maneuver that is the one before it in the route, if known.
                    if (options.Contains("previous"))
                        maneuver = new UIManeuver { CurrentManeuver = maneuver.PreviousManeuver, NextManeuver = maneuver.CurrentManeuver, PreviousManeuver = maneuver.Route == null || maneuver.PreviousManeuver == null ? null : maneuver.Route.Maneuvers.ElementAtOrDefault(maneuver.Route.GetManeuverIndex(maneuver.PreviousManeuver) - 1) };
                    else if (options.Contains("next"))
                        maneuver = new UIManeuver { CurrentManeuver = maneuver.NextManeuver, PreviousManeuver = maneuver.CurrentManeuver };
                }

                // If both "action" and "orientation" are given, action wins. With "original", the
                // get-on and change labels are skipped and the plain maneuver action is used.
                if (action_only)
                {
                    if (!original_value_only && DirectionsHelper.IsStartPtManeuver(maneuver.CurrentManeuver, maneuver.PreviousManeuver))
                        result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_PT_GET_ON_HERE;
                    else if (!original_value_only && DirectionsHelper.IsTransferManeuver(maneuver.CurrentManeuver, maneuver.PreviousManeuver))
                        result = LocalizedResourceStrings.DIRECTIONS_MANEUVER_PT_CHANGE;
                    else
                        result = DirectionsHelper.GetManeuverAction(maneuver);
                }
                else if (orientation_only)
                {
                    // The start angle becomes an integer, is mapped to a localized orientation
                    // word, and is placed into the head-to format string.
                    String orientation = DirectionsHelper.GetLocalizedOrientation(System.Convert.ToInt32(maneuver.CurrentManeuver.StartAngle));
                    result = String.Format(CultureInfo.InvariantCulture, LocalizedResourceStrings.DIRECTIONS_MANEUVER_HEAD_TO, orientation);
                }
                else
                    result = GetManeuverName(maneuver, original_value_only);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Nothing maps back to a maneuver, so the binding is only usable one way.
            return null;
        }

        /// <summary>
        /// The three transit checks run in order, end, then start, then transfer, and the first
        /// match returns. Setting skipPtStationCheck bypasses all three.
        /// </summary>
        private string GetManeuverName(UIManeuver maneuvers, bool skipPtStationCheck = false)
        {

            // Check for end of journey
            if (!skipPtStationCheck && DirectionsHelper.IsEndPtManeuver(maneuvers.CurrentManeuver, maneuvers.PreviousManeuver))
            {
                // The arrival station comes from the previous maneuver, since it belongs to the
                // ride just finished. If no station is found this returns null rather than an
                // empty string.
                var trans = NMAAHelper.GetTransitRouteElement(maneuvers.PreviousManeuver);
                if (trans != null && trans.ArrivalStation != null)
                {
                    return trans.ArrivalStation.Name;
                }

                else return null;
            }

            // Stop name as street name
            if (!skipPtStationCheck && DirectionsHelper.IsStartPtManeuver(maneuvers.CurrentManeuver, maneuvers.PreviousManeuver))
            {
                // The departure station is read from the current maneuver. If it is missing, the
                // road name is shown instead.
                var trans = NMAAHelper.GetTransitRouteElement(maneuvers.CurrentManeuver);
                if (trans != null && trans.DepartureStation != null)
                    return trans.DepartureStation.Name;

                else return maneuvers.CurrentManeuver.RoadName;
            }

            if (!skipPtStationCheck && DirectionsHelper.IsTransferManeuver(maneuvers.CurrentManeuver, maneuvers.PreviousManeuver))
            {
                // Stop name as street name
                String street = maneuvers.CurrentManeuver.RoadName;
                String action = DirectionsHelper.GetManeuverAction(maneuvers);

                // A transfer is shown on two lines: the stop name (held as road name) first, then
                // the action.
                return String.Format(CultureInfo.InvariantCulture, "{0}\n{1}", street, action);
            }

            // Journey ahead
            if (maneuvers.CurrentManeuver.ActionId == ManagedActionId.JourneyInProgress)
            {
                // The road name is preferred; the route name is used when the road name is null or
                // empty.
                if (!String.IsNullOrEmpty(maneuvers.CurrentManeuver.RoadName))
                    return maneuvers.CurrentManeuver.RoadName;
                else
                    return maneuvers.CurrentManeuver.RouteName;
            }
            
            // "Arrive" action
            if (maneuvers.CurrentManeuver.ActionId == ManagedActionId.ArriveWithDirection && !String.IsNullOrEmpty(maneuvers.DestinationAddress))
            {
                // The destination address is used only when it is set. Otherwise an arrive step
                // falls through to the street directions below.
                return maneuvers.DestinationAddress;
            }

            return DirectionsHelper.GetManeuverStreetDirections(maneuvers.CurrentManeuver);

        }

    }
}
