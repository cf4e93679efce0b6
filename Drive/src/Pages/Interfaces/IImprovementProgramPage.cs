namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for Improvement Program page 
    /// </summary>
    public interface IImprovementProgramPage : IPage
    {
        /// <summary>
        /// Raised when the user taps the link for more information about the improvement program.
        /// </summary>
        event EventHandler<GestureEventArgs> MoreInfoLinkTap;        
        /// <summary>
        /// Raised when the analytics switch is toggled. AnalyticsEnabled then holds the switch
        /// value.
        /// </summary>
        event EventHandler<RoutedEventArgs> AnalyticsToggleSwitchClick;

        /// <summary>
        /// Show Go Online! dialog
        /// </summary>
        /// <param name="action">The action taken when user clicked the Go Online button</param>
        void ShowGoOnlineDialog(Action action);

        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get;  }

        /// <summary>
        /// Get or set Analytics switch value
        /// </summary>
        bool AnalyticsEnabled { get; set; }
    }
}
