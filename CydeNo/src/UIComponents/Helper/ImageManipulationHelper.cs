/*
 * Pixel-level helpers for WriteableBitmap: raw byte export, JPEG encoding to isolated storage or a
 * memory stream, two kinds of cropping, and a 90-degree rotation. Each works on the bitmap's
 * Pixels array, which holds one int per pixel row by row, so an index is row times width plus
 * column. The methods share no state. Saving and the Image-based crop swallow every exception, so
 * their failures are silent.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CydeNo.UIComponents.Helper
{
    internal class ImageManipulationHelper
    {
        /// <summary>
        /// Copies the int pixel array byte for byte, giving four bytes per pixel in the machine's
        /// in-memory byte order.
        /// </summary>
        internal static byte[] ToByteArray(WriteableBitmap bmp)
        {
            //copy image data into the buffer
            var intBuffer = bmp.Pixels;
            var length = intBuffer.Length * sizeof(int);
            var buffer = new byte[length];
            Buffer.BlockCopy(intBuffer, 0, buffer, 0, length);

            return buffer;
        }

        /// <summary>
        /// Writes the bitmap at its own size at quality 100. FileMode.Create replaces any existing
        /// file of that name. A null bitmap does nothing.
        /// </summary>
        internal static void SaveJpegToIsoStorage(WriteableBitmap bitmap, string fileName)
        {
            if (bitmap != null)
            {
                try
                {
                    using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (var isoFileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, iso))
                        {
                            System.Windows.Media.Imaging.Extensions.SaveJpeg(bitmap, isoFileStream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Right and Bottom, once truncated, must lie within the source size, or an
        /// ArgumentException is thrown.
        /// </summary>
        internal static WriteableBitmap CropImage(WriteableBitmap source, Rect rect)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (rect.Left < 0)
                throw new ArgumentException("Rect.Left must me at least 0", "rect");

            if (rect.Top < 0)
                throw new ArgumentException("Rect.Top must me at least 0", "rect");

            if (rect.Height < 1 || rect.Height > source.PixelHeight)
                throw new ArgumentException("Rect.Height must me at least 1 and less than source.PixelHeight", "rect");

            if (rect.Width < 1 || rect.Width > source.PixelWidth)
                throw new ArgumentException("Rect.Width must me at least 1 and less than source.PixelWidth", "rect");

            // Cache the PixelWidth, because it's used a lot
            int rowLength = source.PixelWidth;

            // Convert Rect into integers used by the algorithm
            int x1 = (int)rect.Left;
            // Right and Bottom are truncated separately from Left and Top. Example: Left 0.5 with
            // Width 10 gives x1 = 0 and x2 = 10.
            int x2 = (int)rect.Right;
            int y1 = (int)rect.Top;
            int y2 = (int)rect.Bottom;

            if (x2 > rowLength)
                throw new ArgumentException("Rect.Right must not exceed source.PixelWidth", "rect");

            if (y2 > source.PixelHeight)
                throw new ArgumentException("Rect.Bottom must not exceed source.PixelHeight", "rect");

            // Calculate the size of the new image
            int newWidth = x2 - x1;
            int newHeight = y2 - y1;

            // Copy the cropped image to its own array
            WriteableBitmap target = new WriteableBitmap(newWidth, newHeight);

            int index = 0;
            for (int y = y1; y < y2; ++y)
            {
                for (int x = x1; x < x2; ++x)
                {
                    // Source rows are rowLength pixels long, while the target is filled
                    // sequentially because its rows are exactly newWidth long. Example: for a
                    // 100-wide source cropped at (10, 20), the first pixel is read from index 20 *
                    // 100 + 10 = 2010.
                    int sourceIndex = (y * rowLength) + x;
                    target.Pixels[index++] = source.Pixels[sourceIndex];
                }
            }

            return target;
        }

        /// <summary>
        /// Crops the picture shown in an Image control in place, centred on the bitmap and shifted
        /// by the offsets. Does nothing when either size dimension is zero, the source is null or
        /// not a BitmapImage, or the requested size is not smaller in both dimensions.
        /// </summary>
        internal static void CropImage(Size size, Image source, int xoffset = 0, int yoffset = 0)
        {
            if ((size.Width.Equals(0) || size.Height.Equals(0)) || source == null)
            {
                return;
            }

            BitmapImage bmpImg = source.Source as BitmapImage;

            if (bmpImg != null)
            {
                int width = bmpImg.PixelWidth;
                int height = bmpImg.PixelHeight;
                int newWidth = (int)size.Width;
                int newHeight = (int)size.Height;

                if (newWidth >= width || newHeight >= height)
                {
                    return;
                }

                // Turns the offsets into the crop's top-left corner: half the size difference plus
                // the offset. Example: a 200 px source, a 100 px crop and xoffset 10 give -((100 -
                // 200) / 2 - 10) = 60.
                xoffset = -((newWidth - width) / 2 - xoffset);
                yoffset = -((newHeight - height) / 2 - yoffset);

                try
                {
                    // Pixels are taken from a WriteableBitmap made from the Image element, not
                    // from the BitmapImage itself.
                    WriteableBitmap writableBitmap = new WriteableBitmap(source, null);
                    writableBitmap.Invalidate();

                    WriteableBitmap result = new WriteableBitmap(newWidth, newHeight);

                    for (int iRow = 0; iRow <= newHeight - 1; iRow++)
                    {
                        int sourceIndex = xoffset + (yoffset + iRow) * width;
                        int destinationIndex = iRow * newWidth;

                        // Copies one row of newWidth pixels per pass. An offset that moves the
                        // window outside the pixel array makes Array.Copy throw; the catch
                        // swallows this and the Image keeps its old source.
                        Array.Copy(writableBitmap.Pixels, sourceIndex, result.Pixels, destinationIndex, newWidth);
                    }

                    source.Source = result;
                    
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Encodes the bitmap as JPEG scaled by the given factor, with both sizes truncated to
        /// integers. The returned stream is left positioned after the written data, so callers must
        /// rewind it before reading.
        /// </summary>
        internal static Stream ResizeBitmapToJpegStream(WriteableBitmap source, float scale, int quality)
        {
            Stream streamOut = new MemoryStream();

            System.Windows.Media.Imaging.Extensions.SaveJpeg(source, streamOut, (int)(source.PixelWidth *scale), 
                (int)(source.PixelHeight*scale), 0, quality);

            return streamOut;
        }

        /// <summary>
        /// Rotates 90 degrees clockwise: the result swaps width and height, and source pixel (x, y)
        /// lands in row x, column height - y - 1. Returns null for a null bitmap.
        /// </summary>
        internal static WriteableBitmap RotateImage(WriteableBitmap bmp)
        {
            if (bmp == null)
            {
                return null;
            }

            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            var result = new WriteableBitmap(height, width);

            int[] source = bmp.Pixels;
            int[] dest = result.Pixels;
            int destWidth = result.PixelWidth;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    dest[(height - y - 1) + x * destWidth] = source[x + y * width];
                }
            }

            return result;
        }
    }
}
