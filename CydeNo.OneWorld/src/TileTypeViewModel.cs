using System;
using System.Globalization;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// This class represents view model for each of the tile options in 
    /// tile type selection popup.
    /// </summary>
    internal class TileTypeViewModel : ViewModelBase
    {
        private const string TileIconPathFormat = "/CydeNo.OneWorld;component/Images/Buttons/mapOptions_{0}.png";
        private const string ChinaTileIconPathFormat = "/CydeNo.OneWorld;component/Images/Buttons/china_mapOptions_{0}.png";
        private const string TileTitleFormat = "MAPSSDK_OPTIONS_TYPE_{0}";

        private readonly TileType tile;
        private bool isSelected;

        /// <summary>
        /// TileTypeViewModel constructor
        /// </summary>
        /// <param name="tile">Tile to represent</param>
        public TileTypeViewModel(TileType tile, bool showChineseTiles)
        {
            this.tile = tile;
            // Invariant casing keeps resource names stable across cultures. Example: key
            // "Satellite" gives ".../mapOptions_satellite.png", or the china_ variant when
            // showChineseTiles is set.
            IconPath = String.Format(CultureInfo.InvariantCulture, showChineseTiles ? ChinaTileIconPathFormat : TileIconPathFormat, this.tile.Key.ToLowerInvariant());
            // The resource name uses the uppercased key, e.g. "MAPSSDK_OPTIONS_TYPE_SATELLITE".
            Title = I18n.SdkResources.ResourceManager.GetString(String.Format(CultureInfo.InvariantCulture, TileTitleFormat, this.tile.Key.ToUpperInvariant()));
        }

        /// <summary>
        /// Path to the tile icon
        /// </summary>
        public String IconPath { get; protected set; }

        /// <summary>
        /// Tile title
        /// </summary>
        public String Title { get; protected set; }

        /// <summary>
        /// Tile key
        /// </summary>
        public String Key
        {
            get { return tile.Key; }
        }

        /// <summary>
        /// Is tile a currently selected one.
        /// A tile is currently selected only if it matches the type of Maps 
        /// tile server tile.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Notifies only on an actual change, so setting the same value raises nothing.
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// View represented tile.
        /// </summary>
        public TileType Tile
        {
            get { return tile; }
        }
    }
}
