/*
 * Drives a route-planning panel laid over a map. It binds a list of destinations, draws them as
 * icons and moves through planning states with GoToState, which toggles the matching panel UI and
 * raises PlanningStateChanged. Confirming a destination runs SetupRoutePreview, which picks a
 * start position, awaits the routing service and passes the result to OnRouteCalculated. That
 * method either shows a dialog that leads back to the destination browser or hands the route to
 * HandleReceivedRoute, which draws it, zooms to it and requests traffic delays. From the preview,
 * guidance starts on a tap of the start button, on a three-second long press (simulated), or on a
 * speed-level change once a two-second guard has run out. Map gestures maximize or minimize the
 * panel and record whether the user has moved the map, and callers must call Terminate to drop the
 * event subscriptions this presenter adds.
 */
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Device.Location;
using System.Windows.Navigation;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Entities;
using Drive.Model;
using Drive.Model.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using Drive.FrameworkExtensions;
using Drive.Presenters.CommonActions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services;
using Point = System.Windows.Point;
using System.Windows.Threading;
using System.Windows.Input;

namespace Drive.Presenters.Controls
{
    [SuppressMessage("ReSharper", "LocalizableElement")]
    public class RoutePlannerPanelPresenter : IRoutePlannerPanelPresenter
    {

        #region Constants

        /// <summary>
        /// Keys written by SaveStateTo and read by LoadStateFrom. The panel and the options preview
        /// presenter write into the same dictionary, so these names must stay distinct from their
        /// keys or one value would overwrite another.
        /// </summary>
        private const string PLANNING_STATE_KEY = "CurrentState";
        private const string FORCE_ROUTE_PREVIEW_MODE_KEY = "ForcedRoutePreviewMode";
        private const string IS_PICK_FROM_MAP_ONLY_KEY = "IsPickFromMapOnly";
        /// <summary>
        /// Upper bound, in milliseconds, between pan start and pan end for OnMapPanningEnded to
        /// treat the gesture as a quick swipe and clear mapHasUserInteraction.
        /// </summary>
        private const int MAP_SWIPE_DURATION_MS = 500;
        /// <summary>
        /// Hold time in milliseconds on the start-navigation button. When longPressTimer ticks
        /// after this, simulated guidance starts instead of real guidance.
        /// </summary>
        private const int LONGPRESS_TIMEOUT = 3000;
        private const int ADJUST_ZOOM_DELAY = 100;
        /// <summary>
        /// Added to the selected icon's ZIndex by SetupSelection and subtracted again when the
        /// selection moves, so the selected icon is drawn above the others and wins in OnMapTap,
        /// which picks the highest ZIndex under the finger.
        /// </summary>
        private const int ACTIVE_ICON_ZINDEX_EXTRA = 1000;
        /// <summary>
        /// Length in milliseconds of the window after a route is shown or an icon is tapped during
        /// which OnSpeedLevelChanged ignores speed events, so guidance does not start on its own
        /// right away.
        /// </summary>
        private const int GUIDANCE_SPEED_TRIGGER_THRESHOLD = 2000;

        #endregion

        #region Events

        public event EventHandler RoutePanelMaximized;
        public event EventHandler RoutePanelMinimized;
        public event EventHandler<RoutePlannerPlanningEventArgs> PlanningStateChanged;

        #endregion

        #region Private Attributes

        /// <summary>
        /// Changed only by GoToState and by LoadStateFrom, which restores it without raising
        /// PlanningStateChanged.
        /// </summary>
        private RoutePlannerPlanningState currentState;
        private readonly IRichMapPresenter mapPresenter;
        private readonly RouteOptionsPreviewPresenter routeOptionsPreviewPresenter;
        private IRoutePlannerPanel panel;
        private IMapRoute mapRoute;
        private Destination[] destinations;
        /// <summary>
        /// One icon per bound destination. DisplayDestinationIcons fills it, and RemoveResultsIcons
        /// takes every icon off the map and empties it. Lookups here use Destination equality.
        /// </summary>
        private readonly Dictionary<Destination, IMapIcon> mapIcons;
        /// <summary>
        /// Currently highlighted destination and its icon. The default pair, with a null key, means
        /// nothing is highlighted.
        /// </summary>
        private KeyValuePair<Destination, IMapIcon> selectedPOI;
        /// <summary>
        /// Kept so OnNavigatedFromPage can close a location dialog that is still open when the page
        /// is left.
        /// </summary>
        private IDialog locationDisabledDialog;
        /// <summary>
        /// Set by StartGuidanceGuardTimer and cleared when guidanceStartGuardTimer ticks, so speed
        /// events are ignored only inside the guard window.
        /// </summary>
        private bool ignoreSpeedChanges;

        private readonly ISpeedLevelService speedLevel;
        private readonly IAppSettingsService appSettings;
        private readonly IPositioningService positioning;
        private readonly IVoiceService voice;
        private readonly IGuidanceService guidance;
        private readonly IFavoritesService favorites;
        private readonly IRouteSettingsService routeSettings;
        private readonly IAnalyticsService analytics;
        private readonly IApplicationModel applicationModel;
        private readonly ITrafficService trafficService;
        private readonly ITrafficSettingsService trafficSettings;

        private IRoutingService routing;
        /// <summary>
        /// Created on first access. OnNavigatedFromPage sets it to null, so the next use after
        /// returning to the page gets a fresh service from ApplicationContext.
        /// </summary>
        private IRoutingService Routing
        {
            get
            {
                if (routing == null)
                {
                    routing = ApplicationContext.Services.CreateRouting();
                }
                return routing;
            }
            set
            {
                routing = value;
            }
        }

        private bool isBound;
        /// <summary>
        /// True while the connection has been switched online by ForceOnline against the user's
        /// offline setting. Result paths in OnRouteCalculated and GoBack call RevertForceOnline to
        /// put the setting back.
        /// </summary>
        private bool forcedOnline;
        /// <summary>
        /// Set once the user confirms the stop-navigation dialog, so the re-entrant PushGuidance
        /// call skips that dialog.
        /// </summary>
        private bool stopCurrentNavigation;
        /// <summary>
        /// Same role as stopCurrentNavigation, for the route-assistance dialog.
        /// </summary>
        private bool stopCurrentMyRouteAssistance;
        /// <summary>
        /// Set when LoadDestination is called in route preview mode. With the panel not maximized,
        /// it makes CanGoBack report false so back leaves the page instead of returning to the
        /// browser.
        /// </summary>
        private bool forcedRoutePreviewMode;
        private bool fullRouteSettings;
        /// <summary>
        /// True once the user zooms, pans or taps on the maximized map. While set,
        /// AdjustZoomDeferred does nothing, so orientation changes do not undo the user's view.
        /// Minimize and a quick swipe clear it.
        /// </summary>
        private bool mapHasUserInteraction;
        /// <summary>
        /// Pan start time in milliseconds, that is DateTime ticks divided by 10000, compared in
        /// OnMapPanningEnded.
        /// </summary>
        private double swipeStartTime;
        /// <summary>
        /// Heading captured once in the constructor and passed to every MoveTo, so recentring on a
        /// result keeps that rotation.
        /// </summary>
        private double mapHeading;

        private IRoute currentRoute;
        private IMapIcon endWaypointIcon;
        /// <summary>
        /// Box around start and end, used by AdjustZoom while the route is still being calculated.
        /// </summary>
        private IGeoRect waypointsBoundingBox;
        /// <summary>
        /// Route box widened to include start and end, used by AdjustZoom in the two preview
        /// states.
        /// </summary>
        private IGeoRect routeBoundingBox;
        private GeoCoordinate startPosition;
        private GeoCoordinate endPosition;

        /// <summary>
        /// Set one deferred pass after the parent page loads. OnMapTap ignores taps until then.
        /// </summary>
        private bool isShown;

        private DispatcherTimer guidanceStartGuardTimer;
        private DispatcherTimer longPressTimer;

        #endregion

        #region Properties

        /// <summary>
        /// Set on any favorite add or remove from the destinations browser and never reset here. It
        /// lets a caller learn that favorites changed while the panel was open.
        /// </summary>
        public bool FavoritesChanged { get; private set; }
        /// <summary>
        /// When set, GoToNavigationPage hands the current map route to this callback instead of
        /// navigating to the default guidance page.
        /// </summary>
        public Action<IMapRoute> CustomNavigationPageLaunch { get; set; }

        /// <summary>
        /// Changes three things: which MoveTo overload centres the result, whether confirming a
        /// destination first asks to stop active guidance or route assistance, and whether zoom is
        /// adjusted when the page loads.
        /// </summary>
        public bool IsPickFromMapOnly { get; set; }

        /// <summary>
        /// Invoked at the start of StartRouteCalculation, before the route preview is set up.
        /// </summary>
        public Action PreRouteCalculation { get; set; }

