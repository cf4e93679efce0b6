namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Notices page view. It does not extend IPage, so navigation and state events have to be
    /// reached through the concrete page. OpenSourceClick and SuppliersClick lead to sub pages. The
    /// go online dialog runs proceedAction only when the user confirms.
    /// </summary>
    public interface INoticesPage
    {
        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        /// <summary>
        /// Occurs when Open Source Software item is clicked
        /// </summary>
        event RoutedEventHandler OpenSourceClick;        
        /// <summary>
        /// Occurs when the Suppliers item is clicked
        /// </summary>
        event RoutedEventHandler SuppliersClick;

        /// <summary>
        /// Show Go Online! dialog
        /// </summary>
        /// <param name="proceedAction">The action taken when user clicked the Go Online button</param>
        void ShowGoOnlineDialog(Action proceedAction);
    }
}
