namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for Location Settings page 
    /// </summary>
    public interface ILocationSettingsPage : IPage
    {
        /// <summary>
        /// Raised when the privacy policy link is tapped. Opening it may need the go online dialog.
        /// </summary>
        event EventHandler<GestureEventArgs> PrivacyPolicyTap;        
        /// <summary>
        /// Raised when the location switch item is clicked.
        /// </summary>
        event EventHandler<RoutedEventArgs> LocationItemClick;

        /// <summary>
        /// Show Go Online! dialog
        /// </summary>
        /// <param name="action">The action taken when user clicked the Go Online button</param>
        void ShowGoOnlineDialog(Action action);

        /// <summary>
        /// Set location toggle switch value
        /// </summary>
        bool IsLocationOn { set; }
    }
}
