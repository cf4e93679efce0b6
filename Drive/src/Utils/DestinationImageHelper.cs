/*
 * Picks the destination bubble icon and its anchor point for the current screen resolution. Both
 * methods switch on ScreenResolutionHelper.CurrentResolution with the same cases. HD1080p, WVGA
 * and CHAKRA each have their own asset or resource key, and any other value falls to the WXGA one.
 * The anchor is read from an app resource as a System.Windows.Point and copied into a
 * Windows.Foundation.Point.
 */
using Drive.FrameworkExtensions;
using System.Windows;

namespace Drive.Utils
{
    public static class DestinationImageHelper
    {
        /// <summary>
        /// This method returns the resolution specific image for destination BubbleElement icon
        /// </summary>
        public static string GetDestinationImage()
        {    
            string url = null;

            switch (ScreenResolutionHelper.CurrentResolution)
            {
                case ScreenResolution.HD1080p:
                    url = "Assets/Images/map.destination_1080p.png";
                    break;
                case ScreenResolution.WVGA:
                    url = "Assets/Images/map.destination.png";
                    break;
                case ScreenResolution.CHAKRA:
                    url = "Assets/Images/map.destination_CHAKRA.png";
                    break;
                // Any resolution not named above, WXGA included, uses the WXGA image, so a new
                // resolution value gets this asset until it has its own case.
                default:
                    url = "Assets/Images/map.destination_WXGA.png";
                    break;
            }

            return url;
        }

        /// <summary>
        /// This method returns the resolution specific anchor point for destination BubbleElement icon
        /// </summary>
        public static Windows.Foundation.Point GetDestinationAnchorPoint()
        {
            System.Windows.Point point;

            // Must keep the same cases as GetDestinationImage so that each image is paired with
            // the anchor tuned for it.
            switch (ScreenResolutionHelper.CurrentResolution)
            {
                case ScreenResolution.HD1080p:
                    point = AppResources.Get<Point>("UI_DestinationIconAnchorPoint_1080p");
                    break;
                case ScreenResolution.WVGA:
                    point = AppResources.Get<Point>("UI_DestinationIconAnchorPoint");
                    break;
                case ScreenResolution.CHAKRA:
                    point = AppResources.Get<Point>("UI_DestinationIconAnchorPoint_CHAKRA");
                    break;
                default:
                    point = AppResources.Get<Point>("UI_DestinationIconAnchorPoint_WXGA");
                    break;
            }

            // Only X and Y are carried over, converting to the Windows.Foundation point type this
            // method returns.
            return new Windows.Foundation.Point(point.X, point.Y);
        }
    }
}
