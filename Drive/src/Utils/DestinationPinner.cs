/*
 * Pins a destination to the Start screen as a secondary tile and checks whether one is already
 * pinned. Both paths use the same InternalUriHelper query string: pinning appends it to
 * "/_default" as the tile's navigation URI, and the lookup searches live tiles for it.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Shell;
using Drive.Entities;

namespace Drive.Utils
{
    public static class DestinationPinner
    {
        private const char ZERO_WIDTH_SPACE = '\u200B';

        public static bool IsDestinationPinned(Destination destination)
        {
            return GetTileForDestination(destination) != null;
        }

        public static void PinDestination(Destination destination)
        {
            var data = CreateStandardTileData(destination);
            var uri = "/_default" + InternalUriHelper.ToQueryString(destination);
            ShellTile.Create(new Uri(uri, UriKind.Relative), data, false);
        }

        private static StandardTileData CreateStandardTileData(Destination destination)
        {
            // Flip tile data with three bundled images, titled with the destination's address
            // title.
            FlipTileData data = new FlipTileData();
            data.SmallBackgroundImage = new Uri("Assets/Images/AppIcons/pintostart_small_159.png", UriKind.Relative);
            data.BackgroundImage = new Uri("Assets/Images/AppIcons/pintostart_medium_336.png", UriKind.Relative);
            data.WideBackgroundImage = new Uri("Assets/Images/AppIcons/pintostart_large_691.png", UriKind.Relative);
            data.Title = AdjustTileTitle(destination.AddressTitle);

            return data;
        }

        // Workaround, since first symbol is removed by the system.
        // See MSFT bug: http://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=781881
        private static string AdjustTileTitle(string title)
        {
            // Only titles beginning with "@" get the zero-width space prepended, so "@Home" gains
            // an invisible first character, and other titles pass through unchanged.
            if (title.StartsWith("@"))
            {
                title = ZERO_WIDTH_SPACE + title;
            }

            return title;
        }

        private static ShellTile GetTileForDestination(Destination destination)
        {
            var query = InternalUriHelper.ToQueryString(destination);
            // Matching is by substring, returning the first active tile whose URI contains the
            // query, or null.
            return ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains(query));
        }
    }
}
