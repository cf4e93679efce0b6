namespace CydeNo.OneWorld
{
    using System;
    using System.Runtime.Serialization;
    using System.Windows;
    using WSPoint = System.Windows.Point;

    /// <summary>
    /// Defines an image
    /// </summary>
    [DataContract(Name = "MarkerImage")]
    public class MarkerImage
    {
        /// <summary>
        /// Gets a point with zero coordinates.
        /// </summary>
        private static readonly Windows.Foundation.Point ZeroPoint = new Windows.Foundation.Point(0, 0);

        /// <summary>
        /// Backing store for the
        /// <see cref="MarkerImage.RenderTransformOrigin" />
        /// property
        /// </summary>
        private WSPoint renderTransformOrigin;

        /// <summary>
        /// Backing store for the
        /// <see cref="MarkerImage.ImageData" />
        /// property
        /// </summary>
        private ImageData imageData;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MarkerImage" /> class.
        /// </summary>
        public MarkerImage()
        {
            // The default origin (0.5, 0.5) anchors the image at its centre; the origin is a
            // fraction of the image size.
            this.renderTransformOrigin = new WSPoint(0.5, 0.5);
            this.imageData = new ImageData();
            // Changes inside ImageData are forwarded as ImageDataChanged on this image.
            this.imageData.DataChanged += this.OnImageDataDataChanged;
        }

        /// <summary>
        /// Occurs when the
        /// <see cref="MarkerImage.ImageData" />
        /// property changes 
        /// </summary>
        public event EventHandler ImageDataChanged = (param0, param1) =>
        {
            return;
        };

        /// <summary>
        /// Occurs when the
        /// <see cref="MarkerImage.RenderTransformOrigin" />
        /// property changes 
        /// </summary>
        public event EventHandler RenderTransformOriginChanged = (param0, param1) =>
        {
            return;
        };

        /// <summary>
        /// Gets or sets the image data.
        /// </summary>
        /// <value>The image data.</value>
        [DataMember(Name = "ImageData")]
        public ImageData ImageData
        {
            get
            {
                return this.imageData;
            }

            set
            {
                // Reassigning the same instance does nothing, which avoids a duplicate
                // subscription on the inner DataChanged.
                if (ReferenceEquals(this.imageData, value))
                {
                    return;
                }

                // The handler is moved from the old data to the new one so that only the current
                // ImageData raises events here.
                if (this.imageData != null)
                {
                    this.imageData.DataChanged -= this.OnImageDataDataChanged;
                }

                this.imageData = value;

                if (this.imageData != null)
                {
                    this.imageData.DataChanged += this.OnImageDataDataChanged;
                }

                // Raised on every change of reference, including a change to null.
                this.RaiseImageDataChanged();
            }
        }

        /// <summary>
        /// Gets or sets the render transform origin.
        /// </summary>
        /// <value>The render transform origin.</value>
        [DataMember(Name = "RenderTransformOrigin")]
        public WSPoint RenderTransformOrigin
        {
            get
            {
                return this.renderTransformOrigin;
            }

            set
            {
                if (this.renderTransformOrigin == value)
                {
                    return;
                }

                this.renderTransformOrigin = value;

                this.RaiseRenderTransformOriginChanged();
            }
        }

        /// <summary>
        /// Deserialization skips constructors and field initializers, so the events are reset to
        /// no-op handlers to keep them non-null.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            this.ImageDataChanged = (param0, param1) => 
            {
                return;
            };

            this.RenderTransformOriginChanged = (param0, param1) =>
            {
                return;
            };
        }

        /// <summary>
        /// Gets the anchor point.
        /// </summary>
        /// <returns>Returns a point.</returns>
        internal Windows.Foundation.Point GetAnchorPoint()
        {
            // With no image data there is no size, so the anchor is the top-left corner.
            if (this.ImageData == null)
            {
                return ZeroPoint;
            }

            WSPoint origin = this.RenderTransformOrigin;

            // The fractional origin times the pixel size gives the anchor in pixels; for example,
            // (0.5, 1.0) on a 40 by 60 image gives (20, 60).
            return new Windows.Foundation.Point(
                origin.X * this.ImageData.Size.Width,
                this.RenderTransformOrigin.Y * this.ImageData.Size.Height);
        }

        /// <summary>
        /// Raises the ImageDataChanged event.
        /// </summary>
        protected void RaiseImageDataChanged()
        {
            this.ImageDataChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the RenderTransformOriginChanged event.
        /// </summary>
        protected void RaiseRenderTransformOriginChanged()
        {
            this.RenderTransformOriginChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called each time the 
        /// <see cref="MarkerImage.ImageData" />
        /// property's
        /// <see cref="OneWorld.ImageData.DataChanged" />
        /// event is triggered
        /// </summary>
        /// <param name="sender">The event's sender instance</param>
        /// <param name="e">
        /// The event's data.
        /// </param>
        private void OnImageDataDataChanged(object sender, EventArgs e)
        {
            this.RaiseImageDataChanged();
        }
    }
}
