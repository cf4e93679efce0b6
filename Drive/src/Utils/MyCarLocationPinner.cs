/*
 * Pins a tile that opens the car location view, supplying flip tile images in three sizes and a
 * localized title to the shared pin logic.
 */
using System;
using Microsoft.Phone.Shell;
using System.Windows;
using JeffWilcox.PhoneThemeManager;
using ColorThemeIndex = Drive.Common.Configuration.ColorThemeIndex;
using Drive.Common.Assets.i18n;

namespace Drive.Utils
{
    public class MyCarLocationPinner : Pinner
    {
        /// <summary>
        /// Only the flip layout is used for pinning. The base class creates tiles with wide
        /// support, so WideBackgroundImage is what the wide size shows.
        /// </summary>
        protected override ShellTileData CreateTile()
        {
            return CreateFlipTileData();
        }

        static ShellTileData CreateIconicTileData()
        {                       
            return new IconicTileData
            {
                IconImage = new Uri("Assets/Images/MyCarLocation/pintostart_tile_mycar_159.png", UriKind.Relative),
                SmallIconImage = new Uri("Assets/Images/MyCarLocation/pintostart_tile_mycar_159.png", UriKind.Relative),
                Title = StringResources.wp_drive_myCarLocation_featureName_e00
            };
        }

        static ShellTileData CreateFlipTileData()
        {
            return new FlipTileData
            {
                SmallBackgroundImage = new Uri("Assets/Images/MyCarLocation/pintostart_tile_mycar_159.png", UriKind.Relative),
                BackgroundImage = new Uri("Assets/Images/MyCarLocation/pintostart_mycar_336.png", UriKind.Relative),
                WideBackgroundImage = new Uri("Assets/Images/MyCarLocation/pintostart_tile_mycar_691.png", UriKind.Relative),
                Title = StringResources.wp_drive_myCarLocation_featureName_e00,                
            };
        }

        /// <summary>
        /// Used both to create the tile and, through substring matching, to find it, so changing it
        /// orphans any tile pinned with the old value.
        /// </summary>
        protected override string Uri
        {
            get { return "/_default?view=mycarlocation"; }
        }
    }
}
