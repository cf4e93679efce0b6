using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace CydeNo.OneWorld.ImageService.Transforms
{
    /// <summary>
    /// Represents a transformation which transforms the size of image.
    /// </summary>
    internal class SizeTransform : ImageTransform
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SizeTransform"/> class with a specified size.
        /// </summary>
        /// <param name="size">A requested size.</param>
        public SizeTransform(Size size)
        {
            // Stored as Windows.Foundation.Size; the other constructor converts to this type so
            // equality compares like with like.
            this.Size = size;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SizeTransform"/> class with a specified size.
        /// </summary>
        /// <param name="size">A requested size.</param>
        public SizeTransform(System.Windows.Size size)
        {
            this.Size = new Size(size.Width, size.Height);
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Gets the requested size of the image.
        /// </summary>
        protected Size Size { get; private set; }

        #endregion // Properties

        #region Operators

        /// <summary>
        /// Compares two instances of the <see cref="SizeTransform"/> class for equality.
        /// </summary>
        /// <param name="first">A first instance to compare.</param>
        /// <param name="second">A second instance to compare.</param>
        /// <returns>Returns <c>true</c> if the specified instances are equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(SizeTransform first, SizeTransform second)
        {
            // A null left side equals only a null right side, so Equals below never runs on null.
            if (Object.ReferenceEquals(first, null))
            {
                return Object.ReferenceEquals(second, null);
            }

            return first.Equals(second);
        }

        /// <summary>
        /// Compares two instances of the <see cref="SizeTransform"/> class to not being equal.
        /// </summary>
        /// <param name="first">A first instance to compare.</param>
        /// <param name="second">A second instance to compare.</param>
        /// <returns>Returns <c>true</c> if the specified instances are not equal; otherwise, <c>false</c>.</returns>
        public static bool operator !=(SizeTransform first, SizeTransform second)
        {
            return !(first == second);
        }

        #endregion // Operators

        #region Methods

        /// <summary>
        /// Perform the requested image transformation.
        /// </summary>
        ///     <param name="data">The source data.</param>
        /// <returns>The transformed data.</returns>
        public override Byte[] Transform(Byte[] data)
        {
            // A null input yields null, letting a chain of transforms pass null along.
            if (data == null)
            {
                return null;
            }

            Byte[] byteData;
            try
            {
                // If we have png image - it needs to convert it to Bitmap.

                if (IsPng(data))
                {
                    // The PNG is decoded to a bitmap first, because scaling is done on bitmap
                    // data.
                    data = Nokia.CALTATO.ImageUtils.PngToBitmap(data);
                }

                // The image is always rescaled, even when it already has the target size. The cast
                // to UInt32 truncates fractional sizes, so 99.9 becomes 99.
                byteData = Nokia.CALTATO.ImageUtils.ScaleBitmap(data, (UInt32)this.Size.Width, (UInt32)this.Size.Height);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                byteData = null;
            }

            // We shouldn't stop the method actions to get Bitmaps so simply - ignore the error.
            return byteData;
        }

        /// <summary>
        /// Perform the requested image transformation.
        /// </summary>
        ///     <param name="buffer">The buffer source.</param>
        /// <returns>The transformed data.</returns>
        public override Task<Byte[]> TransformAsync(Byte[] buffer)
        {
            // The synchronous transform runs on the thread pool.
            if (buffer != null)
            {
                return Task.Run(() => this.Transform(buffer));
            }

            // A null buffer returns a null task, not a task holding null. Callers must check
            // before awaiting.
            return null;
        }

        /// <summary>
        /// Returns a hash code for this <see cref="SizeTransform"/>.
        /// </summary>
        /// <returns>A hash code for this <see cref="SizeTransform"/>.</returns>
        public override int GetHashCode()
        {
            // The seed is XORed with the size hash so equal sizes give equal hashes, matching
            // Equals.
            int hashCode = 986532147;
            hashCode ^= this.Size.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/>, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(System.Object obj)
        {
            SizeTransform other = obj as SizeTransform;
            if (!Object.ReferenceEquals(other, null))
            {
                return Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="SizeTransform"/> instance is equal to this instance.
        /// </summary>
        /// <param name="other">The instance of the <see cref="SizeTransform"/> class to compare with this instance.</param>
        /// <returns>Returns <c>true</c> if the specified <see cref="SizeTransform"/> instance is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(SizeTransform other)
        {
            // Width and height are compared exactly, as doubles.
            return !Object.ReferenceEquals(other, null) && this.Size == other.Size;
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the size of the current <see cref="SizeTransform"/>; that is, its width and height.
        /// </summary>
        /// <returns>A <see cref="String"/> that represents the <see cref="SizeTransform"/>.</returns>
        public override string ToString()
        {
            return string.Format("SizeTransform {0}x{1}", this.Size.Width, this.Size.Height);
        }

        #endregion // Methods
    }
}
