using Microsoft.Phone.Controls;
using CydeNo.Extensions;
using CydeNo.Navigation;
using CydeNo.Navigation.Mapper;
using CydeNo.Services;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace CydeNo.UIProcess
{
    /// <summary>
    /// All the application pages, except the launcher (AppRoot.xaml) are VolatilePages.
    /// This means they are removed from the back journal when another page is navigated to.
    /// 
    /// These pages can return values to the launcher when the application has been deactivated while the
    /// page was running. The redirect path is kept in tombstone state.
    /// </summary>
    public class VolatilePage : PhoneApplicationPage
    {
        private Uri redirectPath;

        /// <summary>
        /// The path of the page to return to upon going back to the launcher.
        /// </summary>
        public Uri RedirectPath
        {
            get
            {
                return redirectPath;
            }
            protected set
            {
                // Outside the main entry point the path is kept exactly as given; only the main
                // entry point maps it through the root frame's mapper.
                if (NokiaUriMapper.EntryPoint != AppEntrypoint.Main)
                {
                    redirectPath = value;
                    return;
                }
                // Null skips the mapper and clears the stored path.
                if (value != null)
                {
                    //Map the path.
                    redirectPath = ((NokiaUriMapper)Application.Current.GetRootFrame().UriMapper).MapRouteUri(value);
                }
                else
                {
                    //Clear the RedirectPath value.
                    redirectPath = null;
                }
            }
        }

        /// <summary>
        /// Sets the type of the last navigation message this page will respond to.
        /// </summary>
        public NavigationMessageType PageType { get; protected set; }

        /// <summary>
        /// Event that gets fired when the page is navigated to.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The redirect path is taken from the current message only when its type matches this
            // page, and is saved under the page type so it can be restored after tombstoning.
            base.OnNavigatedTo(e);

            //Only set the path if it is the message type for this page.
            if (NavigationMessage.Current != null && NavigationMessage.Current.MessageType == this.PageType)
            {
                //Get the redirect path from the tombstoned messag data.
                RedirectPath = (Uri)NavigationMessage.Current.MessageData;
                //Store the redirect path in tombstone state.
                Storage.SetTombstoneKey(this.PageType.ToString(), RedirectPath != null ? RedirectPath.ToString() : null);
            }
            else
            {
                //Restores the redirect path from tombstone state.
                string redirect = Storage.GetTombstoneValue(this.PageType.ToString(), string.Empty);
                // An empty or missing saved value leaves the redirect path as it was instead of
                // setting it to null.
                if (!string.IsNullOrEmpty(redirect))
                {
                    RedirectPath = new Uri(redirect, UriKind.RelativeOrAbsolute);
                }
            }
        }

        /// <summary>
        /// Removes the previous back entry and clears the stored redirect path.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Removing the back entry on forward navigation within the app keeps these pages out of the back
            // stack.
            if (e.NavigationMode == NavigationMode.New && e.IsNavigationInitiator)
                Application.Current.GetRootFrame().RemoveBackEntry();

            // The saved redirect is cleared on leaving within the app, so a later visit without a matching
            // message does not pick up a stale path.
            if (e.IsNavigationInitiator)
                Storage.ClearTombstoneKey(this.PageType.ToString());
        }
    }
}
