/*
 * Image-specific media item. It passes the Image to the ManagedMedia base and keeps its own typed
 * reference for the image fields; ManagedMediaCollectionPage builds these for image pages.
 */
using Nokia.CALTATO;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    public class ManagedImage : ManagedMedia
    {
        private readonly Image image;
        public ManagedImage()
            : this(new Image())
        { }

        internal ManagedImage(Image image)
            : base(image)
        {
            this.image = image;
        }

        /// <summary>
        /// Each read wraps the dimensions in a new ManagedImageDimensions object.
        /// </summary>
        public ManagedImageDimensions Dimensions
        {
            get { return new ManagedImageDimensions(image.Dimensions); }
        }

        public string Id
        {
            get { return image.Id; }
        }

        public string Url
        {
            get { return image.Url; }
        }

        public ManagedLinkObject User
        {
            get { return new ManagedLinkObject(image.User); }
        }
    }
}
