namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Privacy page view. It does not extend IPage. The go online dialog runs proceedAction only
    /// when the user confirms.
    /// </summary>
    public interface IPrivacyPage
    {
        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }


        /// <summary>
        /// Raised when the privacy item is clicked.
        /// </summary>
        event RoutedEventHandler PrivacyClick;
        /// <summary>
        /// Raised when the link to the user's privacy information is tapped.
        /// </summary>
        event EventHandler<GestureEventArgs> YourPrivacyTap;

        /// <summary>
        /// Show Go Online! dialog
        /// </summary>
        /// <param name="proceedAction">The action taken when user clicked the Go Online button</param>
        void ShowGoOnlineDialog(Action proceedAction);
    }
}
