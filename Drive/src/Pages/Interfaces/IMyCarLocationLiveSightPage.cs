namespace Drive.Pages.Interfaces
{
    using System.Windows;
    using Drive.FrameworkExtensions;
    using CydeNo.OneWorld;

    /// <summary>
    /// Interface for the MyCarLocationLiveSightPage
    /// </summary>
    public interface IMyCarLocationLiveSightPage : IPage
    {
        /// <summary>
        /// Gets or sets the page visibility.
        /// </summary>
        Visibility Visibility { get; set; }

        /// <summary>
        /// Gets a map control.
        /// </summary>
        MapControl Map { get; }

        /// <summary>
        /// Forces a layout pass so the map and page sizes are current before they are measured.
        /// </summary>
        void UpdateLayout();
    }
}
