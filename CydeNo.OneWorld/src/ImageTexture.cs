namespace CydeNo.OneWorld
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using CydeNo.OneWorld.ImageService.Transforms;
    using Nokia.CALTATO;

    /// <summary>
    /// Texture class based on an image.
    /// </summary>
    public sealed class ImageTexture : Texture
    {
        private IImageDataProvider dataProvider;
        private CancellationTokenSource dataProviderCancellationToken;
        /// <summary>
        /// Bitmap bytes handed to the renderer. While no image has been accepted this is null and
        /// CreateTexture yields Id -1.
        /// </summary>
        private byte[] bitmapData;
        private Size bitmapSize = new Size(0, 0);
        /// <summary>
        /// Stored already in bitmap form. It is null when unset or when the bytes were neither PNG
        /// nor BMP.
        /// </summary>
        private byte[] fallbackData;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageTexture"/> class.
        /// </summary>
        public ImageTexture()
            : this(1f)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageTexture"/> class.
        /// </summary>
        /// <param name="opacity">Opacity of the texture. If not specified, it is set to 1.</param>
        public ImageTexture(float opacity)
        {
            this.Opacity = opacity;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageTexture"/> class from an
        /// array of bytes containing an image.
        /// </summary>
        /// <param name="texture">image to copy data from.</param>
        /// <param name="opacity">Opacity of the texture. If not specified, it is set to 1.</param>
        public ImageTexture(byte[] texture, float opacity)
            : this(opacity)
        {
            this.UpdateByteArray(texture);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageTexture"/> class from an
        /// array of bytes containing an image.
        /// </summary>
        /// <param name="texture">image to copy data from.</param>
        public ImageTexture(byte[] texture)
            : this(texture, 1f)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageTexture"/> class using the given <see cref="IImageDataProvider"/>.
        /// </summary>
        /// <param name="dataProvider">The data provider for the image</param>
        /// <param name="fallbackTexture">An image to be displayed while the image is being loaded</param>
        /// <param name="opacity">Opacity of the texture. If not specified, it is set to 1.</param>
        public ImageTexture(IImageDataProvider dataProvider, byte[] fallbackTexture, float opacity = 1)
            : this(opacity)
        {
            this.FallbackData = fallbackTexture;
            this.DataProvider = dataProvider;
        }

        /// <summary>
        /// Sets the image data.
        /// </summary>
        /// <value>The image data.</value>
        public byte[] Data
        {
            set
            {
                this.UpdateByteArray(value);
            }
        }

        public IImageDataProvider DataProvider
        {
            get
            {
                return this.dataProvider;
            }
            set
            {
                // The same provider does nothing, so it gets no second subscription and no second
                // fetch.
                if (object.ReferenceEquals(this.dataProvider, value) == true)
                {
                    return;
                }

                // The old provider is detached and its pending fetch cancelled, so its late result
                // is dropped instead of replacing the new provider's image.
                if (this.dataProvider != null)
                {
                    this.dataProvider.DataChanged -= this.OnProviderDataChanged;
                    if (this.dataProviderCancellationToken != null)
                    {
                        this.dataProviderCancellationToken.Cancel();
                        this.dataProviderCancellationToken = null;
                    }
                }

                this.dataProvider = value;

                if (this.dataProvider == null)
                {
                    return;
                }

                // Each provider gets a fresh token, and fetching starts at once.
                this.dataProviderCancellationToken = new CancellationTokenSource();
                this.dataProvider.DataChanged += this.OnProviderDataChanged;
                this.UpdateDataFromProvider();
            }
        }

        public byte[] FallbackData
        {
            set
            {
                if (value == null)
                {
                    this.fallbackData = null;
                    return;
                }
                // Unlike Data, unrecognised bytes are not rejected here. They become null, and
                // then no placeholder is shown.
                this.fallbackData = ImageTransform.IsPng(value) ? ImageUtils.PngToBitmap(value) : (ImageTransform.IsBmp(value) ? value : null);
            }
        }

        internal override int CreateTexture(ISurfaceRenderer renderer)
        {
            // -1 means there is no renderer texture.
            this.Id = (this.bitmapData == null) ? -1 : renderer.CreateTextureFromBitmap(this.bitmapData);
            return this.Id;
        }

        internal override int UpdateTexture(ISurfaceRenderer renderer)
        {
            // Id is cleared before the delete, so it never names a deleted texture even if
            // DeleteTexture throws.
            var oldId = this.Id;
            this.Id = -1;
            if (oldId != -1)
            {
                renderer.DeleteTexture(oldId);
            }

            return this.CreateTexture(renderer);
        }

        internal override ushort GetHeight()
        {
            // Convert.ToUInt16 rounds the double and throws OverflowException above 65535.
            return Convert.ToUInt16(this.bitmapSize.Height);
        }

        internal override ushort GetWidth()
        {
            return Convert.ToUInt16(this.bitmapSize.Width);
        }

        private void UpdateByteArray(byte[] imageBytes)
        {
            // Size is reset first. Input that is neither PNG nor BMP leaves size 0×0 and
            // bitmapData null before the ArgumentException.
            this.bitmapSize.Width = 0;
            this.bitmapSize.Height = 0;
            this.bitmapData = ImageTransform.IsPng(imageBytes) ? ImageUtils.PngToBitmap(imageBytes) : (ImageTransform.IsBmp(imageBytes) ? imageBytes : null);

            if (this.bitmapData == null)
            {
                throw new ArgumentException("texture is not a valid image");
            }

            this.bitmapSize = MediaManipulationHelper.GetImageSize(this.bitmapData);
            // Listeners are told only after both data and size are set.
            this.RaiseTextureChanged();
        }

        private async void UpdateDataFromProvider()
        {
            try
            {
                // The fallback is shown only when there is no image yet. On a provider swap the
                // previous image stays until new data arrives.
                if ((this.bitmapData == null) && (this.fallbackData != null))
                {
                    this.UpdateByteArray(this.fallbackData);
                }
                // The token is taken before the await. Replacing the provider cancels this token,
                // so the check after the await sees it.
                var newDataToken = this.dataProviderCancellationToken.Token;
                byte[] data = await this.dataProvider.GetDataAsync(newDataToken);
                // Null data, or data that is neither PNG nor BMP, keeps the fallback or earlier
                // image.
                if ((data != null) && (!newDataToken.IsCancellationRequested) && (ImageTransform.IsPng(data) || ImageTransform.IsBmp(data)))
                {
                    this.UpdateByteArray(data);
                }
            }
            catch (IOException)
            {
                // Ignore I/O errors
            }
        }

        private void OnProviderDataChanged(object sender, DataChangedEventArgs e)
        {
            // A provider that has been detached can still raise this event. The handler then
            // unsubscribes from the sender and ignores the data.
            var provider = this.DataProvider;
            if (provider == null)
            {
                provider = sender as IImageDataProvider;
                if (provider != null)
                {
                    provider.DataChanged -= this.OnProviderDataChanged;
                }

                return;
            }

            if (e.Data == null)
            {
                return;
            }
            
            this.UpdateByteArray(e.Data);
        }
    }
}
