using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CydeNo.OneWorld.ImageService.Transforms;

// Microsoft API for JPEG
using Microsoft.Phone;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents an internal container for raw image data.
    /// </summary>
	[DataContract(Name = "ImageData")]
    public class ImageData : IImageDataProvider
    {
        private byte[] data;

        /// <summary>
        /// Occurs when the image data inside become changed.
        /// </summary>
        public event EventHandler DataChanged = (_, __) => { };
        /// <summary>
        /// Backs the explicit IImageDataProvider.DataChanged event; it starts with no handlers, so
        /// it can be null when raised.
        /// </summary>
        private event EventHandler<DataChangedEventArgs> DataChangedPriv;
        /// <summary>
        /// implements the IImageDataProvider.DataChanged
        /// </summary>
        event EventHandler<DataChangedEventArgs> IImageDataProvider.DataChanged { add { this.DataChangedPriv += value; } remove { this.DataChangedPriv -= value; } }

        /// <summary>
        /// Gets or sets the size of the image.
        /// </summary>
        /// <value>The image size.</value>
        [DataMember(Name = "Size")]
        public virtual Size Size { get; set; }

        /// <summary>
        /// Gets or sets the image data without transform.
        /// </summary>
        /// <value>The image data without transform.</value>
        [DataMember(Name = "Data")]
        public virtual byte[] Data
        {
            get
            {
                return this.data;
            }

            set
            {
                // Only a reference change raises the events; writing new values into the same
                // array raises nothing.
                if (this.data != value)
                {
                    this.data = value;
                    this.RaiseContentChanged();
                }
            }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns>The data.</returns>
        Task<byte[]> IImageDataProvider.GetDataAsync()
        {
            // Completes synchronously with whatever array is current, including null; the token is
            // ignored.
            return Task.FromResult(this.data);
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="token">Cancellation token.</param>
        Task<byte[]> IImageDataProvider.GetDataAsync(CancellationToken token)
        {
            return Task.FromResult(this.data);
        }

        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            // The serializer does not run field initializers or constructors, so without this the
            // public event would start null after deserialization.
            this.DataChanged = (_, __) => { };
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        /// <param name="imageBytes">Image bytes.</param>
        internal static bool IsValid(byte[] imageBytes)
        {
            if (imageBytes == null)
            {
                return false;
            }

            // Only BMP and PNG pass; JPEG bytes are reported invalid.
            return ImageTransform.IsBmp(imageBytes) || ImageTransform.IsPng(imageBytes);
        }

        /// <summary>
        /// The call and its check are removed from non-DEBUG builds, so nothing may depend on its
        /// side effects.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        internal static void Assert(byte[] imageBytes)
        {
            System.Diagnostics.Debug.Assert(IsValid(imageBytes),
                "The image content must be PNG/BMP.");
        }

        /// <summary>
        /// Both events are raised on the calling thread, which for background rescaling is not the
        /// UI thread.
        /// </summary>
        protected void RaiseContentChanged()
        {
            // Raise the legacy event before the new one to keep backwards compatibility
            var dataChanged = this.DataChanged;
            if (dataChanged != null)
            {
                dataChanged(this, EventArgs.Empty);
            }

            var dataChangedPriv = this.DataChangedPriv;
            if (dataChangedPriv != null)
            {
                // Listeners receive the array that was current at raise time.
                dataChangedPriv(this, new DataChangedEventArgs(this.data));
            }
        }
    }
}
