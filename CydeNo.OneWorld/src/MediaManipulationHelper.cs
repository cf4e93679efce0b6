/*
 * Converts images between encoded bytes, bitmap byte buffers, int pixel arrays and Silverlight
 * bitmap objects, and resizes them through transform classes. PNG input goes through
 * ImageUtils.PngToBitmap and BMP input is used as it is; any other format is decoded by
 * StreamToBitmap through a BitmapImage. Bitmap bytes are built by ImageUtils.BufferToBitmap. The
 * SetImageData pair puts bytes into a BitmapImage on the dispatcher and waits for
 * ImageData.DataChanged when no bytes exist yet. ToByteArray reads whole streams, such as the
 * resource streams from GetResourceBytes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace CydeNo.OneWorld
{

    using CydeNo.OneWorld.ImageService.Transforms;
    using Nokia.CALTATO;

    static internal class MediaManipulationHelper
    {
        public static byte[] GetResourceBytes(this Uri uri)
        {
            var info = Application.GetResourceStream(uri);
            // A resource that cannot be found yields an empty array, not null.
            return info == null ? new byte[] { } : ToByteArray(info.Stream);
        }

        public static byte[] ScaleImage(byte[] imageData, double scaleX, double scaleY)
        {
            var transform = new ScaleTransform(scaleX, scaleY);
            return transform.Transform(imageData);
        }
        /// <summary>transformes/resizes image bytes to the desired width and height sizes.
        /// </summary>
        /// <returns>resized image bytes</returns>
        public static byte[] ResizeImage(byte[] imageData, double width, double height)
        {
            if (imageData == null)
            {
                return null;
            }
            
            var transform = new SizeTransform(new Size(width, height));
            return transform.Transform(imageData);
        }

        /// <summary>
        /// Only PNG and BMP data are measured; any other format, null input or an unreadable bitmap
        /// header gives 0×0.
        /// </summary>
        public static Size GetImageSize(byte[] bytes)
        {
            if (bytes == null)
            {
                return new Size(0, 0);
            }

            byte[] data = bytes;

            // PNG data is converted to a bitmap first, so the bitmap size reader handles both
            // formats.
            if (ImageTransform.IsPng(bytes))
            {
                data = ImageUtils.PngToBitmap(data);
            }

            if (ImageTransform.IsBmp(data))
            {
                try
                {
                    var size = ImageUtils.GetBitmapSize(data);
                    return new Size(size.Width, size.Height);
                }
                catch (ArgumentException)
                {
                    return new Size(0, 0);
                }
            }
            
            return new Size(0, 0);
        }

        public static byte[] PitchImage(byte[] imageData, double cosPitch)
        {
            var scaleFactor = ScreenHelper.CurrentToWxgaScale;
            // Width and height are both scaled to WXGA, and the height is also scaled by cosPitch.
            // Example: cosPitch 0.5 makes the image half as tall relative to its width.
            return ScaleImage(imageData, scaleFactor, scaleFactor * cosPitch);
        }

        public static byte[] ToBitmapBytes(this UIElement content)
        {
            // The element is rendered without a transform, and its pixel buffer is packed with its
            // pixel dimensions.
            var renderer = new WriteableBitmap(content, null);
            return ImageUtils.BufferToBitmap(renderer.Pixels, (uint)renderer.PixelWidth, (uint)renderer.PixelHeight);
        }

        public static byte[] ToBitmapBytes(byte[] byteArray, ref int width, ref int height)
        {
            if (byteArray == null)
            {
                return null;
            }

            // PNG data is converted, BMP data is passed through, and anything else drops to the
            // BitmapImage decoding below.
            var data = ImageTransform.IsPng(byteArray) ? ImageUtils.PngToBitmap(byteArray) : ImageTransform.IsBmp(byteArray) ? byteArray : null;
            if (data != null)
            {
                var size = ImageUtils.GetBitmapSize(data);
                // width and height are only written on success, so on null input or a failed
                // decode the caller keeps its own values.
                width = Convert.ToInt32(size.Width);
                height = Convert.ToInt32(size.Height);
                return data;
            }

            // A decode failure returns null instead of throwing.
            try
            {
                using (var stream = new MemoryStream(byteArray))
                {
                    var bitmap = StreamToBitmap(stream);
                    width = bitmap.PixelWidth;
                    height = bitmap.PixelHeight;
                    return ImageUtils.BufferToBitmap(bitmap.Pixels, Convert.ToUInt32(width), Convert.ToUInt32(height));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static byte[] ToBitmapBytes(byte[] byteArray)
        {
            if (byteArray == null)
            {
                return null;
            }

            // This has the same format routing as the overload above, without reporting the size.
            var data = ImageTransform.IsPng(byteArray) ? ImageUtils.PngToBitmap(byteArray) : ImageTransform.IsBmp(byteArray) ? byteArray : null;
            if (data != null)
            {
                return data;
            }
            try
            {
                using (var stream = new MemoryStream(byteArray))
                {
                    var bitmap = StreamToBitmap(stream);
                    return ImageUtils.BufferToBitmap(bitmap.Pixels, Convert.ToUInt32(bitmap.PixelWidth), Convert.ToUInt32(bitmap.PixelHeight));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static int[] ToBitmapPixels(byte[] byteArray, ref int width, ref int height)
        {
            if (byteArray == null)
            {
                return null;
            }

            var data = ImageTransform.IsPng(byteArray) ? ImageUtils.PngToBitmap(byteArray) : ImageTransform.IsBmp(byteArray) ? byteArray : null;
            if (data != null)
            {
                var size = ImageUtils.GetBitmapSize(data);
                width = Convert.ToInt32(size.Width);
                height = Convert.ToInt32(size.Height);
                // The bitmap path unpacks its bytes into pixels, while the decode path below
                // returns bitmap.Pixels.
                return ImageUtils.BitmapToBuffer(data);
            }
            try
            {
                int[] ret;
                using (var stream = new MemoryStream(byteArray))
                {
                    var bitmap = StreamToBitmap(stream);
                    ret=  bitmap.Pixels;
                    width = bitmap.PixelWidth;
                    height = bitmap.PixelHeight;
                }
                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static byte[] PixelsToBitmap(int[] pixels, int width, int height)
        {
            if (pixels == null)
            {
                return null;
            }
            // Width and height must lie in 0..65535, or Convert.ToUInt16 throws OverflowException.
            return ImageUtils.BufferToBitmap(pixels, (uint)Convert.ToUInt16(width), (uint)Convert.ToUInt16(height));
        }
        public static WriteableBitmap StreamToBitmap(Stream stream)
        {
            // A null or empty stream gives a 0×0 bitmap instead of a decoder exception.
            if (stream == null || stream.Length == 0)
            {
                return new WriteableBitmap(0, 0);
            }
            var image = new BitmapImage();
            image.SetSource(stream);
            return new WriteableBitmap(image);
        }

        public static WriteableBitmap ConvertNmaaIcon(IIcon icon)
        {
            // Invalid icons and icons whose width or height is -1 return null.
            if (icon == null || !icon.IsValid || icon.Width == -1 || icon.Height == -1)
            {
                return null;
            }
            try
            {
                var width = icon.Width;
                var height = icon.Height;
                var bufferSize = icon.BufferSize;

                var target = new WriteableBitmap(width, height);
                var tempBuffer = icon.BitmapSource();

                int counter = 0;
                // Only the last width·height·4 bytes of the buffer are read, so any leading bytes
                // are skipped. The i < bufferSize − 3 bound keeps i+3 inside the buffer, and the
                // loop writes exactly width·height pixels.
                for (int i = bufferSize - (width * height * 4); i < bufferSize - 3; i += 4)
                {
                    // The fourth byte of each pixel is forced to 255 before packing. On a
                    // little-endian platform it becomes the highest byte of the Int32, where
                    // WriteableBitmap keeps alpha.
                    tempBuffer[i + 3] = 255;
                    Int32 value = BitConverter.ToInt32(tempBuffer, i);
                    target.Pixels[counter] = value;
                    counter++;
                }

                return target;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Sets the source of the given BitmapImage object to the embedded image data of the given ImageData object.
        /// Adds an event handler to ImageData.DataChanged to make sure that the BitmapImage update, when
        /// the ImageData instance updates.
        /// </summary>
        /// <param name="image">Will contain the bitmap data.</param>
        /// <param name="imageData">Contains the embedded bitmap data.</param>
        public static void SetImageData(BitmapImage image, ImageData imageData)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            if (imageData == null)
            {
                throw new ArgumentNullException("imageData");
            }

            // The variable is declared before the lambda so the lambda can unsubscribe itself.
            EventHandler handler = null;
            handler = (sender, args) =>
            {
                Extensions.EnsureSync(Deployment.Current.Dispatcher, () =>
                {
                    var newBytes = imageData.Data;
                    SetImageData(image, newBytes);
                    // The handler removes itself after the first update it handles, so only the
                    // first DataChanged after subscription is applied.
                    imageData.DataChanged -= handler;
                });
            };

            var bytes = imageData.Data;
            // Bytes that are already present are applied at once; otherwise the image waits for
            // DataChanged.
            if (bytes != null && bytes.Length > 0)
            {
                Extensions.EnsureSync(Deployment.Current.Dispatcher, () => SetImageData(image, bytes));
            }
            else
            {
                imageData.DataChanged += handler;
            }
        }

        /// <summary>
        /// Sets the source of the given BitmapImage object to the bitmap data array.
        /// This method should be called within the UI Thread.
        /// </summary>
        /// <param name="image">Will contain the bitmap data.</param>
        /// <param name="data">Contains the bitmap data.</param>
        public static void SetImageData(BitmapImage image, byte[] data)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            if (data == null || data.Length == 0)
            {
                return;
            }

            try
            {
                using (var stream = new MemoryStream(data))
                {
                    // Decoding into a throwaway image first means undecodable data throws inside
                    // the try. The target image then keeps its current source.
                    var testImage = new BitmapImage();
                    testImage.SetSource(stream);
                    //test the image format
                    stream.Seek(0, SeekOrigin.Begin);
                    // The first SetSource read the stream, so it is rewound before the real load.
                    image.SetSource(stream);
                }
            }
            catch (Exception)
            {
            }
        }
        public static byte[] ToByteArray(this Stream stream, long position = 0)
        {
            if (stream == null || !stream.CanRead)
            {
                throw new ArgumentException("Can't get bytes from a closed stream.");
            }
            var memStream = stream as MemoryStream;
            if (memStream != null)
            {
                // A MemoryStream is copied whole with ToArray, regardless of its position or of
                // the position argument.
                return memStream.ToArray();
            }

            // Seeking happens only for seekable streams; otherwise reading starts at the current
            // position.
            if (stream.CanSeek)
            {
                stream.Seek(position, SeekOrigin.Begin);
            }

            // The buffer is sized to the stream's full Length.
            var buffer = new Byte[stream.Length];
            int readed;
            int offset = 0;
            // Read may return fewer bytes than requested, so the loop continues at the new offset
            // until Read returns 0.
            while ((readed = stream.Read(buffer, offset, buffer.Length - offset)) > 0)
            {
                offset += readed;
            }

            return buffer;
        }
    }
}
