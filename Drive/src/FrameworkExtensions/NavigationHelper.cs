using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Drive.Utils;
using Microsoft.Phone.Controls;

namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Page navigation through the app's root frame, reachable from code that has no page.
    /// </summary>
    public static class NavigationHelper
    {
        /// <summary>
        /// The start URI; the UriMapper sends it to the page the app state calls for.
        /// </summary>
        private const string DEFAULT_PAGE = "/_default";

        private const string NAVIGATION_PAGE = "/Pages/NavigationPage.xaml";

        private static PhoneApplicationFrame Frame
        {
            get { return Application.Current.RootVisual as PhoneApplicationFrame; }
        }

        /// <summary>
        /// The navigation service of the page on show.
        /// </summary>
        public static NavigationService NavigationService
        {
            get
            {
                var page = Frame.Content as PhoneApplicationPage;
                return page == null ? null : page.NavigationService;
            }
        }

        public static Uri CurrentUri
        {
            get { return Frame.CurrentSource; }
        }

        public static void Navigate(this Uri uri)
        {
            Frame.Navigate(uri);
        }

        public static void Navigate(string page)
        {
            Navigate(new Uri(page, UriKind.RelativeOrAbsolute));
        }

        public static void Navigate(string page, IDictionary<string, string> parameters)
        {
            Navigate(page + parameters.ToQueryString());
        }

        /// <summary>
        /// Goes through the start URI again, keeping the current page's query, and drops the
        /// current page from the back stack once there.
        /// </summary>
        public static void NavigateToDefault(Uri currentUri)
        {
            string original = currentUri == null ? string.Empty : currentUri.OriginalString;
            int query = original.IndexOf('?');
            NavigatedEventHandler removeCurrent = null;
            removeCurrent = (sender, e) =>
            {
                Frame.Navigated -= removeCurrent;
                RemoveBackEntry();
            };
            Frame.Navigated += removeCurrent;
            Navigate(DEFAULT_PAGE + (query < 0 ? string.Empty : original.Substring(query)));
        }

        /// <summary>
        /// Opens the navigation page: afresh with an empty back stack when coming from a link from
        /// outside, else by going back to it (it is the first page).
        /// </summary>
        public static void GotoNavigationPage(bool fromExternalLink)
        {
            if (fromExternalLink)
            {
                NavigatedEventHandler clear = null;
                clear = (sender, e) =>
                {
                    Frame.Navigated -= clear;
                    RemoveAllBackEntries();
                };
                Frame.Navigated += clear;
                Navigate(NAVIGATION_PAGE);
            }
            else
            {
                PopToFirstPage();
            }
        }

        public static void PopBack()
        {
            if (Frame.CanGoBack)
                Frame.GoBack();
        }

        /// <summary>
        /// Goes back to the newest back-stack page whose path is <paramref name="page"/>.
        /// </summary>
        public static void PopToPage(string page)
        {
            while (Frame.BackStack.Any() && !IsPage(Frame.BackStack.First().Source, page))
                Frame.RemoveBackEntry();
            PopBack();
        }

        public static void PopToFirstPage()
        {
            while (Frame.BackStack.Count() > 1)
                Frame.RemoveBackEntry();
            PopBack();
        }

        public static void RemoveBackEntry()
        {
            if (Frame.CanGoBack)
                Frame.RemoveBackEntry();
        }

        /// <summary>
        /// Removes the newest back entry once the navigation to a new page under way has completed: a
        /// navigation is queued, so right after Navigate the entry to remove is not on the back stack yet
        /// (and a GoBack queued before it completes first).
        /// </summary>
        public static void RemoveBackEntryWhenNavigated()
        {
            NavigatedEventHandler removeEntry = null;
            removeEntry = (sender, e) =>
            {
                if (e.NavigationMode == NavigationMode.Back)
                    return;
                Frame.Navigated -= removeEntry;
                RemoveBackEntry();
            };
            Frame.Navigated += removeEntry;
        }

        public static void RemoveAllBackEntries()
        {
            while (Frame.BackStack.Any())
                Frame.RemoveBackEntry();
        }

        /// <summary>
        /// True for the URI the platform gives when the app is left for another app.
        /// </summary>
        public static bool IsExternalAddress(this Uri uri)
        {
            return uri != null && uri.OriginalString.StartsWith("app://external", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsPage(Uri uri, string page)
        {
            string path = uri.OriginalString.Split('?')[0];
            return string.Equals(path, page, StringComparison.OrdinalIgnoreCase);
        }
    }
}
