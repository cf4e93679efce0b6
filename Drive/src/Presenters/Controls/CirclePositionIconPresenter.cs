namespace Drive.Presenters.Controls
{
    using System;
    using System.Device.Location;
    using System.Linq;
    using System.Windows;
    using Drive.Common;
    using Drive.Common.Trace;
    using Drive.Entities;
    using Drive.FrameworkExtensions;
    using Drive.Presenters.Controls.Interfaces;
    using Drive.Services.Interfaces;
    using Drive.Utils;
    using Nokia.CALTATO;

    /// <summary>
    /// Provides methods for performing actions related to position icon controls.
    /// </summary>
    public class CirclePositionIconPresenter : IPositionIconPresenter
    {
        /// <summary>
        /// Presenter for the position marker. It swaps active and inactive bitmaps by GPS status
        /// and hides the marker when positioning reports an error.
        /// </summary>
        private const string ACTIVE_ICON_URI = "Assets/Images/myPos_active.png";
        private const string INACTIVE_ICON_URI = "Assets/Images/myPos_inactive.png";
        private const int WVGA_WIDTH = 480;  // Phone named WVGA assumed to be 480x800
        private const int WXGA_WIDTH = 768;  // used when larger resolution devices are supported
        public const double WVGA_SCALE = 100; // size of the circle is specified in this scale to make math easier
        public const double WXGA_SCALE = 160; // used for WXGA resolution devices

        /// <summary>
        /// Gets and sets the current rich map presenter.
        /// </summary>
        private IRichMapPresenter mapPresenter;

        /// <summary>
        /// Gets and sets the current tracking mode.
        /// </summary>
        public PositionIconTrackingMode CurrentTrackingMode { get; private set; }

        /// <summary>
        /// Gets and sets the current position MapIcon object.
        /// </summary>
        private IMapIcon mapIcon;

        private int physicalWidth;
        private int physicalHeight;
        private double currentToWvgaScale;
        private double currentToWxgaScale;
        private double scaleFactor;

        private bool isActive;

        /// <summary>
        /// Bitmap data for active icon.
        /// </summary>
        private byte[] activeIconData;

        /// <summary>
        /// Bitmap data for inactive icon.
        /// </summary>
        private byte[] inactiveIconData;

        /// <summary>
        /// Gets and sets the current pisition.
        /// </summary>
        private GeoCoordinate currentIconPosition;

        /// <summary>
        /// Raw positioning service.
        /// </summary>
        private readonly ISimplePositioningService rawPositioning;

        /// <summary>
        /// Setting.
        /// </summary>
        private readonly IMapSettingsService mapSettings;

        /// <summary>
        /// True if position providers should be followed, false otherwise.
        /// </summary>
        public bool FollowPositionProviders { get; set; }

        public uint ZIndex
        {
            get
            {
                return mapIcon.ZIndex;
            }

            set
            {
                mapIcon.ZIndex = value;
            }
        }

        private bool HasGps
        {
            // Ready is the only status counted as having GPS; any other status shows the inactive
            // bitmap.
            get { return this.rawPositioning.Status == Nokia.CALTATO.PositioningStatus.Ready; }
        }

        private System.Globalization.CultureInfo defaultCulture = new System.Globalization.CultureInfo("en-GB");
        
        // These are used to check the bitmap format
        private readonly byte[] PngHeader = new byte[] { 137, 80, 78, 71 };
        private readonly byte[] BmpHeader = new byte[] { 66, 77 };

        /// <summary>
        /// Initializes a new instance of the <see cref="CirclePositionIconPresenter" /> class.
        /// </summary>
        /// <param name="mapPresenter">Rich map presenter.</param>
        public CirclePositionIconPresenter(IRichMapPresenter mapPresenter)
        {
            this.mapPresenter = mapPresenter;
            this.CurrentTrackingMode = PositionIconTrackingMode.NotTracking;

            this.rawPositioning = ApplicationContext.Services.SensorsPositionService;
            this.mapSettings = ApplicationContext.Services.MapSettings;

            this.CalculateSizes();
            this.CreateIconData();

            // The base size of 52 is scaled to the screen relative to WXGA, e.g. 480 wide gives
            // 480/768 = 0.625 and a 32.5 x 32.5 icon.
            Windows.Foundation.Size iconSize = new Windows.Foundation.Size(52 * this.currentToWxgaScale, 52 * this.currentToWxgaScale); 
            
            this.mapIcon = MapIcon.CreateMapIcon();
            this.mapIcon.IconSize = iconSize;
            // Anchoring at half the size centres the marker on the location, e.g. 16.25, 16.25 for
            // the 480-wide case.
            this.mapIcon.AnchorPoint = new Windows.Foundation.Point(iconSize.Width / 2, iconSize.Height / 2);
            this.mapIcon.ZIndex = (uint)AppResources.Get<int>("UI_ZIndex_PositionIcon");
            // Data is set before the icon is added, so it never appears on the map without a
            // bitmap.
            this.UpdateIconData();
            this.mapPresenter.AddIcon(this.mapIcon);

            // isActive is assigned after UpdateIconData and matches it, so UpdateIcon swaps
            // bitmaps only when the status really changes.
            this.isActive = rawPositioning.Status == PositioningStatus.Ready;

            this.rawPositioning.StatusChanged += this.OnGPSStatusChanged;
            this.RefreshIconVisibility();
        }

        /// <summary>
        /// Reattaches the map icon.
        /// </summary>
        public void ReattachMapIcon()
        {
            // Removing before adding avoids putting the same icon in the presenter twice.
            this.mapPresenter.RemoveIcon(this.mapIcon);
            this.mapPresenter.AddIcon(this.mapIcon);
        }

        /// <summary>
        /// Terminates the position icon.
        /// </summary>
        public void Terminate()
        {
            // SetTrackingMode also detaches PositionChanged, so the unsubscribe that follows is
            // harmless if repeated.
            this.SetTrackingMode(PositionIconTrackingMode.NotTracking);
            this.rawPositioning.StatusChanged -= this.OnGPSStatusChanged;
            this.rawPositioning.PositionChanged -= this.OnPositionChanged;
        }

        /// <summary>
        /// Sets the tracking mode.
        /// </summary>
        /// <param name="newTrackingMode">New tracking mode.</param>
        public void SetTrackingMode(PositionIconTrackingMode newTrackingMode)
        {
            if (newTrackingMode == PositionIconTrackingMode.NotTracking)
            {
                this.StopTracking();
            }
            else
            {
                /* Sometimes we receive multiple map view changed events, 
                 * called when the map view render finished event happens. 
                 * This can cause us to call start tracking twice. 
                 * If we do so, we receive the position changed event multiple 
                 * times, may resulting in crashes.
                 */
                if (this.CurrentTrackingMode != PositionIconTrackingMode.NotTracking)
                {
                    // Detaching before re-attaching keeps exactly one PositionChanged subscription
                    // when tracking starts again.
                    this.StopTracking();
                }

                this.StartTracking();
            }

            this.CurrentTrackingMode = newTrackingMode;
        }

        /// <summary>
        /// Updates the position.
        /// </summary>
        /// <param name="position">New position.</param>
        public void UpdateIcon(GeoCoordinate position = null)
        {
            // A null or unknown position keeps the last known one; if there never was one, the
            // location stays unset.
            if (position == null || position.IsUnknown)
            {
                position = this.currentIconPosition;
            }
            else
            {
                this.currentIconPosition = position;                
            }
            
            if (position != null)
            {
                this.mapIcon.Location = Drive.Utils.GeoHelper.ToNMAACoordinates(position);
            }
            
            // Bitmap data is replaced only when the GPS state differs from the one last drawn.
            if (this.isActive != this.HasGps)
            {
                this.UpdateIconData();
            }
        }

        /// <summary>
        /// Update the Icon data based on  if the GPS is functioning or not
        /// </summary>
        private void UpdateIconData()
        {
            byte[] data = this.HasGps ? this.activeIconData : this.inactiveIconData;
            this.mapIcon.SetData(data);
            this.isActive = this.HasGps;
        }

        /// <summary>
        /// Update the Icon visibility based on rawPositioning.Status
        /// </summary>
        private void RefreshIconVisibility()
        {
            // Only the Error status hides the icon; other non-Ready states show the inactive
            // bitmap.
            this.mapIcon.Visible = this.rawPositioning.Status != Nokia.CALTATO.PositioningStatus.Error;
        }

        #region Private methods

        /// <summary>
        /// Starts the tracking.
        /// </summary>
        protected virtual void StartTracking()
        {
            // The icon is placed at the current position before updates arrive, so it does not
            // wait for the first change event.
            this.UpdateIcon(this.rawPositioning.Position);
            this.rawPositioning.PositionChanged += this.OnPositionChanged;
        }

        /// <summary>
        /// Stops the tracking.
        /// </summary>
        protected virtual void StopTracking()
        {
            this.rawPositioning.PositionChanged -= this.OnPositionChanged;
        }

        /// <summary>
        /// Called when the GPS location has changed.
        /// </summary>
        /// <param name="sender">Event's sender.</param>
        /// <param name="e">Event data.</param>
        private void OnPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            if (this.FollowPositionProviders)
            {
                // The update is deferred with a delay of 0 instead of running inside the event
                // handler.
                Deferred.Execute(() => this.UpdateIcon(e.Value), 0);
            }
        }

        /// <summary>
        /// Called when gps status has changed.
        /// </summary>
        /// <param name="sender">Event's sender.</param>
        /// <param name="e">Event data.</param>
        private void OnGPSStatusChanged(object sender, EventArgs e)
        {
            this.RefreshIconVisibility();
            // On Error the icon is hidden, so its position and bitmap are not refreshed.
            if (this.rawPositioning.Status != Nokia.CALTATO.PositioningStatus.Error)
            {
                this.UpdateIcon(null);
            }
        }

        /// <summary>
        /// Creates the icon data.
        /// </summary>
        private void CreateIconData()
        {
            // Both bitmaps are scaled once here; UpdateIconData only switches between them.
            this.activeIconData = this.Transform(FwUtils.ReadImageData(ACTIVE_ICON_URI), this.currentToWxgaScale, this.currentToWxgaScale);
            this.inactiveIconData = this.Transform(FwUtils.ReadImageData(INACTIVE_ICON_URI), this.currentToWxgaScale, this.currentToWxgaScale);
        }

        /// <summary>
        /// Calculates the sizes.
        /// </summary>
        private void CalculateSizes()
        {
            this.physicalWidth = ScreenResolutionHelper.PhysicalWidth;
            this.physicalHeight = ScreenResolutionHelper.PhysicalHeight;

            this.currentToWvgaScale = ScreenResolutionHelper.ScaleFactor;

            // The scale is relative to the WXGA width, e.g. 768 wide gives 1.0 and 480 gives
            // 0.625.
            this.currentToWxgaScale = this.physicalWidth / (float)WXGA_WIDTH; // scale of the current screen relative to WXGA

            /* Circle is now specified in 100 WVGA width used at point where this calculation happens 
            * --> Circle size is calculated in this way. */
            this.scaleFactor = this.currentToWvgaScale * WVGA_SCALE;
        }

        /// <summary>
        /// Transforms received data (scales image).
        /// </summary>
        /// <param name="data">Received image data.</param>
        /// <param name="scaleX">Horizontal scale.</param>
        /// <param name="scaleY">Vertical scale.</param>
        /// <returns>Returns scaled image data.</returns>
        private byte[] Transform(byte[] data, double scaleX, double scaleY)
        {
            // Missing image data leaves that icon's data null.
            if (data == null)
            {
                return null;
            }

            data = Nokia.CALTATO.ImageUtils.PngToBitmap(data);
            
            // GetImageSize returns 0 x 0 for unrecognised data, which makes the target size 0 x 0
            // as well.
            Windows.Foundation.Size originalSize = this.GetImageSize(data);
            Windows.Foundation.Size targetSize = new Windows.Foundation.Size(
                originalSize.Width * scaleX,
                originalSize.Height * scaleY
                );

            // At a scale of 1 the converted data is returned as is, without scaling.
            if (originalSize.Width.Equals(targetSize.Width) && originalSize.Height.Equals(targetSize.Height))
            {
                // Nothing needs to be done
                return data;
            }

            // The casts truncate toward zero, e.g. a width of 32.5 becomes 32.
            return Nokia.CALTATO.ImageUtils.ScaleBitmap(data, (uint)targetSize.Width, (uint)targetSize.Height);
        }

        /// <summary>
        /// Reads image size from a bitmap.
        /// </summary>
        /// <param name="bytes">Bitmap data.</param>
        /// <returns>Size of the image.</returns>
        private Windows.Foundation.Size GetImageSize(byte[] bytes)
        {
            if (bytes == null)
            {
                return new Windows.Foundation.Size(0, 0);
            }

            byte[] data = bytes;
            // PNG input is converted first, so the size is always read from bitmap data.
            if (this.IsPng(data))
            {
                data = Nokia.CALTATO.ImageUtils.PngToBitmap(data);
            }

            if (this.IsBmp(data))
            {
                try
                {
                    var size = Nokia.CALTATO.ImageUtils.GetBitmapSize(data);
                    return new Windows.Foundation.Size(size.Width, size.Height);
                }
                catch (ArgumentException)
                {
                    return new Windows.Foundation.Size(0, 0);
                }
            }

            return new Windows.Foundation.Size(0, 0);
        }

        /// <summary>
        /// Check if it's a PNG.
        /// </summary>
        /// <param name="data">format check.</param>
        /// <returns>True if it is PNG false otherwise.</returns>
        private bool IsPng(byte[] data)
        {
            // Compares only the leading bytes; input shorter than the header is not a match.
            return data != null && data.Take(this.PngHeader.Length).SequenceEqual(this.PngHeader);
        }

        /// <summary>
        /// Check if it's a BMP.
        /// </summary>
        /// <param name="data">format check.</param>
        /// <returns>True if it is BMP false otherwise.</returns>
        private bool IsBmp(byte[] data)
        {
            return data != null && data.Take(this.BmpHeader.Length).SequenceEqual(this.BmpHeader);
        }
        #endregion Private methods
    }
}
