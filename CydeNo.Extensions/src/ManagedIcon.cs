/*
 * Read-only view over an IIcon that forwards size, validity and pixel data to it. Only assembly
 * code can create one, as RequestImageSync and ManagedJunctionViewEventArgs do, and Icon hands the
 * raw IIcon back.
 */
using Nokia.CALTATO;
using Windows.Foundation;

namespace CydeNo.Extensions
{
    public class ManagedIcon
    {
        #region Constructor

        /// <summary>
        /// Never reassigned; a null given to the constructor makes every member throw
        /// NullReferenceException when used.
        /// </summary>
        private readonly IIcon icon;

        internal ManagedIcon(IIcon icon)
        {
            this.icon = icon;
        }

        #endregion

        #region Public Properties
        public int BufferSize
        {
            get
            {
                return icon.BufferSize;
            }
        }

        public int Height
        {
            get
            {
                return icon.Height;
            }
        }

        public bool IsValid
        {
            get
            {
                return icon.IsValid;
            }
        }

        /// <summary>
        /// The only settable member; the size is written straight to the wrapped icon.
        /// </summary>
        public Size PreferredSvgBufferSize
        {
            get
            {
                return icon.PreferredSvgBufferSize;
            }
            set
            {
                icon.PreferredSvgBufferSize = value;
            }
        }

        public int Width
        {
            get
            {
                return icon.Width;
            }
        }

        internal IIcon Icon
        {
            get { return this.icon; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Asks the wrapped icon for its bytes on each call; nothing is cached here.
        /// </summary>
        public byte[] BitmapSource()
        {
            return icon.BitmapSource();
        }

        #endregion
    }
}
