using System;
using System.Device.Location;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Animation;
using CydeNo.OneWorld.I18n;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// My position data for the myposition info bubble.
    /// </summary>
    [InfoBubbleType(typeof(MyPositionBubble))]
    [DataContract(Name = "MyPositionInfoBubbleData")]
    internal class MyPositionInfoBubbleData : RevGeoInfoBubbleData
    {
        /// <summary>
        /// Constant defining state unknown location
        /// </summary>
        public const string StateUnknownLocation = "UnknownLocation";

        /// <summary/>
        internal const int PitchDataCount = 4;

        /// <summary/>
        internal const double IconDataCosThreshold = 0.05;

        /// <summary/>
        internal const double PitchBelowBorder = 0.6;

        /// <summary/>
        internal const double CosGranularity = 0.1;

        /// <summary>
        /// MapsSDK settings.
        /// </summary>
        private readonly EnablerSettings settings;

        /// <summary>
        /// Cached none pitched view
        /// </summary>
        private byte[] activeIcon;

        /// <summary>
        /// Cached none pitched view
        /// </summary>
        private byte[] inactiveIcon;

        /// <summary>
        /// Old Image.
        /// </summary>
        private byte[] prevPosMarkerImage;

        /// <summary/>
        private readonly byte[][] posMarkersData = new byte[PitchDataCount][];

        /// <summary/>
        private readonly byte[][] posMarkersInactiveData = new byte[PitchDataCount][];

        /// <summary/>
        private readonly double[] markersDataAngles = new double[PitchDataCount];

        /// <summary>
        /// Initializes a new instance of the <see cref="MyPositionInfoBubbleData"/> class.
        /// </summary>
        /// <param name="locationSource">Positioning provider to be used for the location information.</param>
        /// <param name="settings">MapsSDK settings.</param>
        public MyPositionInfoBubbleData(ILocationSource locationSource, EnablerSettings settings)
            : base(locationSource, settings)
        {
            // The base constructor has already run by this point, so this check rejects a null
            // source only after the base type has received it.
            if (locationSource == null)
            {
                throw new ArgumentNullException("locationSource");
            }

            this.settings = settings;

            // The marker is 52 by 52 at WXGA scale and is multiplied by the current screen's ratio
            // to WXGA, so it keeps the same physical size on every resolution.
            MarkerSize = new Size(52 * ScreenHelper.CurrentToWxgaScale, 52 * ScreenHelper.CurrentToWxgaScale);

            IsMarkerAnimatable = false;
            UseMapCenter = false;
            ShowDistance = false;

            // The scaled icons must exist before the marker image is built below, which picks one
            // of them by IsActive.
            this.CreateIconArrays();
            
            // Weak listeners let the location source drop this bubble data without the event
            // subscriptions keeping it alive.
            this.StatusWeakListener = new WeakEventListener<MyPositionInfoBubbleData, object, LocationStatus>(this)
                {
                    OnEventAction = (i, s, e) => i.OnLocationWatcherStatusChanged(s, e),
                };

            this.LocChangeWeakEventListener = new WeakEventListener<MyPositionInfoBubbleData, object, GeoCoordinate>(this)
            {
                OnEventAction = (i, s, e) => i.OnLocationChanged(s, e),
            };

            // The location is resolved before subscribing, so the first event handler always finds
            // a location that was already set.
            this.Location = this.GetBestLocation();

            this.LocationSource.StatusChanged += new EventHandler<LocationStatus>(this.StatusWeakListener.OnEvent);
            this.LocationSource.LocationChanged += new EventHandler<GeoCoordinate>(this.LocChangeWeakEventListener.OnEvent);

            // set icon
            this.MarkerImage = new MarkerImage()
            {
                RenderTransformOrigin = new Point(0.5, 0.5),
                ImageData = new ImageData() { Size = this.MarkerSize, Data = this.IsActive ? this.activeIcon : this.inactiveIcon }
            };

            // prepare pitch data
            this.InitializePitchMarkersData();

            // pitch images
            this.CurrentMarkerCosPitch = 1;
            // With a cosine of 1 no threshold matches, so this yields index 0, the most squashed
            // pitch image.
            this.CurrentMarkerIndex = this.GetIconDataIndex(this.CurrentMarkerCosPitch);
            // Forcing the update replaces the flat icon with the pitched image for the current
            // index even though the active state has not changed.
            this.UpdateIconData(true);
        }

        /// <summary/>
        public override bool ContainsValidData
        {
            get
            {
                // While the title still shows the searching placeholder, the data counts as
                // invalid even if the base type accepts it.
                return base.ContainsValidData && !CydeNo.OneWorld.I18n.SdkResources.MAPSSDK_PLACE_SEARCHING_YOUR_LOCATION.Equals(this.Title);
            }
        }

        /// <summary>
        /// Gets or sets the current image index.
        /// </summary>
        protected int CurrentMarkerIndex { get; set; }

        /// <summary>
        /// Gets a value indicating whether the marker is active.
        /// </summary>
        protected bool IsActive { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="MarkerImage"/> cosines based pitch.
        /// </summary>
        protected double CurrentMarkerCosPitch { get; set; }

        /// <summary>
        /// Gets or sets the status weak event listener.
        /// </summary>
        protected WeakEventListener<MyPositionInfoBubbleData, object, LocationStatus> StatusWeakListener { get; set; }

        /// <summary>
        /// Gets or sets the position change weak event listener.
        /// </summary>
        protected WeakEventListener<MyPositionInfoBubbleData, object, GeoCoordinate> LocChangeWeakEventListener { get; set; }

        /// <summary>
        /// Gets the convenient to override image identifier for inactive state
        /// </summary>
        protected virtual string InactiveImageConst
        {
            get
            {
                return "/CydeNo.OneWorld;component/Images/Buttons/myPos_inactive.png";
            }
        }

        /// <summary>
        /// Gets the convenient to override image identifier for active state
        /// </summary>
        protected virtual string ActiveImageConst
        {
            get
            {
                return "/CydeNo.OneWorld;component/Images/Buttons/myPos_active.png";
            }
        }

        /// <summary>
        /// Gets or sets the current marker size.
        /// </summary>
        protected Size MarkerSize { get; set; }

        /// <summary>
        /// Releases resources allocated by this instance.
        /// </summary>
        public void Dispose()
        {
            // Removing a new delegate works because delegates that wrap the same target and method
            // compare equal.
            this.LocationSource.StatusChanged -= new EventHandler<LocationStatus>(this.StatusWeakListener.OnEvent);
            this.LocationSource.LocationChanged -= new EventHandler<GeoCoordinate>(this.LocChangeWeakEventListener.OnEvent);
        }

        /// <summary>
        /// Sets the specific pitch.
        /// </summary>
        /// <param name="cosPitch">cosinus - 0 - upgright, 1 - flat</param>
        /// <param name="force">Sets typ whether force update or not. True - force. Default value is false.</param> 
        public virtual void UpdatePitch(double cosPitch, bool force = false)
        {
            if (this.MarkerImage == null || this.MarkerImage.ImageData == null)
            {
                return;
            }

            // update icon only on situation when data is changed
           
            var changed = this.prevPosMarkerImage != this.MarkerImage.ImageData.Data;

            // Pitch changes of 0.05 or less are ignored, which keeps the image from being swapped
            // on every small tilt.
            if (Math.Abs(this.CurrentMarkerCosPitch - cosPitch) <= MyPositionInfoBubbleData.IconDataCosThreshold && !changed && !force)
            {
                return;
            }

            this.CurrentMarkerCosPitch = cosPitch;

            // get index from pitch
            int dataIndex = GetIconDataIndex(cosPitch);

            // get if in active or not state
            var dataSet = this.IsActive ? this.posMarkersData : this.posMarkersInactiveData;

            // get the adequate image
            var data = dataSet[dataIndex];

            // A missing pitched image keeps the current image but still stores the new cosine, so
            // a later call with a close pitch will not retry.
            if ((dataIndex == this.CurrentMarkerIndex && !changed && !force) || data == null)
            {
                return;
            }

            this.CurrentMarkerIndex = dataIndex;

            // get marker image size
            this.MarkerImage.ImageData.Size = new Size(this.MarkerSize.Width, this.MarkerSize.Height * this.markersDataAngles[dataIndex]);

            // switch effect
            this.MarkerImage.ImageData.Data = data;
            this.prevPosMarkerImage = data;
        }
        
        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>Copy of this instance.</returns>
        public new MyPositionInfoBubbleData Clone()
        {
            // This is a shallow copy: the clone shares the icon arrays, the listeners and the
            // location source subscriptions.
            return this.MemberwiseClone() as MyPositionInfoBubbleData;
        }

        /// <summary/>
        protected GeoCoordinate GetBestLocation()
        {
            // A live fix is used only when the source reports Ready; otherwise the last known
            // position from settings is used, then Unknown.
            if (this.LocationSource != null && this.LocationSource.Location != null && 
                !this.LocationSource.Location.IsUnknown && this.LocationSource.Status == LocationStatus.Ready)
            {
                return this.LocationSource.Location;
            }
            else
            {
                if (this.settings != null)
                {
                    return this.settings.LastKnownPosition;
                }
                else
                {
                    return GeoCoordinate.Unknown;
                }
            }
        }

        /// <summary>
        /// Handles the location changed event.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="geoCoordinate">New location information.</param>
        protected void OnLocationChanged(object sender, GeoCoordinate geoCoordinate)
        {
            this.UpdateIconData();
        }

        /// <summary>
        /// Handles the location watcher location status changed event.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="locationStatus">New status information.</param>
        protected void OnLocationWatcherStatusChanged(object sender, LocationStatus locationStatus)
        {
            this.UpdateIconData();
        }

        /// <summary>
        /// Gets image index from given cosines.
        /// </summary>
        /// <param name="cos">pitch in cosinus value - 0 perpendicular to the standing point (flat on image) - 1, parallell to the standing point (the full image) on range 0-1</param>
        /// <returns>Index of image.</returns>
        protected int GetIconDataIndex(double cos)
        {
            var dataIndex = 0;
            // Buckets are upper bounds 0.7, 0.8, 0.9, 1.0. A cosine of 0.75 picks index 1, and
            // anything above 1.0 falls back to index 0.
            for (var i = 0; i < PitchDataCount; ++i)
            {
                if (cos <= this.markersDataAngles[i])
                {
                    dataIndex = i;
                    break;
                }
            }

            return dataIndex;
        }

        /// <summary>
        /// Updates icon data.
        /// </summary>
        /// <param name="force">Force data assigment technique.</param>
        protected void UpdateIconData(bool force = false)
        {
            // store last active state
            var wasActive = this.IsActive;

            // update active state
            this.IsActive = this.LocationSource.Status == LocationStatus.Ready;

            this.Location = this.GetBestLocation();

            // The active state and the location are updated even when there is no marker image to
            // redraw.
            if (this.MarkerImage == null || this.MarkerImage.ImageData == null)
            {
                return;
            }

            // set data only on change - or force
            if(!force)
            {
                // Without force, the image is swapped only when the active state actually flips.
                if (wasActive == this.IsActive || this.MarkerImage.ImageData == null)
                {
                    return;
                }
            }
            
            // is state changed? - update
            var dataSet = this.IsActive ? this.posMarkersData : this.posMarkersInactiveData;

            // requires update
            this.MarkerImage.ImageData.Size = new Size(this.MarkerSize.Width, this.MarkerSize.Height * this.markersDataAngles[this.CurrentMarkerIndex]);
            // The pitched image for the current index is used here, so a state change keeps the
            // current tilt.
            this.MarkerImage.ImageData.Data = dataSet[this.CurrentMarkerIndex];
        }

        /// <summary/>
        private void CreateIconArrays()
        {
            // init scale
            var scale = ScreenHelper.CurrentToWxgaScale;

            // init position icons
            var backgroundResPath = new Uri(this.ActiveImageConst, UriKind.Relative);
            // These icons are scaled to the screen size; the pitch images built later use the
            // unscaled resource bytes.
            var backgroundInactiveResPath = new Uri(this.InactiveImageConst, UriKind.Relative);

            this.activeIcon = MediaManipulationHelper.ScaleImage(MediaManipulationHelper.GetResourceBytes(backgroundResPath), scale, scale);
            this.inactiveIcon = MediaManipulationHelper.ScaleImage(MediaManipulationHelper.GetResourceBytes(backgroundInactiveResPath), scale, scale);
        }

        /// <summary/>
        private void InitializePitchMarkersData()
        {
            // image sources
            var activeIconData = MediaManipulationHelper.GetResourceBytes(new Uri(this.ActiveImageConst, UriKind.Relative));
            var inactiveIconData = MediaManipulationHelper.GetResourceBytes(new Uri(this.InactiveImageConst, UriKind.Relative));
            
            // prepare pitch markers data i.e. pitch images
            for (int i = 0; i < MyPositionInfoBubbleData.PitchDataCount; ++i)
            {
                // The buckets run from 0.7 to 1.0 in steps of 0.1. Floating point addition can
                // make these slightly off the exact tenths.
                var angle = MyPositionInfoBubbleData.PitchBelowBorder + ((i + 1) * MyPositionInfoBubbleData.CosGranularity);
                this.markersDataAngles[i] = angle;
                this.posMarkersData[i] = MediaManipulationHelper.PitchImage(activeIconData, angle);
                this.posMarkersInactiveData[i] = MediaManipulationHelper.PitchImage(inactiveIconData, angle);
            }
        }
    }
}
