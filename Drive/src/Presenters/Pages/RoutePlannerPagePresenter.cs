namespace Drive.Presenters.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Navigation;
    using System.ComponentModel;
    using System.Device.Location;
    using FrameworkExtensions;
    using Drive.Entities;
    using Drive.Model;
    using Drive.Pages.Interfaces;
    using Microsoft.Phone.Maps.Controls;
    using Nokia.CALTATO;
    using Controls.Interfaces;
    using Services.Interfaces;
    using Services;
    using Controls;
    using Utils;

    /// <summary>
    /// Presenter for route planner page
    /// </summary>
    public class RoutePlannerPagePresenter : ApplicationPagePresenter
    {
        /// <summary>
        /// The zoom level for the map
        /// </summary>
        private const int DEFAULT_ZOOM_LEVEL = 14;

        /// <summary>
        /// Page for the route planner
        /// </summary>
        private IRoutePlannerPage routePlannerPage;

        /// <summary>
        /// Checks roaming status when MENU PICK FROM MAP is pressed
        /// </summary>
        private RoamingCheckPresenter roamingCheckPresenter;

        /// <summary>
        /// Map pick on map presenter.
        /// </summary>
        private IPickFromMapPresenter pickFromMapPresenter;

        /// <summary>
        /// Presenter for map in use
        /// </summary>
        private IRichMapPresenter mapPresenter;

        /// <summary>
        /// Presenter for the route planner panel
        /// </summary>
        private RoutePlannerPanelPresenter routePanelPresenter;

        /// <summary>
        /// Position icon presenter.
        /// </summary>
        private IPositionIconPresenter positionIcon;

		// Stores the ui elements when we are launching an external application.
        private IList<UIElement> visualTreeSafe = null;
        private IPositioningService positioning;

        public override void Setup(IPage page)
        {
            routePlannerPage = (IRoutePlannerPage)page;
            positioning = ApplicationContext.Services.Positioning;
			mapPresenter = new RichMapPresenter(routePlannerPage.MapControl);
            positionIcon = new PositionIconPresenter(mapPresenter);
            routePanelPresenter = new RoutePlannerPanelPresenter(
                routePlannerPage.RoutePlanner,
                mapPresenter);
            pickFromMapPresenter = new PickFromMapPresenter(
                routePlannerPage.RoutePlanner,
                mapPresenter)
            {
                RoutePlannerPanelPresenter = routePanelPresenter
            };

            // We no longer show the map controls in car mode as we just show the car mode route panel.
            mapPresenter.SetMapControlsVisibility(false);
            // The compass button is disabled for the same reason, though OnNavigatedTo still
            // starts the interactive compass.
            mapPresenter.SetCompassButtonEnabled(false);

            routePlannerPage.BackKeyPress += OnBackKeyPressed;
            routePlannerPage.RemovedFromJournal += OnPageRemovedFromJournal;
            routePlannerPage.NavigatedTo += OnNavigatedTo;
            routePlannerPage.NavigatedFrom += OnNavigatedFrom; ;
            routePlannerPage.NavigatingFrom += OnNavigatingFrom;
            routePlannerPage.ResumingFromBackground += OnResumingFromBackground;

            roamingCheckPresenter = new RoamingCheckPresenter(routePlannerPage);
            roamingCheckPresenter.CheckRoaming();
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs args)
        {
            // Put the stashed layout back before any layout or visibility work, because returning
            // from an external app can land here as well as in OnResumingFromBackground.
            RestoreVisualTree();

            routePlannerPage.UpdateLayout();
            // OnNavigatingFrom collapses the page for external addresses, so it has to be made
            // visible again on every arrival.
            routePlannerPage.Visibility = Visibility.Visible;
            
            // Navigated to Route Planner Page for the first time
            if (routePlannerPage.IsNewPageInstance)
            {
                IDictionary<string,string> queryString = Page.NavigationContext.QueryString;
                bool hasDestinations = InternalUriHelper.HasValidTargetDestination(queryString);

                // Only a fresh launch with valid destination parameters resets state and clears
                // the back stack. A restore after tombstoning keeps the saved state.
                if (hasDestinations && !this.Page.ComingBackFromTombstoning)
                {
                    HandleParamStart();
                    // Clearing the back stack is deferred so it runs after this navigation
                    // completes rather than during the NavigatedTo handler.
                    Deferred.Execute(() =>
                    {
                        NavigationHelper.RemoveAllBackEntries();
                    });
                }

                // The last map centre wins over the current GPS fix. If neither is known, the map
                // keeps its default centre.
                if (ApplicationModel.Instance.LastKnownMapCenter != null)
                {
                    mapPresenter.Center = ApplicationModel.Instance.LastKnownMapCenter;
                }
                else if (this.positioning.Position != null)
                {
                    mapPresenter.Center = this.positioning.Position;
                }

                mapPresenter.ZoomLevel = DEFAULT_ZOOM_LEVEL;

                // This must run before LoadStateFrom so the panel has its destinations before
                // saved state is applied on top of them.
                LoadDestination(routePlannerPage.ComingBackFromTombstoning, routePlannerPage.NavigationContext);

                if (routePlannerPage.ComingBackFromTombstoning)
                {
                    LoadStateFrom(routePlannerPage.PageState);
                }
            }

            positionIcon.SetTrackingMode(PositionIconTrackingMode.AssistanceTracking);
            positionIcon.FollowPositionProviders = true;

            mapPresenter.SetupColorScheme();
            mapPresenter.StartInteractiveCompass();

            // The presence of the key alone marks a startup launch, whatever its value.
            bool isStartup = routePlannerPage.NavigationContext.QueryString.ContainsKey("ShowLimitedRouteInfo");

            routePanelPresenter.OnNavigatedToPage(args, routePlannerPage.ComingBackFromTombstoning, isStartup, routePlannerPage.IsNewPageInstance);
            pickFromMapPresenter.NavigatedToPage(routePlannerPage.PageState, args, routePlannerPage.ComingBackFromTombstoning, routePlannerPage.IsNewPageInstance);
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            routePanelPresenter.OnNavigatedFromPage();
            mapPresenter.StopInteractiveCompass();
            positionIcon.SetTrackingMode(PositionIconTrackingMode.NotTracking);

            // Sync only when staying inside the app, something actually changed, the app is online
            // and a HERE account is signed in.
            if (!NavigationHelper.IsExternalAddress(e.Uri) && routePanelPresenter.FavoritesChanged &&
                ApplicationContext.Services.AppSettings.Online &&
                ApplicationContext.Services.HereAccount.SignedInAccount != null)
            {
                ApplicationContext.Services.FavoritesService.Syncronize();
            }

            // On back navigation this page is leaving the stack, so its state is not saved.
            if (e.NavigationMode != NavigationMode.Back)
            {
                SaveStateTo(routePlannerPage.PageState);
            }

            pickFromMapPresenter.NavigatedFromPage();
        }

        private void OnNavigatingFrom(object sender, NavigatingCancelEventArgs e)
        {
            if (NavigationHelper.IsExternalAddress(e.Uri))
            {
                // When navigating to an external address, clear layout root.
                // Frame uses WriteableBitmap snapshop thumbnails while navigating back out the application.
                // By clearing the LayoutRoot the bitmaps don't take as much memory as they would otherwise.
                // The LayoutRoot is re-added to UI in OnResumingFromBackground.
                visualTreeSafe = ((Drive.Pages.RoutePlannerPage)routePlannerPage).LayoutRoot.Children.ToList();
                ((Drive.Pages.RoutePlannerPage)routePlannerPage).LayoutRoot.Children.Clear();

                routePlannerPage.UpdateLayout();
                routePlannerPage.Visibility = Visibility.Collapsed;

                // It is appropriate to Collect Garbage in exceptional cases like this
                // (when an application no longer has UI and needs to remove memory consumption)
                GC.Collect();
            }
        }

        private void OnBackKeyPressed(object sender, CancelEventArgs e)
        {
            // The back key closes an open traffic drawer first, then steps back within the route
            // panel. Only when neither applies does it leave the page, restoring default route
            // settings first.
            if (mapPresenter.TrafficControl.IsDrawerOpen)
            {
                mapPresenter.TrafficControl.CloseDrawer(false);
                e.Cancel = true;
            }
            else if (routePanelPresenter.CanGoBack())
            {
                routePanelPresenter.GoBack();
                e.Cancel = true;
            }
            else
            {
                ApplicationContext.Services.RouteSettings.RestoreDefaults();
            }
        }

        private void OnPageRemovedFromJournal(object sender, JournalEntryRemovedEventArgs e)
        {
            // The page is gone from the journal and cannot be navigated to again, so every child
            // presenter is terminated.
            positionIcon.Terminate();
            routePanelPresenter.Terminate();
            mapPresenter.Terminate();
            roamingCheckPresenter.Terminate();
            pickFromMapPresenter.Terminate();
        }

		// When resuming from the background, we add the ui elements back.
        private void OnResumingFromBackground(object sender, EventArgs e)
        {
            RestoreVisualTree();
        }

        private void RestoreVisualTree()
        {
            // Null means nothing was stashed. Resetting it to null after re-adding keeps the
            // elements from being added twice when both OnNavigatedTo and OnResumingFromBackground
            // run.
            if (visualTreeSafe != null)
            {
                foreach (UIElement element in visualTreeSafe)
                {
                    ((Drive.Pages.RoutePlannerPage)routePlannerPage).LayoutRoot.Children.Add(element);
                }

                visualTreeSafe = null;
            }
        }

        /// <summary>
        /// Save current state to given dictionary
        /// </summary>
        /// <param name="state">The dictionary to save the state to</param>
        private void SaveStateTo(IDictionary<string, object> state)
        {
            mapPresenter.SaveStateTo(state);
            routePanelPresenter.SaveStateTo(state);
        }

        /// <summary>
        /// Load to current state from given dictionary
        /// </summary>
        /// <param name="state">The dictionary to load the state from</param>
        private void LoadStateFrom(IDictionary<string, object> state)
        {
            // Panel state is loaded before map state. An exception from either is logged and
            // swallowed, so a restore can end up only partly applied.
            try
            {
                routePanelPresenter.LoadStateFrom(state);
                mapPresenter.LoadStateFrom(state);
            }
            catch (Exception exception)
            {
                // Catch exception thrown due to navigation failure during LoadStateFrom
                Dbg.WriteLine(Dbg.Category.PhoneFramework, "RoutePlannerPage.LoadStateFrom: " + exception.ToString());
            }
        }

        private void LoadDestination(bool navigationBack, NavigationContext context)
        {
            Destination[] destinations = ApplicationModel.Instance.CurrentDestinations;
            int selectedDestinationIndex = ApplicationModel.Instance.SelectedDestinationIndex;

            // A missing destination list or an index past the end means there is nothing to plan,
            // so the page pops itself instead. For example, 2 destinations with index 2 pops back.
            // A negative index is not checked here.
            if (destinations == null || selectedDestinationIndex >= destinations.Length)
            {
                NavigationHelper.PopBack();
                return;
            }

            bool forceCalculation = this.ShouldForceRouteCalculation(navigationBack, context);
            routePanelPresenter.LoadDestination(destinations, selectedDestinationIndex, forceCalculation);
        }

        /// <summary>
        /// Determines whether the route should be recalculated by examining 
        /// applications current navigation context.
        /// </summary>
        /// <returns>True if route is to be recalculated; otherwise, false.</returns>
        private bool ShouldForceRouteCalculation(bool navigationBack, NavigationContext context)
        {
            string flag;
            // A missing flag counts as "false". Any value other than "true" or "false"
            // (case-insensitive) makes Boolean.Parse throw FormatException.
            if (!context.QueryString.TryGetValue("forceRouteCalculation", out flag)) flag = "false";            
            // Coming back from tombstoning never forces a recalculation, whatever the query string
            // says.
            if (navigationBack) flag = "false";
            return Boolean.Parse(flag);
        }

        private void HandleParamStart()
        {
            // reset current edit state if any
            ApplicationModel.Instance.CommuteEditInfo.SetCurrentEditState(CommuteEditInfo.EditState.None);

            // ensure zero guidance instances when we receive param start
            ApplicationService.ResetGuidanceToStartupState();

            IDictionary<string, string> p = this.Page.NavigationContext.QueryString;
            Destination destination = InternalUriHelper.GetDestination(p);
            ApplicationModel.Instance.SelectedDestination = destination;
            InternalUriHelper.PopulateRouteSettings(p, ApplicationContext.Services.RouteSettings);
        }
    }
}
