namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Copyrights page interface
    /// </summary>
    public interface ICopyrightsPage : IPage
    {
        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        /// <summary>
        /// Shows the go online dialog.
        /// </summary>        
        /// <param name="action">The action to be executed when the dialog is confirmed.</param>
        void ShowGoOnlineDialog(Action action);
    }
}
