using System;
using System.Device.Location;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Data class representing a single marker on THE Map.
    /// </summary>
    [DataContract(Name = "Marker")]
    public class Marker : IMarker
    {
        private GeoCoordinate location;

        private bool isVisible;
        private MarkerImage markerImage;
        private string title;
        private LiveSightImages liveSightImages;

        #region events

        /// <summary>
        /// Each event starts with an empty delegate, so raising it never needs a null check.
        /// </summary>
        private event EventHandler<MapHandledEventArgs> InternalTap = delegate { };

        private event EventHandler<LocationChangedEventArgs> InternalLocationChanged = delegate { };

        private event EventHandler InternalMarkerImageChanged = delegate { };

        private event EventHandler InternalRenderTransformOriginChanged = delegate { };

        private event EventHandler InternalImageDataChanged = delegate { };

        private event EventHandler InternalTitleChanged = delegate { };

        private event EventHandler<bool> InternalIsVisibleChanged = delegate { };

        private event EventHandler InternalTiltedDownMarkerImageChanged = delegate { };

        private event EventHandler InternalTiltedUpMarkerImageChanged = delegate { };

        private event EventHandler InternalTiltedUpFarMarkerImageChanged = delegate { };

        /// <summary>
        /// Called when the Marker was tapped
        /// </summary>
        public event EventHandler<MapHandledEventArgs> Tap
        {
            add { InternalTap += value; }
            remove { InternalTap -= value; }
        }

        /// <summary>
        /// Called when the Location of the Marker has be changed.
        /// </summary>
        public event EventHandler<LocationChangedEventArgs> LocationChanged
        {
            add { InternalLocationChanged += value; }
            remove { InternalLocationChanged -= value; }
        }

        /// <summary>
        /// Called when the MarkerImage has be changed.
        /// </summary>
        public event EventHandler MarkerImageChanged
        {
            add { InternalMarkerImageChanged += value; }
            remove { InternalMarkerImageChanged -= value; }
        }

        /// <summary>
        /// Called when the RenderTransformOrigin has be changed.
        /// </summary>
        public event EventHandler RenderTransformOriginChanged
        {
            add { InternalRenderTransformOriginChanged += value; }
            remove { InternalRenderTransformOriginChanged -= value; }
        }

        /// <summary>
        /// Called when the ImageData of the current image has be changed.
        /// </summary>
        public event EventHandler ImageDataChanged
        {
            add { InternalImageDataChanged += value; }
            remove { InternalImageDataChanged -= value; }
        }

        /// <summary>
        /// Called when the Title of the Marker has be changed.
        /// </summary>
        public event EventHandler TitleChanged
        {
            add { InternalTitleChanged += value; }
            remove { InternalTitleChanged -= value; }
        }

        /// <summary>
        /// Called when the IsVisible flag of the Marker has be changed.
        /// </summary>
        public event EventHandler<bool> IsVisibleChanged
        {
            add { InternalIsVisibleChanged += value; }
            remove { InternalIsVisibleChanged -= value; }
        }

        /// <summary>
        /// Called when the tilted down image of the Marker has be changed.
        /// </summary>
        public event EventHandler TiltedDownMarkerImageChanged
        {
            add { InternalTiltedDownMarkerImageChanged += value; }
            remove { InternalTiltedDownMarkerImageChanged -= value; }
        }

        /// <summary>
        /// Called when the tilted up image of the Marker has be changed.
        /// </summary>
        public event EventHandler TiltedUpMarkerImageChanged
        {
            add { InternalTiltedUpMarkerImageChanged += value; }
            remove { InternalTiltedUpMarkerImageChanged -= value; }
        }

        /// <summary>
        /// Called when the tilted up far image of the Marker has be changed.
        /// </summary>
        public event EventHandler TiltedUpFarMarkerImageChanged
        {
            add { InternalTiltedUpFarMarkerImageChanged += value; }
            remove { InternalTiltedUpFarMarkerImageChanged -= value; }
        }
        #endregion

        /// <summary>
        /// Gets or sets the Location of the <see cref="Marker"/>.
        /// </summary>
        [DataMember(Name = "Location")]
        public GeoCoordinate Location
        {
            get { return location; }
            set
            {
                // GeoCoordinate compares by value, so setting an equal coordinate raises no
                // LocationChanged.
                if (value == location)
                {
                    return;
                }

                location = value;
                this.InternalLocationChanged(this, new LocationChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Gets or sets the MarkerImage of the <see cref="Marker"/>.
        /// </summary>
        [DataMember(Name = "MarkerImage")]
        public MarkerImage MarkerImage
        {
            get { return markerImage; }
            set
            {
                // Image changes are found by reference, so assigning the same instance again does
                // nothing, even if its contents changed.
                if (ReferenceEquals(value, markerImage))
                {
                    return;
                }

                // Handlers are removed from the old image first, so its later changes no longer
                // raise events from this marker.
                if (markerImage != null)
                {
                    markerImage.RenderTransformOriginChanged -= OnMarkerImageRenderTransformOriginChanged;
                    markerImage.ImageDataChanged -= OnMarkerImageDataChanged;
                }

                markerImage = value;

                if (markerImage != null)
                {
                    this.markerImage.ImageDataChanged += OnMarkerImageDataChanged;
                    this.markerImage.RenderTransformOriginChanged += OnMarkerImageRenderTransformOriginChanged;
                }

                // The events are raised even when the new value is null, so listeners always
                // re-read the image after a swap.
                this.OnMarkerImageRenderTransformOriginChanged(this, EventArgs.Empty);
                this.OnMarkerImageDataChanged(this, EventArgs.Empty);
                this.InternalMarkerImageChanged(this, EventArgs.Empty);
            }
        }

        public LiveSightImages LiveSightImages
        {
            get
            {
                return liveSightImages;
            }

            private set
            {
                if (ReferenceEquals(value, liveSightImages))
                {
                    return;
                }

                // IsFaded and IsActive move from the old instance to the new one. The old one is
                // reset to false and unhooked, so it stops sending events here.
                var faded = false;
                var active = false;
                if (liveSightImages != null)
                {
                    faded = liveSightImages.IsFaded;
                    active = liveSightImages.IsActive;
                    liveSightImages.IsActiveChanged -= OnLiveSightImagesIsActiveChanged;
                    liveSightImages.TiltedDownImageChanged -= this.OnMarkerTiltedDownImageDataChanged;
                    liveSightImages.TiltedUpImageChanged -= this.OnMarkerTiltedUpImageDataChanged;
                    liveSightImages.TiltedUpFarImageChanged -= this.OnMarkerTiltedUpFarImageDataChanged;
                    liveSightImages.IsFaded = false;
                    liveSightImages.IsActive = false;
                }

                liveSightImages = value;

                // With null, the flags read from the old instance are dropped, and no tilted-image
                // event is raised.
                if (liveSightImages == null)
                {
                    return;
                }

                this.liveSightImages.TiltedDownImageChanged += this.OnMarkerTiltedDownImageDataChanged;
                this.liveSightImages.TiltedUpImageChanged += OnMarkerTiltedUpImageDataChanged;
                this.liveSightImages.TiltedUpFarImageChanged += OnMarkerTiltedUpFarImageDataChanged;
                this.liveSightImages.IsActiveChanged += OnLiveSightImagesIsActiveChanged;
                liveSightImages.IsFaded = faded;
                liveSightImages.IsActive = active;

                // The three tilted-image events are raised only when the carried-over state is
                // active. Their handlers drop them while IsActive is false.
                if (!active)
                {
                    return;
                }

                OnMarkerTiltedUpImageDataChanged(null, null);
                OnMarkerTiltedDownImageDataChanged(null, null);
                OnMarkerTiltedUpFarImageDataChanged(null, null);
            }
        }

        /// <summary>
        /// Gets or sets the z index. In case of overlapping markers, a marker with a lower zindex is drawn before
        /// another one with a higher zindex.
        /// </summary>
        [DataMember(Name = "ZIndex")]
        public int ZIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="Marker"/> should be shown on the THE map (e.g. maybe it's 
        /// representing a just launched request [and thus is not IsFinished yet).
        /// </summary>
        [DataMember(Name = "IsVisible")]
        public bool IsVisible 
        {
            get { return isVisible;}
            set
            {
                if (isVisible == value)
                {
                    return;
                }

                isVisible = value;
                this.InternalIsVisibleChanged(this, value);
            }
        }

        /// <summary>
        /// Gets or sets the Title of the <see cref="Marker"/>.
        /// </summary>
        [DataMember(Name = "title")]
        public virtual string Title 
        {
            get { return title;}
            set
            {
                // null and the empty string count as the same title. For example, changing null to
                // "" raises no TitleChanged.
                if ((string.IsNullOrEmpty(title) && string.IsNullOrEmpty(value))
                    || (title != null && title.Equals(value)))
                {
                    return;
                }

                title = value;
                InternalTitleChanged(this, EventArgs.Empty);
            }
        }

        public Marker()
        {
            this.Initialize();
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="obj"/> parameter; otherwise, false.
        /// </returns>
        public virtual bool Equals(IMarker obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Objects of different runtime types are never equal, even a subclass with the same
            // location and title.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            // Equality uses only Location and Title. Image, visibility and ZIndex are ignored.
            return obj.Location == Location && obj.Title == Title;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="mapObject">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="mapObject"/> parameter; otherwise, false.
        /// </returns>
        public virtual bool Equals(IMapObject mapObject)
        {
            if (ReferenceEquals(null, mapObject))
            {
                return false;
            }
            if (ReferenceEquals(this, mapObject))
            {
                return true;
            }
            if (mapObject.GetType() != GetType())
            {
                return false;
            }
            // The type check above ensures mapObject is of this marker's type. An IMapObject that
            // is not an IMarker becomes null here and compares as unequal.
            return Equals(mapObject as IMarker);
        }

        [OnDeserializing]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", 
            Justification = "Instantiated in a separate code segment than removed.")]
        public void OnDeserializing(StreamingContext context)
        {
            // Deserialization does not run field initializers or the constructor. So the empty
            // delegates are set again here, and then Initialize runs, so raising an event does not
            // throw on null.
            this.InternalTap = delegate { };
            this.InternalLocationChanged = delegate { };
            this.InternalMarkerImageChanged = delegate { };
            this.InternalRenderTransformOriginChanged = delegate { };
            this.InternalImageDataChanged = delegate { };
            this.InternalIsVisibleChanged = delegate { };
            this.InternalTitleChanged = delegate { };
            this.InternalTiltedUpMarkerImageChanged = delegate { };
            this.InternalTiltedDownMarkerImageChanged = delegate { };
            this.InternalTiltedUpFarMarkerImageChanged = delegate { };
            // Initialize runs before the data members are read in, so serialized values replace
            // its defaults. This includes IsVisible, which Initialize sets to true.
            this.Initialize();
        }

        /// <summary>
        /// Raises the Tap Event. This method is internal
        /// </summary>
        internal virtual MapHandledEventArgs RaiseTapped()
        {
            // The same args object is returned, so the caller can see whether a handler marked the
            // tap as handled.
            var eventArgs = new MapHandledEventArgs();
            InternalTap(this, eventArgs);
            return eventArgs;
        }

        private void Initialize()
        {
            // Goes through the property, so IsVisibleChanged fires when the value goes from false
            // to true. Handlers added earlier will see this event.
            IsVisible = true;
            // Assigned to the field directly, skipping the setter, so no image events fire during
            // setup.
            this.markerImage = new MarkerImage();

            this.markerImage.ImageDataChanged += this.OnMarkerImageDataChanged;
            this.markerImage.RenderTransformOriginChanged += this.OnMarkerImageRenderTransformOriginChanged;
            // Uses the private setter, which hooks the LiveSightImages events. The new instance
            // starts with IsFaded and IsActive false.
            this.LiveSightImages = new LiveSightImages(this);
        }

        private void OnMarkerImageRenderTransformOriginChanged(object sender, EventArgs e)
        {
            InternalRenderTransformOriginChanged(this, EventArgs.Empty);
        }

        private void OnMarkerImageDataChanged(object sender, EventArgs e)
        {
            InternalImageDataChanged(this, EventArgs.Empty);
        }

        private void OnMarkerTiltedUpImageDataChanged(object sender, EventArgs e)
        {
            // Tilted-image changes reach listeners only while live sight is active.
            if (this.LiveSightImages == null || !this.LiveSightImages.IsActive)
            {
                return;
            }

            this.InternalTiltedUpMarkerImageChanged(this, EventArgs.Empty);
        }

        private void OnMarkerTiltedDownImageDataChanged(object sender, EventArgs e)
        {
            if (this.LiveSightImages == null || !this.LiveSightImages.IsActive)
            {
                return;
            }

            this.InternalTiltedDownMarkerImageChanged(this, EventArgs.Empty);
        }

        private void OnMarkerTiltedUpFarImageDataChanged(object sender, EventArgs e)
        {
            if (this.LiveSightImages == null || !this.LiveSightImages.IsActive)
            {
                return;
            }

            this.InternalTiltedUpFarMarkerImageChanged(this, EventArgs.Empty);
        }

        private void OnLiveSightImagesIsActiveChanged(object sender, EventArgs e)
        {
            if (this.LiveSightImages == null)
            {
                return;
            }

            if (this.LiveSightImages.IsActive)
            {
                // On activation, only the tilted-down event is raised. On deactivation,
                // ImageDataChanged is raised so listeners go back to the normal marker image.
                this.InternalTiltedDownMarkerImageChanged(this, EventArgs.Empty);
                return;
            }

            this.InternalImageDataChanged(this, EventArgs.Empty);
        }
    }
}
