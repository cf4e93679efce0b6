/*
 * Wraps ImageDimensions, translating the managed int sizes and indexes to the uint values the
 * library takes.
 */
using Nokia.CALTATO;
using System.Device.Location;

namespace CydeNo.Extensions
{
    public class ManagedImageDimensions
    {
        private readonly ImageDimensions imageDimensions;

        public ManagedImageDimensions()
        {
            imageDimensions = new ImageDimensions();
        }

        internal ManagedImageDimensions(ImageDimensions imageDimensions)
        {
            this.imageDimensions = imageDimensions;
        }


        /// <summary>
        /// Under the default unchecked cast, a count above int.MaxValue would come out negative.
        /// </summary>
        public int Count 
        {
            get { return (int)imageDimensions.Count; }
        }

        public void AddDimension(int width, int height)
        {
            imageDimensions.AddDimension((uint)width, (uint)height);
        }

        /// <summary>
        /// The index is cast to uint, so -1 becomes 4294967295. Width and height come back as uint,
        /// unlike the int parameters of AddDimension.
        /// </summary>
        public string GetDimension(int index, out uint width, out uint height)
        {
            return imageDimensions.GetDimension((uint)index, out width, out height);
        }

        public string GetDimensionUrl(int width, int height)
        {
            return imageDimensions.GetDimensionUrl((uint)width, (uint)height);
        }

        public void Reset()
        {
            imageDimensions.Reset();
        }
    }
}
