/*
 * A pixel texture that turns encoded image bytes into a fixed-size ARGB pixel array. The image is
 * decoded, scaled uniformly to fit DesiredSize, and centred on a canvas filled with
 * ExtraBackgroundColor or with the image's first pixel. Images arrive through the Data setter, a
 * constructor, or an IImageDataProvider, whose async fetch and DataChanged event both feed
 * UpdateImageData. A fallback image is shown while a provider fetch is pending, but only if
 * nothing has been loaded yet. Changing DesiredSize re-renders from the last decoded bitmap.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Threading;

namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    internal sealed class LiveSightTiltedUpImageTexture : PixelsTexture     
    {
        private IImageDataProvider dataProvider;
        private CancellationTokenSource dataProviderCancellationToken;
        /// <summary>
        /// Starts at the icon size of 77×77 from Texture; the constructors then overwrite it
        /// through the DesiredSize setter.
        /// </summary>
        private Size desiredSize = new Size(IconWidth, IconHeight);
        /// <summary>
        /// The last decoded bitmap, already resized if scaling was needed. It is kept so that a
        /// later DesiredSize change can re-render from it.
        /// </summary>
        private byte[] bitmapData;
        /// <summary>
        /// Stored already converted by ToBitmapBytes, and used only by UpdateDataFromProvider.
        /// </summary>
        private byte[] fallbackData;

        public LiveSightTiltedUpImageTexture(Size desiredSize, Color? extraBackgroundColor):
            this(desiredSize, extraBackgroundColor, 1f)
        {
        }

        /// <summary>
        /// The base gets null pixels and a zero size, so CreateTexture yields InvalidId until an
        /// image is set.
        /// </summary>
        public LiveSightTiltedUpImageTexture(Size desiredSize, Color? extraBackgroundColor, float opacity) : base(null, 0, 0, opacity)
        {
            ExtraBackgroundColor = extraBackgroundColor;
            DesiredSize = desiredSize;
        }

        public LiveSightTiltedUpImageTexture(byte[] texture, Size desiredSize, Color? extraBackgroundColor, float opacity) 
            : this(desiredSize, extraBackgroundColor, opacity)
        {
            UpdateImageData(texture);
        }    

        public LiveSightTiltedUpImageTexture(byte[] texture, Size desiredSize, Color? extraBackgroundColor) :
            this(texture, desiredSize, extraBackgroundColor, 1f)
        {
        }

        /// <summary>
        /// The fallback is assigned before the provider because the provider setter immediately
        /// starts UpdateDataFromProvider, which reads fallbackData.
        /// </summary>
        public LiveSightTiltedUpImageTexture(IImageDataProvider dataProvider, byte[] fallbackTexture, Size desiredSize, Color? extraBackgroundColor, float opacity = 1f) :
            this(desiredSize, extraBackgroundColor, opacity)
        {
            this.FallbackData = fallbackTexture;
            this.DataProvider = dataProvider;
        }

        public Size DesiredSize 
        {
            get 
            {
                return this.desiredSize;
            }
            set
            {
                if (this.desiredSize == value)
                {
                    return;
                }

                // Size.Empty resets to the icon size. Otherwise the width is taken as given and
                // the height is clamped to the range IconHeight to MaxHeight (77 to 154): 200×40
                // becomes 200×77 and 100×300 becomes 100×154.
                this.desiredSize.Width = (value == Size.Empty) ? IconWidth : value.Width;
                this.desiredSize.Height = (value == Size.Empty) ? IconHeight : Math.Min(Math.Max(IconHeight, value.Height), MaxHeight);
                // Re-renders only if an image was decoded earlier; otherwise the new size applies
                // to the next image.
                if (this.bitmapData != null)
                    this.UpdateImageData(this.bitmapData);
            }
        }

        public Color? ExtraBackgroundColor { get; set; }

        public byte[] Data
        {
            set
            {
                UpdateImageData(value);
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
                // Reassigning the same provider does nothing and starts no new fetch.
                if (object.ReferenceEquals(this.dataProvider, value))
                    return;

                // Unhooks the old provider and cancels its pending fetch, so a late result from it
                // is dropped by the cancellation check in UpdateDataFromProvider.
                if (this.dataProvider != null)
                {
                    this.dataProvider.DataChanged -= OnProviderDataChanged;
                    if (this.dataProviderCancellationToken != null)
                    {
                        this.dataProviderCancellationToken.Cancel();
                        this.dataProviderCancellationToken = null;
                    }
                }

                this.dataProvider = value;

                if (this.dataProvider == null)
                    return;

                // A fresh cancellation source is created for each provider, and
                // UpdateDataFromProvider captures its token before awaiting.
                this.dataProviderCancellationToken = new CancellationTokenSource();
                this.dataProvider.DataChanged += OnProviderDataChanged;
                // Fire-and-forget: the async void method returns at its first await, so the setter
                // completes before the image arrives.
                this.UpdateDataFromProvider();
            }
        }

        public byte[] FallbackData
        {
            set
            {
                // Null clears the fallback. Otherwise the bytes pass through ToBitmapBytes here,
                // and through it again in UpdateImageData when the fallback is shown.
                if (value == null)
                    this.fallbackData = null;
                else
                    this.fallbackData = MediaManipulationHelper.ToBitmapBytes(value);
            }
        }

        private void UpdateImageData(byte[] imageBytes)
        {
            int width = 0, height = 0;
            // Undecodable bytes throw before the current image is replaced.
            var decodedData = MediaManipulationHelper.ToBitmapBytes(imageBytes, ref width, ref height);
            if (decodedData == null)
                throw new ArgumentException("Image data is not a valid image");
            this.bitmapData = decodedData;

            // On an exact size match the pixels are used as they are, with the image's own Width
            // and Height, and no canvas or centring.
            if (this.DesiredSize.Width.Equals(width) && this.desiredSize.Height.Equals(height))
            {
                this.Width = width;
                this.Height = height;
                this.Pixels = MediaManipulationHelper.ToBitmapPixels(this.bitmapData, ref width, ref height);
            }
            else
            {
                // Uniform scale that fits the image inside the desired box. For a 243×154 box and
                // a 300×100 image, scale is min(0.81, 1.54) = 0.81, giving 243×81, which is then
                // centred with a vertical offset of (154-81)/2 = 36.
                double scale = Math.Min(this.DesiredSize.Width / width, this.DesiredSize.Height / height);
                // A scale of exactly 1 skips resizing but still pads; for example, a 77×50 image
                // in a 77×100 box.
                if (!scale.Equals(1.0))
                    this.bitmapData = MediaManipulationHelper.ResizeImage(this.bitmapData, scale * width, scale * height);

                // Scaling can leave one side shorter than the box, so the spare area is filled and
                // the image centred.
                this.AdjustSizeAndCenterImage(this.bitmapData);
            }

            
        }

        private void AdjustSizeAndCenterImage(byte[] bitmap)
        {
            if (bitmap == null)
            {
                return;
            }

            int width = 0, height = 0;

            // Width and height come back through ref from the decoded bitmap, not from
            // DesiredSize.
            int[] imageData = MediaManipulationHelper.ToBitmapPixels(bitmap, ref width, ref height);

            if (imageData == null || imageData.Length < 1)
            {
                throw new ArgumentException("input image data is not a valid image");
            }

           int finalWidth = Convert.ToInt32( this.DesiredSize.Width);
           int finalHeight = Convert.ToInt32(this.DesiredSize.Height);

           // The padding colour is the explicit background packed as ARGB, or else the image's
           // top-left pixel.
           int background = this.ExtraBackgroundColor.HasValue ?
                            GeneralHelper.ColorToInt32(this.ExtraBackgroundColor.Value) : imageData[0];

           int[] finalImageData =
               GeneralHelper.CreateAndFillArray(finalWidth * finalHeight, background);

            // Half of the spare rows, using integer division and clamped at zero.
            int offsetY = Math.Max(0, (finalHeight - height) / 2);

            // A full-width image is copied as one block because its rows are contiguous. Each
            // pixel is 4 bytes, hence the ×4 on every BlockCopy offset and count.
            if (this.DesiredSize.Width.Equals(width))
            {
                Buffer.BlockCopy(imageData, 0, finalImageData, offsetY * finalWidth * 4, imageData.Length * 4);
            }
            else
            {
               
                // Otherwise each row is copied separately, shifted right by half of the spare
                // columns. A 200-wide image in a 243-wide box gives 21.5, which Convert.ToInt32
                // rounds to the even value 22.
                int rowOffset = Convert.ToInt32((this.DesiredSize.Width - width) / 2);
                for (int i = 0; i < height; i++)
                {
                    Buffer.BlockCopy(imageData, Convert.ToInt32(i * width * 4), finalImageData,
                        ((offsetY + i) * finalWidth + rowOffset) * 4, Convert.ToInt32( width * 4));
                }
            }
            
            // Width and Height are set to the full canvas before Pixels, whose setter raises
            // TextureChanged, so listeners see the matching size.
            this.Width = finalWidth;
            this.Height = finalHeight;
            this.Pixels = finalImageData;
        }

        /// <summary>
        /// Shows the fallback only if no image is loaded, then replaces it with the provider's
        /// result. A null or undecodable result or an IOException keeps the current image.
        /// </summary>
        private async void UpdateDataFromProvider()
        {
            try
            {
                // Uses the fallback only when no image has been decoded yet, so swapping providers
                // keeps the current picture during the fetch.
                if (this.bitmapData == null && this.fallbackData != null)
                    this.UpdateImageData(this.fallbackData);

                // Captured before the await, so a later provider change cancels this particular
                // fetch.
                var ct = this.dataProviderCancellationToken.Token;
                var imageData = await this.dataProvider.GetDataAsync(ct);
                if (imageData == null) 
                    return;

                // A result that arrives after the provider was replaced or cleared is discarded.
                if (ct.IsCancellationRequested)
                    return;

                this.UpdateImageData(imageData);
            }
            catch (IOException)
            {
            }
            catch (ArgumentException)
            {
            }
        }

        private void OnProviderDataChanged(object sender, DataChangedEventArgs e)
        {
            // An event arriving after this texture dropped its provider detaches the handler from
            // the sender, so that provider stops calling back.
            var provider = this.DataProvider;
            if (provider == null)
            {
                provider = sender as IImageDataProvider;
                if (provider != null)
                    provider.DataChanged -= OnProviderDataChanged;

                return;
            }

            // Null data keeps the current image.
            if (e.Data == null)
                return;

            this.UpdateImageData(e.Data);
        }
    }
}
