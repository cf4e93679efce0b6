/*
 * Maps navigation maneuvers to a text key and an icon path. A static array is built once from the
 * ManagedIconId enum and holds one pair per icon id: Key is the text identifier and Value is the
 * image file name. GetManeuverText and GetManeuverIcon take a maneuver and index that array by the
 * icon id's integer value. When the maneuver's IconId is Unknown, they first derive an id with
 * GetIconIdFromTurn. The icon path puts the file name under the maneuver/ prefix.
 * GetTransitRouteElement separately pulls the transit data from a maneuver's first transit-link
 * element.
 */
using System.Collections.Generic;
using System.Linq;
using CydeNo.Extensions;
using CydeNo.UIComponents.Search;
using System.Windows.Media;
using System;

namespace CydeNo.UIComponents.Routes.RouteEngines.NMAA
{
    internal class NMAAHelper
    {
        /// <summary>
        /// Built by FillManeuverList during static initialization. If the enum had no members the
        /// array stays null, and every lookup below throws NullReferenceException.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] ManeuverTable = FillManeuverList();

        /// <summary>
        /// Sizes the array by the member count of ManagedIconId and fills it by casting each id to
        /// int. Every listed id must therefore have an integer value below that count, or its
        /// assignment throws IndexOutOfRangeException. Ids that are not listed keep a default pair
        /// whose Key and Value are both null.
        /// </summary>
        private static KeyValuePair<string, string>[] FillManeuverList()
        {
            // While the static initializer runs, this field is still null, so the table gets
            // built. A later call returns the existing array instead of building another.
            if (ManeuverTable != null)
            {
                return ManeuverTable;
            }

            int size = Enum.GetValues(typeof (ManagedIconId)).Length;
            KeyValuePair<String, String>[] refs = null;
            if (size != 0)
            {
                refs = new KeyValuePair<String, String>[size];

                refs[(int) ManagedIconId.Start] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_START", "directions_start_list.png");
                refs[(int) ManagedIconId.End] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_END_TEMPLATE", "directions_finish_list.png");
                refs[(int) ManagedIconId.TurnKeepMiddle] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_KEEP_MIDDLE", "56.png");
                refs[(int) ManagedIconId.TurnKeepLeft] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_KEEP_LEFT", "55.png");
                refs[(int) ManagedIconId.TurnKeepRight] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_KEEP_RIGHT", "57.png");
                refs[(int) ManagedIconId.TurnSlightRight] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_SLIGHTLY_RIGHT", "6.png");
                refs[(int) ManagedIconId.TurnRight] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_RIGHT", "8.png");
                refs[(int) ManagedIconId.TurnSharpRight] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_SHARPLY_RIGHT", "10.png");
                refs[(int) ManagedIconId.TurnSlightLeft] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_SLIGHTLY_LEFT", "7.png");
                refs[(int) ManagedIconId.TurnLeft] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_LEFT", "9.png");
                refs[(int) ManagedIconId.TurnSharpLeft] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_SHARPLY_LEFT", "11.png");
                refs[(int) ManagedIconId.Ahead] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_CONTINUE", "0.png");
                refs[(int) ManagedIconId.EnterFerry] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_ENTER_FERRY", "water.png");
                // Motorway keep-left and keep-right reuse the text and image of the ordinary
                // keep-left and keep-right turns.
                refs[(int) ManagedIconId.MotorwayKeepLeft] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_KEEP_LEFT", "55.png");
                refs[(int) ManagedIconId.MotorwayKeepRight] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_KEEP_RIGHT", "57.png");
                refs[(int) ManagedIconId.UTurnLeft] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_UTURN", "3.png");
                refs[(int) ManagedIconId.EnterMotorwayFromLeft] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_ENTER_HIGHWAY", "53.png");
                refs[(int) ManagedIconId.LeaveMotorwayToLeft] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_LEAVE_HIGHWAY", "16.png");
                refs[(int) ManagedIconId.UTurnRight] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_UTURN", "2.png");
                refs[(int) ManagedIconId.EnterMotorwayFromRight] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_ENTER_HIGHWAY", "52.png");
                refs[(int) ManagedIconId.LeaveMotorwayToRight] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_LEAVE_HIGHWAY", "17.png");
                // Roundabout exits 1 to 12 come in two sets. ReverseClockwise_n and Clockwise_n
                // share the text key for exit n but use separate images: 22 to 33 for the first
                // set and 34 to 45 for the second. Only the ReverseClockwise set is produced by
                // GetIconIdFromTurn.
                refs[(int) ManagedIconId.ReverseClockwise_1] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_1", "22.png");
                refs[(int) ManagedIconId.ReverseClockwise_2] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_2", "23.png");
                refs[(int) ManagedIconId.ReverseClockwise_3] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_3", "24.png");
                refs[(int) ManagedIconId.ReverseClockwise_4] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_4", "25.png");
                refs[(int) ManagedIconId.ReverseClockwise_5] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_5", "26.png");
                refs[(int) ManagedIconId.ReverseClockwise_6] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_6", "27.png");
                refs[(int) ManagedIconId.ReverseClockwise_7] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_7", "28.png");
                refs[(int) ManagedIconId.ReverseClockwise_8] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_8", "29.png");
                refs[(int) ManagedIconId.ReverseClockwise_9] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_9", "30.png");
                refs[(int) ManagedIconId.ReverseClockwise_10] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_10", "31.png");
                refs[(int) ManagedIconId.ReverseClockwise_11] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_11", "32.png");
                refs[(int) ManagedIconId.ReverseClockwise_12] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_12", "33.png");
                refs[(int) ManagedIconId.Clockwise_1] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_1", "34.png");
                refs[(int) ManagedIconId.Clockwise_2] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_2", "35.png");
                refs[(int) ManagedIconId.Clockwise_3] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_3", "36.png");
                refs[(int) ManagedIconId.Clockwise_4] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_4", "37.png");
                refs[(int) ManagedIconId.Clockwise_5] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_5", "38.png");
                refs[(int) ManagedIconId.Clockwise_6] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_6", "39.png");
                refs[(int) ManagedIconId.Clockwise_7] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_7", "40.png");
                refs[(int) ManagedIconId.Clockwise_8] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_8", "41.png");
                refs[(int) ManagedIconId.Clockwise_9] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_9", "42.png");
                refs[(int) ManagedIconId.Clockwise_10] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_10", "43.png");
                refs[(int) ManagedIconId.Clockwise_11] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_11", "44.png");
                refs[(int) ManagedIconId.Clockwise_12] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_12", "45.png");
                refs[(int) ManagedIconId.PublicTransport] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_PT_GET_ON_HERE", "ptDefault.png");
                refs[(int) ManagedIconId.HeadTo] = new KeyValuePair<String, String>("DIRECTIONS_MANEUVER_HEAD_TO", "ptDefault.png");
                // Unknown maps to empty strings. GetManeuverText and
                // GetManeuverIcon(ManagedManeuver) replace Unknown before the lookup.
                // GetManeuverIcon(ManagedIconId) called with Unknown directly returns just the
                // prefix maneuver/.
                refs[(int) ManagedIconId.Unknown] = new KeyValuePair<String, String>(string.Empty, string.Empty);
            }

            return refs;
            
        }

