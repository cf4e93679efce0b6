namespace CydeNo.OneWorld.Venue.Controls.InfoBubbles
{
    using System;
    using System.Runtime.Serialization;
    using CydeNo.OneWorld.Venue;
    using CydeNo.OneWorld.Venue.Dto;
    using System.Windows;

    /// <summary>
    ///     Building marker class.
    /// </summary>
    [DataContract(Name = "BuildingInfoBubbleData")]
    [InfoBubbleType(typeof(PlaceBubble))]
    internal class BuildingInfoBubbleData : PlaceInfoBubbleData
    {
        /// <summary>
        /// Wvga building marker icon uri.
        /// </summary>
        public const string BuildingIconUri = "/CydeNo.OneWorld;component/Images/venueMap_marker.png";

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildingInfoBubbleData"/> class.
        /// </summary>
        /// <param name="building">Building instance.</param>
        /// <param name="settings">Current settings.</param>
        public BuildingInfoBubbleData(Building building, EnablerSettings settings)
		    : base(settings, building.Id)
        {
            // The size is given in WXGA terms and converted with ScreenHelper.WxgaToWvga before
            // the image data is created.
            Size size = new Size(48.0, 48.0);            
            RasterImageData imageData = new RasterImageData(ScreenHelper.WxgaToWvga(size));
            // A centred RenderTransformOrigin makes any transform on the marker act around the
            // middle of the icon.
            MarkerImage = new MarkerImage
                               {
                                   RenderTransformOrigin = new Point(0.5, 0.5),
                                   ImageData = imageData
                               };
            // The icon bytes are read from the assembly resource at the relative component URI in
            // BuildingIconUri.
            imageData.SetData(MediaManipulationHelper.GetResourceBytes(new Uri(BuildingIconUri, UriKind.Relative)));
            this.IsMarkerAnimatable = false;
            this.IsMarkerVisibleWhenOpened = true;
            this.Building = building;
        }

        /// <summary>
        ///     Gets or sets building instance.
        /// </summary>        
        public Building Building { get; set; }
    }
}
