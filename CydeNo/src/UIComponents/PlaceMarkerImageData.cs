using System.Runtime.Serialization;
using System.Windows;
using CydeNo.OneWorld;

namespace CydeNo.UIComponents
{
    /// <summary>
    /// Place Marker Image Data
    /// </summary>
    [DataContract(Name = "PlaceMarkerImageData")]
    internal class PlaceMarkerImageData : RasterImageData
    {
        /// <summary>
        /// Default marker size, 80x115 in WXGA units, is converted to WVGA so the base class can
        /// scale it for the screen resolution.
        /// </summary>
        public static readonly Size DefaultMarkerSize = ScreenHelper.WxgaToWvga(new Size(80, 115));

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceMarkerImageData" /> class.
        /// </summary>
        public PlaceMarkerImageData()
            : base(DefaultMarkerSize)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceMarkerImageData" /> class.
        /// </summary>
        /// <param name="wvgaSizeAdjusted">Size of the wvga in order for it to adapt to resolution</param>
        public PlaceMarkerImageData(Size wvgaSizeAdjusted)
            : base(wvgaSizeAdjusted)
        {
        }
    }
}