        /// <summary>
        /// Returns null for a null maneuver or a null route-element list. Otherwise it skips null
        /// elements, takes the first element typed TransitLink and returns its TransitRouteElement.
        /// Only that first link is consulted: if its TransitRouteElement is null, the result is
        /// null even when a later link has one. Null is also returned when there is no transit link
        /// at all.
        /// </summary>
        public static ManagedTransitRouteElement GetTransitRouteElement(ManagedManeuver maneuver)
        {
            if (maneuver == null || maneuver.RouteElements == null)
            {
                return null;
            }
            return
                maneuver.RouteElements.Where(element => element != null && element.ElementType == ManagedRouteElementType.TransitLink)
                    .Select(element => element.TransitRouteElement)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Returns null for a null maneuver. A known IconId indexes the table directly. Unknown is
        /// replaced by the id derived from TurnId, which never yields Unknown, so this lookup never
        /// lands on the empty Unknown entry. Example: an Unknown icon with TurnId Left_Sharply
        /// becomes TurnSharpLeft and gives the key DIRECTIONS_MANEUVER_TURN_SHARPLY_LEFT.
        /// </summary>
        public static string GetManeuverText(ManagedManeuver m)
        {
            return m != null ? ManeuverTable[(int)(m.IconId == ManagedIconId.Unknown ? GetIconIdFromTurn(m) : m.IconId)].Key : null;
        }

        /// <summary>
        /// Resolves the icon id the same way as GetManeuverText, then delegates to the id overload.
        /// A null maneuver gives null.
        /// </summary>
        public static string GetManeuverIcon(ManagedManeuver m)
        {

            return m != null ? GetManeuverIcon(m.IconId == ManagedIconId.Unknown ? GetIconIdFromTurn(m) : m.IconId) : null;
        }

        /// <summary>
        /// Prefixes the table's file name with maneuver/; for example, TurnRight gives
        /// maneuver/8.png. An id outside the array range throws IndexOutOfRangeException. An id
        /// that was never filled in gives just maneuver/, because concatenating a null string adds
        /// nothing.
        /// </summary>
        public static string GetManeuverIcon(ManagedIconId iconId)
        {
            return "maneuver/" + ManeuverTable[(int)iconId].Value;
        }

        /// <summary>
        /// Parses a string of the form #AARRGGBB. The first character is skipped, and the next four
        /// two-digit hex pairs become alpha, red, green and blue, in that order. Example: #80FF0000
        /// gives alpha 128, red 255, green 0, blue 0. A string shorter than nine characters makes
        /// Substring throw ArgumentOutOfRangeException, and a non-hex pair makes Convert.ToByte
        /// throw FormatException.
        /// </summary>
        private static Color GetColorFromHex(string hexColor)
        {
            return Color.FromArgb(
                     Convert.ToByte(hexColor.Substring(1, 2), 16),
                     Convert.ToByte(hexColor.Substring(3, 2), 16),
                     Convert.ToByte(hexColor.Substring(5, 2), 16),
                     Convert.ToByte(hexColor.Substring(7, 2), 16));
        }

        /// <summary>
        /// Derives an icon id from the maneuver's TurnId when the maneuver carries no icon of its
        /// own. Only the Opposite roundabout turns are mapped, each to the ReverseClockwise icon
        /// with the same exit number. End, the Clockwise set, and the motorway, ferry and transit
        /// icons are never returned here.
        /// </summary>
        private static ManagedIconId GetIconIdFromTurn(ManagedManeuver m)
        {
            switch (m.TurnId)
            {
                // Both middle-keeping turn variants share one icon.
                case ManagedTurnId.Keep_Middle:
                case ManagedTurnId.Straight_Keep_Middle:
                    return ManagedIconId.TurnKeepMiddle;

                case ManagedTurnId.Right_Keep_Right:
                    return ManagedIconId.TurnKeepRight;

                case ManagedTurnId.Right_Slightly:
                    return ManagedIconId.TurnSlightRight;

                case ManagedTurnId.Right_Normally:
                    return ManagedIconId.TurnRight;

                case ManagedTurnId.Right_Sharply:
                    return ManagedIconId.TurnSharpRight;

                case ManagedTurnId.Left_Keep_Left:
                    return ManagedIconId.TurnKeepLeft;

                case ManagedTurnId.Left_Slightly:
                    return ManagedIconId.TurnSlightLeft;

                case ManagedTurnId.Left_Normally:
                    return ManagedIconId.TurnLeft;

                case ManagedTurnId.Left_Sharply:
                    return ManagedIconId.TurnSharpLeft;

                //Ahead
                case ManagedTurnId.Ahead:
                    return ManagedIconId.Ahead;

                // Roundabout
                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_1:
                    return ManagedIconId.ReverseClockwise_1;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_2:
                    return ManagedIconId.ReverseClockwise_2;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_3:
                    return ManagedIconId.ReverseClockwise_3;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_4:
                    return ManagedIconId.ReverseClockwise_4;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_5:
                    return ManagedIconId.ReverseClockwise_5;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_6:
                    return ManagedIconId.ReverseClockwise_6;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_7:
                    return ManagedIconId.ReverseClockwise_7;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_8:
                    return ManagedIconId.ReverseClockwise_8;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_9:
                    return ManagedIconId.ReverseClockwise_9;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_10:
                    return ManagedIconId.ReverseClockwise_10;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_11:
                    return ManagedIconId.ReverseClockwise_11;

                case ManagedTurnId.Roundabout_Turn_Exit_Opposite_12:
                    return ManagedIconId.ReverseClockwise_12;

                // Any turn not listed above becomes Start when the maneuver is at distance 0 from
                // the route start, and Ahead otherwise. For example, an unlisted turn at distance
                // 0 yields the start text and maneuver/directions_start_list.png.
                default:
                    return m.DistanceFromStart == 0 ? ManagedIconId.Start : ManagedIconId.Ahead;
            }
        }
    }
}
