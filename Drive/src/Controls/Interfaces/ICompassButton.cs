using System.Windows;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for the CompassButton.
    /// </summary>
    public interface ICompassButton : ISimpleImageButton
    {
        /// <summary>
        /// Gets or sets the angle by which the image should be rotated.
        /// </summary>
        double Angle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the North Up setting is active.
        /// </summary>
        bool IsNorthUp { get; set; }

        /// <summary>
        /// Gets or sets the additional text's visibility.
        /// </summary>
        Visibility TextVisibility { get; set; }
    }
}
