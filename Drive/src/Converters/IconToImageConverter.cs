/*
 * Turns an icon object into a decoded bitmap for image bindings. A static cache, shared by all
 * converter instances, keeps one bitmap for each distinct byte content. The icon is rendered, its
 * bytes are hashed, and the hash picks either a cached bitmap or a newly decoded one. Any failure
 * yields null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Nokia.CALTATO;
using Drive.FrameworkExtensions;

namespace Drive.Converters
{
    public class IconToImageConverter : IValueConverter
    {
        /// <summary>
        /// Keyed by the BitmapHelper.ComputeHash value of the rendered bytes; entries are never
        /// removed, so the cache grows with each distinct icon.
        /// </summary>
        private static Dictionary<int, BitmapImage> cache = new Dictionary<int, BitmapImage>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IconToImage(value as IIcon);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static ImageSource IconToImage(IIcon icon)
        {
            if (icon == null)
            {
                return null;
            }

            // The preferred size is set before the bytes are requested.
            icon.PreferredSvgBufferSize = new Windows.Foundation.Size(300, 300);

            try
            {
                var pngIcon = icon.BitmapSource();

                // Empty bytes give no image, and nothing is added to the cache.
                if (pngIcon.Length == 0)
                {
                    return null;
                }

                var stream = new MemoryStream(pngIcon);

                int hash = BitmapHelper.ComputeHash(pngIcon);

                BitmapImage bitmapImage;

                // Bitmaps are cached by the hash of their data so that
                // each icon is decoded only once.

                if (cache.ContainsKey(hash))
                {
                    bitmapImage = cache[hash];
                }
                else
                {
                    bitmapImage = new BitmapImage();
                    bitmapImage.SetSource(stream);
                    cache[hash] = bitmapImage;
                }

                return bitmapImage;
            }
            catch
            {
                // An exception from rendering, hashing or decoding yields no image instead of
                // failing the binding.
                return null;
            }
        }
    }
}
