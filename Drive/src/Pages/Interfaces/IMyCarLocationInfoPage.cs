namespace Drive.Pages.Interfaces
{
    using System.Windows;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for MyCarLocationInfoPage.
    /// </summary>
    public interface IMyCarLocationInfoPage : IPage
    {
        /// <summary>
        /// Occurs when the OK button is pressed.
        /// </summary>
        event RoutedEventHandler OkButtonClick;
        
        /// <summary>
        /// Gets or sets a value indicating whether the Show at startup checkbox is checked.
        /// </summary>
        bool IsDontShowAgainChecked { get; set; }
    }
}
