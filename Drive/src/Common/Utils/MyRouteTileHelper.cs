using System;
using System.Collections.Generic;
using System.Linq;
using Drive.Common.Assets.i18n;
using Drive.Common.Entities;
using Drive.Utils;
using Microsoft.Phone.Shell;

namespace Drive.Common.Utils
{
    /// <summary>
    /// The commute tile on the start screen: finding it and filling it with the commute's state.
    /// Used by the app and the background agent.
    /// </summary>
    public static class MyRouteTileHelper
    {
        /// <summary>
        /// The commute tile's URI holds this; no other tile's does.
        /// </summary>
        private const string COMMUTE_TILE_QUERY = "view=myroute";

        /// <summary>
        /// A tile with no commute shown.
        /// </summary>
        public static FlipTileData EmptyTileData
        {
            get
            {
                return new FlipTileData
                {
                    Title = StringResources.WP_Drive_MyCommute_PinToStart,
                    BackTitle = string.Empty,
                    BackContent = string.Empty,
                    WideBackContent = string.Empty
                };
            }
        }

        public static ShellTile FindCommuteTile()
        {
            return ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains(COMMUTE_TILE_QUERY));
        }

        /// <summary>
        /// Shows the empty tile in place of the last commute.
        /// </summary>
        public static void ClearCommuteTile()
        {
            ShellTile tile = FindCommuteTile();
            if (tile != null)
                tile.Update(EmptyTileData);
        }

        public static void RemoveCommuteTile()
        {
            ShellTile tile = FindCommuteTile();
            if (tile != null)
                tile.Delete();
        }

        /// <summary>
        /// The tile's texts, in the same order of checks as the in-app tile: deactivated, offline,
        /// location off, then the estimate (or "blocked") and the destination.
        /// </summary>
        public static FlipTileData CreateTileData(TimeSpan estimatedTime, TimeSpan travelTime, bool isBlocking, string destinationName,
            IEnumerable<TrafficInfo> traffic, bool isOnline, bool isGpsEnabled, bool isMyRouteEnabled)
        {
            string title;
            string content;
            if (!isMyRouteEnabled)
            {
                title = StringResources.WP_Drive_MyCommute_LiveTile_deactivated;
                content = StringResources.WP_Drive_MyCommute_LiveTile_deactivated_1;
            }
            else if (!isOnline)
            {
                title = StringResources.WP_Drive_MyCommute_LiveTile_offline;
                content = StringResources.WP_Drive_MyCommute_LiveTile_offline_1;
            }
            else if (!isGpsEnabled)
            {
                title = StringResources.WP_Drive_MyCommute_LiveTile_disabled;
                content = StringResources.WP_Drive_MyCommute_Location_Off;
            }
            else if (estimatedTime != TimeSpan.Zero)
            {
                title = isBlocking ? StringResources.WP_Drive_MyCommute_Status_blocked : TimeHelper.GetReadableTimeString(estimatedTime.TotalSeconds, true);
                content = String.Format("{0} {1}", StringResources.WP_Drive_MyCommute_to, destinationName);
            }
            else
            {
                title = String.Format("{0} {1}", StringResources.WP_Drive_MyCommute_to, destinationName);
                content = StringResources.WP_Drive_MyCommute_LiveTile_offline_2;
            }

            return new FlipTileData
            {
                Title = title,
                BackTitle = title,
                BackContent = content,
                WideBackContent = content
            };
        }
    }
}
