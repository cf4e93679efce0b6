namespace CydeNo.OneWorld
{
    using System.Windows;

    /// <summary>
    /// Texture based on an instance of the FrameworkElement class.
    /// </summary>
    public sealed class FrameworkElementTexture : PixelsTexture
    {
        /// <summary>
        /// The base starts with null pixels and a 0×0 size. Only Element is kept here.
        /// </summary>
        internal FrameworkElementTexture(FrameworkElement element, float opacity)
            : base(null, 0, 0, opacity)
        {
            this.Element = element;
        }

        internal FrameworkElementTexture(FrameworkElement element)
            : this(element, 1)
        {
        }

        public FrameworkElement Element { get; set; }
    }
}
