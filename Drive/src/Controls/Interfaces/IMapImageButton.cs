using Drive.Controls.Interfaces;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for the MapImageButton.
    /// </summary>
    public interface IMapImageButton : ISimpleImageButton
    {
        /// <summary>
        /// Gets or sets the image height.
        /// </summary>
        double ImageHeight { set; }

        /// <summary>
        /// Gets or sets the image width.
        /// </summary>
        double ImageWidth { set; }
    }
}
