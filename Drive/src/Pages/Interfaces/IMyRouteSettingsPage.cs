namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for MyRouteSettings page 
    /// </summary>
    internal interface IMyRouteSettingsPage : IPage
    {
        /// <summary>
        /// Raised when the switch that enables the My Route feature is clicked.
        /// </summary>
        event EventHandler<RoutedEventArgs> UserEnabledItemClick;
        /// <summary>
        /// Raised when the auto sync switch is clicked. Syncing depends on IsSignedIn and
        /// IsSignInPossible.
        /// </summary>
        event EventHandler<RoutedEventArgs> AutoSyncItemClick;
        /// <summary>
        /// Raised when the pin to start link is tapped. Its text is set through
        /// SetupPinToStartLink.
        /// </summary>
        event EventHandler PinToStartLinkTap;

        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        /// <summary>
        /// Gets and sets the value for the UserEnabled switch
        /// </summary>
        bool? UserEnabledItemValue { get; set; }

        /// <summary>
        /// Set the text for the UserEnabled state on / off
        /// </summary>
        string UserEnabledStateText { set; }

        /// <summary>
        /// Set the text for the UserEnabled feature
        /// </summary>
        string UserUserEnabledExplanationText { set; }

        /// <summary>
        /// Set the external state of the AutoSync switch
        /// </summary>
        bool IsAutoSyncEnabled { set; }

        /// <summary>
        /// Set the sign in status
        /// </summary>
        bool IsSignedIn { set; }

        /// <summary>
        /// Set if sign in is possible.
        /// </summary>
        bool IsSignInPossible { set; }

        /// <summary>
        /// Sets the start menu pin link
        /// </summary>
        void SetupPinToStartLink(bool isPinnedToStart);
    }
}
