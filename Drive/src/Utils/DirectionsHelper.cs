/*
 * Turns a navigation maneuver icon id into the two things a directions row shows: a localized
 * instruction string and an arrow image. The text comes from a fixed switch over the id. The image
 * is loaded from a file named after the enum's numeric value and kept in a process-wide cache. The
 * two methods share no state and can be called in any order, and only the icon lookup reads or
 * writes the cache.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Nokia.CALTATO;
using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;

namespace Drive.Utils
{
    public static class DirectionsHelper
    {
        /// <summary>
        /// Keyed by the integer value of the IconId rather than the enum itself, matching the
        /// number used in the image file name. It is static and never cleared, so every distinct
        /// icon stays loaded for the life of the process.
        /// </summary>
        private static Dictionary<int, System.Windows.Media.Imaging.BitmapImage> cache =  new Dictionary<int, System.Windows.Media.Imaging.BitmapImage>();
        /// <summary>
        /// Returns the localized instruction for a maneuver. Any IconId not named in a case below
        /// yields an empty string, so callers should treat "" as no instruction text rather than as
        /// an error.
        /// </summary>
        public static string GetManeuverText(IconId id)
        {
            string maneuverText = "";
            switch (id)
            {
                case IconId.ID_ARROW_HEAD:
                    maneuverText = StringResources.WP_directions_man_START;
                    break;
                case IconId.ID_ARROW_FINISH:
                    maneuverText = StringResources.WP_directions_man_END;
                    break;

                case IconId.ID_ARROW_STRAIGHT:
                    maneuverText = StringResources.WP_directions_man_CONTINUE;
                    break;
                case IconId.ID_ARROW_KEEP_LEFT:
                    maneuverText = StringResources.WP_directions_man_TURN_KEEP_LEFT;
                    break;
                case IconId.ID_ARROW_KEEP_RIGHT:
                    maneuverText = StringResources.WP_directions_man_TURN_KEEP_RIGHT;
                    break;

                case IconId.ID_ARROW_RIGHT_1:
                    maneuverText = StringResources.WP_directions_man_TURN_SLIGHTLY_RIGHT;
                    break;
                case IconId.ID_ARROW_RIGHT_2:
                    maneuverText = StringResources.WP_directions_man_TURN_RIGHT;
                    break;
                case IconId.ID_ARROW_RIGHT_3:
                    maneuverText = StringResources.WP_directions_man_TURN_SHARPLY_RIGHT;
                    break;
                case IconId.ID_ARROW_MIDDLE:
                    maneuverText = StringResources.WP_directions_man_TURN_KEEP_MIDDLE;
                    break;
                case IconId.ID_ARROW_LEFT_1:
                    maneuverText = StringResources.WP_directions_man_TURN_SLIGHTLY_LEFT;
                    break;
                case IconId.ID_ARROW_LEFT_2:
                    maneuverText = StringResources.WP_directions_man_TURN_LEFT;
                    break;
                case IconId.ID_ARROW_LEFT_3:
                    maneuverText = StringResources.WP_directions_man_TURN_SHARPLY_LEFT;
                    break;

                case IconId.ID_FERRY:
                    maneuverText = StringResources.WP_directions_man_ENTER_FERRY;
                    break;
                // Highway exits reuse the keep left and keep right wording, so a row cannot tell
                // an exit from a lane keep by its text alone; only the icon differs.
                case IconId.ID_ARROW_HIGHWAY_EXIT_LEFT:
                    maneuverText = StringResources.WP_directions_man_TURN_KEEP_LEFT;
                    break;
                case IconId.ID_ARROW_HIGHWAY_EXIT_RIGHT:
                    maneuverText = StringResources.WP_directions_man_TURN_KEEP_RIGHT;
                    break;
                case IconId.ID_ARROW_LEFT_U_TURN:

                    maneuverText = StringResources.WP_directions_man_UTURN;
                    break;

                // Both right ramp variants read as entering the highway and the left ramp pair
                // below reads as leaving it. The side of the ramp decides the wording, not the
                // numeric suffix.
                case IconId.ID_ARROW_RAMP_RIGHT_1:
                case IconId.ID_ARROW_RAMP_RIGHT_2:
                    maneuverText = StringResources.WP_directions_man_ENTER_HIGHWAY;
                    break;

                case IconId.ID_ARROW_RAMP_LEFT_1:
                case IconId.ID_ARROW_RAMP_LEFT_2:
                    maneuverText = StringResources.WP_directions_man_LEAVE_HIGHWAY;
                    break;

                // Left and right roundabouts share one string per exit number, so only the exit
                // count reaches the text. For example, ID_ARROW_LEFT_ROUNDABOUT_3 and
                // ID_ARROW_RIGHT_ROUNDABOUT_3 both give the exit 3 string.
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_1:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_1:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_1;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_2:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_2:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_2;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_3:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_3:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_3;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_4:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_4:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_4;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_5:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_5:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_5;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_6:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_6:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_6;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_7:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_7:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_7;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_8:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_8:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_8;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_9:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_9:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_9;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_10:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_10:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_10;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_11:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_11:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_11;
                    break;
                case IconId.ID_ARROW_RIGHT_ROUNDABOUT_12:
                case IconId.ID_ARROW_LEFT_ROUNDABOUT_12:
                    maneuverText = StringResources.WP_directions_man_TURN_ROUNDABOUT_EXIT_12;
                    break;

                default:
                    maneuverText = "";
                    break;
            }
            return maneuverText;
        }

        /// <summary>
        /// Returns the arrow image for a maneuver, loading it at most once per id. The file name is
        /// the enum's numeric value, so if id converts to 7 the path is DirectionsList/7.png;
        /// renumbering the enum would point every id at a different file.
        /// </summary>
        public static ImageSource GetManeuverIcon(IconId id)
        {
            int iconId = (int)id;
            string iconName = string.Format("DirectionsList/{0}.png", iconId);
            System.Windows.Media.Imaging.BitmapImage bitmapImage;
            // Whatever GetBitmapImage returned the first time is stored and handed back unchanged
            // on later calls. The load is therefore not repeated for that id, and all callers
            // share the same BitmapImage instance.
            if (cache.ContainsKey(iconId) == true)
            {
                bitmapImage = cache[iconId];
            }
            else
            {
                bitmapImage = iconName.GetBitmapImage();
                cache[iconId] = bitmapImage;
            }
            return bitmapImage;
        }        
    }
}
