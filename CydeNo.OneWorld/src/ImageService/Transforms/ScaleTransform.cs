using System;

namespace CydeNo.OneWorld.ImageService.Transforms
{
    /// <summary>
    /// Represents a transformation which changes the scale of image.
    /// </summary>
    internal class ScaleTransform : ImageTransform
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleTransform"/> class with a specified sizes..
        /// </summary>
        /// <param name="scaleX">The scale value of x axis.</param>
        /// <param name="scaleY">The scale value of y axis.</param>
        public ScaleTransform(double scaleX, double scaleY)
        {
            // Scales are used as given; no range check is made here.
            this.ScaleX = scaleX;
            this.ScaleY = scaleY;
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Gets the value of the scaling transform  x axis.
        /// </summary>
        public double ScaleX { get; private set; }

        /// <summary>
        /// Gets the value of the scaling transform  y axis.
        /// </summary>
        public double ScaleY { get; private set; }

        #endregion // Properties

        #region Operators

        /// <summary>
        /// Compares two instances of the <see cref="ScaleTransform"/> class for equality.
        /// </summary>
        /// <param name="first">A first instance to compare.</param>
        /// <param name="second">A second instance to compare.</param>
        /// <returns>Returns <c>true</c> if the specified instances are equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(ScaleTransform first, ScaleTransform second)
        {
            // A null left side equals only a null right side, so Equals below never runs on null.
            if (Object.ReferenceEquals(first, null))
            {
                return Object.ReferenceEquals(second, null);
            }

            return first.Equals(second);
        }

        /// <summary>
        /// Compares two instances of the <see cref="ScaleTransform"/> class to not being equal.
        /// </summary>
        /// <param name="first">A first instance to compare.</param>
        /// <param name="second">A second instance to compare.</param>
        /// <returns>Returns <c>true</c> if the specified instances are not equal; otherwise, <c>false</c>.</returns>
        public static bool operator !=(ScaleTransform first, ScaleTransform second)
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
                    data = Nokia.CALTATO.ImageUtils.PngToBitmap(data);
                }

                // Get size of the Bitmap.
                var imageSize = MediaManipulationHelper.GetImageSize(data);
                // The source size times the scale gives the target, e.g. 256x256 at 0.5 becomes
                // 128x128.
                var newSize = new System.Windows.Size(imageSize.Width * this.ScaleX, imageSize.Height * this.ScaleY);

                // An exact match means the scale is 1 on both axes. The data is returned without a
                // rescale, but as bitmap if it arrived as PNG.
                if (imageSize.Width.Equals(newSize.Width)
                    && imageSize.Height.Equals(newSize.Height))
                {
                    return data;
                }

                // The cast to UInt32 truncates, so 100 x 0.333 = 33.3 becomes 33 pixels wide.
                byteData = Nokia.CALTATO.ImageUtils.ScaleBitmap(data, (UInt32)newSize.Width, (UInt32)newSize.Height);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                byteData = null;
            }

            // We shouldn't stop the method actions to get Bitmaps so simply - ignore the error.
            return byteData;
        }

        /// <summary>
        /// Returns a hash code for this <see cref="ScaleTransform"/>.
        /// </summary>
        /// <returns>A hash code for this <see cref="ScaleTransform"/>.</returns>
        public override int GetHashCode()
        {
            // With XOR, equal X and Y scales cancel, so every uniform scale hashes to this seed
            // and swapped scales hash alike. Equals still tells them apart.
            int hashCode = 1346795820;
            hashCode ^= this.ScaleX.GetHashCode();
            hashCode ^= this.ScaleY.GetHashCode();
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
            ScaleTransform other = obj as ScaleTransform;
            if (!Object.ReferenceEquals(other, null))
            {
                return Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="ScaleTransform"/> instance is equal to this instance.
        /// </summary>
        /// <param name="other">The instance of the <see cref="ScaleTransform"/> class to compare with this instance.</param>
        /// <returns>Returns <c>true</c> if the specified <see cref="ScaleTransform"/> instance is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(ScaleTransform other)
        {
            // Doubles are compared exactly, so 0.5 and 0.50000001 are different transforms.
            return !Object.ReferenceEquals(other, null) && this.ScaleX.Equals(other.ScaleX) && this.ScaleY.Equals(other.ScaleY);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the size of the current <see cref="ScaleTransform"/>; that is, two values of the scaling transform.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the <see cref="ScaleTransform"/>.</returns>
        public override string ToString()
        {
            return string.Format("ScaleTransform {0}x{1}", this.ScaleX, this.ScaleY);
        }

        #endregion // Methods
    }
}
