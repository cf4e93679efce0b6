using CydeNo.i18n;
using CydeNo.Navigation;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;
using CydeNo.UIProcess.ViewModels;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Media.Animation;

using Microsoft.Phone.Controls;

namespace CydeNo.UIProcess.Commands
{
    /// <summary>
    /// Class that allows and implements the ability to change context, switch location and deal with pending navigation events. 
    /// It manages the back Stack and the current Tracking state too.
    /// </summary>
    public class ContextChangeCommand : AnalyticsCommand
    {
        /// <summary>
        /// The entry point where the context chage command is executed
        /// </summary>
        protected readonly AnalyticsService.EntryPoint EntryPoint;
        /// <summary>
        /// CreateNewContextChangeCommand Constructor. If clearBackStack is true, sets the new view as the new home view.
        /// </summary>
        /// <param name="pageUri">The URI of the new page</param>
        /// <param name="message">The navigation message of the page with the initial context</param>
        /// <param name="clearBackStack">States if the navigation stack has to be clear to make a new home view</param>
        /// <param name="entryPoint">The entry point where the context change is executed. 
        /// Only needed for the context acquisition service (HAC).</param>
        public ContextChangeCommand(string pageUri, NavigationMessage message = null, bool clearBackStack = true, AnalyticsService.EntryPoint entryPoint = AnalyticsService.EntryPoint.ApplicationBar, bool isDialogPageMessage = false, bool keepPage = true)
            : base()
        {
            // A page that is not kept leaves the back stack like a cleared one.
            ClearBackStack = clearBackStack || !keepPage;
            PageUri = pageUri;
            Message = message;
            EntryPoint = entryPoint;
        }
        /// <summary>
        /// The ClearBackStack property.
        /// </summary>
        public bool ClearBackStack { get; set; }


        /// <summary>
        /// The ClearPersistedState property.
        /// </summary>
        public bool ClearPersistedState { get; set; }

        /// <summary>
        /// The PageUri property.
        /// </summary>
        public string PageUri { get; protected set; }


        /// <summary>
        /// The navigation message.
        /// </summary>
        public NavigationMessage Message { get; protected set; }

        /// <summary>
        /// Optional custom params supplied by calling process
        /// </summary>
        public Dictionary<object, object> CustomParams { get; set; }

        /// <summary>
        /// Executes the command action.
        /// </summary>
        /// <param name="parameter">The Parameter of the Command. Normally the event sender.</param>
        public override void Execute(object parameter)
        {
            // A null or empty PageUri makes the command do nothing: no analytics are logged and no
            // page is opened.
            if (string.IsNullOrEmpty(this.PageUri))
            { return; }

            var arPage = Application.Current.GetCurrentPage() as ArPage;
            // While the AR page is in AR map mode, the command only leaves AR mode and never
            // navigates to PageUri.
            if (arPage != null && arPage.InArMapMode)
            {
                arPage.StopArMode(this, parameter);
                if (arPage.IsArInPlaybackMode)
                {
                    // In playback mode the map is moved to the playback location, or to
                    // GeoCoordinate.Unknown when there is no LiveSight, with tracking off and the
                    // default zoom.
                    var mapControl = MapService.Current.MapControl;
                    if (mapControl != null)
                    {
                        mapControl.IsTracking = false;
                        mapControl.Center = MapService.Current.MapControl.LiveSight != null ?
                            MapService.Current.MapControl.LiveSight.PlaybackLocation : GeoCoordinate.Unknown;
                        mapControl.ZoomLevel = CydeNo.OneWorld.Map.DefaultZoom;
                    }
                }
                return;
            }

            // Read before HandlePageNavigationChange and the navigation, so this is the page being
            // left.
            var abp = Application.Current.GetCurrentPage() as AppBasePage;

            //We need to set the custom params already parsed in case we need to override the execute method and send the HAC data before the farther execution of the command
            if (this.CustomParams == null)
            {
                this.CustomParams = new Dictionary<object, object>();
            }

            // These are filled in before the base Execute so an override of it sees them.
            // AddOrUpdate lets the command run again without duplicate-key errors, but it
            // overwrites caller entries with the same keys.
            this.CustomParams.AddOrUpdate(AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.ApplicationContextSwitch);
            this.CustomParams.AddOrUpdate(AnalyticsService.HACObjectKeys.PageUri, this.PageUri);
            this.CustomParams.AddOrUpdate(AnalyticsService.HACLogParameters.EntryPoint, this.EntryPoint);
            this.Execute(parameter, this.CustomParams);

            if (abp != null)
            {
                //Handle the current page navigation: unregister, remove from backstack, etc
                abp.HandlePageNavigationChange(ClearBackStack);
            }

            if (ClearBackStack)
            {
                PhoneApplicationFrame frame = Application.Current.GetRootFrame();
                if (frame != null)
                {
                    System.Windows.Navigation.NavigatedEventHandler nvhd = null;

                    // The back stack is cleared only after navigation, and only if the page now
                    // shown is PageUri. The handler unhooks itself on the first Navigated event,
                    // so it runs once even if that navigation went elsewhere.
                    nvhd = (s, e) =>
                    {
                        frame.Navigated -= nvhd;

                        App app = Application.Current as App;
                        if (app == null)
                        { return; }

                        var pg = app.GetCurrentPage() as AppBasePage;
                        if (pg != null && pg.NavigationService.CurrentSource.OriginalString == this.PageUri)
                        {
                            app.ClearBackStack(true);
                        }
                    };

                    // Hooked before the Navigate call at the end, so the Navigated event of this
                    // navigation is not missed.
                    frame.Navigated += nvhd;
                }
            }

            // A MapNavigationMessage decides tracking. Any other message, or none, keeps the map
            // control's current tracking. Without a map control there is no tracking to set.
            if (MapService.Current.MapControl != null)
            {
                MapService.Current.IsMapTracking = Message is MapNavigationMessage ? ((MapNavigationMessage)Message).Tracking : MapService.Current.MapControl.IsTracking;
            }
            // Set before navigating, so the message is in place when the target page loads.
            NavigationMessage.Current = Message;

            if (ClearPersistedState)
            {
                // ClearPersistedState defaults to false, so persisted state is kept unless a
                // caller sets it.
                Storage.SetState(null);
            }

            CydeNo.OneWorld.Extensions.Navigate(Application.Current, new Uri(this.PageUri, UriKind.RelativeOrAbsolute));
        }
    }
}
