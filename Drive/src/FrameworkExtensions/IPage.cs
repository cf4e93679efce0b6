namespace Drive.FrameworkExtensions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// Interface for PhoneApplicationPage
    /// </summary>
    public interface IPage
    {
        /// <summary>
        /// Occurs when page is navigated to
        /// </summary>
        event EventHandler<NavigationEventArgs> NavigatedTo;
        /// <summary>
        /// Occurs when page is navigated from
        /// </summary>
        event EventHandler<NavigationEventArgs> NavigatedFrom;
        /// <summary>
        /// Occurs when page is navigated from
        /// </summary>
        event EventHandler<NavigatingCancelEventArgs> NavigatingFrom;
        /// <summary>
        /// Occurs when resuming from background
        /// </summary>
        event EventHandler ResumingFromBackground;
        /// <summary>
        /// Occurs when removed from journal
        /// </summary>
        event EventHandler<JournalEntryRemovedEventArgs> RemovedFromJournal;
        /// <summary>
        /// Occurs when back key is pressed
        /// </summary>
        event EventHandler<CancelEventArgs> BackKeyPress;
        /// <summary>
        /// Occurs when orientation is changed
        /// </summary>
        event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        /// <summary>
        /// Occurs when the page is loaded
        /// </summary>
        event RoutedEventHandler Loaded;
        /// <summary>
        /// Gets if this page is recreated because of tombstoning. 
        /// Given value is meaningful only in OnNavigatedTo event fire and until this event handler finished.
        /// </summary>
        bool IsNewPageInstance { get; }

        /// <summary>
        /// Gets if page is coming back from tombstoning
        /// </summary>
        bool ComingBackFromTombstoning { get; }
        /// <summary>
        /// Gets page state
        /// </summary>
        IDictionary<string, object> PageState { get; }
        /// <summary>
        /// Gets the page orientation
        /// </summary>
        PageOrientation Orientation { get; }

        /// <summary>
        /// Gets navigation context
        /// </summary>
        NavigationContext NavigationContext { get; }

        /// <summary>
        /// Gets page URI
        /// </summary>
        Uri Uri { get; }
    }
}
