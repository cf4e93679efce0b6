namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for Online Connection page 
    /// </summary>
    public interface IOnlineConnectionPage : IPage
    {
        /// <summary>
        /// Raised when the online connection switch item is clicked. The new value is read from
        /// OnlineConnectionItemValue, which is nullable to match the three-state switch value. The
        /// subtitle and explanation texts are expected to be refreshed from the presenter
        /// afterwards.
        /// </summary>
        event EventHandler<RoutedEventArgs> OnlineConnectionItemClick;

        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        /// <summary>
        /// Sets the subtitle text for the on and off state of online connection switch.
        /// For example: "On"--we can Go Online, "Off"--we are offline.
        /// </summary>
        string OnlineConnectionSwitchSubtitle { set; }
        
        /// <summary>
        /// Sets the text describing the option for the users to GoOnline.
        /// </summary>
        string PageExplanationText { set; }

        /// <summary>
        /// Gets and sets the value for the online connection switch
        /// </summary>
        bool? OnlineConnectionItemValue { get; set; }
    }
}
