namespace Drive.Pages.Interfaces
{
    using System;
    using System.Threading.Tasks;
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// ClearHistory page interface
    /// </summary>
    public interface IClearHistoryPage : IPage
    {
        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        /// <summary>
        /// Shows the go online dialog.
        /// </summary>
        /// <param name="action">The action to be executed when the dialog is confirmed.</param>
        void ShowGoOnlineDialog(Func<Task> action);

        /// <summary>
        /// Shows the no connection dialog.
        /// </summary>
        /// <param name="action">The action to be executed when the dialog is confirmed.</param>
        void ShowNoConnectionDialog(Func<Task> action);

        /// <summary>
        /// Shows the error dialog
        /// </summary>
        /// <param name="action">The action to be executed when the dialog is confirmed.</param>
        void ShowCleanCommuteErrorDialog(Func<Task> action);        
    }
}
