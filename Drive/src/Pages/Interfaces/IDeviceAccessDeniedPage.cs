namespace Drive.Pages.Interfaces
{
    using System.Windows;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for Device Access Denied page.
    /// </summary>
    public interface IDeviceAccessDeniedPage : IPage
    {
        /// <summary>
        /// Occurs when the upgrade button is clicked.
        /// </summary>
        event RoutedEventHandler UpgradeButtonClick;

        /// <summary>
        /// Sets the message.
        /// </summary>
        /// <param name="message">The message to set.</param>
        void SetMessageText(string message);

        /// <summary>
        /// Sets the visibility of the upgrade button.
        /// </summary>
        /// <param name="isVisible">A value indicating whether the upgrade button is visible or not.</param>
        void SetUpgradeButtonVisibility(bool isVisible);
    }
}
