using System;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using CydeNo.Services;
using CydeNo.UIProcess;

namespace CydeNo.Navigation.Mapper
{
    /// <summary>
    /// Received URIs and sends them to the needed processes.
    /// </summary>
    public abstract class AppUriMapper : GenericUriMapper
    {
        internal abstract Uri PageUri { get; }

        /// <summary>
        /// Determines whether [is application state storable] [the specified uri].
        /// </summary>
        /// <param name="e">The navigation event args.</param>
        /// <returns><c>true</c> if the specified event args is navigation back; otherwise, <c>false</c>.</returns>
        public static bool IsAppStateStorable(NavigationEventArgs e)
        {
            // State may be stored when returning back into the app from outside, or on any forward
            // navigation except to the Main page.
            return Application.Current is App && e != null &&
                    (e.NavigationMode == NavigationMode.Back && !e.IsNavigationInitiator ||
                    e.NavigationMode != NavigationMode.Back && !e.Uri.OriginalString.Contains("/CydeNo;component/UIProcess/Main.xaml"));
        }

        /// <summary>
        /// Determines whether this instance can handle the specified URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>
        /// <c>true</c> if this instance can map the specified URI; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanHandle(Uri uri)
        {
            var rootFrame = Application.Current.GetRootFrame();
            // A "/Main" URI is also claimed at startup, but only once, only when this mapper's
            // page is the startup page, and only before Main is shown and while the back stack is
            // empty.
            return base.CanHandle(uri) || (uri.OriginalString.StartsWith("/Main") && !NokiaUriMapper.StartupUriHandled && NokiaUriMapper.StartupUri == PageUri && rootFrame != null && !(rootFrame.Content is Main) && !rootFrame.BackStack.Any());
        }

        protected bool IsAppStateRestorable(Uri uri)
        {
            // Saved state is restored only when the app was entered through Main and the target
            // URI points at Main.
            return Application.Current is App && NokiaUriMapper.EntryPoint == AppEntrypoint.Main && uri.OriginalString.Contains("/Main");
        }
    }
}
