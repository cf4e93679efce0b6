/*
 * Turns a point picked on the map, or a destination handed in directly, into a destination shown
 * in a route planner panel, and tears that state down again. A visual picker raises PickedFromMap.
 * OnPickedFromMap then builds an "Unknown" destination, and Setup creates or reuses the panel
 * presenter, shows the panel and starts LoadDestination, which reverse geocodes unknown places
 * before loading them. The panel presenter is either created here (owned, terminated here) or
 * injected through RoutePlannerPanelPresenter (external, never terminated here). Its minimize,
 * maximize and planning-state events stop or restart picking and toggle favorite icons. Page
 * navigation saves and restores the destination, planning state and an existence flag in the page
 * state dictionary so the panel can be rebuilt after tombstoning.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Presenters.Controls;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;

namespace Drive.Presenters
{
    public class PickFromMapPresenter : IPickFromMapPresenter
    {
        /// <summary>
        /// Keys under which NavigatedFromPage saves, and NavigatedToPage restores after
        /// tombstoning, the destination and the panel's planning state.
        /// </summary>
        private const string PICK_FROM_MAP_DESTINATION_KEY = "pickFromMapDestination";
        private const string PICK_FROM_MAP_PLANNING_STATE_KEY = "pickFromMapPlanningState";

        public event EventHandler Reseted;

        /// <summary>
        /// Handlers are attached to the visual picker that exists when they subscribe; a picker
        /// created later by StartListeningPickFromMap does not receive them.
        /// </summary>
        public event EventHandler<PickFromMapEventArgs> PickedFromMap
        {
            add { pickFromMapVisualPresenter.PickedFromMap += value; }
            remove { pickFromMapVisualPresenter.PickedFromMap -= value; }
        }

        /// <summary>
        /// Copied onto the route panel presenter by ShowRoutePlannerPanel only when non-null, and
        /// cleared by Terminate.
        /// </summary>
        public Action<Nokia.CALTATO.IMapRoute> RoutePlannerCustomNavigationPageLaunch { get; set; }

        public Action RoutePlannerPreRouteCalculation { get; set; }

        #region IPickFromMapPresenter Members

        /// <summary>
        /// Set true only when ResetRoutePanelPresenter creates an owned panel presenter; Reset and
        /// Terminate clear it, and Reset does nothing while it is false.
        /// </summary>
        public bool IsActive { get; private set; }

        #endregion

        private IPickFromMapVisualPresenter pickFromMapVisualPresenter;
        private IRoutePlannerPanelPresenter routePanelPresenter;
        /// <summary>
        /// True when the panel presenter came through the RoutePlannerPanelPresenter setter; such a
        /// presenter is cleaned but not terminated, and page navigation callbacks are not forwarded
        /// to it.
        /// </summary>
        private bool isExternalRoutePanelPresenter;
        private IRichMapPresenter mapPresenter;
        private IFavoriteIconsPresenter favoriteIconsPresenter;
        private IRoutePlannerPanel panel;
        private IRichMap map;

        /// <summary>
        /// Handed in by NavigatedToPage and written by NavigatedFromPage, so NavigatedToPage has to
        /// run first.
        /// </summary>
        private IDictionary<string, object> pageState;

        /// <summary>
        /// Null until a point is picked or a destination is loaded; Reset and Terminate clear it,
        /// and LoadDestination may replace it with a geocoded one.
        /// </summary>
        private Destination destination;

        #region IPickFromMapPresenter Members

        public IRoutePlannerPanelPresenter RoutePlannerPanelPresenter
        {
            set
            {
                // The old presenter is unsubscribed before being replaced so its events stop
                // reaching this presenter; assigning null drops it and leaves the external flag
                // unchanged.
                if (routePanelPresenter != null) UnsubscribeFromEvents();

                routePanelPresenter = value;

                if (routePanelPresenter != null)
                {
                    isExternalRoutePanelPresenter = true;
                    SubscribeToEvents();
                }
            }
        }

        #endregion

        /// <summary>
        /// The visual picker is built here, so picking is wired up but does not start until
        /// StartListeningPickFromMap.
        /// </summary>
        public PickFromMapPresenter(RoutePlannerPanel panel, IRichMapPresenter mapPresenter)
        {
            this.panel = panel;
            this.mapPresenter = mapPresenter;

            this.map = mapPresenter.Map;

            CreatePickFromMapPresenter();
        }

        public void AttachFavoriteIconsPresenter(IFavoriteIconsPresenter presenter)
        {
            favoriteIconsPresenter = presenter;
        }

        /// <summary>
        /// Picking is stopped first so a tap cannot replace this destination while it loads;
        /// loading runs without being awaited.
        /// </summary>
        public void LoadNonPickedDestination(Destination newDestination)
        {
            destination = newDestination;
            StopListeningPickFromMap();
            SetupRoutePanelPresenter();
            routePanelPresenter.GoToState(RoutePlannerPlanningState.DestinationBrowser);
            ShowRoutePlannerPanel();

            LoadDestination(RoutePlannerPlanningState.DestinationBrowser).FireAndForget();
        }

        public void StartListeningPickFromMap()
        {
            // Recreates the picker if Terminate has discarded it, then starts it.
            if (pickFromMapVisualPresenter == null) CreatePickFromMapPresenter();

            if (pickFromMapVisualPresenter != null) pickFromMapVisualPresenter.Start();
        }

        public void StopListeningPickFromMap()
        {
            if (pickFromMapVisualPresenter != null) pickFromMapVisualPresenter.Stop();
        }

        #region IPickFromMapPresenter Members

        public void Terminate()
        {
            // Unsubscribing must come before routePanelPresenter is nulled, because
            // UnsubscribeFromEvents works through that field. Owned presenters are terminated,
            // external ones are only cleaned and released.
            UnsubscribeFromEvents();

            if (routePanelPresenter != null)
            {
                routePanelPresenter.CleanMap(true);
                if (!isExternalRoutePanelPresenter) routePanelPresenter.Terminate();
                routePanelPresenter = null;
            }

            // The picker is detached and discarded; StartListeningPickFromMap builds a new one
            // when needed.
            pickFromMapVisualPresenter.PickedFromMap -= OnPickedFromMap;
            pickFromMapVisualPresenter.Terminate();
            pickFromMapVisualPresenter = null;

            IsActive = false;

            RoutePlannerCustomNavigationPageLaunch = null;
            RoutePlannerPreRouteCalculation = null;

            destination = null;
        }

        #endregion

        #region IPickFromMapPresenter Members

        public void NavigatedToPage(IDictionary<string, object> state, NavigationEventArgs args, bool comingFromTombstoning,
            bool isNewPageInstance)
        {
            pageState = state;

            // Rebuilds a panel presenter only when none exists and NavigatedFromPage recorded that
            // an owned one did; the cast relies on NavigatedFromPage storing a bool.
            if (routePanelPresenter == null && pageState.ContainsKey("routePlannerPresenterExisted") &&
                (bool) pageState["routePlannerPresenterExisted"])
            {
                SetupRoutePanelPresenter();

                if (comingFromTombstoning)
                {
                    mapPresenter.Force2DMode = true;

                    ShowRoutePlannerPanel();

                    destination = pageState.LoadValueFrom(PICK_FROM_MAP_DESTINATION_KEY, (Destination) null);
                    var planningState = pageState.LoadValueFrom(PICK_FROM_MAP_PLANNING_STATE_KEY,
                        RoutePlannerPlanningState.DestinationBrowser);

                    if (destination != null)
                        LoadDestination(RoutePlannerPlanningState.DestinationBrowser).FireAndForget();

                    // Any exception while restoring the panel presenter's saved state is swallowed
                    // and navigation continues.
                    try
                    {
                        routePanelPresenter.LoadStateFrom(pageState);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Only an owned panel presenter gets the navigation callback. When the panel is not
            // maximized, map controls are hidden and the panel's saved state is applied through
            // Deferred.Execute with a delay of 0.
            if (routePanelPresenter != null && !isExternalRoutePanelPresenter)
            {
                routePanelPresenter.OnNavigatedToPage(args, comingFromTombstoning, false, isNewPageInstance);

                if (!panel.IsMaximized)
                {
                    map.SetMapControlsVisibility(false);
                    Action action = () => { panel.LoadStateFrom(pageState); };
                    Deferred.Execute(action, 0);
                }

                mapPresenter.SlideOutBackToMyPosition(0);
            }
        }

        public void NavigatedFromPage()
        {
            // The destination is saved whenever it is set, even when no owned panel presenter
            // exists.
            if (destination != null)
                pageState.SaveValueTo(PICK_FROM_MAP_DESTINATION_KEY, destination);

            if (routePanelPresenter != null && !isExternalRoutePanelPresenter)
            {
                // The flag tells the next NavigatedToPage whether to rebuild a panel presenter; an
                // external presenter is recorded as not existing, so it is never rebuilt here.
                pageState["routePlannerPresenterExisted"] = true;
                routePanelPresenter.OnNavigatedFromPage();
                routePanelPresenter.SaveStateTo(pageState);

                pageState.SaveValueTo(PICK_FROM_MAP_PLANNING_STATE_KEY, routePanelPresenter.CurrentPlanningState);
            }
            else
            {
                pageState["routePlannerPresenterExisted"] = false;
            }
        }

        #endregion

        public void HandleGoBackRoutine(Action CannotGoBackAction)
        {
            // The panel presenter handles back first; the caller's action runs only when it cannot
            // go back. A panel presenter must exist when this is called.
            if (routePanelPresenter.CanGoBack())
                routePanelPresenter.GoBack();
            else
                CannotGoBackAction();
        }

        public void Reset(bool preserveMapRoute = false)
        {
            // Restores the panel to maximized and visible and the map to normal mode, drops the
            // panel presenter and destination, and raises Reseted. With preserveMapRoute true,
            // CleanMap receives false.
            if (IsActive)
            {
                panel.SetMaximizedState(true, true, 0);
                panel.Visibility = Visibility.Visible;

                // Removing the flag stops a later NavigatedToPage from rebuilding the panel
                // presenter that was just dropped.
                if (pageState != null && pageState.ContainsKey("routePlannerPresenterExisted"))
                    pageState.Remove("routePlannerPresenterExisted");

                routePanelPresenter.CleanMap(!preserveMapRoute);

                if (!isExternalRoutePanelPresenter) routePanelPresenter.Terminate();
                UnsubscribeFromEvents();

                routePanelPresenter = null;

                IsActive = false;
                destination = null;

                mapPresenter.Force2DMode = false;
                mapPresenter.SetCompassButtonEnabled(true);

                // The DestinationBrowser state makes the favorite icons visible again if they were
                // hidden.
                ShowHideFavoriteIcons(RoutePlannerPlanningState.DestinationBrowser);

                if (Reseted != null) Reseted(this, new EventArgs());
            }
        }

        private void CreatePickFromMapPresenter()
        {
            // HidePoiManually is set, so the picked POI stays until ResetPoi, which
            // LoadDestination schedules, clears it.
            pickFromMapVisualPresenter = new PickFromMapVisualPresenter(map) {HidePoiManually = true};

            pickFromMapVisualPresenter.PickedFromMap += OnPickedFromMap;
        }

        private void OnPickedFromMap(object sender, PickFromMapEventArgs e)
        {
            // Picking stops once a point is chosen, so later taps do not replace the destination
            // while it loads. The "Unknown" type makes LoadDestination reverse geocode it.
            StopListeningPickFromMap();

            destination = new Destination
            {
                // IMPORTANT: casting GeoCoordinate as GeoCoordinate from Microsoft.Phone.Maps.Controls
                Position = e.Position.ToSystemCoordinates(),
                CustomTitle = StringResources.wp_drive_setFromMap_unknownPlaceTitle_c01,
                Type = "Unknown",
                CategoryId = -1
            };

            Setup();
        }

        private void OnPanelMaximized(object sender, EventArgs e)
        {
            // Stop then start restarts the picker each time the panel is maximized; minimizing
            // only stops it.
            mapPresenter.SlideOutBackToMyPosition(0);

            StopListeningPickFromMap();
            StartListeningPickFromMap();
        }

        private void OnPanelMinimized(object sender, EventArgs e)
        {
            StopListeningPickFromMap();
        }

        private void OnPlanningStateChanged(object sender, RoutePlannerPlanningEventArgs e)
        {
            ShowHideFavoriteIcons(e.PlanningState);
        }

        private void Setup()
        {
            SetupRoutePanelPresenter();

            ShowRoutePlannerPanel();

            LoadDestination(RoutePlannerPlanningState.DestinationBrowser).FireAndForget();

            mapPresenter.Force2DMode = true;
        }

        private void ShowHideFavoriteIcons(RoutePlannerPlanningState planningState)
        {
            // Icons show only in the browser and reverse-geocoding states and hide in every other
            // state; each branch also checks IconsVisible, so it acts only when visibility has to
            // change.
            if (favoriteIconsPresenter != null)
            {
                if (!favoriteIconsPresenter.IconsVisible &&
                    (planningState == RoutePlannerPlanningState.DestinationBrowser ||
                     planningState == RoutePlannerPlanningState.ReverseGeoCodingPosition))
                    favoriteIconsPresenter.ShowFavoriteIcons();
                else if (favoriteIconsPresenter.IconsVisible &&
                         planningState != RoutePlannerPlanningState.DestinationBrowser &&
                         planningState != RoutePlannerPlanningState.ReverseGeoCodingPosition)
                    favoriteIconsPresenter.HideFavoriteIcons();
            }
        }

        /// <summary>
        /// Method which loads the destination information in the panel depending on the planning state and reverse geocodes the Destination if in 
        /// RoutePlannerPlanningState.ReverseGeoCodingPosition.
        /// </summary>
        /// <param name="startState">The planning state to which RoutePlannerPanel should go</param>
        /// <returns>Returns a Task when asynchronous operation (reverse geocoding) finishes </returns>
        private async Task LoadDestination(RoutePlannerPlanningState startState = RoutePlannerPlanningState.DestinationBrowser)
        {
            //if coming from long press/pick from map/tombstoning, the destination is unknown and we handle it accordingly
            if (destination.Type == "Unknown")
            {
                // The panel shows the reverse-geocoding state while the address is looked up, then
                // returns to the browser state.
                routePanelPresenter.GoToState(RoutePlannerPlanningState.ReverseGeoCodingPosition);

                IReverseGeoCoder rc = ApplicationContext.Services.CreateReverseGeoCoder();

                ReverseGeoCodeResult result =
                    await rc.ReverseGeoCode(destination.Position, ReverseGeocodingMode.OfflineOnline, 5000);

                // Reset or Terminate may have cleared the panel and the destination during the
                // await; the result is then dropped.
                if (routePanelPresenter == null || destination == null) return;

                // Only a result with a non-blank address title replaces the destination, and it
                // keeps the picked position rather than the geocoded one; otherwise the "Unknown"
                // placeholder is loaded as it is.
                if (result.Destination != null && !string.IsNullOrWhiteSpace(result.Destination.AddressTitle))
                {
                    result.Destination.Position = destination.Position;
                    destination = result.Destination;
                }

                routePanelPresenter.LoadDestination(new[] {destination}, 0, false);
                routePanelPresenter.GoToState(RoutePlannerPlanningState.DestinationBrowser);
            }
            else
            {
                // Example: a startState of DestinationBrowser or ReverseGeoCodingPosition gives
                // false; any other state loads the panel in calculating mode. Every call in this
                // class passes DestinationBrowser, so the value is false.
                bool loadCalculatingState = startState != RoutePlannerPlanningState.DestinationBrowser &&
                                            startState != RoutePlannerPlanningState.ReverseGeoCodingPosition;

                routePanelPresenter.LoadDestination(new[] {destination}, 0, loadCalculatingState);
            }

            // Runs after both branches, so the geocoded destination, when one was found, becomes
            // the application-wide selection; the picker's POI is cleared after a delay of 1000.
            ApplicationModel.Instance.SelectedDestination = destination;

            Action actionDelayedCleanPoiAfterNavigation = ResetPoi;
            Deferred.Execute(actionDelayedCleanPoiAfterNavigation, 1000);
        }

        private void ShowRoutePlannerPanel(bool comingFromTombstoning = false)
        {
            // Every caller here uses the default comingFromTombstoning, so the resize step below
            // always runs.
            if (RoutePlannerCustomNavigationPageLaunch != null)
                routePanelPresenter.CustomNavigationPageLaunch = RoutePlannerCustomNavigationPageLaunch;

            if (RoutePlannerPreRouteCalculation != null)
                routePanelPresenter.PreRouteCalculation = RoutePlannerPreRouteCalculation;

            routePanelPresenter.IsPickFromMapOnly = true;

            panel.Visibility = Visibility.Visible;

            routePanelPresenter.CleanMap(true);

            panel.DestinationsBrowser.Clean();

            if (!comingFromTombstoning)
            {
                var delay = 0;

                // With a map pitch above 0, the panel is first set maximized and then set not
                // maximized with a delay of 1000; with pitch 0 it is set not maximized at once.
                if (mapPresenter.Pitch > 0)
                {
                    delay = 1000;
                    panel.SetMaximizedState(true, false, 0);
                }

                panel.SetMaximizedState(false, true, delay);
            }

            mapPresenter.SetCompassButtonEnabled(false);
        }

        private void SetupRoutePanelPresenter()
        {
            // An existing presenter is reused after its map is cleaned. Otherwise an owned one is
            // created and given a synthetic New navigation, so it initialises as it would on a
            // fresh page.
            if (routePanelPresenter != null)
                routePanelPresenter.CleanMap(true);
            else
            {
                ResetRoutePanelPresenter();

                routePanelPresenter.OnNavigatedToPage(
                    new NavigationEventArgs(null, null, NavigationMode.New, true), false, false, true);
            }
        }

        private void ResetRoutePanelPresenter()
        {
            // Creating the presenter here marks it owned and makes this presenter active;
            // unsubscribe then subscribe acts on the new presenter and leaves it with one set of
            // handlers.
            routePanelPresenter = new RoutePlannerPanelPresenter(panel, mapPresenter);
            isExternalRoutePanelPresenter = false;

            IsActive = true;

            UnsubscribeFromEvents();
            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            if (routePanelPresenter != null)
            {
                routePanelPresenter.RoutePanelMinimized += OnPanelMinimized;
                routePanelPresenter.RoutePanelMaximized += OnPanelMaximized;
                routePanelPresenter.PlanningStateChanged += OnPlanningStateChanged;
            }
        }

        /// <summary>
        /// Unsubscribe events for Route Planner Panel Presenter
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (routePanelPresenter != null)
            {
                routePanelPresenter.RoutePanelMinimized -= OnPanelMinimized;
                routePanelPresenter.RoutePanelMaximized -= OnPanelMaximized;
                routePanelPresenter.PlanningStateChanged -= OnPlanningStateChanged;
            }
        }

        private void ResetPoi()
        {
            // Does nothing once Terminate has discarded the picker, which can happen before the
            // deferred call from LoadDestination fires.
            if (pickFromMapVisualPresenter != null) pickFromMapVisualPresenter.ResetPoi();
        }
    }
}
