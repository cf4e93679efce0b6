/*
 * Holds a target image width and height with an optional crop flag, and turns them into a compact
 * size token.
 */
namespace CydeNo.Services.Requests.Queries
{
    using System.Windows;
    using CydeNo.Services.Tracking;

    public struct MediaImageSize
    {
        public int Width;

        public int Height;

        public bool Crop;

        public MediaImageSize(int width, int height)
            : this(width, height, false)
        {
        }

        public MediaImageSize(int width, int height, bool crop)
        {
            Width = width;
            Height = height;
            Crop = crop;
        }

        /// <summary>
        /// Formats image size as a string
        /// </summary>
        /// <returns><see cref="System.String"/></returns>
        public override string ToString()
        {
            // For a width of 120 and a height of 80 this gives "w120-h80", or "w120-h80-c" when
            // Crop is set.
            var value = Helper.Template("w{0}-h{1}", Width, Height);

            if (Crop)
            {
                value += "-c";
            }

            return value;
        }
    }
}
