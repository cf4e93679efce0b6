using System;
using System.Windows.Media.Imaging;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Used to encapsulate additional MapImage information.
    /// </summary>
    public class MapImageEventArgs : EventArgs
    {
        /// <summary>
        /// Only code in this assembly can create these arguments. Handlers receive both values
        /// read-only.
        /// </summary>
        internal MapImageEventArgs(bool isFallbackImage, WriteableBitmap mapImage)
        {
            this.IsFallbackImage = isFallbackImage;
            this.MapImage = mapImage;
        }

        /// <summary>
        /// If True, the current map image is scaled to fit the map space not occupied by some of
        /// the map objects which block the visibility of the map.
        /// Ex: for a debug Session, the currect location bubble information will not be available
        /// until the map is being updated withthe new center coordinates location.
        /// For this cases the map image will be rendered using the fallback (scale algorithm).
        /// </summary>
        public bool IsFallbackImage{ get; private set; }

        /// <summary>
        /// The current screen image.
        /// Width and height must be different from the device screen to be considered
        /// not null.
        /// </summary>
        public WriteableBitmap MapImage { get; private set; }
    }
}
