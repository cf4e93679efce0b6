namespace CydeNo.OneWorld
{
    using System;
    using CydeNo.OneWorld.ImageService.Transforms;

    /// <summary>
    /// Represents the set of images used for a live sight marker
    /// </summary>
    /// <remarks>
    /// <para>If the tilted down faces image is null, then, the tilted up face
    /// images is used instead.</para>
    /// <para>If the tilted up far image is null, then, the tilted up image is
    /// used instead.</para>
    /// <para>The final image used when the Live sight positioning component is
    /// faded is the tilted down faces image (which has been transformed to
    /// have a semi-transparent opacity) or the tilted up face images if the
    /// tilted down faces image is null.</para>
    /// <para>If the Live sight positioning component is fade and the tilted
    /// down faces image is null, then, the final image is the tilted up face
    /// image with an opacity defined by
    /// <see cref="LiveSightImages.FadedOpacity" />.</para>
    /// </remarks>
    public class LiveSightImages
    {
        /// <summary>
        /// Gets a double representing the opacity of the faded image.
        /// </summary>
        private const double FadedOpacity = 0.32;

        /// <summary>
        /// Backing store for the marker
        /// </summary>
        private readonly IMarker marker;

        /// <summary>
        /// Backing store for the faded tilted down image
        /// </summary>
        private MarkerImage fadedTiltedDownImage;

        /// <summary>
        /// Backing store for the tilted down image
        /// </summary>
        private MarkerImage tiltedDownImage;

        /// <summary>
        /// Backing store for the tilted up image
        /// </summary>
        private MarkerImage tiltedUpImage;

        /// <summary>
        /// Backing store for the tilted up far image
        /// </summary>
        private MarkerImage tiltedUpFarImage;

        /// <summary>
        /// Backing store for a value indicating whether the live sight
        /// positioning component is active.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// Backing store for a value indicating whether the live sight
        /// positioning component is faded.
        /// </summary>
        private bool isFaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveSightImages" /> class.
        /// </summary>
        /// <param name="marker">The marker.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="marker" /> is null.
        /// </exception>
        public LiveSightImages(IMarker marker)
        {
            if (marker == null)
            {
                throw new ArgumentNullException("marker");
            }

            this.marker = marker;
        }

        /// <summary>
        /// Raised when <see cref="LiveSightImages.TiltedUpImage" />
        /// changes.
        /// </summary>
        public event EventHandler TiltedUpImageChanged = (param0, param1) => {
            return;
        };

        /// <summary>
        /// Raised when <see cref="LiveSightImages.TiltedDownImage" />
        /// changes.
        /// </summary>
        public event EventHandler TiltedDownImageChanged = (param0, param1) => {
            return;
        };

        /// <summary>
        /// Raised when <see cref="LiveSightImages.TiltedUpFarImage" />
        /// changes.
        /// </summary>
        public event EventHandler TiltedUpFarImageChanged = (param0, param1) => {
            return;
        };

        /// <summary>
        /// Raised when <see cref="LiveSightImages.IsActive" /> changes.
        /// </summary>
        public event EventHandler IsActiveChanged = (param0, param1) =>
        {
            return;
        };

        /// <summary>
        /// Gets or sets the image used when the Live sight positioning
        /// component is not tilted down.
        /// </summary>
        public MarkerImage TiltedUpImage 
        {
            get
            {
                // Falls back to the marker's own image when no tilted up image is set.
                return this.tiltedUpImage ?? this.marker.MarkerImage;
            }

            set
            {
                UpdateImage(
                    ref value,
                    ref this.tiltedUpImage,
                    this.OnImageDataChanged,
                    this.IsActive);
            }
        }

        /// <summary>
        /// Gets or sets the background color used with the tilted up image.
        /// </summary>
        public System.Nullable<System.Windows.Media.Color> TiltedUpBackgroundColor 
        { get; set; } 

        /// <summary>
        /// Gets or sets the image used in focused or faded Live sight
        /// positioning component when the latter is bowed down.
        /// </summary>
        public MarkerImage TiltedDownImage 
        {
            get 
            {
                // The fallback chain is tilted down, then tilted up, then the marker image.
                return this.tiltedDownImage ?? this.TiltedUpImage;
            }

            set
            {
                UpdateImage(
                    ref value,
                    ref this.tiltedDownImage,
                    this.OnImageDataChanged,
                    this.IsActive);
            }
        }

        /// <summary>
        /// Gets or sets the far image used when the Live sight positioning
        /// component is not tilted down.
        /// </summary>
        public MarkerImage TiltedUpFarImage
        {
            get
            {
                // HasFarIcon reads the field directly, so it stays false while this getter falls
                // back to the tilted up image.
                return this.tiltedUpFarImage ?? this.TiltedUpImage;
            }

            set
            {
                UpdateImage(
                    ref value,
                    ref this.tiltedUpFarImage,
                    this.OnTiltedUpFarImageDataChanged,
                    this.IsActive);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Live
        /// sight positioning component is faded.
        /// </summary>
        /// <value>
        /// True if the Live sight positioning component is faded,
        /// false otherwise.
        /// </value>
        internal bool IsFaded
        {
            get
            {
                return this.isFaded;
            }

            set
            {
                // Repeated assignments of the same value are ignored, so no event is raised.
                if (this.isFaded == value)
                {
                    return;
                }

                this.isFaded = value;

                // When not active, the change is recorded but nothing is announced.
                this.HandleIsFadedChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Live
        /// sight positioning component is focused.
        /// </summary>
        /// <value>
        /// True if the Live sight positioning component is focused, false otherwise.
        /// </value>
        internal bool IsActive
        {
            get
            {
                return this.isActive;
            }

            set
            {
                if (this.isActive == value)
                {
                    return;
                }

                this.isActive = value;

                // Subscriptions to the marker and the images exist only while active; this toggles
                // them together.
                this.HandleIsActiveChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Live sight
        /// positioning component has a different far image.
        /// </summary>
        internal bool HasFarIcon
        {
            get
            {
                return this.tiltedUpFarImage != null;
            }
        }

        /// <summary>
        /// Gets the faded tilted down image.
        /// </summary>
        internal MarkerImage FadedTiltedDownImage
        {
            get
            {
                // The faded copy is built from the effective tilted down image, which may be the
                // tilted up image or the marker image.
                MarkerImage originalImage = this.TiltedDownImage;
                if (originalImage == null
                    || originalImage.ImageData == null
                    || originalImage.ImageData.Data == null)
                {
                    // Without bytes there is nothing to fade, so the unfaded image is returned and
                    // nothing is cached.
                    return originalImage;
                }

                // The faded copy is built lazily and cached; handlers clear the cache when the
                // source bytes change. The bytes are cloned first, so the transform cannot alter
                // the original buffer.
                return this.fadedTiltedDownImage
                    ?? (this.fadedTiltedDownImage = new MarkerImage
                    {
                        ImageData =
                            new ImageData
                            {
                                Data =
                                    new OpacityTransform(FadedOpacity)
                                        .Transform(
                                                originalImage.ImageData
                                                    .Data.Clone() as byte[]),
                                Size = originalImage.ImageData.Size,
                            },
                        RenderTransformOrigin =
                            originalImage.RenderTransformOrigin,
                    });
            }
        }

        /// <summary>
        /// Updates the specified image property and add or removes event
        /// handlers as needed.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="dataChangedHandler">The data changed handler.</param>
        /// <param name="isActive">
        /// A value indicating whether the Live sight positioning component is
        /// active
        /// </param>
        private static void UpdateImage(
            ref MarkerImage newValue,
            ref MarkerImage instance,
            EventHandler dataChangedHandler,
            bool isActive)
        {
            // Assigning the same instance again is a no-op, so it neither rebinds handlers nor
            // raises a change.
            if (ReferenceEquals(newValue, instance)) 
            {
                return;
            }

            // The handler is removed from the old image even when inactive; removing a handler
            // that was never attached does nothing.
            DettachImageHandlers(instance, dataChangedHandler);

            instance = newValue;

            // While inactive, only the field changes; HandleIsActiveChanged attaches handlers when
            // the component becomes active.
            if (isActive)
            {
                AttachImageHandlers(instance, dataChangedHandler);
            }

            if (dataChangedHandler != null)
            {
                // The handler is called directly with the new image as sender, so listeners are
                // notified of the swap as if its data had changed.
                dataChangedHandler(newValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Attaches the image handlers.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="dataChangedHandler">The data changed handler.</param>
        private static void AttachImageHandlers(
            MarkerImage instance,
            EventHandler dataChangedHandler)
        {
            if (instance != null)
            {
                instance.ImageDataChanged += dataChangedHandler;
            }
        }

        /// <summary>
        /// Detachs the image handlers.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="dataChangedHandler">The data changed handler.</param>
        private static void DettachImageHandlers(
            MarkerImage instance,
            EventHandler dataChangedHandler)
        {
            if (instance == null)
            {
                return;
            }

            instance.ImageDataChanged -= dataChangedHandler;
        }

        /// <summary>
        /// Handles the <see cref="LiveSightImages.IsActive"/> changed.
        /// </summary>
        private void HandleIsActiveChanged()
        {
            // The marker handler is always added and removed together with the image handlers, so
            // repeated toggles stay balanced.
            if (this.IsActive)
            {
                this.marker.ImageDataChanged += this.OnMarkerImageDataChanged;

                AttachImageHandlers(
                    this.tiltedDownImage,
                    this.OnImageDataChanged);

                AttachImageHandlers(
                    this.tiltedUpImage,
                    this.OnImageDataChanged);

                AttachImageHandlers(
                    this.tiltedUpFarImage,
                    this.OnTiltedUpFarImageDataChanged);
            }
            else
            {
                this.marker.ImageDataChanged -= this.OnMarkerImageDataChanged;

                DettachImageHandlers(
                    this.tiltedDownImage,
                    this.OnImageDataChanged);

                DettachImageHandlers(
                    this.tiltedUpImage,
                    this.OnImageDataChanged);

                DettachImageHandlers(
                    this.tiltedUpFarImage,
                    this.OnTiltedUpFarImageDataChanged);
            }

            // Raised for both transitions, after the subscriptions have been updated.
            this.IsActiveChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the live sight positioning component faded state changed.
        /// </summary>
        private void HandleIsFadedChanged()
        {
            // Faded state only affects which tilted down image is shown, so listeners are told
            // only while active.
            if (!this.IsActive)
            {
                return;
            }

            this.TiltedDownImageChanged(this.TiltedDownImage, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the <see cref="LiveSightImages.marker" />
        /// <see cref="IMarker.ImageDataChanged" /> event arises.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="eventArgs">
        /// An <see cref="EventArgs" /> that contains the event data.
        /// </param>
        private void OnMarkerImageDataChanged(object sender, EventArgs eventArgs)
        {
            // A change in the marker image matters only where the marker image is the effective
            // fallback.
            if (this.tiltedUpImage != null)
            {
                return;
            }

            this.TiltedUpImageChanged(this.TiltedUpImage, EventArgs.Empty);

            // The tilted down image falls back through the tilted up image, so it also reflects
            // marker changes unless set explicitly.
            if (this.tiltedDownImage != null)
            {
                return;
            }

            // The cached faded copy is dropped so that it is rebuilt from the new bytes.
            this.fadedTiltedDownImage = null;

            this.TiltedDownImageChanged(this.TiltedDownImage, EventArgs.Empty);
        }

        /// <summary>
        /// Called when a <see cref="LiveSightImages.tiltedUpImage" />
        /// or <see cref="LiveSightImages.tiltedDownImage" />
        /// <see cref="MarkerImage.ImageDataChanged" />
        /// event arises.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// An <see cref="EventArgs" /> that contains the event data.
        /// </param>
        private void OnImageDataChanged(object sender, EventArgs e)
        {
            // A null field means this value falls back to another image whose change may affect
            // it, so an event is raised in that case too.
            if (sender == this.tiltedUpImage || this.tiltedUpImage == null)
            {
                this.TiltedUpImageChanged(this.TiltedUpImage, EventArgs.Empty);
            }

            if (sender == this.tiltedDownImage || this.tiltedDownImage == null)
            {
                // The faded cache must be cleared before listeners read FadedTiltedDownImage
                // again.
                this.fadedTiltedDownImage = null;

                this.TiltedDownImageChanged(
                    this.TiltedDownImage,
                    EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when a <see cref="LiveSightImages.tiltedUpFarImage" />
        /// <see cref="MarkerImage.ImageDataChanged" />
        /// event arises.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="eventArgs">
        /// An <see cref="EventArgs" /> that contains the event data.
        /// </param>
        private void OnTiltedUpFarImageDataChanged(object sender, EventArgs eventArgs)
        {
            // The raw field is sent as sender and may be null, unlike the property, which falls
            // back.
            this.TiltedUpFarImageChanged(this.tiltedUpFarImage, EventArgs.Empty);
        }
    }
}