        public RoutePlannerPlanningState CurrentPlanningState
        {
            get
            {
                return currentState;
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Takes every service from ApplicationContext, wires the panel and page events, and
        /// creates both timers stopped. Terminate undoes these subscriptions.
        /// </summary>
        public RoutePlannerPanelPresenter(IRoutePlannerPanel panel, IRichMapPresenter mapPresenter)
        {
            this.panel = panel;
            this.mapPresenter = mapPresenter;
            mapIcons = new Dictionary<Destination, IMapIcon>();
            // The options preview presenter wraps the panel's own preview control and is saved,
            // restored and refreshed along with this presenter.
            routeOptionsPreviewPresenter = new RouteOptionsPreviewPresenter(panel.RouteOptionsPreview);

            // Read once here. It chooses the route settings page and decides whether the options
            // preview is shown and given room in the viewport margin.
            fullRouteSettings = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.FullRouteSettings);

            positioning = ApplicationContext.Services.Positioning;
            speedLevel = ApplicationContext.Services.SpeedLevelObserver;
            guidance = ApplicationContext.Services.Guidance;
            voice = ApplicationContext.Services.Voice;
            appSettings = ApplicationContext.Services.AppSettings;
            favorites = ApplicationContext.Services.FavoritesService;
            routeSettings = ApplicationContext.Services.RouteSettings;
            analytics = ApplicationContext.Services.Analytics;
            applicationModel = ApplicationModel.Instance;
            trafficService = ApplicationContext.Services.Traffic;
            trafficSettings = ApplicationContext.Services.TrafficSettings;

            // The long-press timer is started only by OnStartNavigationButtonManipulationStarted
            // and stopped on release, on tick, or when guidance is pushed.
            var time = TimeSpan.FromMilliseconds(LONGPRESS_TIMEOUT);
            longPressTimer = new DispatcherTimer() { Interval = time };
            longPressTimer.Tick += OnLongPressTimerTicked;

            //Subscribe to panel events
            panel.DestinationsBrowser.DestinationAddedToFavorites += OnDestinationsBrowserAddedToFavorites;
            panel.DestinationsBrowser.DestinationRemovedFromFavorites += OnDestinationsBrowserRemovedFromFavorites;
            panel.DestinationBrowserSelectionChanged += OnDestinationBrowserSelectionChanged;

            panel.RouteOptionsLiteTap += OnRouteOptionsTap;
            panel.DirectionsButtonClick += OnDirectionsButtonClicked;
            panel.SelectDestinationButtonClick += OnSelectDestinationButtonClicked;

            panel.RouteOptionsPreview.Tap += OnRouteOptionsTap;
            
            mapPresenter.HelicopterViewButtonVisibile = false;

            guidanceStartGuardTimer = new DispatcherTimer();
            guidanceStartGuardTimer.Tick += StartGuidanceGuardTimerTicked;
            guidanceStartGuardTimer.Interval = TimeSpan.FromMilliseconds(GUIDANCE_SPEED_TRIGGER_THRESHOLD);

            // Uses the same rule as GoToState: the options preview is shown only in a preview
            // state and only with full route settings on.
            var showRouteOptionsPreview = (currentState == RoutePlannerPlanningState.RoutePreview
                                           || currentState == RoutePlannerPlanningState.RoutePreviewNoLicense)
                                          && fullRouteSettings;
            panel.SetRouteOptionsPreviewVisible(showRouteOptionsPreview);

            panel.RouteDetails.TrafficEnabled = trafficSettings.TrafficEnabled;
            // While the panel is minimized, traffic flow is hidden if the settings hide traffic
            // outside the route. Maximize shows it whenever traffic is on, and Minimize brings
            // this rule back.
            mapPresenter.TrafficFlowEnabled = trafficSettings.TrafficEnabled && !trafficSettings.HideTrafficOutsideRoute;

            panel.ParentPage.OrientationChanged += OnOrientationChanged;

            panel.ParentPage.Loaded += OnParentPageLoaded;

            // A snapshot of the heading, reused by MoveToCurrentResult.
            mapHeading = mapPresenter.Heading;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Saves the planning state and both flags, then lets the panel and options presenter add
        /// their own entries. It also copies the selected index to the application model so other
        /// pages see the same selection.
        /// </summary>
        public void SaveStateTo(IDictionary<string, object> state)
        {
            state[PLANNING_STATE_KEY] = currentState;
            state[FORCE_ROUTE_PREVIEW_MODE_KEY] = forcedRoutePreviewMode;
            state[IS_PICK_FROM_MAP_ONLY_KEY] = IsPickFromMapOnly;
            panel.SaveStateTo(state);
            routeOptionsPreviewPresenter.SaveStateTo(state);
            ApplicationModel.Instance.SelectedDestinationIndex = panel.SelectedDestinationIndex;
        }

        /// <summary>
        /// Missing keys leave the current values unchanged. After the panel restores itself, the
        /// browser state redraws icons and recentres. Any other restored state starts a full route
        /// calculation through SetupRoutePreview instead of restoring a drawn route.
        /// </summary>
        public void LoadStateFrom(IDictionary<string, object> state, Animation destinationBrowserAnimation = Animation.None)
        {
            if (state.ContainsKey(PLANNING_STATE_KEY))
            {
                currentState = (RoutePlannerPlanningState)state[PLANNING_STATE_KEY];
            }
            if (state.ContainsKey(FORCE_ROUTE_PREVIEW_MODE_KEY))
            {
                forcedRoutePreviewMode = (bool)state[FORCE_ROUTE_PREVIEW_MODE_KEY];
            }
            if (state.ContainsKey(IS_PICK_FROM_MAP_ONLY_KEY))
            {
                IsPickFromMapOnly = (bool)state[IS_PICK_FROM_MAP_ONLY_KEY];
            }
            panel.LoadStateFrom(state);
            routeOptionsPreviewPresenter.LoadStateFrom(state);
            if (currentState == RoutePlannerPlanningState.DestinationBrowser)
            {
                ResetMap();
                MoveToCurrentResult(destinationBrowserAnimation);
            } else
            {
                SetupRoutePreview();
            }
        }

        /// <summary>
        /// Binds the new destinations and rebuilds the map handlers and icons. In browse mode it
        /// recentres and drops any preview or calculation in progress. In route preview mode it
        /// starts a route to the selected destination straight away.
        /// </summary>
        public void LoadDestination(Destination[] destinations, int selectedDestinationIndex, bool routePreviewMode)
        {
            isBound = true;
            this.destinations = destinations;
            panel.DestinationsBrowser.Bind(destinations, selectedDestinationIndex);
            // Removing before adding keeps exactly one handler per map event across repeated
            // LoadDestination calls.
            ResubscribeToMapEvents();
            // Old result icons are removed from the map and the dictionary is cleared.
            RemoveResultsIcons();
            
            if (!routePreviewMode)
            {
                // ResetMap redraws icons for the newly bound destinations before recentring on the
                // selected one.
                ResetMap();
                MoveToCurrentResult(Animation.Linear);

                //if destination has been changed and we're in route calculation or best route display screen
                if (currentState == RoutePlannerPlanningState.RoutePreview)
                {
                    // Stopping the speed observer here keeps a speed change from starting guidance
                    // toward the previous destination.
                    speedLevel.Stop();
                    speedLevel.SpeedLevelChanged -= OnSpeedLevelChanged;
                    GoToState(RoutePlannerPlanningState.DestinationBrowser);
                } else if (currentState == RoutePlannerPlanningState.RouteCalculation)
                {
                    // An ongoing calculation is cancelled so its result is not used for the old
                    // destination.
                    Routing.CancelCalculation();
                    GoToState(RoutePlannerPlanningState.DestinationBrowser);
                }
            }
                //If we're handling an url: start a full destination preview, 
                //otherwise the map would be blank
            else
            {
                // Queued through Deferred.Execute with zero delay rather than run inline, after
                // the flag that blocks CanGoBack is set.
                forcedRoutePreviewMode = routePreviewMode;
                Deferred.Execute(SetupRoutePreview, 0);
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads isBound &amp;&amp; (IsMaximized ||
        /// (!forcedRoutePreviewMode &amp;&amp; state != DestinationBrowser)). Example: bound,
        /// minimized, not forced, in RoutePreview gives true and GoBack returns to the browser; the
        /// same in DestinationBrowser gives false.
        /// </summary>
        public bool CanGoBack()
        {
            return isBound && (panel.IsMaximized || !forcedRoutePreviewMode &&
                   currentState != RoutePlannerPlanningState.DestinationBrowser);
        }

        /// <summary>
        /// Back first minimizes a maximized panel. Otherwise it redraws the destination icons and
        /// leaves preview or calculation for the browser, stopping speed-triggered guidance or
        /// cancelling the calculation first.
        /// </summary>
        public void GoBack()
        {
            if (panel.IsMaximized)
            {
                analytics.LogEvent("MapMinimized", 0, "Source", "HardwareBackButtonPressed");
                Minimize();
            }
            else
            {
                ResetMap();
                MoveToCurrentResult(Animation.Linear);

                //If we've confirm a destination and we're calculating or displaying results,
                //go back to the destination browser, we cannot navigate to calculations or results pages,
                // since these are hybrid pages and we could back to inner sections
                if (currentState == RoutePlannerPlanningState.RoutePreview ||
                    currentState == RoutePlannerPlanningState.RoutePreviewNoLicense)
                {
                    // Unsubscribing before Stop means no speed event delivered during shutdown can
                    // push guidance.
                    speedLevel.SpeedLevelChanged -= OnSpeedLevelChanged;
                    speedLevel.Stop();
                    GoToState(RoutePlannerPlanningState.DestinationBrowser);
                }
                else if (currentState == RoutePlannerPlanningState.RouteCalculation)
                {
                    Routing.CancelCalculation();
                    // A route attempt that forced the connection online gives the user's offline
                    // setting back when it is abandoned.
                    if (forcedOnline) RevertForceOnline();
                    GoToState(RoutePlannerPlanningState.DestinationBrowser);
                }
            }
        }

        /// <summary>
        /// Removes every handler this presenter attaches, including both select-button handlers,
        /// because SetupCommuteEditMode may have swapped one for the other. It also stops the speed
        /// observer.
        /// </summary>
        public void Terminate()
        {
            mapPresenter.Tap -= OnMapTap;
            mapPresenter.PanningStarted -= OnMapPanningStarted;
            mapPresenter.PanningEnded -= OnMapPanningEnded;
            mapPresenter.PinchStarted -= OnMapPinchStarted;
            mapPresenter.UserZoomLevelChanged -= OnMapUserZoomLevelChanged;
            guidanceStartGuardTimer.Tick -= StartGuidanceGuardTimerTicked;
            panel.ParentPage.OrientationChanged-= OnOrientationChanged;

            panel.ParentPage.Loaded -= OnParentPageLoaded;

            panel.DestinationsBrowser.DestinationAddedToFavorites -= OnDestinationsBrowserAddedToFavorites;
            panel.DestinationsBrowser.DestinationRemovedFromFavorites -= OnDestinationsBrowserRemovedFromFavorites;
            panel.DestinationBrowserSelectionChanged -= OnDestinationBrowserSelectionChanged;
            panel.SelectDestinationButtonClick -= OnCommuteEditSelectLocationButtonClicked;
            panel.SelectDestinationButtonClick -= OnSelectDestinationButtonClicked;

            panel.RouteOptionsLiteTap -= OnRouteOptionsTap;
            panel.RouteOptionsPreview.Tap -= OnRouteOptionsTap;
            panel.DirectionsButtonClick -= OnDirectionsButtonClicked;

            panel.StartNavigationButton.ManipulationStarted -= OnStartNavigationButtonManipulationStarted;
            panel.StartNavigationButton.ManipulationCompleted -= OnStartNavigationButtonManipulationComplete;
            panel.StartNavigationButton.Tap -= OnStartNavigationButtonTapped;

            speedLevel.Stop();
            speedLevel.SpeedLevelChanged -= OnSpeedLevelChanged;
        }

        /// <summary>
        /// Runs on each arrival at the page. It refreshes settings and the start button handlers.
        /// On a new page instance it applies commute edit mode. On back or refresh it either
        /// recalculates for changed settings or restores the preview. On a fresh visit with limited
        /// info it shows the application model's route in the no-license state.
        /// </summary>
        public void OnNavigatedToPage(NavigationEventArgs args, bool comingFromTombstoning, bool showLimitedRouteInfo, bool isNewPageInstance)
        {
            routeOptionsPreviewPresenter.UpdateSettings();

            // Unsubscribe then subscribe, so arriving again does not attach the start button
            // handlers twice.
            UnSubscribeFromStartNavigationButtonEvents();
            SubscribeToStartNavigationButtonEvents();

            UpdateRouteOptimizationLabel();

            if (isNewPageInstance)
            {
                SetupCommuteEditMode();
                panel.AdjustViewport();
            }

            //If we are going back to search or edit destination page
            if (args.NavigationMode == NavigationMode.Back || args.NavigationMode == NavigationMode.Refresh)
            {
                //If we're revisiting route page from other drive pages and route settings are newer
                //then recalculate whole route and show it.
                if (routeSettings.HasChanges)
                {
                    // Settings changed on another page make the old route stale, so it is rebuilt
                    // from scratch.
                    RecalculateRoute();
                }
                    //if we're returning to drive pages and route calculation was done previously, restore its status
                else if (mapRoute != null)
                {
                    if (currentState == RoutePlannerPlanningState.RoutePreview)
                    {
                        // Speed-triggered guidance was stopped on leaving the page, so it is
                        // turned back on for the restored preview.
                        speedLevel.SpeedLevelChanged += OnSpeedLevelChanged;
                        speedLevel.Start();
                        // Unsubscribe before subscribe keeps a single handler set.
                        UnSubscribeFromStartNavigationButtonEvents();
                        SubscribeToStartNavigationButtonEvents();
                    }
                    else if (currentState == RoutePlannerPlanningState.RoutePreviewNoLicense)
                    {
                        // A license bought while away from the page turns the limited preview into
                        // a full one.
                        if (LicenseHelper.IsGlobalLicense(ApplicationContext.Services.LicenseService))
                        {
                            GoToState(RoutePlannerPlanningState.RoutePreview);
                        }
                    }
                }
            }
            else if (showLimitedRouteInfo)
            {
                // The back stack is cleared before the limited preview is shown.
                NavigationHelper.RemoveAllBackEntries();
                // Waypoint icons are drawn because no result icons exist for a route that arrives
                // this way.
                HandleReceivedRoute(ApplicationModel.Instance.CurrentRoute, RoutePlannerPlanningState.RoutePreviewNoLicense, true);
            }

        }

        /// <summary>
        /// Stops speed-triggered guidance, cancels any calculation and drops the routing service so
        /// the next visit creates a new one. A location dialog is closed only if it is still open.
        /// </summary>
        public void OnNavigatedFromPage()
        {
            speedLevel.Stop();
            speedLevel.SpeedLevelChanged -= OnSpeedLevelChanged;
            Routing.CancelCalculation();
            Routing = null;

            if (locationDisabledDialog != null)
            {
                if (locationDisabledDialog.IsOpen())
                {
                    locationDisabledDialog.Close(CloseReason.Programmatic);
                }
            }
            UnSubscribeFromStartNavigationButtonEvents();
        }

        /// <summary>
        /// Removes all icons from the map
        /// </summary>
        /// <param name="removeRoute"></param>
        public void CleanMap(bool removeRoute = true)
        {
            // The route is removed by default. Passing false keeps the drawn route and clears only
            // the icons.
            if (removeRoute)
            {
                RemoveRoute();
            }
            RemoveResultsIcons();
            HideWaypointsIcons();
        }

        /// <summary>
        /// Each pane gets a visibility flag computed from the new state. Both preview states show
        /// the route view, the license error shows only without a license, and the options preview
        /// also needs full route settings. The event fires after currentState is updated, so
        /// handlers read the new state.
        /// </summary>
        public void GoToState(RoutePlannerPlanningState newState)
        {
            var showRouteView = newState == RoutePlannerPlanningState.RoutePreview ||
                                newState == RoutePlannerPlanningState.RoutePreviewNoLicense;
            
            panel.SetRouteCalculationUIVisible(newState == RoutePlannerPlanningState.RouteCalculation);
            panel.SetReverseGeoCodingUIVisible(newState == RoutePlannerPlanningState.ReverseGeoCodingPosition);
            panel.SetRoutePreviewUIVisible(showRouteView);
            panel.SetLicenseState(newState != RoutePlannerPlanningState.RoutePreviewNoLicense);
            panel.SetLicenseErrorPanelVisible(newState == RoutePlannerPlanningState.RoutePreviewNoLicense);
            panel.SetBrowseUIVisible(newState == RoutePlannerPlanningState.DestinationBrowser);
            panel.SetRouteOptionsPreviewVisible(showRouteView && fullRouteSettings);
            currentState = newState;

            if (PlanningStateChanged != null)
            {
                PlanningStateChanged(this, new RoutePlannerPlanningEventArgs { PlanningState = currentState });
            }
        }

        /// <summary>
        /// The margin from GetRoutingStateViewportMargin depends on IsMaximized, so zoom is
        /// refitted after the size change. Traffic events become tappable and traffic flow follows
        /// the traffic setting alone.
        /// </summary>
        public void Maximize()
        {
            panel.SetMaximizedState(true, true, 0);
            AdjustZoom(Animation.Linear);

            mapPresenter.TrafficEventsTapEnabled = true;
            mapPresenter.TrafficFlowEnabled = trafficSettings.TrafficEnabled;
            if (RoutePanelMaximized != null)
                RoutePanelMaximized(this, new EventArgs());
        }

        /// <summary>
        /// Clears the user-interaction flag and cancels any running map animation before refitting,
        /// so automatic zoom works again and the refit is not overridden. Traffic flow goes back to
        /// the minimized rule set in the constructor.
        /// </summary>
        public void Minimize()
        {            
            panel.SetMaximizedState(false, true, 0);
            mapHasUserInteraction = false;
            mapPresenter.CancelAnimation();
            AdjustZoom(Animation.Linear);

            mapPresenter.TrafficEventsTapEnabled = false;
            mapPresenter.TrafficFlowEnabled = trafficSettings.TrafficEnabled && !trafficSettings.HideTrafficOutsideRoute;
            if (RoutePanelMinimized != null)
                RoutePanelMinimized(this, new EventArgs());
        }

        #endregion

        #region Events Handling


        #region Routing Panel Handlers

        /// <summary>
        /// Re-highlights icons before recentring so the newly selected icon is already on top.
        /// </summary>
        private void OnDestinationBrowserSelectionChanged(object sender, EventArgs e)
        {
            SetupSelection();
            MoveToCurrentResult(Animation.Linear);
        }

        /// <summary>
        /// Attached in place of OnSelectDestinationButtonClicked when commute edit mode is on, so
        /// the button picks a commute location instead of calculating a route.
        /// </summary>
        private void OnCommuteEditSelectLocationButtonClicked(object sender, EventArgs e)
        {
            SelectCommuteLocationAction.SelectLocationAndNavigateNext(panel.SelectedDestination);
        }

        /// <summary>
        /// Only in pick-from-map mode does an active guidance or route-assistance session have to
        /// be stopped by the user first. The calculation runs from the dialog's confirm callback.
        /// </summary>
        private void OnSelectDestinationButtonClicked(object sender, EventArgs e)
        {
            if (guidance.IsNavigating && IsPickFromMapOnly)
            {
                RoutingErrorDialogPresenter.ShowStopCurrentNavigationDialog(() =>
                {
                    StartRouteCalculation();
                }, panel.ParentPage);
            }
            else if (ApplicationModel.Instance.CurrentDriveMode ==
                     ApplicationModel.DriveMode.MyRouteAssistance && IsPickFromMapOnly)
            {
                RoutingErrorDialogPresenter.ShowStopCurrentMyRouteAssistanceDialog(() =>
                    {
                        StartRouteCalculation();
                    }, panel.ParentPage);
            }
            else
            {
                StartRouteCalculation();
            }
        }

        #endregion

        #region Map Handlers

        /// <summary>
        /// PanningEnded is not handled here. OnMapPanningStarted attaches it for each swipe it
        /// times.
        /// </summary>
        private void ResubscribeToMapEvents()
        {
            mapPresenter.Tap -= OnMapTap;
            mapPresenter.PanningStarted -= OnMapPanningStarted;
            mapPresenter.PinchStarted -= OnMapPinchStarted;
            mapPresenter.UserZoomLevelChanged -= OnMapUserZoomLevelChanged;

            mapPresenter.Tap += OnMapTap;
            mapPresenter.PanningStarted += OnMapPanningStarted;
            mapPresenter.PinchStarted += OnMapPinchStarted;
            mapPresenter.UserZoomLevelChanged += OnMapUserZoomLevelChanged;
        }

        #endregion

        /// <summary>
        /// Starts the preview, then logs a DestinationSet event only when the page was reached from
        /// a search, that is when the query string has search.requestId. The rank is the selected
        /// index as text, for example "2".
        /// </summary>
        private void StartRouteCalculation()
        {
            if (PreRouteCalculation != null)
            {
                PreRouteCalculation();
            }
            
            SetupRoutePreview();

            var queryString = panel.ParentPage.NavigationContext.QueryString;
            var originalSearchRequestId = queryString.ContainsKey("search.requestId")
                ? queryString["search.requestId"] : null;
            var destinationRank = panel.SelectedDestinationIndex.ToString();
            var destinationPlaceId = panel.SelectedDestination != null ? panel.SelectedDestination.PlaceId : null;
            if(originalSearchRequestId != null)
            {
                Dictionary<string , string> searchEvent = new Dictionary<string , string>();
                if (originalSearchRequestId != null)
                {
                    searchEvent["X-NoSE-Client-RequestID"] = originalSearchRequestId;
                }
                if (destinationRank != null)
                {
                    searchEvent["Rank"] = destinationRank;
                }
                if (destinationPlaceId != null)
                {
                   searchEvent["PlaceId"] = destinationPlaceId;
                }
                searchEvent["Context"] = "Search";
                analytics.LogEvent("DestinationSet", 1, searchEvent);
            }
        }

        /// <summary>
        /// Shared by the lite options tap and the preview control tap, which have different handler
        /// signatures.
        /// </summary>
        private void OnRouteOptionsTap()
        {
            analytics.LogEvent("RouteSettings", 0);
            ShowRouteSettings();
        }

        private void OnRouteOptionsTap(object sender, EventArgs e)
        {
            OnRouteOptionsTap();
        }

        /// <summary>
        /// Writes trafficReady into the page's own query string dictionary and passes it on. A
        /// non-blank TrafficDelay such as "5" gives "1". The empty string set by RecalculateRoute
        /// gives "0" until new traffic arrives.
        /// </summary>
        private void OnDirectionsButtonClicked(object sender, RoutedEventArgs e)
        {
            ApplicationModel.Instance.SelectedDestinationIndex = panel.DestinationsBrowser.SelectedIndex;
            analytics.LogEvent("DirectionsListClicked", 0);
            var queryString = panel.ParentPage.NavigationContext.QueryString;
            var trafficReady = !string.IsNullOrWhiteSpace(panel.RouteDetails.TrafficDelay);
            queryString["trafficReady"] = (trafficReady ? 1 : 0).ToString();
            NavigationHelper.Navigate("/Pages/DirectionsPage.xaml", queryString);
        }

        /// <summary>
        /// The panel layout changes with orientation, so zoom is refitted after the deferred delay
        /// unless the user has moved the map.
        /// </summary>
        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            panel.Orientation = e.Orientation;
            AdjustZoomDeferred();
        }

        private void OnParentPageLoaded(object sender, RoutedEventArgs e)
        {
            // isShown is set only after a deferred pass rather than during Loaded, so OnMapTap
            // ignores taps that arrive before then.
            Deferred.Execute(() =>
            {
                isShown = true;
            }, 0);

            if (!IsPickFromMapOnly)
            {
                AdjustZoomDeferred();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// With full route settings on, the settings page is opened with its save-as-defaults
        /// option. Otherwise the simpler optimization page is used.
        /// </summary>
        private void ShowRouteSettings()
        {
            var routeSettingsPageUrl =
                fullRouteSettings 
                    ? "/Pages/RouteSettingsPage.xaml?ShowSaveAsDefaults=true" 
                    : "/Pages/RouteOptimizationPage.xaml";

            NavigationHelper.Navigate(routeSettingsPageUrl);
        }

        /// <summary>
        /// Starts guidance, simulated when simulate is true. An active guidance or route-assistance
        /// session first needs confirmation, and the callback calls this method again with the stop
        /// flag set. It then stops every trigger that could start guidance again and offers a voice
        /// download once. FirstButton goes to the download page with pushGuidance=1. BackKey
        /// restores the triggers and stays in preview. Any other close starts guidance without
        /// voice.
        /// </summary>
        private void PushGuidance(bool simulate = false)
        {
            if (guidance.IsNavigating && !stopCurrentNavigation)
            {
                RoutingErrorDialogPresenter.ShowStopCurrentNavigationDialog(() =>
                {
                    Drive.Utils.AnalyticsHelper.LogNavigationDoneSearchEvent("NavigationCancelled", 1);
                    stopCurrentNavigation = true;
                    ApplicationModel.Instance.RestartGuidance = true;
                    PushGuidance(simulate);
                }, panel.ParentPage);
                return;
            }

            if (ApplicationModel.Instance.CurrentDriveMode ==
                ApplicationModel.DriveMode.MyRouteAssistance && !stopCurrentMyRouteAssistance)
            {
                RoutingErrorDialogPresenter.ShowStopCurrentMyRouteAssistanceDialog(() =>
                {
                    stopCurrentMyRouteAssistance = true;
                    PushGuidance(simulate);
                }, panel.ParentPage);
                return;
            }

            // Speed events, the long-press timer and the start button are all detached, so only
            // one guidance start can happen.
            speedLevel.Stop();
            speedLevel.SpeedLevelChanged -= OnSpeedLevelChanged;
            longPressTimer.Stop();
            UnSubscribeFromStartNavigationButtonEvents();

            ApplicationModel.Instance.SimulateGuidance = simulate;
            ApplicationModel.Instance.SelectedDestinationIndex = panel.DestinationsBrowser.SelectedIndex;

            var downloadVoiceDialogShown = ApplicationModel.Instance.DownloadVoiceDialogShown;
            // Requires both that no voices are installed and that the voice service is not empty.
            bool noVoicesInstalled = !voice.HasInstalledVoices && !voice.IsEmpty;

            if (!downloadVoiceDialogShown && noVoicesInstalled)
            {
                RoutingErrorDialogPresenter.ShowNoVoiceDialog(closeReason =>
                {
                    switch (closeReason)
                    {
                        case CloseReason.FirstButton:
                        {
                            var queryString = panel.ParentPage.NavigationContext.QueryString;
                            queryString["pushGuidance"] = "1";

                            NavigationHelper.Navigate("/Pages/VoiceDownloadPage.xaml", queryString);
                            LogNavigationStartedNACEvent();
                            break;
                        }
                        case CloseReason.BackKey:
                            speedLevel.SpeedLevelChanged += OnSpeedLevelChanged;
                            speedLevel.Start();
                            SubscribeToStartNavigationButtonEvents();
                            break; 
                        default:
                            ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Guidance;
                            GoToNavigationPage();
                            LogNavigationStartedNACEvent();
                            break;
                    }
                }, panel.ParentPage);
        
                // Set right after showing, so the no-voice dialog is offered only once while this
                // application model flag stays set.
                ApplicationModel.Instance.DownloadVoiceDialogShown = true;
            }
            else
            {
                ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Guidance;
                GoToNavigationPage();
                LogNavigationStartedNACEvent();
            }
        }

        /// <summary>
        /// In commute edit mode the select button is rewired to pick a commute location, and the
        /// panel switches to its matching UI.
        /// </summary>
        private void SetupCommuteEditMode()
        {
            if (applicationModel.CommuteEditInfo.IsCommuteEditMode)
            {
                panel.SelectDestinationButtonClick -= OnSelectDestinationButtonClicked;
                panel.SelectDestinationButtonClick += OnCommuteEditSelectLocationButtonClicked;
                panel.SetCommuteEditDestinationSelectionUI();
            }
        }

        /// <summary>
        /// Always stores the rank and the search request id (which may be null) on the application
        /// model. The NavigationStarted analytics event is logged only when a search request id is
        /// present.
        /// </summary>
        private void LogNavigationStartedNACEvent()
        {
            var queryString = panel.ParentPage.NavigationContext.QueryString;
            var originalSearchRequestId = queryString.ContainsKey("search.requestId")
                ? queryString["search.requestId"] : null;
            var destinationRank = panel.SelectedDestinationIndex.ToString();
            // Reads PlaceId from the selected destination without a null check, so a destination
            // must be selected here.
            var destinationPlaceId = panel.SelectedDestination.PlaceId;

            ApplicationModel.Instance.CurrentDestinationRank = destinationRank;
            ApplicationModel.Instance.CurrentRequestId = originalSearchRequestId;
            
            if(originalSearchRequestId != null)
            {
                var metadata = new Dictionary<string, string>();

                if (originalSearchRequestId != null)
                {
                    metadata["X-NoSE-Client-RequestID"] = originalSearchRequestId;
                }
                if (destinationRank != null)
                {
                    metadata["Rank"] = destinationRank;
                }
                if (destinationPlaceId != null)
                {
                    metadata["PlaceId"] = destinationPlaceId;
                }
            
                analytics.LogEvent("NavigationStarted", 1, metadata);
            }
        }

        /// <summary>
        /// With no custom launcher, the default guidance page is told whether the query string
        /// names a valid target destination.
        /// </summary>
        private void GoToNavigationPage()
        {
            if (CustomNavigationPageLaunch != null)
            {
                CustomNavigationPageLaunch(mapRoute);
            }
            else
            {
                var queryString = panel.ParentPage.NavigationContext.QueryString;
                var destinationExists = InternalUriHelper.HasValidTargetDestination(queryString);
                NavigationHelper.GotoNavigationPage(destinationExists);
            }
        }



        /// <summary>
        /// Cleans map and shows destination icons.
        /// </summary>
        private void ResetMap()
        {
            CleanMap();
            DisplayDestinationIcons();
        }

        /// <summary>
        /// Moves map center to current result, animating if Animation is not None.
        /// </summary>
        /// <param name="animation"></param>
        private void MoveToCurrentResult(Animation animation)
        {
            Action moveToCurrentResultAction =
                () =>
                {
                    var currentDestination = panel.SelectedDestination;

                    if (currentDestination.Position != null)
                    {
                        if (IsPickFromMapOnly)
                        {
                            mapPresenter.MoveTo(currentDestination.Position, currentDestination.ZoomLevel, mapHeading, 0, animation);
                        }
                        else
                        {
                            mapPresenter.MoveTo(currentDestination.Position, currentDestination.ZoomLevel, mapHeading, animation);
                        }
                    }
                };
            
            Point mapCenter = new Point(0.5, 0.7);
            bool hasAnimation = mapPresenter.SetRelativeTransformedCenter(mapCenter, moveToCurrentResultAction);

            if (!hasAnimation)
            {
                moveToCurrentResultAction.Invoke();
            }
        }
        
        /// <summary>
        /// Schedules a deferred zoom adjustment to the map center on current Route Planner Panel State; uses 300ms delay 
        /// after e.g. an orientation change.
        /// </summary>
        private void AdjustZoomDeferred()
        {
            if (!mapHasUserInteraction)
            {
                Action action = () => AdjustZoom();
                int UI_Change_Delay_Ms = 300;
                Deferred.Execute(action, UI_Change_Delay_Ms);
            }
        }

        /// <summary>
        /// Adjust zoom according to current routing state. If a route has been calculated, it zooms to it's 
        /// boundingbox. If route is being calculated, it adjust zoom considering waypoints bounding box and
        /// if we're at destination selection, it zooms to current PlacemarkIcon.
        /// </summary>
        /// <param name="animation"></param>
        public void AdjustZoom(Animation animation = Animation.Linear)
        {
            var margin = GetRoutingStateViewportMargin();
            var isRouteState = currentState == RoutePlannerPlanningState.RoutePreview ||
                currentState == RoutePlannerPlanningState.RoutePreviewNoLicense;

            if (isRouteState)
            {
                ZoomToBoundingBox(routeBoundingBox, margin, animation);
            }
            else if ( currentState == RoutePlannerPlanningState.DestinationBrowser 
                && ! panel.DestinationsBrowser.IsEmpty)
            {
                MoveToCurrentResult(animation);
            }
            else if (currentState == RoutePlannerPlanningState.RouteCalculation)
            {
                ZoomToBoundingBox(waypointsBoundingBox, margin, animation);
            }
        }

        /// <summary>
        /// Gets our map margin regarding current routing state. Takes in ACCOUNT endWaypointIcon's 
        /// hotspot for proper symmetric positioning at the map center. Also takes orientation into
        /// account for options-preview panel if necessary.
        /// </summary>
        /// <returns></returns>
        private Thickness GetRoutingStateViewportMargin()
        {
            var defaultViewportMargin = ScreenResolutionHelper.IsWvga || ScreenResolutionHelper.IsQHD ? AppResources.Get<double>("UI_PositionIcon_Size_WVGA") : AppResources.Get<double>("UI_PositionIcon_Size");
            defaultViewportMargin = defaultViewportMargin/2;
            var leftMargin = defaultViewportMargin;
            var rightMargin = (endWaypointIcon != null && endWaypointIcon.IconSize.Width > defaultViewportMargin)
                ? endWaypointIcon.IconSize.Width : defaultViewportMargin;
            var topMargin = (endWaypointIcon != null && endWaypointIcon.IconSize.Height > defaultViewportMargin)
                ? endWaypointIcon.IconSize.Height : defaultViewportMargin;
            var bottomMargin = defaultViewportMargin;

            var margin = new Thickness
            {
                Left = leftMargin,
                Right = rightMargin,
                Top = topMargin,
                Bottom = bottomMargin
            };

            // Add preview panel ViewportMargin to map.putViewport Y-Position
            if (currentState == RoutePlannerPlanningState.RoutePreview ||
                currentState == RoutePlannerPlanningState.RoutePreviewNoLicense)
            {
                // On a minimized panel with full settings, the options preview height is added at
                // the top in landscape and at the bottom in portrait.
                if (fullRouteSettings && ! panel.IsMaximized)
                {
                    if (panel.IsLandscape)
                    {
                        margin.Top += AppResources.Get<double>("UI_Route_Options_Preview_Height");
                    }
                    else
                    {
                        margin.Bottom += AppResources.Get<double>("UI_Route_Options_Preview_Height");
                    }
                }

				// if we do not have license and panel is not maximized then add space for license error to offset marker upwards
                if (currentState == RoutePlannerPlanningState.RoutePreviewNoLicense && !panel.IsMaximized)
                {
                    // The license error strip is added on the opposite side from the options
                    // preview: bottom in landscape, top in portrait.
                    if (panel.IsLandscape)
                    {
                        margin.Bottom += AppResources.Get<double>("UI_Route_Panel_License_Error_Height");
                    }
                    else
                    {
                        margin.Top += AppResources.Get<double>("UI_Route_Panel_License_Error_Height");
                    }
                }
            }

            return margin;
        }

        /// <summary>
        /// Applies putViewport with current margin. 
        /// </summary>
        /// <param name="boundingBox"></param>
        /// <param name="animation"></param>
        private void ZoomToBoundingBox(IGeoRect boundingBox, Thickness margin, Animation animation)
        {
            Action zoomToRectAction = () =>
            {
                mapPresenter.ZoomToRect(boundingBox, margin, animation);
            };
            bool hasAnimation = mapPresenter.SetAbsoluteTransformedCenter(new Point(0.5, 0.5), zoomToRectAction);
            if (!hasAnimation)
            {
                zoomToRectAction.Invoke();
            }
        }


        /// <summary>
        /// When the guard window ends, speed events may start guidance again. The timer stops
        /// itself so it fires only once per start.
        /// </summary>
        private void StartGuidanceGuardTimerTicked(object sender, EventArgs e)
        {
            guidanceStartGuardTimer.Stop();
            ignoreSpeedChanges = false;
        }

        /// <summary>
        /// Creates an icon for showing the end of the route
        /// </summary>
        /// <param name="end"></param>
        private void ShowWaypointsIcons(GeoCoordinate end)
        {
            endWaypointIcon = mapPresenter.AddIcon(end, DestinationImageHelper.GetDestinationImage());
            endWaypointIcon.AnchorPoint = DestinationImageHelper.GetDestinationAnchorPoint();
        }

        /// <summary>
        /// Removes waypoint icons.
        /// </summary>
        private void HideWaypointsIcons()
        {
            // The reference is cleared in every case, so the margin calculation falls back to the
            // default size.
            if (endWaypointIcon != null)
            {
                mapPresenter.RemoveIcon(endWaypointIcon);
            }
            endWaypointIcon = null;
        }

        /// <summary>
        /// Stopping before starting restarts the full two-second window, even if a window is
        /// already running.
        /// </summary>
        private void StartGuidanceGuardTimer()
        {
            ignoreSpeedChanges = true;
            guidanceStartGuardTimer.Stop();
            guidanceStartGuardTimer.Start();
        }

        /// <summary>
        /// Creates icons from all current Destinations in the browser and puts them on the Rich Map.
        /// </summary>
        private void DisplayDestinationIcons()
        {
            foreach (var dest in destinations)
            {
                if (dest == null) continue;
                var icon = CreateIconFromDestination(dest);
                mapPresenter.AddIcon(icon);
                mapIcons[dest] = icon;
            }
            SetupSelection();
        }

        /// <summary>
        /// Suppose the network usage is offline and we want to force online temporary
        /// for getting a route
        /// </summary>
        private void ForceOnline()
        {
            ApplicationService.NmaaRuntime.Connection.Online = true;
            forcedOnline = true;
        }

        private void RevertForceOnline()
        {
            ApplicationService.NmaaRuntime.Connection.Online = appSettings.Online;
            forcedOnline = false;
        }

        /// <summary>
        /// Puts a new route on the map and load listing from step from there.
        /// </summary>
        /// <returns></returns>
        private async void SetupRoutePreview()
        {
            GoToState(RoutePlannerPlanningState.RouteCalculation);
            RemoveResultsIcons();

            startPosition = GetBestStartPosition();
            endPosition = panel.SelectedDestination.Position;

            ShowWaypointsIcons(endPosition);

            if (startPosition != null)
            {
                waypointsBoundingBox = GeoHelper.LocationRectToGeoRect(GeoHelper.GetBoundingBox(startPosition, endPosition));

            }
            else
            {
                waypointsBoundingBox = GeoHelper.LocationRectToGeoRect(GeoHelper.GetBoundingBox(endPosition, endPosition));

                if (positioning.Enabled)
                {
                    analytics.LogEvent("WaitingForPosition", 0);
                    startPosition = await positioning.GetPositionAsync();
                }
            }

            CalculateRoute(startPosition, endPosition, null, panel.SelectedDestination.Address);
        }

        /// <summary>
        /// A start point from a URL with a valid target wins. A missing or unknown one falls back
        /// to the current device position, which may itself be null.
        /// </summary>
        private GeoCoordinate GetBestStartPosition()
        {
            GeoCoordinate startPosition = null;
            var queryString = panel.ParentPage.NavigationContext.QueryString;

            if (InternalUriHelper.HasValidTargetDestination(queryString))
            {
                var startPoint = InternalUriHelper.GetStartPoint(queryString);
                startPosition = startPoint;
            }

            if (startPosition == null || startPosition.IsUnknown)
            {
                startPosition = positioning.Position;
            }

            return startPosition;
        }

        /// <summary>
        /// Used by the go-online retry. It recomputes both endpoints but does not redraw the end
        /// icon or the waypoint box.
        /// </summary>
        private void CalculateRoute()
        {
            startPosition = GetBestStartPosition();
            endPosition = panel.SelectedDestination.Position;
            CalculateRoute(startPosition, endPosition, null, panel.SelectedDestination.Address);
        }

        /// <summary>
        /// Calculates a route with given Start and End point and some extra Start and End destination Addresses (optional)
        /// </summary>
        /// <param name="startPosition"></param>
        /// <param name="endPosition"></param>
        /// <param name="startPointAddress"></param>
        /// <param name="endPointAddress"></param>
        /// <returns></returns>
        private async void CalculateRoute(GeoCoordinate startPosition, GeoCoordinate endPosition,
            Address startPointAddress = null, Address endPointAddress = null)
        {
            if (IsLocationEnabled())
            {
                if (startPosition == null)
                {
                    ResetMap();
                    GoToState(RoutePlannerPlanningState.DestinationBrowser);
                }
                else
                {
                    var result = await Routing.CalculateRoute(startPosition, endPosition, startPointAddress, endPointAddress);
                    OnRouteCalculated(result);
                }
            }
        }

        /// <summary>
        /// The app setting is checked before the device setting. The app dialog can turn location
        /// on and recalculate, while the device dialog only offers going back to the browser. The
        /// shown dialog is stored so it can be closed on leaving the page.
        /// </summary>
        private bool IsLocationEnabled()
        {
            var isLocationEnabled = true;
            if (!appSettings.LocationEnabled)
            {
                locationDisabledDialog = LocationDialogPresenter.ShowAppLocationDisabledDialog(TurnOnLocationAndRecalculateRoute, GoBackToDestinationBrowser, panel.ParentPage);
                isLocationEnabled = false;
            }
            else if (!positioning.DeviceLocationSettingEnabled)
            {
                locationDisabledDialog = LocationDialogPresenter.ShowDeviceLocationDisabledDialog(GoBackToDestinationBrowser, panel.ParentPage);
                isLocationEnabled = false;
            }

            return isLocationEnabled;
        }

        private void GoBackToDestinationBrowser()
        {
            ResetMap();
            MoveToCurrentResult(Animation.Linear);
            GoToState(RoutePlannerPlanningState.DestinationBrowser);
        }

        /// <summary>
        /// Reads the setting back after writing it and goes on only if it took effect. A missing or
        /// unknown start waits for a position fix, whose result is not used here because
        /// RecalculateRoute reads the start position again.
        /// </summary>
        private async void TurnOnLocationAndRecalculateRoute()
        {
            appSettings.LocationEnabled = true;
            var isLocationEnabled = appSettings.LocationEnabled;

            if (isLocationEnabled)
            {
                var startPos = GetBestStartPosition();

                if (startPos == null || startPos.IsUnknown)
                {
                   await positioning.GetPositionAsync();
                }

                RecalculateRoute();
            }
            else
            {
                GoBackToDestinationBrowser();
            }
        }

        /// <summary>
        /// Every result icon leaves the map and the dictionary is emptied. selectedPOI is not reset
        /// here.
        /// </summary>
        private void RemoveResultsIcons()
        {
            foreach (var icon in mapIcons.Values)
            {
                mapPresenter.RemoveIcon(icon);
            }
            mapIcons.Clear();
        }

        /// <summary>
        /// Remove current route being displayed.
        /// </summary>
        private void RemoveRoute()
        {
            // Clearing currentRoute also makes OnTrafficDelayChanged ignore traffic replies for
            // the removed route.
            if (mapRoute != null)
            {
                mapPresenter.RemoveRoute(mapRoute);
            }
            mapRoute = null;
            currentRoute = null;
        }

        /// <summary>
        /// Updates icon representing given destination to show/hide favorite indicator.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="isFavorite"></param>
        private void ChangeDestinationFavoriteState(Destination destination, bool isFavorite)
        {
            var previousIconExists = mapIcons.Keys.Any(x => x.Equals(destination));

            if (previousIconExists)
            {
                var icon = mapIcons.First(x => x.Key.Equals(destination)).Value;

                UpdateIconPixels(icon, destination);
            }
        }

        #endregion

        #region StartNavigationButton Events

        /// <summary>
        /// Always paired with UnSubscribeFromStartNavigationButtonEvents beforehand, so the button
        /// never holds duplicate handlers.
        /// </summary>
        private void SubscribeToStartNavigationButtonEvents()
        {
            panel.StartNavigationButton.ManipulationStarted += OnStartNavigationButtonManipulationStarted;
            panel.StartNavigationButton.ManipulationCompleted += OnStartNavigationButtonManipulationComplete;
            panel.StartNavigationButton.Tap += OnStartNavigationButtonTapped;
        }

        private void UnSubscribeFromStartNavigationButtonEvents()
        {
            panel.StartNavigationButton.ManipulationStarted -= OnStartNavigationButtonManipulationStarted;
            panel.StartNavigationButton.ManipulationCompleted -= OnStartNavigationButtonManipulationComplete;
            panel.StartNavigationButton.Tap -= OnStartNavigationButtonTapped;
        }

        #endregion

        #region Route Settings
        private void UpdateRouteOptimizationLabel()
        {
            switch (routeSettings.RouteType)
            {
                case TRouteType.Fast:
                    var result = StringResources.wp_drive_RouteSettings_faster;
                    break;

                case TRouteType.Short:
                    result = StringResources.wp_drive_RouteSettings_shorter;
                    break;

                case TRouteType.Economic:
                    result = StringResources.wp_drive_RouteSettings_economic;
                    break;
            }
        }

        /// <summary>
        /// Clears the map and restarts the calculation, marks the changed settings as consumed, and
        /// blanks the traffic delay so the directions page reports no traffic until new data
        /// arrives.
        /// </summary>
        private void RecalculateRoute()
        {
            CleanMap();

            SetupRoutePreview();
            routeSettings.HasChanges = false;
            panel.RouteDetails.TrafficDelay = string.Empty;
        }

        #endregion

        #region UserInteractionDetection

        /// <summary>
        /// The first interaction with a minimized map maximizes it and leaves the interaction flag
        /// cleared, so zoom still fits automatically. Later interactions while maximized set the
        /// flag.
        /// </summary>
        private void ApplyUserInteraction()
        {
            if (!panel.IsMaximized)
            {
                analytics.LogEvent("MapMaximized", 0);
                Maximize();
                mapHasUserInteraction = false;
            }
            else if (panel.IsMaximized && !mapHasUserInteraction)
            {
                mapHasUserInteraction = true;
            }
        }

        /// <summary>
        /// Utility method to find a Destination object from a MapIcon the user has clicked on.
        /// If found, signals the destination browser to select the corresponding destination.
        /// </summary>
        /// <param name="selectedIcon"></param>
        private void SelectDestinationFromIcon(IMapIcon selectedIcon)
        {
            var destination = mapIcons.FirstOrDefault(x => x.Value.Id == selectedIcon.Id).Key;
            if (destination != null)
            {
                var clickedIndex = Array.IndexOf(destinations, destination);
                panel.DestinationsBrowser.SetSelectedIndex(clickedIndex);
                if (panel.IsMaximized)
                {
                    analytics.LogEvent("MapMinimized", 0, "Source", "MapIconSelected");
                    Deferred.Execute(Minimize);
                }
            }

            StartGuidanceGuardTimer();
        }

        #endregion

        #region Link To Map Events

        /// <summary>
        /// Check the clicked MapObjects, takes the first MapIcon found and checks the Destination it represents.
        /// Signals destination browser to select said destination.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMapTap(object sender, Drive.FrameworkExtensions.EventArgs<IEnumerable<IMapObject>> e)
        {
            if (!isShown)
                return;

            // get the top most icon
            var selectedIcon = e.Value.OfType<IMapIcon>().OrderByDescending(x => x.ZIndex).FirstOrDefault();

            if (selectedIcon != null)
            {
                SelectDestinationFromIcon(selectedIcon);
            }
            else
            {
                ApplyUserInteraction();
            }
        }

        private void OnMapPinchStarted(object sender, EventArgs e)
        {
            ApplyUserInteraction();
        }

        /// <summary>
        /// Times the swipe only when the panel is minimized and the user has not yet moved the map.
        /// PanningEnded is attached for this one swipe, removing any earlier handler first.
        /// ApplyUserInteraction then maximizes the panel.
        /// </summary>
        private void OnMapPanningStarted(object sender, EventArgs e)
        {
	        if (!panel.IsMaximized && !mapHasUserInteraction)
	        {
		        swipeStartTime = DateTime.UtcNow.Ticks/10000;
				mapPresenter.PanningEnded -= OnMapPanningEnded;
		        mapPresenter.PanningEnded += OnMapPanningEnded;
				
	        }
            ApplyUserInteraction();
        }

        /// <summary>
        /// This event is captured for a different exit condition from maximized preview mode
        /// Checks if the end of the user interaction with the map is a simple tap on the map
        /// It considers a simple tap if the end of the swipe finishes in a time half a second
        /// after triggering the start of the panning.
        /// If this condition is triggered, the map focus will only come from the regular user 
        /// interaction with it, via toggling the maximized mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMapPanningEnded(object sender, EventArgs e)
        {
		    // Detaching here means each handler instance times only one swipe.
		    mapPresenter.PanningEnded -= OnMapPanningEnded;
	        double ticks = DateTime.UtcNow.Ticks/10000;
            // Example: a pan starting at 10,000 ms and ending at 10,400 ms is within 500 ms, so a
            // set interaction flag is cleared and the view is not treated as user-positioned. An
            // end at 10,600 ms keeps the flag.
            bool swipeTimeBound = ticks <= swipeStartTime + MAP_SWIPE_DURATION_MS;
		    if ( swipeTimeBound && mapHasUserInteraction)
		    {
			    mapHasUserInteraction = false;
		    }
        }

        /// <summary>
        /// Only zooms on the maximized map count as interaction, so zoom changes made by AdjustZoom
        /// on the minimized panel do not block it.
        /// </summary>
        private void OnMapUserZoomLevelChanged(object sender, EventArgs e)
        {
            if (panel.IsMaximized && !mapHasUserInteraction) mapHasUserInteraction = true;
        }

        #endregion

        #region User Interaction With Bottom Part Of Routing Panel

        /// <summary>
        /// Start guidance when receive an speed level event unless the reason for the event is
        /// some user interaction with the map.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSpeedLevelChanged(object sender, EventArgs e)
        {
            if (!mapPresenter.HasUserInteraction && !ignoreSpeedChanges)
            {
                bool simulate = false;
                PushGuidance(simulate);
            } 
        }

        /// <summary>
        /// The long-press countdown runs only in the licensed preview state.
        /// </summary>
        private void OnStartNavigationButtonManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (currentState == RoutePlannerPlanningState.RoutePreview)
            {
                longPressTimer.Start();
            }
        }

        /// <summary>
        /// Releasing before the timer ticks cancels the simulated start, leaving the tap handler to
        /// decide what happens.
        /// </summary>
        private void OnStartNavigationButtonManipulationComplete(object sender, ManipulationCompletedEventArgs e)
        {
            if (longPressTimer.IsEnabled)
            {
                longPressTimer.Stop();
            }
        }

        /// <summary>
        /// In the licensed preview a tap starts real guidance. In other states, such as the
        /// no-license preview, it opens in-app purchase when the upgrade feature is on.
        /// </summary>
        private void OnStartNavigationButtonTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var possibilityToUpgrade = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.PossibilityToUpgrade);

            if (currentState == RoutePlannerPlanningState.RoutePreview)
            {
                bool simulate = false;
                PushGuidance(simulate);
            }
            else if (possibilityToUpgrade)
            {
                OpenInAppPurchasingAction.OpenInAppPurchasePage();
            }
        }

        /// <summary>
        /// Stops itself so the long press starts simulated guidance only once.
        /// </summary>
        private void OnLongPressTimerTicked(object sender, EventArgs e)
        {
            longPressTimer.Stop();
           bool simulate = true;
           PushGuidance(simulate);
        }

        #endregion

        #region APIS Results Handling

        /// <summary>
        /// Check result from API and handles richmap ui according to current state.
        /// </summary>
        /// <param name="e"></param>
        private void OnRouteCalculated(RoutingArgs e)
        {
            // Process errors
            if (e.ErrorCode == RouterError.InternetConnection)
            {
                if (forcedOnline) RevertForceOnline();

                if (e.IsTimeout)
                {
                    RoutingErrorDialogPresenter.ShowCheckConnectionDialog(GoBackToDestinationBrowser, panel.ParentPage);
                    return;
                }
                // After a non-timeout connection error, the map goes back to the browser only if
                // it is still calculating, so a state the user already left is not changed.
                if (currentState == RoutePlannerPlanningState.RouteCalculation)
                {
                    GoBackToDestinationBrowser();
                }
                return;
            }
            
            var noErrors = e.ErrorCode == RouterError.None;

            // Process calculated route state
            if (noErrors)
            {
                if (forcedOnline) RevertForceOnline();

                // A route that is only partly navigable is still accepted, but only after the user
                // confirms the warning dialog.
                bool isMapNavigable = e.IsRouteNavigatable || e.IsRoutePartiallyNavigatable;
                if (!isMapNavigable)
                {
                    RoutingErrorDialogPresenter.ShowCountryNotNavigableDialog(GoBackToDestinationBrowser, panel.ParentPage);
                    return;
                }

                if (!e.IsRouteLicensed)
                {
                    // An unlicensed route is still drawn, in the no-license state with waypoint
                    // icons, once the license dialog closes.
                    Action licenseErrorCloseAction = () =>
                        {
                            HandleReceivedRoute(e.Route, RoutePlannerPlanningState.RoutePreviewNoLicense, true);
                        };
                    RoutingErrorDialogPresenter.ShowLicenseErrorDialog(licenseErrorCloseAction, panel.ParentPage);
                    return;
                }

                // The guard timer starts as the route is shown, so a speed event in the first two
                // seconds cannot start guidance. The handler is removed before it is added, so
                // repeated results keep a single subscription.
                Action routeCalculatedAction = () =>
                    {
                        HandleReceivedRoute(e.Route, RoutePlannerPlanningState.RoutePreview);
                        StartGuidanceGuardTimer();

                        speedLevel.SpeedLevelChanged -= OnSpeedLevelChanged;
                        speedLevel.SpeedLevelChanged += OnSpeedLevelChanged;
                        speedLevel.Start();
                    };

                if (e.IsRoutePartiallyNavigatable)
                {
                    RoutingErrorDialogPresenter.ShowCountryPartiallyNavigableDialog(routeCalculatedAction, GoBackToDestinationBrowser, panel.ParentPage);
                }
                else
                {
                    routeCalculatedAction();
                }
                return;
            }

            // Route-setting conflicts are reported only while some settings are off. The dialog
            // offers recalculating with all settings on, opening the settings page, or going back.
            if (routeSettings.AllSettingsOn == false)
            {
                if (e.ErrorCode == RouterError.TransportNotAvailable ||
                    e.ErrorCode == RouterError.ConstraintsBalance ||
                    e.ErrorCode == RouterError.UnfavoritableConstraints ||
                    e.ViolatedOptions != ViolatedOptions.None)
                {
                    if (forcedOnline) RevertForceOnline();

                    Action showRouteSettings = () =>
                    {
                        analytics.LogEvent("RouteSettingsFromRefineRouteDialog", 0);
                        ShowRouteSettings();
                        // The return to the browser is delayed 200 ms so it runs after the
                        // navigation to the settings page has begun.
                        Deferred.Execute(GoBackToDestinationBrowser, 200);
                    };
                    Action recalcWithoutSettings = () =>
                    {
                        routeSettings.EnableAll();
                        routeOptionsPreviewPresenter.UpdateSettings();//force update to make sure route to be re-calculated with updated settings
                        RecalculateRoute();
                    };
                    RoutingErrorDialogPresenter.ShowRouteSettingsErrorDialog(recalcWithoutSettings, showRouteSettings, GoBackToDestinationBrowser, panel.ParentPage);
                    return;
                }
            }

            // With the device network off, no go-online offer is made; only the connection dialog
            // is shown.
            if (!ApplicationContext.Services.NetworkInfo.IsConnectionEnabled())
            {
                RoutingErrorDialogPresenter.ShowCheckConnectionDialog(GoBackToDestinationBrowser, panel.ParentPage);
                return;
            }

            // Offered once per attempt. After ForceOnline, forcedOnline is true, so a second
            // failure skips this dialog.
            if (!appSettings.Online && !forcedOnline)
            {
                Action goOnlineOption = () =>
                    {
                        analytics.LogEvent("Offline_mode_Temporary_Online_Allowed", 0, "param", "calculation");
                        ForceOnline();
                        CalculateRoute();
                    };
                RoutingErrorDialogPresenter.ShowGoOnlineDialog(goOnlineOption, GoBackToDestinationBrowser, panel.ParentPage);
                return;
            }


            if (e.ErrorCode == RouterError.InvalidDestination)
            {
                if (forcedOnline) RevertForceOnline();

                RoutingErrorDialogPresenter.ShowInvalidDestinationDialog(GoBackToDestinationBrowser, panel.ParentPage);
                return;
            }

            if (e.ErrorCode == RouterError.InvalidStartPoint)
            {
                if (forcedOnline) RevertForceOnline();

                RoutingErrorDialogPresenter.ShowInvalidStartPointDialog(GoBackToDestinationBrowser, panel.ParentPage);
                return;
            }

            // Any other error restores the connection setting, returns to the browser and then
            // shows the failure dialog.
            if (forcedOnline) RevertForceOnline();

            GoBackToDestinationBrowser();
            RoutingErrorDialogPresenter.ShowRouteCalculationFailedDialog(panel.ParentPage);
        }

        #endregion

        #region Destination Browser Handlers

        /// <summary>
        /// Both favorite handlers flag the change and redraw only the affected icon.
        /// </summary>
        private void OnDestinationsBrowserRemovedFromFavorites(object sender, DestinationEventArgs e)
        {
            FavoritesChanged = true;
            var destination = e.ChangedDestination;
            ChangeDestinationFavoriteState(destination, false);
        }

        private void OnDestinationsBrowserAddedToFavorites(object sender, DestinationEventArgs e)
        {
            FavoritesChanged = true;
            var destination = e.ChangedDestination;
            ChangeDestinationFavoriteState(destination, true);
        }

        #endregion

        #region Icon Managment
        
        /// <summary>
        /// Pixels depend on the category, favorite state and whether this destination is the
        /// panel's selection. A destination without a position gets an icon with no location set.
        /// </summary>
        private IMapIcon CreateIconFromDestination(Destination destination)
        {
            var isSelected = destination.Equals(panel.SelectedDestination);
            var isFavorite = FavoritesHelper.IsFavorite(favorites, destination);
            var pixels = CategoryImageHelper.GetMapIconPixels(destination.CategoryId, isFavorite, isSelected);

            var icon = MapIcon.CreateMapIcon(pixels);
            icon.AnchorPoint = CategoryImageHelper.GetAnchorPoint();
            
            if (destination.Position != null)
            {
                icon.Location = destination.Position.ToNMAACoordinates();
            }  

            return icon;
        }

        /// <summary>
        /// Updates icon pixels according to it's favorite state and selection state.
        /// </summary>
        /// <param name="icon"></param>
        /// <param name="destination"></param>
        private void UpdateIconPixels(IMapIcon icon, Destination destination)
        {
            var isSelected = destination.Equals(panel.SelectedDestination);
            var isFavorite = FavoritesHelper.IsFavorite(favorites, destination) ;

            var pixels = CategoryImageHelper.GetMapIconPixels(destination.CategoryId, isFavorite, isSelected);
            icon.SetData(pixels);

        }

        /// <summary>
        /// Highlight so you better know where you're going.
        /// </summary>
        private void SetupSelection()
        {
            if (selectedPOI.Key != null)
            {
                UpdateIconPixels(selectedPOI.Value, selectedPOI.Key);
                selectedPOI.Value.ZIndex -= ACTIVE_ICON_ZINDEX_EXTRA;
            }
            var currentSelection = panel.DestinationsBrowser.SelectedDestination;
            selectedPOI = mapIcons.FirstOrDefault(x => x.Key.Equals(currentSelection));
            if (selectedPOI.Key != null)
            {
                UpdateIconPixels(selectedPOI.Value, selectedPOI.Key);
                selectedPOI.Value.ZIndex += ACTIVE_ICON_ZINDEX_EXTRA;
            }
        }

        #endregion
        #region Route Handling

        /// <summary>
        /// Updates UI according to the state parameter, draws route on map and updates route details to display it.
        /// </summary>
        /// <param name="route"></param>
        /// <param name="state"></param>
        /// <param name="showWaypoints"></param>
        private void HandleReceivedRoute(IRoute route, RoutePlannerPlanningState state, bool showWaypoints = false)
        {
            if (route == null) throw new ArgumentNullException("route", "Null route is passed into ShowLimitedRouteInfo");
            
            currentRoute = route;

            // With an unknown end position, the last geometry point stands in for it so the end
            // icon and bounding box have a target.
            if (endPosition == null)
            {
                // in open route navigation eg. from URL scheme we do not know endPosition explicitly
                endPosition = route.Geometry.Last().ToSystemCoordinates();                    
            }
            //check if we need waypoints to be put on the map (eg. in case of state restoration), 
            //then remove the icons and show the waypoints
            if (showWaypoints)
            {
                // Only when asked: result icons are swapped for the end icon here.
                RemoveResultsIcons();
                ShowWaypointsIcons(endPosition);
            }

            panel.SetRouteInfo(route, appSettings.Unit);

            GoToState(state);

            mapRoute = mapPresenter.AddRoute(route);
            var boundingBox = route.BoundingBox.GeoRectToLocationRect();
            // The route box is widened to include both endpoints so their markers are not cut off
            // at the viewport edge. startPosition may be null.
            var extendedBoundingBox = boundingBox.ExtendBoundingBox(new[] { startPosition, endPosition });

            routeBoundingBox = GeoHelper.LocationRectToGeoRect(extendedBoundingBox);

            // A maximized panel keeps the user's view. AdjustZoom runs again on the next Minimize
            // or Maximize.
            if (!panel.IsMaximized)
            {
                AdjustZoom(Animation.Linear);
            }

            var textMaxWidth =
                   panel.IsLandscape
                       ? AppResources.Get<double>("UI_Preview_Panel_Landscape_TextWidth")
                       : AppResources.Get<double>("UI_Preview_Panel_Portrait_TextWidth");

            panel.RouteDetails.MaxTextWidth = textMaxWidth;

            // Length is divided by 1000 before logging; for example 12345 is logged as "12.345".
            analytics.LogEvent("Route", 0, new Dictionary<string, string>
            {
                {"Length", (route.Length/1000.0).ToString()}
            });

            if (trafficSettings.TrafficEnabled && route != null)
            {
                trafficService.RequestTraffic(route, null, true, OnTrafficDelayChanged);
            }
        }

        /// <summary>
        /// An ERROR state dims the traffic block and shows the offline text. ERROR_NOT_AVAILABLE
        /// hides traffic. Any other state updates the times only if the reply is for the route
        /// still shown, so late replies for a replaced route are dropped.
        /// </summary>
        private void OnTrafficDelayChanged(TrafficRequestState state, IRoute route)
        {
            panel.RouteDetails.TrafficEnabled = trafficSettings.TrafficEnabled;
            switch (state)
            {
                case TrafficRequestState.ERROR:
                    panel.RouteDetails.TrafficBlock.Opacity = 0.4;
                    panel.RouteDetails.TotalDelay.Visibility = Visibility.Collapsed;
                    panel.RouteDetails.IncludesTextBlock.Visibility = Visibility.Collapsed;
                    panel.RouteDetails.TrafficDelay = StringResources.wp_drive_trafficFlow_statusOffline_a0m;
                    panel.RouteDetails.TrafficDelayUnit = string.Empty;
                    break;

                case TrafficRequestState.ERROR_NOT_AVAILABLE:
                    panel.RouteDetails.TrafficEnabled = false;
                    break;

                default:
                    if (currentRoute != null && route == currentRoute)
                    {
                        double delay = -1;
                        // The delay is read for the route's first element id and added to the
                        // route duration for the displayed total.
                        var delays = trafficService.CalculateDelays(route, null, 50000d);
                        delays.TryGetValue(route.RouteElements[0].Id, out delay);

                        var completeTime = TimeHelper.GetReadableMeasure(route.Duration + delay, true);
                        var delayMeasure = TimeHelper.GetReadableMeasure(delay, true);

                        panel.RouteDetails.TrafficBlock.Opacity = 1.0;
                        panel.RouteDetails.TotalDelay.Visibility = Visibility.Visible;
                        panel.RouteDetails.IncludesTextBlock.Visibility = Visibility.Visible;

                        panel.RouteDetails.TrafficDelay = delayMeasure.Value;
                        panel.RouteDetails.TrafficDelayUnit = delayMeasure.Unit;
  
                        panel.RouteDetails.TimeHeader = completeTime.Value;
                        panel.RouteDetails.TimeUnit = completeTime.Unit;

                        // Both values are divided by 60 and rounded. Example: duration 1800 with
                        // delay 300 logs 30 without traffic and 35 including traffic.
                        analytics.LogEvent("ETA", 0, new Dictionary<string, string>
                        {
                            { "WithoutTraffic", Math.Round(route.Duration / 60.0, 0).ToString() },
                            { "IncludingTraffic", Math.Round((route.Duration + delay) / 60.0, 0).ToString() }
                        });

                    }
                    break;
            }

            
        }

        #endregion

    }
}
