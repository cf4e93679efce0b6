using System;

namespace CydeNo.OneWorld.ImageService.Transforms
{
    /// <summary>
    /// Represents a transformation which changes opacity of the image.
    /// </summary>
    internal class OpacityTransform : ImageTransform
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OpacityTransform"/> class with a specified opacity.
        /// </summary>
        /// <param name="opacity">An opacity.</param>
        public OpacityTransform(byte opacity)
        {
            // The value is used as given: 0 is fully transparent and 255 fully opaque.
            this.Opacity = opacity;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OpacityTransform"/> class with a specified opacity.
        /// </summary>
        /// <param name="opacity">An opacity.</param>
        public OpacityTransform(double opacity)
        {
            // If it is wrong value, we are configuring default opacity.
            if (opacity < 0 || opacity > 1)
            {
                opacity = 1;
            }

            this.Opacity = (byte)(opacity * 255);
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Gets the opacity value, a number between 0 and 255.
        /// </summary>
        public Byte Opacity { get; private set; }

        #endregion // Properties

        #region Operators

        /// <summary>
        /// Compares two instances of the <see cref="OpacityTransform"/> class for equality.
        /// </summary>
        /// <param name="first">A first instance to compare.</param>
        /// <param name="second">A second instance to compare.</param>
        /// <returns>Returns <c>true</c> if the specified instances are equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(OpacityTransform first, OpacityTransform second)
        {
            // A null left side equals only a null right side. This keeps the call below from
            // running on a null instance.
            if (Object.ReferenceEquals(first, null))
            {
                return Object.ReferenceEquals(second, null);
            }

            return first.Equals(second);
        }

        /// <summary>
        /// Compares two instances of the <see cref="OpacityTransform"/> class to not being equal.
        /// </summary>
        /// <param name="first">A first instance to compare.</param>
        /// <param name="second">A second instance to compare.</param>
        /// <returns>Returns <c>true</c> if the specified instances are not equal; otherwise, <c>false</c>.</returns>
        public static bool operator !=(OpacityTransform first, OpacityTransform second)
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
            // A null input yields null, so a chain of transforms passes null along rather than
            // throwing.
            if (data == null)
            {
                return null;
            }

            try
            {
                // If we have png image - it needs to convert it to Bitmap.
                if (IsPng(data))
                {
                    data = Nokia.CALTATO.ImageUtils.PngToBitmap(data);
                }

                // 3 - alpha channel
                Nokia.CALTATO.ImageUtils.SetBitmapChannel(data, 3, this.Opacity);
                // The result is bitmap data even when the input was PNG.
                return data;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // We shouldn't stop the method actions to get Bitmaps so simply - ignore the error.
                return null;
            }
        }

        /// <summary>
        /// Returns a hash code for this <see cref="OpacityTransform"/>.
        /// </summary>
        /// <returns>A hash code for this <see cref="OpacityTransform"/>.</returns>
        public override int GetHashCode()
        {
            // Byte hash codes are the value itself, so opacity 255 hashes to 0x100 ^ 0xFF = 0x1FF.
            int hashCode = 0x100;
            hashCode ^= this.Opacity.GetHashCode();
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
            // The 'as' cast makes any other transform type, including other ImageTransform
            // subclasses, compare unequal.
            OpacityTransform other = obj as OpacityTransform;
            if (!Object.ReferenceEquals(other, null))
            {
                return Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="OpacityTransform"/> instance is equal to this instance.
        /// </summary>
        /// <param name="other">The instance of the <see cref="OpacityTransform"/> class to compare with this instance.</param>
        /// <returns>Returns <c>true</c> if the specified <see cref="OpacityTransform"/> instance is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(OpacityTransform other)
        {
            // Instances are equal exactly when their alpha bytes match, whichever constructor
            // built them.
            return !Object.ReferenceEquals(other, null) && this.Opacity == other.Opacity;
        }

        #endregion // Methods
    }
}
