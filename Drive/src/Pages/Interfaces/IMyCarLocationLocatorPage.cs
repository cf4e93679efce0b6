namespace Drive.Pages.Interfaces
{
    using System.Windows;
    using Drive.Controls;
    using Drive.Controls.Interfaces;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for the MyCarLocationLocatorPage
    /// </summary>
    public interface IMyCarLocationLocatorPage : IPage
    {
        /// <summary>
        /// Gets a rich map control.
        /// </summary>
        IRichMap Map { get; }
    }
}
