#region

using System;

#endregion

// ReSharper disable once CheckNamespace

namespace HERE.Common
{
    /// <summary>
    ///     Navigator interface.
    ///     Simplifies triggering navigation through ViewModels.
    /// </summary>
    public interface INavigator
    {
        /// <summary>
        ///     Event that fires whenever there is a 'can' go back effecting change
        /// </summary>
        event EventHandler<bool> CanGoBackChanged;

        /// <summary>
        ///     Indicates whether there is page to go back to.
        /// </summary>
        bool CanGoBack { get; }

        /// <summary>
        ///     Type of current source page.
        /// </summary>
        string CurrentSourcePageType { get; }

        /// <summary>
        ///     Invokes navigation to the previous page.
        ///     If returns false the navigator service "silently" fails.
        /// </summary>
        bool GoBack();

        /// <summary>
        ///     Forces the navigation to return the given source page
        ///     to the current history state by removing all other pages
        ///     from the back navigation stack.
        ///     Does not invoke navigation itself.
        /// </summary>
        /// <param name="sourcePage">Source page to go back to.</param>
        void GoBackToPage(string sourcePage);

        /// <summary>
        ///     Invokes navigation to the given URI.
        /// </summary>
        /// <param name="uri">Target URI.</param>
        void Navigate(Uri uri);

        /// <summary>
        ///     Invokes navigation to the given <paramref name="sourcePage" /> string.
        /// </summary>
        /// <param name="sourcePage">Source page to navigate to.</param>
        void Navigate(string sourcePage);

        /// <summary>
        ///     Invokes navigation to the given <paramref name="sourcePage" /> string.
        ///     Passes the given page creation <paramref name="parameter" /> to the target page.
        /// </summary>
        /// <param name="sourcePage">Source page to navigate to.</param>
        /// <param name="parameter">Page creation parameter</param>
        void Navigate(string sourcePage, object parameter);
    }
}
