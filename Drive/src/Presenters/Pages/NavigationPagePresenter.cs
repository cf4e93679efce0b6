/*
 * Drives the main map page through its three drive modes (assistance, turn-by-turn guidance and
 * my-route assistance) by wiring page, map, drawer and guidance events to child presenters and
 * shared services. Setup caches services, builds the child presenters and hooks every event. After
 * that, page navigation decides what runs: OnNavigatedFrom pauses the current mode and stores
 * resume and terminate actions, and OnNavigatedTo calls SetupNavigation, which resumes that mode
 * or ends it and starts the mode ApplicationModel.Instance.CurrentDriveMode now names. Separately,
 * the page switches between a tracking state, where the map follows the position, and a panning
 * state, where the map is maximized for exploring; a speed-level observer and the back key return
 * it to tracking. Route calculation failures become dialogs offering retries, settings or a fall
 * back to assistance, and OnRemovedFromJournal tears everything down.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages;
using Drive.Pages.Interfaces;
using Drive.Presenters.Controls;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Services.Services;
using Drive.Utils;
using HERE.Analytics.Phone;
using Microsoft.Phone.Controls;
using Nokia.CALTATO;
using DeviceGeoCoordinate = System.Device.Location.GeoCoordinate;

namespace Drive.Presenters.Pages
{
    /// <summary>
    /// The current drive mode lives in ApplicationModel.Instance.CurrentDriveMode, which other
    /// pages also use. The fields below hold only this page's view of it: whether the map is
    /// panned, what was paused and which map objects are drawn.
    /// </summary>
    public class NavigationPagePresenter : ApplicationPagePresenter
    {
        /// <summary>
        /// Animation duration passed to the map, drawer and maneuver panel slides when a caller
        /// asks for animation; callers without animation pass 0 instead. The same 170 value is also
        /// used as the delay before pick-from-map listening starts.
        /// </summary>
        private const double SLIDE_IN_OUT_ANIMATION_DURATION = 170;
        /// <summary>
        /// Delay handed to Deferred.Execute in OnLoaded before the drawer's startup opening runs.
        /// </summary>
        private const int STARTUP_DRAWER_OPEN_DELAY = 5;
        /// <summary>
        /// The feedback tile is enabled when no submission is recorded or when the last one is at
        /// least this many hours old.
        /// </summary>
        private const int FEEDBACK_TRESHOLD_HOURS = 24;

        /// <summary>
        /// Set by Setup through an 'as' cast. A page that is not an INavigationPage leaves it null,
        /// and the first member access in Setup then throws.
        /// </summary>
        private INavigationPage navigationPage;

        private IPositioningService positioning;
        private ISpeedLevelService speedLevelObserver;
        private IGuidanceService guidance;
        private IGuidanceSettingsService guidanceSettings;
        private IAnalyticsService analytics;
        private IRouteSettingsService routeSettings;
        private IMapSettingsService mapSettings;
        private IAppSettingsService appSettings;
        private HERE.Account.IAccountService accountService;
        private IMyRouteService myRoute;
        private IMyRouteAvailabilityService myRouteAvailability;
        private IMyRouteStorageService myRouteStorage;
        private ITrafficSettingsService trafficSettings;

        private IRichMapPresenter mapPresenter;
        private IMapTrackerPresenter mapTrackerPresenter;
        private IDashboardPresenter dashboardPresenter;
        private IAdvancedDashboardPresenter advancedDashboardPresenter;
        private IPositionIconPresenter positionIconPresenter;
        private IFavoriteIconsPresenter favoriteIconsPresenter;
        private ILocationBarPresenter locationBarPresenter;
        private IManeuverPanelPresenter maneuverPanelPresenter;
        private RoamingCheckPresenter roamingCheckPresenter;
        private NavigationDrawerMenuPresenter drawerMenuPresenter;
        private MyRouteAssistancePresenter myRouteAssistancePresenter;
        private MyRouteMenuTilePresenter myRouteMenuTilePresenter;
        private IHelicopterViewPresenter helicopterViewPresenter;
        private IPickFromMapPresenter pickFromMapPresenter;

        /// <summary>
        /// Read from the page on each access rather than cached, so it always returns the page's
        /// current drawer.
        /// </summary>
        private IDrawerMenu DrawerMenu
        {
            get { return navigationPage.DrawerMenu; }
        }

        /// <summary>
        /// Pending delayed call that starts pick-from-map listening after panning begins. It is
        /// cancelled when tracking resumes, when a new panning start replaces it and when the page
        /// is left.
        /// </summary>
        private Deferred panningStartedDeferred;

        /// <summary>
        /// Main route currently drawn on the map, or null. AddRoutesToMap draws a route only while
        /// this is null, so RemoveRoutesFromMap must clear it before a redraw can happen.
        /// </summary>
        private IMapRoute mapRoute;
        /// <summary>
        /// Recovery route from guidance, drawn alongside the main one and tracked the same way.
        /// </summary>
        private IMapRoute recoveryMapRoute;
        /// <summary>
        /// Destination flag icon. SetupMapDestinationIcon creates it on first use and moves it
        /// afterwards rather than recreating it.
        /// </summary>
        private IMapIcon endWaypointIcon;

        /// <summary>
        /// Start point read from the launch query. CalculateRouteAndStartGuidance falls back to it
        /// when the device has no known position.
        /// </summary>
        private DeviceGeoCoordinate paramStartStartPosition;

        /// <summary>
        /// Delayed drawer opening at startup. Initialize stores a cancelled placeholder so that the
        /// many handlers checking IsRunning never see null; OnLoaded may replace it with a real
        /// pending call.
        /// </summary>
        private Deferred startupDrawerMenuOpen;

        /// <summary>
        /// True while the map is maximized for free exploration. It forces NotTracking in
        /// SetupMapTracking and controls both control visibility and the viewport.
        /// </summary>
        private bool isPanning;
        /// <summary>
        /// True after the user zooms while tracking. The position stays tracked but auto-zoom is
        /// off until SetTrackingState clears the flag.
        /// </summary>
        private bool isZooming;

        /// <summary>
        /// Page layout children detached by OnNavigatingFrom before leaving to an external address
        /// and re-added by RestoreVisualTree; null when nothing is detached.
        /// </summary>
        private IList<UIElement> visualTreeSafe;

        /// <summary>
        /// Accumulated minutes spent in each orientation. SaveOrientationTime(true) reports them
        /// and only ResetOrientationTime zeroes them.
        /// </summary>
        private double timeSpentInLandscape = 0;
        private double timeSpentInPortrait = 0;
        private bool isCurrentOrientationLandscape;
        /// <summary>
        /// Moment the current orientation started being timed; null until the first
        /// SaveOrientationTime or ResetOrientationTime call.
        /// </summary>
        private DateTime? orientationChangeStamp;

        /// <summary>
        /// Actions stored by PauseMode when the page is left and consumed by SetupNavigation on
        /// return: resume if the same mode is still current, terminate otherwise.
        /// </summary>
        private Action resume;
        private Action terminate;

        /// <summary>
        /// Mode that was running when the page was left, or None once SetupNavigation has handled
        /// it. The reroute handlers also read it so they leave the map alone while guidance is
        /// paused.
        /// </summary>
        private ApplicationModel.DriveMode pausedMode;
        /// <summary>
        /// SetTrackingState sets this just before closing the drawer, so OnMenuClosed skips the
        /// viewport and observer work SetTrackingState already did. OnMenuClosed resets it.
        /// </summary>
        private bool closedBySetTrackingState;
        /// <summary>
        /// True while the map runtime has been switched online for one route calculation despite
        /// the offline app setting. RevertForceOnline clears it when guidance ends or the page is
        /// left.
        /// </summary>
        private bool forcedOnline;

        /// <summary>
        /// Builds everything in dependency order: services first, then presenters that the later
        /// steps subscribe to, then page events, and finally Initialize, which gives
        /// startupDrawerMenuOpen the non-null value every handler expects.
        /// </summary>
        public override void Setup(IPage page)
        {
            navigationPage = page as INavigationPage;

            SetupServices();
            SetupPresenters();
            SetupTiles();
            SetupDrawerMenu();
            SetupPageEvents();
            Initialize();
        }

        /// <summary>
        /// Caches the shared services so the rest of the class reads fields instead of the
        /// container. The two settings subscriptions made here are removed again in
        /// OnRemovedFromJournal.
        /// </summary>
        private void SetupServices()
        {
            positioning = ApplicationContext.Services.Positioning;
            speedLevelObserver = ApplicationContext.Services.SpeedLevelObserver;
            guidance = ApplicationContext.Services.Guidance;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
            mapSettings = ApplicationContext.Services.MapSettings;
            analytics = ApplicationContext.Services.Analytics;
            routeSettings = ApplicationContext.Services.RouteSettings;
            mapSettings = ApplicationContext.Services.MapSettings;
            appSettings = ApplicationContext.Services.AppSettings;
            accountService = ApplicationContext.Services.HereAccount;
            myRoute = ApplicationContext.Services.MyRoute;
            myRouteAvailability = ApplicationContext.Services.MyRouteAvailability;
            myRouteStorage = ApplicationContext.Services.MyRouteStorage;
            trafficSettings = ApplicationContext.Services.TrafficSettings;

            // While the page exists, map perspective and map viewport follow these settings as
            // they change.
            mapSettings.MapSettingsChanged += OnMapSettingsChanged;
            guidanceSettings.GuidanceSettingsChanged += OnGuidanceSettingsChanged;
        }

        private void SetupPresenters()
        {
            // Creation order matters here: the position icon is built on the map presenter and the
            // tracker on the position icon, so each must exist before the next one is created.
            mapPresenter = new RichMapPresenter(navigationPage.RichMap);
            locationBarPresenter = new LocationBarPresenter(navigationPage.LocationBar);
            positionIconPresenter = new PositionIconPresenter(mapPresenter);
            mapTrackerPresenter = new MapTrackerPresenter(positionIconPresenter);
            dashboardPresenter = new DashboardPresenter(navigationPage.Dashboard);
            drawerMenuPresenter = new NavigationDrawerMenuPresenter(ApplicationContext.Services, navigationPage, mapPresenter);

            // Pick-from-map hands control back through three hooks: a reset event that returns the
            // map to tracking, a callback run before its planner calculates a route, and a
            // callback that relaunches navigation with an earlier map route.
            pickFromMapPresenter = new PickFromMapPresenter(navigationPage.RoutePlannerPanel, mapPresenter);
            pickFromMapPresenter.Reseted += OnPickFromMapReseted;
            pickFromMapPresenter.RoutePlannerPreRouteCalculation = PickFromMapPreRouteCalculation;
            pickFromMapPresenter.RoutePlannerCustomNavigationPageLaunch = (oldMapRoute) =>
            {
                PickFromMapCustomNavigationPageLaunch(oldMapRoute);
            };

            // The application's root visual is passed to the drawer as a FrameworkElement; if it
            // is not one, the cast yields null.
            var rootFrame = Application.Current.RootVisual as FrameworkElement;
            DrawerMenu.SetRootFrame(rootFrame);
            myRouteMenuTilePresenter = new MyRouteMenuTilePresenter(navigationPage);
            mapTrackerPresenter.Initialize(mapPresenter);

            dashboardPresenter.OpenSpeedSettings += OnOpenSpeedSettings;
            dashboardPresenter.OpenDistanceSettings += OnOpenDistanceSettings;
            dashboardPresenter.OpenTimeSettings += OnOpenTimeSettings;

            // Panning and pinching go to the same handler, so either gesture maximizes the map.
            mapPresenter.PanningStarted += OnMapUserInteractionStarted;
            mapPresenter.PinchStarted += OnMapUserInteractionStarted;
            mapPresenter.UserZoomLevelChanged += OnUserZoomLevelChanged;
            mapPresenter.BackToMyPositionTapped += OnBackToMyPositionTapped;
            mapPresenter.CompassButtonTapped += OnCompassButtonTapped;
            mapPresenter.HelicopterViewTapped += OnHelicopterViewTapped;
        }

        private void SetupTiles()
        {
            // The stop buttons only open confirmation dialogs; the mode changes happen in the
            // dialog callbacks.
            navigationPage.StopNavigationButtonClick += OnStopNavigationButtonClicked;
            navigationPage.StopMyRouteAssistanceButtonClick += OnStopMyRouteAssistanceButtonClicked;
            DrawerMenu.UpdateMenuGridLayout();
        }

        private void SetupDrawerMenu()
        {
            // Drawer open and close events pause and resume the dashboard and map gestures; see
            // OnMenuOpened and OnMenuClosed.
            DrawerMenu.Opened += OnMenuOpened;
            DrawerMenu.Closed += OnMenuClosed;
        }

        private void SetupPageEvents()
        {
            // Every page lifecycle event is routed here. OnLoaded unsubscribes itself after its
            // first run.
            navigationPage.SizeChanged += OnPageSizeChanged;
            navigationPage.BackKeyPress += OnBackKeyPress;
            navigationPage.OrientationChanged += OnOrientationChanged;
            navigationPage.RemovedFromJournal += OnRemovedFromJournal;
            navigationPage.NavigatedFrom += OnNavigatedFrom;
            navigationPage.NavigatedTo += OnNavigatedTo;
            navigationPage.NavigatingFrom += OnNavigatingFrom;
            navigationPage.Loaded += OnLoaded;
            navigationPage.ResumingFromBackground += OnResumingFromBackground;
        }

        /// <summary>
        /// Called from OnNavigatedTo and undone in OnNavigatedFrom, so guidance events are handled
        /// only while the page is shown.
        /// </summary>
        private void SubscribeToGuidance()
        {
            guidance.DestinationReached += OnDestinationReached;
            guidance.RerouteBegin += OnRerouteBegin;
            guidance.RerouteEnd += OnRerouteEnd;
        }

        /// <summary>
        /// Also called from OnRemovedFromJournal, after OnNavigatedFrom may already have removed
        /// the handlers; removing a handler that is not attached has no effect on a standard event.
        /// </summary>
        private void UnsubscribeFromGuidance()
        {
            if (guidance != null)
            {
                guidance.DestinationReached -= OnDestinationReached;
                guidance.RerouteBegin -= OnRerouteBegin;
                guidance.RerouteEnd -= OnRerouteEnd;
            }
        }

        private void Initialize()
        {
            // Creates and immediately cancels a deferred no-op. This leaves startupDrawerMenuOpen
            // non-null with IsRunning false until OnLoaded schedules the real drawer opening.
            startupDrawerMenuOpen = Deferred.Execute(() => { }, 1000);
            startupDrawerMenuOpen.Cancel();

            // The location and roaming checks are queued through Deferred with a zero delay
            // instead of running inside Setup. The roaming presenter is kept so
            // OnRemovedFromJournal can terminate it.
            Deferred.Execute(() =>
            {
                new LocationCheckPresenter(navigationPage as ApplicationPage).CheckLocation();
                roamingCheckPresenter = new RoamingCheckPresenter(navigationPage as ApplicationPage);
                roamingCheckPresenter.CheckRoaming();
            }, 0);
        }

        private void OnHelicopterViewTapped(object sender, EventArgs e)
        {
            StartHelicopterView();
        }

        /// <summary>
        /// Leaving pick-from-map puts the map back into tracking, which also stops the listening
        /// that panning started.
        /// </summary>
        private void OnPickFromMapReseted(object sender, EventArgs e)
        {
            SetTrackingState();
        }

        private void ResetPickFromMap(bool preserveMapRoute = false)
        {
            pickFromMapPresenter.Reset(preserveMapRoute);
        }

        /// <summary>
        /// On a deferred call, this restores the route the planner had drawn as mapRoute and resets
        /// pick-from-map without removing that route. After a further 500 delay it runs
        /// SetupNavigation, which starts the current drive mode. Because mapRoute is already set,
        /// any later AddRoutesToMap keeps the restored route instead of drawing a new one.
        /// </summary>
        private void PickFromMapCustomNavigationPageLaunch(IMapRoute oldMapRoute)
        {
            Deferred.Execute(() =>
            {
                this.mapRoute = oldMapRoute;
                ResetPickFromMap(preserveMapRoute: true);
                Deferred.Execute(() =>
                {
                    SetupNavigation();
                }, 500);
            }, 0);
        }

        /// <summary>
        /// Runs before the route planner calculates a new route. Any running guidance or my-route
        /// assistance is ended and replaced by plain assistance, and the old destination flag is
        /// removed; plain assistance needs no work here.
        /// </summary>
        private void PickFromMapPreRouteCalculation()
        {
            if (ApplicationModel.Instance.CurrentDriveMode == ApplicationModel.DriveMode.Guidance)
            {
                // Leaving guidance this way is logged as a cancelled navigation, the same as
                // through the stop dialog.
                AnalyticsHelper.LogNavigationDoneSearchEvent("NavigationCancelled", 1);
                TerminateGuidance(useAnimation: true);
                StartAssistance();
                navigationPage.RoutePlannerPanel.AdjustViewport();
            }
            else if (ApplicationModel.Instance.CurrentDriveMode == ApplicationModel.DriveMode.MyRouteAssistance)
            {
                TerminateMyRouteAssistance();
                StartAssistance();
                navigationPage.RoutePlannerPanel.AdjustViewport();
            }
            RemoveMapDestinationIcon();
        }

        /// <summary>
        /// Online traffic is chosen only when a connection is available and the app setting allows
        /// online use; otherwise the helicopter view is created with offline forced. The map is
        /// maximized first. StopTrafficView later ends the view when tracking resumes or a mode
        /// terminates.
        /// </summary>
        private void StartHelicopterView()
        {
            INetworkInfoService networkInfo = ApplicationContext.Services.NetworkInfo;
            TrafficRequestState state = networkInfo.IsConnectionAvaliable() && appSettings.Online
                ? TrafficRequestState.OnlineRequested
                : TrafficRequestState.OfflineForced;

            SetPanningState();
            helicopterViewPresenter = new HelicopterViewPresenter(mapPresenter, navigationPage, state);
        }

        /// <summary>
        /// The advanced dashboard presenter is created on first use and then reused, so its
        /// ValuesReset handler is attached only once.
        /// </summary>
        private void OpenAdvancedDashboard(AdvanceDashboardModes mode)
        {
            if (advancedDashboardPresenter == null)
            {
                advancedDashboardPresenter = new AdvancedDashboardPresenter(navigationPage.AdvancedDashboard);
                advancedDashboardPresenter.ValuesReset += OnDashboardValuesReset;
            }

            advancedDashboardPresenter.Show(mode);
        }

        /// <summary>
        /// Handles a launch query. The query supplies the destination, the route settings and an
        /// optional start point, and RecalculateRoute then starts guidance toward that destination.
        /// </summary>
        private void HandleParamStart(IDictionary<string, string> query)
        {
            ApplicationModel.Instance.SelectedDestination = InternalUriHelper.GetDestination(query);
            InternalUriHelper.PopulateRouteSettings(query, routeSettings);
            paramStartStartPosition = InternalUriHelper.GetStartPoint(query);

            RecalculateRoute();
        }

        /// <summary>
        /// Resets guidance to its startup state. With a known device position it calculates at
        /// once; otherwise it starts standby guidance, which waits for the first position fix.
        /// </summary>
        private void RecalculateRoute()
        {
            ApplicationService.ResetGuidanceToStartupState();

            bool hasPosition = positioning.Position != null && !positioning.Position.IsUnknown;
            if (hasPosition)
            {
                CalculateRouteAndStartGuidance();
            }
            else
            {
                StartStandbyGuidance();
            }
        }

        /// <summary>
        /// None is treated like Assistance. For Guidance the panning flag is cleared first, so
        /// StartGuidance closes the drawer and SetupMapTracking chooses guidance tracking.
        /// </summary>
        private void StartMode(ApplicationModel.DriveMode mode)
        {
            switch (mode)
            {
                case ApplicationModel.DriveMode.None:
                case ApplicationModel.DriveMode.Assistance:
                    StartAssistance();
                    break;

                case ApplicationModel.DriveMode.Guidance:
                    isPanning = false;
                    StartGuidance();
                    break;

                case ApplicationModel.DriveMode.MyRouteAssistance:
                    StartMyRouteAssistance();
                    break;
            }
        }

        /// <summary>
        /// Only guidance does pause work here; pausing the dashboard, tracking and icon for every
        /// mode happens in OnNavigatedFrom. For None the switch sets neither action.
        /// </summary>
        private void PauseMode(ApplicationModel.DriveMode mode)
        {
            pausedMode = mode;

            switch (mode)
            {
                case ApplicationModel.DriveMode.MyRouteAssistance:
                    resume = ResumeMyRouteAssistance;
                    terminate = TerminateMyRouteAssistance;
                    break;

                case ApplicationModel.DriveMode.Assistance:
                    resume = ResumeAssistance;
                    terminate = TerminateAssistance;
                    break;

                case ApplicationModel.DriveMode.Guidance:
                    PauseGuidance();
                    resume = ResumeGuidance;
                    // Wrapped in a lambda because TerminateGuidance has an optional parameter, so
                    // its method group cannot convert to Action directly.
                    terminate = () => TerminateGuidance();
                    break;
            }
        }

        /// <summary>
        /// Resumes the paused mode when the current mode is still that mode, for example guidance
        /// left for the settings page and returned to. Otherwise it runs any stored terminate
        /// action and starts the current mode fresh, for example when the drive mode became
        /// Assistance while the page was away. pausedMode is cleared on both paths so the reroute
        /// handlers act again.
        /// </summary>
        private void SetupNavigation()
        {
            ApplicationModel.DriveMode mode = ApplicationModel.Instance.CurrentDriveMode;

            if (mode != ApplicationModel.DriveMode.None && mode == pausedMode && resume != null)
            {
                pausedMode = ApplicationModel.DriveMode.None;

                resume();
                resume = null;
            }
            else
            {
                pausedMode = ApplicationModel.DriveMode.None;

                if (terminate != null)
                {
                    terminate();
                    terminate = null;
                }

                StartMode(mode);
            }
        }

        /// <summary>
        /// Decision order: panning wins with NotTracking; otherwise assistance modes or an active
        /// reroute track the position; only steady guidance uses TrackGuidance. For example,
        /// guidance during a reroute gives TrackPosition.
        /// </summary>
        private void SetupMapTracking(bool useAnimation = false)
        {
            MapTrackingMode mode;

            if (isPanning)
            {
                mode = MapTrackingMode.NotTracking;
            }
            else if (!ApplicationModel.Instance.GuidanceMode || guidance.Rerouting)
            {
                mode = MapTrackingMode.TrackPosition;
            }
            else
            {
                mode = MapTrackingMode.TrackGuidance;
            }

            // The speed observer starts while the user has taken over the map, so a speed change
            // can return it to tracking. It is not stopped here.
            if (isZooming || isPanning)
            {
                StartSpeedLevelObserver();
            }

            // Auto-zoom stays off while the user is zooming, so the tracker keeps the zoom the
            // user chose.
            mapTrackerPresenter.AutoZoomOn = !isZooming;
            mapTrackerPresenter.SetTrackingMode(mode, useAnimation);
        }

        /// <summary>
        /// Removing the handler before adding it keeps repeated starts from attaching it more than
        /// once.
        /// </summary>
        private void StartSpeedLevelObserver()
        {
            speedLevelObserver.SpeedLevelChanged -= OnSpeedLevelChanged;
            speedLevelObserver.SpeedLevelChanged += OnSpeedLevelChanged;
            speedLevelObserver.Start();
        }

        private void StopSpeedLevelObserver()
        {
            speedLevelObserver.SpeedLevelChanged -= OnSpeedLevelChanged;
            speedLevelObserver.Stop();
        }

        /// <summary>
        /// While panning, the back-to-position button and the watermark show, the battery icon and
        /// the helicopter button hide, traffic events become tappable, and traffic flow follows the
        /// traffic setting alone.
        /// </summary>
        private void SetupMapControlsVisibility(bool useAnimation)
        {
            double animationDuration = useAnimation
                ? SLIDE_IN_OUT_ANIMATION_DURATION
                : 0;

            if (isPanning)
            {
                mapPresenter.SlideInBackToMyPosition(animationDuration);
                mapPresenter.SlideOutBatteryIcon();
                mapPresenter.HelicopterViewButtonVisibile = false;
                mapPresenter.TrafficEventsTapEnabled = true;
                mapPresenter.TrafficFlowEnabled = trafficSettings.TrafficEnabled;
            }
            else
            {
                mapPresenter.SlideOutBackToMyPosition(animationDuration);
                // The battery icon always slides in with the full animation duration, even when
                // useAnimation is false.
                mapPresenter.SlideInBatteryIcon(SLIDE_IN_OUT_ANIMATION_DURATION);
                mapPresenter.HelicopterViewButtonVisibile = true;
                mapPresenter.TrafficEventsTapEnabled = false;
                // While tracking, traffic flow needs the traffic setting plus either no drawn
                // route outside my-route assistance or the hide-outside-route setting off.
                // Example: with a route drawn and hide-outside-route on, the result is false; with
                // the same route and the setting off, it is true.
                mapPresenter.TrafficFlowEnabled = trafficSettings.TrafficEnabled &&
                                                  ((mapRoute == null &&
                                                    ApplicationModel.Instance.CurrentDriveMode !=
                                                    ApplicationModel.DriveMode.MyRouteAssistance) ||
                                                   !trafficSettings.HideTrafficOutsideRoute);
            }

            mapPresenter.WatermarkVisible = isPanning;
        }

        /// <summary>
        /// Returns early when already panning, so repeated calls do nothing. Otherwise it stops
        /// tracking, makes the drawer fullscreen, resizes the viewport, swaps the controls, starts
        /// the speed observer and schedules pick-from-map listening.
        /// </summary>
        private void SetPanningState()
        {
            if (isPanning)
            {
                return;
            }

            isPanning = true;

            mapTrackerPresenter.SetTrackingMode(MapTrackingMode.NotTracking, useAnimation: true);
            DrawerMenu.Fullscreen(true);

            SetupMapViewport(SLIDE_IN_OUT_ANIMATION_DURATION);
            SetupMapControlsVisibility(useAnimation: true);

            StartSpeedLevelObserver();

            StartListeningPickFromMap();
        }

        /// <summary>
        /// Returns to tracking from either panning or zooming, and does nothing if neither flag is
        /// set. Both flags are cleared before SetupMapTracking runs, so it chooses a tracking mode
        /// and turns auto-zoom back on.
        /// </summary>
        private void SetTrackingState()
        {
            if (!isPanning && !isZooming)
            {
                return;
            }

            isPanning = false;
            isZooming = false;

            StopTrafficView();

            SetupMapTracking(useAnimation: true);

            // The flag is set before Close, so OnMenuClosed, if it runs, skips the work that is
            // repeated below.
            closedBySetTrackingState = true;
            DrawerMenu.Close(useAnimation: true);
            mapPresenter.TrafficControl.CloseDrawer();

            SetupMapViewport(SLIDE_IN_OUT_ANIMATION_DURATION);
            SetupMapControlsVisibility(useAnimation: false);

            StopSpeedLevelObserver();

            StopListeningPickFromMap();
        }

        /// <summary>
        /// Listening begins 170 after panning starts, and only if the map is still panned by then.
        /// Any earlier pending start is cancelled, so at most one stays queued.
        /// </summary>
        private void StartListeningPickFromMap()
        {
            if (panningStartedDeferred != null)
            {
                panningStartedDeferred.Cancel();
            }
            panningStartedDeferred = Deferred.Execute(() =>
            {
                if (isPanning)
                {
                    pickFromMapPresenter.StartListeningPickFromMap();
                }

            }, 170);
        }

        private void StopListeningPickFromMap()
        {
            if (panningStartedDeferred != null)
            {
                panningStartedDeferred.Cancel();
            }
            pickFromMapPresenter.StopListeningPickFromMap();
        }

        /// <summary>
        /// Ends the helicopter view if one is active, passing whether the connection was forced
        /// online. Clearing the reference marks the view as no longer active.
        /// </summary>
        private void StopTrafficView()
        {
            if (helicopterViewPresenter != null)
            {
                helicopterViewPresenter.Terminate(forcedOnline);
                helicopterViewPresenter = null;
            }
        }

        /// <summary>
        /// Restarting the observer on each call keeps a single subscription. When zooming ends, the
        /// observer stays stopped.
        /// </summary>
        private void SetZoomedTrackingState(bool active)
        {
            isZooming = active;
            StopSpeedLevelObserver();
            if (isZooming)
            {
                StartSpeedLevelObserver();
            }

            mapTrackerPresenter.AutoZoomOn = !isZooming;
        }

        /// <summary>
        /// The page lays out the map from the panning flag, the north-up setting and the given
        /// duration; a duration of 0 applies the layout without animation.
        /// </summary>
        private void SetupMapViewport(double animationDuration = 0)
        {
            var isOpen = isPanning;
            DrawerMenu.IsOpen();
            navigationPage.SetupMapViewport(isOpen, guidanceSettings.NorthUpTracking, animationDuration);
        }

        /// <summary>
        /// Draws the main route only when none is drawn, preferring the guidance route to the final
        /// destination over the model's current route. It also moves the destination flag to the
        /// last maneuver's coordinates; Enumerable.Last throws if the route has no maneuvers. The
        /// recovery route is drawn the same way when guidance has one.
        /// </summary>
        private void AddRoutesToMap()
        {
            if (mapRoute == null)
            {
                IRoute route = guidance.RouteToFinalDestination ?? ApplicationModel.Instance.CurrentRoute;
                if (route != null)
                {
                    UpdateFlagPosition(route.Maneuvers.Last().GeoCoordinates);
                    mapRoute = mapPresenter.AddRoute(route);
                }
            }

            if (recoveryMapRoute == null && guidance.RecoveryRoute != null)
            {
                recoveryMapRoute = mapPresenter.AddRoute(guidance.RecoveryRoute);
            }
        }

        /// <summary>
        /// Clears both references so the next AddRoutesToMap draws fresh routes.
        /// </summary>
        private void RemoveRoutesFromMap()
        {
            if (mapRoute != null)
            {
                mapPresenter.RemoveRoute(mapRoute);
                mapRoute = null;
            }

            if (recoveryMapRoute != null)
            {
                mapPresenter.RemoveRoute(recoveryMapRoute);
                recoveryMapRoute = null;
            }
        }

        /// <summary>
        /// Moves the existing flag only when its location differs; with no flag, nothing happens.
        /// </summary>
        private void UpdateFlagPosition(IGeoCoordinates endPosition)
        {
            if (endWaypointIcon != null && !endWaypointIcon.Location.Equals(endPosition))
            {
                endWaypointIcon.Location = endPosition;
            }
        }

        private void ShowGuidance()
        {
            mapPresenter.ShowGuidance();
        }

        private void RemoveGuidance()
        {
            mapPresenter.RemoveGuidance();
        }

        /// <summary>
        /// Satellite view, or 3D turned off, forces the 2D angle; otherwise guidance and assistance
        /// use different 3D angles. The angle is assigned only when it changes.
        /// </summary>
        private void SetupMapPerspective()
        {
            Perspective newPerspective;

            if (!mapSettings.Perspective3D || mapSettings.Satelite)
            {
                newPerspective = Perspective.Angle_2D;
            }
            else
            {
                newPerspective = ApplicationModel.Instance.GuidanceMode
                    ? Perspective.Angle_3D_GUIDANCE
                    : Perspective.Angle_3D_ASSISTANCE;
            }

            if (mapPresenter.PerspectiveAngle != newPerspective)
            {
                mapPresenter.PerspectiveAngle = newPerspective;
            }
        }

        /// <summary>
        /// Uses the given position, or else the selected destination's position, and returns
        /// without changes when neither exists. The flag is created once with its image, anchor and
        /// z-order, then moved afterwards. favoriteIconsPresenter must already exist; OnNavigatedTo
        /// creates it for a new page instance. It receives the given destination, or the selected
        /// one.
        /// </summary>
        private void SetupMapDestinationIcon(DeviceGeoCoordinate position = null, Destination destination = null)
        {
            DeviceGeoCoordinate destinationPosition = position;

            if (destinationPosition == null)
            {
                Destination currentDestination = ApplicationModel.Instance.SelectedDestination;

                if (currentDestination == null)
                {
                    return;
                }

                destinationPosition = currentDestination.Position;
            }

            if (endWaypointIcon == null)
            {
                endWaypointIcon = mapPresenter.AddIcon(destinationPosition, DestinationImageHelper.GetDestinationImage());
                endWaypointIcon.AnchorPoint = DestinationImageHelper.GetDestinationAnchorPoint();
                endWaypointIcon.ZIndex = (uint) AppResources.Get<int>("UI_ZIndex_DestinationIcon");
            }
            else
            {
                endWaypointIcon.Location = destinationPosition.ToNMAACoordinates();
            }

            favoriteIconsPresenter.SetRouteDestinationIcon(destination ?? ApplicationModel.Instance.SelectedDestination);
        }

        private void RemoveMapDestinationIcon()
        {
            if (endWaypointIcon != null)
            {
                mapPresenter.RemoveIcon(endWaypointIcon);
                endWaypointIcon = null;
            }
        }

        /// <summary>
        /// Adds the selected destination to the recent destinations; SelectedDestination must be
        /// non-null. If it has no address title, it is first reverse geocoded online or offline
        /// with a limit of 10000, and the geocoded destination is stored instead, or the original
        /// one if the result has none. Because this is async void, callers do not wait for the
        /// save.
        /// </summary>
        private async void SaveDestinationToRecents()
        {
            Destination destination = ApplicationModel.Instance.SelectedDestination;
            IRecentDestinationsDB recentDestinations = ApplicationContext.Services.RecentsStorage;

            if (string.IsNullOrEmpty(destination.AddressTitle))
            {
                IReverseGeoCoder reverseGeoCoder = ApplicationContext.Services.CreateReverseGeoCoder();
                ReverseGeoCodeResult geoCodeResult = await reverseGeoCoder.ReverseGeoCode(destination.Position, ReverseGeocodingMode.OnlineOffline, 10000);

                ReverseGeoCodeResult result = geoCodeResult;

                Destination newDestination = result.Destination ?? destination;
                recentDestinations.Add(newDestination);
            }
            else
            {
                recentDestinations.Add(destination);
            }
        }

        /// <summary>
        /// The callback runs after the user confirms, so it checks again that guidance is still
        /// running. Only then does it log the cancellation, switch the model to Assistance, end
        /// guidance and start assistance.
        /// </summary>
        private void ShowStopGuidanceDialog()
        {
            navigationPage.ShowStopGuidanceDialog(() =>
            {
                if (ApplicationModel.Instance.GuidanceMode)
                {
                    AnalyticsHelper.LogNavigationDoneSearchEvent("NavigationCancelled", 1);

                    ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Assistance;
                    TerminateGuidance(useAnimation: true);
                    StartAssistance();
                    SetupMapControlsVisibility(useAnimation: false);
                }
            });
        }

        /// <summary>
        /// As with the guidance dialog, the mode is checked again after confirmation before
        /// my-route assistance is replaced by plain assistance.
        /// </summary>
        private void ShowStopMyRouteAssistanceDialog()
        {
            navigationPage.ShowStopMyRouteAssistanceDialog(() =>
            {
                if (ApplicationModel.Instance.MyRouteAssistanceMode)
                {
                    TerminateMyRouteAssistance();
                    StartAssistance();
                }
            });
        }

        /// <summary>
        /// Starts the shared assistance pieces, then shows the my-route stop button and menu grid.
        /// The my-route presenter and the destination flag are created only when both commute and
        /// track ids are set and no presenter exists yet. The flag goes to the stored destination
        /// for the commute end, or to the end place's own coordinates when storage has none. The
        /// model's drive mode is left unchanged here.
        /// </summary>
        private void StartMyRouteAssistance()
        {
            dashboardPresenter.IsGuidanceMode = false;
            dashboardPresenter.Start();

            SetupMapViewport();
            SetupMapPerspective();
            SetupMapTracking();

            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.AssistanceTracking);

            // Assistance is started on the guidance service only when the service is in another
            // mode, so a repeated start does not restart it.
            if (guidance.Mode != GuidanceMode.AssistanceMode)
            {
                guidance.StartAssistance();
            }

            navigationPage.ShowStopNavigationButton(false);
            navigationPage.ShowStopMyRouteAssistanceButton(true);

            navigationPage.UpdateMenuTileGrid(ApplicationModel.DriveMode.MyRouteAssistance);
            DrawerMenu.UpdateMenuGridLayout();

            if ((ApplicationModel.Instance.CurrentCommuteId != null) &&
                (ApplicationModel.Instance.CurrentTrackId != null))
            {
                if (myRouteAssistancePresenter == null)
                {
                    uint commuteId = ApplicationModel.Instance.CurrentCommuteId.Value;
                    uint trackId = ApplicationModel.Instance.CurrentTrackId.Value;
                    ICommute commute = myRouteStorage.GetCommuteById(commuteId);

                    myRouteAssistancePresenter = new MyRouteAssistancePresenter(DrawerMenu, navigationPage.MyRouteAssistanceDashboard, commute, trackId);
                    myRouteAssistancePresenter.AssistanceStarted += OnMyRouteAssistanceStarted;
                    myRouteAssistancePresenter.AssistanceEnded += OnMyRouteAssistanceEnded;
                    myRouteAssistancePresenter.NavigateToEndPoint += OnMyRouteNavigateToEndPoint;
                    myRouteAssistancePresenter.StartAssistance();

                    IMyPlace waypoint = commute.End;
                    Destination endWaypointDestination = myRouteStorage.GetDestinationForPlace(waypoint);
                    DeviceGeoCoordinate endPoint = endWaypointDestination != null
                        ? endWaypointDestination.Position
                        : waypoint.Coordinates.ToSystemCoordinates();

                    SetupMapDestinationIcon(endPoint, endWaypointDestination);
                }
            }
        }

        private void ResumeMyRouteAssistance()
        {
            dashboardPresenter.Resume();

            SetupMapTracking();
            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.AssistanceTracking);

            if (isPanning)
            {
                speedLevelObserver.SpeedLevelChanged -= OnSpeedLevelChanged;
                speedLevelObserver.SpeedLevelChanged += OnSpeedLevelChanged;
                speedLevelObserver.Start();
            }
        }

        /// <summary>
        /// Expects myRouteAssistancePresenter to be set, since it is used without a check. The
        /// presenter is discarded at the end, so StartMyRouteAssistance can build a new one.
        /// </summary>
        private void TerminateMyRouteAssistance()
        {
            StopTrafficView();

            dashboardPresenter.Terminate();

            mapTrackerPresenter.SetTrackingMode(MapTrackingMode.NotTracking, useAnimation: true);
            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.NotTracking);
            guidance.Stop();

            myRouteAssistancePresenter.NavigateToEndPoint -= OnMyRouteNavigateToEndPoint;
            myRouteAssistancePresenter.StopAssistance();
            myRouteAssistancePresenter.Terminate();
            myRouteAssistancePresenter = null;
        }

        /// <summary>
        /// Ends by setting the model's mode to Assistance, so callers can switch to assistance
        /// without setting the mode themselves. The drawer is closed if it is open.
        /// </summary>
        private void StartAssistance(bool useAnimation = false)
        {
            double slideAnimationDuration = useAnimation
                ? SLIDE_IN_OUT_ANIMATION_DURATION
                : 0;

            dashboardPresenter.IsGuidanceMode = false;
            dashboardPresenter.Start();

            SetupMapViewport(slideAnimationDuration);
            SetupMapPerspective();
            SetupMapTracking(useAnimation);
            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.AssistanceTracking);

            if (guidance.Mode != GuidanceMode.AssistanceMode)
            {
                guidance.StartAssistance();
            }

            if (DrawerMenu.IsOpen())
            {
                DrawerMenu.Close(useAnimation: true);
            }

            navigationPage.ShowStopNavigationButton(false);
            navigationPage.ShowStopMyRouteAssistanceButton(false);

            navigationPage.UpdateMenuTileGrid(ApplicationModel.DriveMode.Assistance);
            DrawerMenu.UpdateMenuGridLayout();

            ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Assistance;
        }

        /// <summary>
        /// Unlike StartAssistance, this does not restart the dashboard or the guidance service. It
        /// only restores tracking and, while panning, the speed observer.
        /// </summary>
        private void ResumeAssistance()
        {
            dashboardPresenter.Resume();
            SetupMapTracking();
            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.AssistanceTracking);

            if (isPanning)
            {
                StartSpeedLevelObserver();
            }
        }

        /// <summary>
        /// Stops the helicopter view, the dashboard, tracking and the guidance service; setting the
        /// model's drive mode is left to the caller.
        /// </summary>
        private void TerminateAssistance()
        {
            StopTrafficView();

            dashboardPresenter.Terminate();
            mapTrackerPresenter.SetTrackingMode(MapTrackingMode.NotTracking, useAnimation: true);
            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.NotTracking);
            guidance.Stop();
        }

        /// <summary>
        /// Builds the guidance screen. Pick-from-map is reset, the maneuver panel is created on
        /// first use and attached to the drawer, and the drawer goes fullscreen if the map was
        /// panned or closes otherwise. Then the dashboard, perspective, recents entry, destination
        /// flag, guidance overlay, routes, tracking and viewport are set up.
        /// </summary>
        private void StartGuidance(bool useAnimation = false)
        {
            IRoute route = ApplicationModel.Instance.CurrentRoute;
            double slideAnimationDuration = useAnimation
                ? SLIDE_IN_OUT_ANIMATION_DURATION
                : 0;

            if (pickFromMapPresenter.IsActive)
            {
                ResetPickFromMap();
            }

            bool wasPanning = isPanning;
            // Zooming is cleared so SetupMapTracking turns auto-zoom back on for guidance.
            isZooming = false;

            if (maneuverPanelPresenter == null)
            {
                maneuverPanelPresenter = new ManeuverPanelPresenter(navigationPage.ManeuverPanel);
            }

            DrawerMenu.SubscribeControl(navigationPage.ManeuverPanel);
            maneuverPanelPresenter.Start();

            if (wasPanning)
            {
                DrawerMenu.Fullscreen(useAnimation);
            }
            else
            {
                DrawerMenu.Close(useAnimation);
            }

            // A pending startup drawer opening is cancelled so it cannot open over guidance.
            if (startupDrawerMenuOpen.IsRunning)
            {
                startupDrawerMenuOpen.Cancel();
            }

            dashboardPresenter.IsGuidanceMode = true;
            dashboardPresenter.Start();

            SetupMapPerspective();
            SaveDestinationToRecents();
            SetupMapDestinationIcon();
            ShowGuidance();
            AddRoutesToMap();
            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.GuidanceTracking);
            SetupMapTracking(useAnimation);

            SetupMapViewport(slideAnimationDuration);

            // The guidance service starts here only when a route already exists.
            // CalculateRouteAndStartGuidance calls this method before its route is calculated and
            // starts navigation through the service itself. SimulateGuidance selects a simulated
            // drive along the same route.
            if (route != null)
            {
                if (!ApplicationModel.Instance.SimulateGuidance)
                {
                    guidance.StartGuidance(route);
                }
                else
                {
                    guidance.StartGuidanceSimulation(route);
                }
            }

            if (DrawerMenu.IsOpen())
            {
                DrawerMenu.Close(useAnimation: true);
            }

            navigationPage.ShowStopNavigationButton(true);
            navigationPage.ShowStopMyRouteAssistanceButton(false);

            navigationPage.UpdateMenuTileGrid(ApplicationModel.DriveMode.Guidance);
            DrawerMenu.UpdateMenuGridLayout();

            mapPresenter.SetupColorScheme();
        }

        /// <summary>
        /// Shows the guidance screen without a route while the position is unknown, then waits for
        /// the first PositionChanged, which calculates the route and runs StartGuidance. If no fix
        /// arrives, OnRemovedFromJournal also removes that handler.
        /// </summary>
        private void StartStandbyGuidance()
        {
            positioning.PositionChanged += OnStartupPositionAdquired;

            if (maneuverPanelPresenter == null)
            {
                maneuverPanelPresenter = new ManeuverPanelPresenter(navigationPage.ManeuverPanel);
            }

            DrawerMenu.SubscribeControl(navigationPage.ManeuverPanel);
            maneuverPanelPresenter.Start();

            DrawerMenu.Close(useAnimation: true);
            
            dashboardPresenter.IsGuidanceMode = true;
            dashboardPresenter.Start();
            
            SetupMapPerspective();
            SaveDestinationToRecents();
            SetupMapDestinationIcon();
            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.GuidanceTracking);
            SetupMapTracking(useAnimation: true);
            
            SetupMapViewport(0);
        }

        /// <summary>
        /// The start point falls back from the device position to the launch query's start point,
        /// then to the map center. Example: with no position fix and no query start point, the
        /// current map center is used. The model switches to Guidance and the guidance screen is
        /// shown before the route is calculated; the await then hands the result to
        /// OnGuidanceStartRouteCalculationDone. SelectedDestination must be non-null.
        /// </summary>
        private async void CalculateRouteAndStartGuidance()
        {
            var destination = ApplicationModel.Instance.SelectedDestination.Position;
            var startPoint = positioning.Position;

            if (startPoint == null || startPoint.IsUnknown)
            {
                startPoint = paramStartStartPosition;
            }

            if (startPoint == null || startPoint.IsUnknown)
            {
                startPoint = mapPresenter.Center;
            }

            ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Guidance;

            StartGuidance();

            RoutingArgs routingArgs = await guidance.CalculateRouteAndStartNavigation(startPoint, destination);
            OnGuidanceStartRouteCalculationDone(routingArgs);

        }

        /// <summary>
        /// A successful calculation needs no work here, because guidance is already shown. Only
        /// errors and unlicensed or not navigable routes lead to dialogs.
        /// </summary>
        private void OnGuidanceStartRouteCalculationDone(RoutingArgs e)
        {
            bool isRouteCalculatedOK = e.ErrorCode == RouterError.None;
            if (!isRouteCalculatedOK)
            {
                HandleRoutingError(e);
                return;
            }

            // If not a global license is valid and the route is crossing license borders
            if (!e.IsRouteLicensed || !e.IsRouteNavigatable)
            {
                ApplicationPage applicationPage = navigationPage as ApplicationPage;
                if (!e.IsRouteNavigatable)
                {
                    // A partly navigable route keeps guidance running; both dialog choices run the
                    // empty action.
                    if (e.IsRoutePartiallyNavigatable)
                    {
                        Action continueWithoutGuidance = () =>
                        {
                        };

                        RoutingErrorDialogPresenter.ShowCountryPartiallyNavigableDialog(continueWithoutGuidance,
                            continueWithoutGuidance, applicationPage);
                    }
                    else
                    {
                        // A route that cannot be navigated at all returns the page to assistance,
                        // and the dialog's action terminates the application.
                        ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Assistance;
                        TerminateGuidance(useAnimation: true);
                        StartAssistance();
                        RoutingErrorDialogPresenter.ShowCountryNotNavigableDialog(Application.Current.Terminate, applicationPage);
                    }
                }
                else
                {
                    // When the route is navigable but not licensed, the dialog can open the route
                    // planner with a ShowLimitedRouteInfo query key.
                    Action goToRouteSettingsPage = () =>
                    {
                        var queryString = new Dictionary<string, string> {{"ShowLimitedRouteInfo", ""}};
                        NavigationHelper.Navigate("/Pages/RoutePlannerPage.xaml", queryString);
                    };
                    RoutingErrorDialogPresenter.ShowLicenseErrorDialog(goToRouteSettingsPage, applicationPage);
                }
            }
        }

        /// <summary>
        /// Checks the causes in order and shows one dialog: route settings that the route violated
        /// while not all settings are on, then a disabled connection, then the app's offline
        /// setting, and otherwise a generic failure after returning to assistance. A null argument
        /// goes straight to the generic failure. Every branch can fall back to assistance through
        /// terminateGuidance.
        /// </summary>
        private void HandleRoutingError(RoutingArgs e)
        {
            Action terminateGuidance = () =>
            {
                ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Assistance;
                TerminateGuidance(useAnimation: true);
                StartAssistance();
            };

            if (e != null)
            {
                if (!routeSettings.AllSettingsOn && e.ViolatedOptions != ViolatedOptions.None)
                {
                    Action gotoSettings = ShowRouteSettings;

                    // Retries with every route option enabled. HasChanges is cleared so
                    // ResumeGuidance does not later recalculate a second time.
                    Action routeWithoutRestrictions = () =>
                    {
                        routeSettings.EnableAll();
                        routeSettings.HasChanges = false;

                        CalculateRouteAndStartGuidance();
                    };
                    RoutingErrorDialogPresenter.ShowRouteSettingsErrorDialog(routeWithoutRestrictions, gotoSettings, terminateGuidance,
                        navigationPage as ApplicationPage);
                }
                else if (!ApplicationContext.Services.NetworkInfo.IsConnectionEnabled())
                {
                    RoutingErrorDialogPresenter.ShowCheckConnectionDialog(terminateGuidance, navigationPage as ApplicationPage);
                }
                else if (!appSettings.Online)
                {
                    // Switches the map runtime online for this calculation only;
                    // TerminateGuidance, or leaving the page, reverts it to the app setting.
                    Action goOnline = () =>
                    {
                        ForceOnline();

                        analytics.LogEvent("Offline_mode_Temporary_Online_Allowed", 0, "param", "calculation");
                        CalculateRouteAndStartGuidance();
                    };

                    RoutingErrorDialogPresenter.ShowGoOnlineDialog(goOnline, terminateGuidance, navigationPage as ApplicationPage);
                }
                else
                {
                    terminateGuidance();
                    RoutingErrorDialogPresenter.ShowGenericRoutingFailureDialog(navigationPage as ApplicationPage);
                }
            }
            else
            {
                terminateGuidance();
                RoutingErrorDialogPresenter.ShowGenericRoutingFailureDialog(navigationPage as ApplicationPage);
            }
        }

        /// <summary>
        /// Marks the route settings as changed so ResumeGuidance recalculates after the user
        /// returns. The query value is the boolean's text, True or False.
        /// </summary>
        private void ShowRouteSettings()
        {
            routeSettings.HasChanges = true;
            string uri = "/Pages/RouteSettingsPage.xaml?ShowSaveAsDefaults=" +
                         ApplicationModel.Instance.GuidanceMode;
            NavigationHelper.Navigate(uri);
        }

        /// <summary>
        /// Only the maneuver panel and the guidance overlay stop here. The guidance service is not
        /// stopped, so ResumeGuidance can continue from where it was.
        /// </summary>
        private void PauseGuidance()
        {
            maneuverPanelPresenter.Stop();
            RemoveGuidance();
        }

        /// <summary>
        /// Has three outcomes. A restart request ends and restarts guidance with the panning flag
        /// cleared. Changed route settings clear the drawn routes and recalculate. Otherwise the
        /// panel, tracking, dashboard and overlay resume, and the routes are redrawn from the
        /// service's current route.
        /// </summary>
        private void ResumeGuidance()
        {
            if (ApplicationModel.Instance.RestartGuidance)
            {
                isPanning = false;
                ApplicationModel.Instance.RestartGuidance = false;
                TerminateGuidance(useAnimation: false);
                StartGuidance(useAnimation: false);
                return;
            }

            if (routeSettings.HasChanges)
            {
                routeSettings.HasChanges = false;

                RemoveRoutesFromMap();
                RecalculateRoute();
                return;
            }

            maneuverPanelPresenter.Start();
            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.GuidanceTracking);

            if (isPanning || isZooming)
            {
                StartSpeedLevelObserver();
            }
            SetupMapTracking();

            dashboardPresenter.Resume();

            ShowGuidance();
            // Removing before adding forces AddRoutesToMap to draw the current route, which may
            // have changed while the page was away.
            RemoveRoutesFromMap();
            AddRoutesToMap();
        }

        /// <summary>
        /// Undoes StartGuidance. It stops the service only in guidance or simulation mode, removes
        /// the overlay and routes, switches to assistance tracking, and drops the maneuver panel so
        /// the next StartGuidance creates a new one. The panel slides out only when the map was not
        /// panned. The model's drive mode is not changed here. Route settings go back to their
        /// defaults, and a forced online connection is reverted.
        /// </summary>
        private void TerminateGuidance(bool useAnimation = false)
        {
            bool isOpen = isPanning;
            double slideAnimationDuration = useAnimation
                ? SLIDE_IN_OUT_ANIMATION_DURATION
                : 0;

            if (guidance.Mode == GuidanceMode.SimulationMode || guidance.Mode == GuidanceMode.GuidanceMode)
            {
                guidance.Stop();
            }
            
            StopTrafficView();
            RemoveGuidance();
            RemoveRoutesFromMap();

            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.AssistanceTracking);
            SetupMapTracking();
            SetupMapViewport(slideAnimationDuration);
            dashboardPresenter.IsGuidanceMode = false;

            DrawerMenu.UnsubscribeControl(navigationPage.ManeuverPanel);

            if (maneuverPanelPresenter != null)
            {
                maneuverPanelPresenter.Stop();
                if (!isOpen)
                {
                    maneuverPanelPresenter.SlideOut(slideAnimationDuration);
                }
                maneuverPanelPresenter = null;
            }

            if (forcedOnline)
            {
                RevertForceOnline();
            }

            routeSettings.RestoreDefaults();
        }

        /// <summary>
        /// Sets the runtime connection online regardless of the app setting and records that, so
        /// the change can be reverted.
        /// </summary>
        private void ForceOnline()
        {
            ApplicationService.NmaaRuntime.Connection.Online = true;
            forcedOnline = true;
        }

        /// <summary>
        /// The flag is cleared in every case; the connection goes back to the app's online setting
        /// only when no helicopter view is active.
        /// </summary>
        private void RevertForceOnline()
        {
            forcedOnline = false;
            if (helicopterViewPresenter == null)
            {
                // if we want to do a forced offline transition because other traffic operation is active
                // it will be reverted then, so skip this
                ApplicationService.NmaaRuntime.Connection.Online = appSettings.Online;
            }
        }

        /// <summary>
        /// Adds the minutes since the last stamp to the orientation that was current, optionally
        /// logs both totals rounded to whole minutes, and then restarts timing in the page's
        /// present orientation. Example: 12.5 portrait minutes are logged as 12, because Math.Round
        /// rounds halves to the even number by default. The totals are not reset after logging.
        /// </summary>
        private void SaveOrientationTime(bool LogNAC = false)
        {
            if (orientationChangeStamp.HasValue)
            {
                TimeSpan timePassed = DateTime.Now.Subtract(orientationChangeStamp.Value);

                if (isCurrentOrientationLandscape)
                {
                    timeSpentInLandscape += timePassed.TotalMinutes;
                }
                else
                {
                    timeSpentInPortrait += timePassed.TotalMinutes;
                }
            }

            if (LogNAC)
            {
                var prop = new Dictionary<string, string>();
                prop["Portrait"] = Math.Round(timeSpentInPortrait).ToString();
                prop["Landscape"] = Math.Round(timeSpentInLandscape).ToString();
                analytics.LogEvent("NavigationPageOrientation", 0, prop);
            }

            this.isCurrentOrientationLandscape = navigationPage.Orientation.IsLandscape();
            this.orientationChangeStamp = DateTime.Now;
        }

        /// <summary>
        /// Restarts timing and zeroes both totals. OnNavigatedTo calls it when navigating back to
        /// an existing page instance.
        /// </summary>
        private void ResetOrientationTime()
        {
            this.isCurrentOrientationLandscape = navigationPage.Orientation.IsLandscape();
            this.orientationChangeStamp = DateTime.Now;
            this.timeSpentInPortrait = 0;
            this.timeSpentInLandscape = 0;
        }

        /// <summary>
        /// Unsubscribes first, so only the first position fix triggers a calculation.
        /// </summary>
        private void OnStartupPositionAdquired(object sender, EventArgs<DeviceGeoCoordinate> e)
        {
            positioning.PositionChanged -= OnStartupPositionAdquired;

            CalculateRouteAndStartGuidance();
        }

        private void OnOpenSpeedSettings(object sender, System.Windows.Input.GestureEventArgs e)
        {
            AdvanceDashboardModes mode = AdvanceDashboardModes.SpeedLimit;
            OpenAdvancedDashboard(mode);
        }

        /// <summary>
        /// Outside guidance, the distance and time tiles both open the DistanceAssistance view.
        /// </summary>
        private void OnOpenDistanceSettings(object sender, System.Windows.Input.GestureEventArgs e)
        {
            AdvanceDashboardModes mode = ApplicationModel.Instance.GuidanceMode
                ? AdvanceDashboardModes.Distance
                : AdvanceDashboardModes.DistanceAssistance;
            OpenAdvancedDashboard(mode);
        }

        private void OnOpenTimeSettings(object sender, System.Windows.Input.GestureEventArgs e)
        {
            AdvanceDashboardModes mode = ApplicationModel.Instance.GuidanceMode
                ? AdvanceDashboardModes.Time
                : AdvanceDashboardModes.DistanceAssistance;
            OpenAdvancedDashboard(mode);
        }


        private void OnCompassButtonTapped(object sender, EventArgs e)
        {
            AdvanceDashboardModes mode = AdvanceDashboardModes.MapOrientation;
            OpenAdvancedDashboard(mode);
        }

        private void OnStopNavigationButtonClicked(object sender, EventArgs e)
        {
            ShowStopGuidanceDialog();
        }

        private void OnStopMyRouteAssistanceButtonClicked(object sender, EventArgs e)
        {
            ShowStopMyRouteAssistanceDialog();
        }

        /// <summary>
        /// Lays out the viewport again after a 200 delay rather than at once.
        /// </summary>
        private void OnMyRouteAssistanceStarted(object sender, EventArgs e)
        {
            Deferred.Execute(() =>
            {
                SetupMapViewport();
            }, 200);
        }

        /// <summary>
        /// The viewport update is queued, while the switch from my-route assistance to plain
        /// assistance happens immediately.
        /// </summary>
        private void OnMyRouteAssistanceEnded(object sender, EventArgs<int> e)
        {
            Deferred.Execute(() =>
            {
                SetupMapViewport();
            }, 200);

            TerminateMyRouteAssistance();
            StartAssistance();
        }

        /// <summary>
        /// Asks before leaving my-route assistance. On confirmation, the end point becomes the
        /// selected destination and guidance is calculated toward it.
        /// </summary>
        private void OnMyRouteNavigateToEndPoint(object sender, EventArgs<Destination> e)
        {
            navigationPage.ShowMyRouteCalculateRouteDialog(e.Value.Title, () =>
            {
                TerminateMyRouteAssistance();

                ApplicationModel.Instance.SelectedDestination = e.Value;
                CalculateRouteAndStartGuidance();
            });
        }

        /// <summary>
        /// While guidance is paused with the page away, route changes are skipped; ResumeGuidance
        /// redraws the routes on return.
        /// </summary>
        private void OnRerouteBegin()
        {
            if (pausedMode != ApplicationModel.DriveMode.Guidance)
            {
                SetupMapTracking();
                RemoveRoutesFromMap();
            }
        }

        /// <summary>
        /// Restores tracking after the reroute and draws the new route, again only when guidance is
        /// not paused.
        /// </summary>
        private void OnRerouteEnd()
        {
            if (pausedMode != ApplicationModel.DriveMode.Guidance)
            {
                SetupMapTracking();
                AddRoutesToMap();
            }
        }

        /// <summary>
        /// Logged as a finished navigation; the page then returns to assistance.
        /// </summary>
        private void OnDestinationReached(object sender, EventArgs e)
        {
            AnalyticsHelper.LogNavigationDoneSearchEvent("NavigationFinished", 1);

            ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Assistance;
            TerminateGuidance(useAnimation: true);
            StartAssistance();
        }

        /// <summary>
        /// This observer runs while the map is panned or zoomed, or while the drawer is open.
        /// Unless the user is touching the map or picking from it, a speed change stops the
        /// observer and collapses the view: an open drawer closes first, and otherwise the map
        /// returns to tracking.
        /// </summary>
        private void OnSpeedLevelChanged(object sender, EventArgs e)
        {
            bool hasUserInteraction = mapPresenter.HasUserInteraction || pickFromMapPresenter.IsActive;

            if (!hasUserInteraction)
            {
                StopSpeedLevelObserver();
                analytics.LogEvent("MapMinimized", 0, "Source", "SpeedTrigger");
                if (DrawerMenu.IsOpen())
                {
                    DrawerMenu.Close(useAnimation: true);
                }
                else
                {
                    SetTrackingState();
                }
            }
        }

        /// <summary>
        /// Any pan or pinch cancels the pending startup drawer opening. With the drawer open, the
        /// gesture only closes it. Otherwise the first gesture maximizes the map, and later
        /// gestures while panning do nothing more.
        /// </summary>
        private void OnMapUserInteractionStarted(object sender, EventArgs e)
        {
            if (startupDrawerMenuOpen.IsRunning)
            {
                startupDrawerMenuOpen.Cancel();
            }

            if (DrawerMenu.IsOpen())
            {
                DrawerMenu.Close(useAnimation: true);
            }
            else if (!isPanning)
            {
                mapTrackerPresenter.SetTrackingMode(MapTrackingMode.NotTracking, useAnimation: true);
                SetPanningState();

                analytics.LogEvent("MapMaximized", 0);
            }
        }

        private void OnDashboardValuesReset(object sender, EventArgs e)
        {
            guidance.ResetTrackingValues();
            dashboardPresenter.Update();
        }

        /// <summary>
        /// A zoom while tracking keeps tracking but turns auto-zoom off; a zoom while panning
        /// leaves the state alone. Any ongoing tracker move is cancelled in both cases.
        /// </summary>
        private void OnUserZoomLevelChanged(object sender, EventArgs e)
        {
            if (!isPanning)
            {
                SetZoomedTrackingState(active: true);
            }

            mapTrackerPresenter.CancelCurrentMove();

            if (startupDrawerMenuOpen.IsRunning)
            {
                startupDrawerMenuOpen.Cancel();
            }
        }

        /// <summary>
        /// Logged as the map being minimized, then returns to tracking.
        /// </summary>
        private void OnBackToMyPositionTapped(object sender, EventArgs e)
        {
            analytics.LogEvent("MapMinimized", 0, "Source", "ReturnToMyPositionPressed");
            SetTrackingState();
        }

        private void OnMapSettingsChanged(object sender, EventArgs e)
        {
            SetupMapPerspective();
        }

        private void OnGuidanceSettingsChanged(object sender, EventArgs e)
        {
            SetupMapViewport();
        }

        /// <summary>
        /// Opening the drawer cancels the startup opening and hides the zoom buttons. On a deferred
        /// call it then pauses the dashboard, disables map gestures and lays out the viewport
        /// again. The speed observer is started, so a speed change closes the drawer again.
        /// </summary>
        private void OnMenuOpened(object sender, EventArgs e)
        {
            if (startupDrawerMenuOpen.IsRunning)
            {
                startupDrawerMenuOpen.Cancel();
            }

            mapPresenter.ZoomButtonsVisible = false;

            Deferred.Execute(() =>
            {
                dashboardPresenter.Pause();

                mapPresenter.DisablePanAndPinch();
                SetupMapViewport();
            });

            StartSpeedLevelObserver();
        }

        /// <summary>
        /// When the drawer is closed other than by SetTrackingState, the back-to-position button
        /// slides out, the viewport is redone and the speed observer stops; SetTrackingState
        /// already did those steps when it closed the drawer. The dashboard and map gestures resume
        /// on a deferred call.
        /// </summary>
        private void OnMenuClosed(object sender, EventArgs e)
        {
            if (!closedBySetTrackingState)
            {
                mapPresenter.SlideOutBackToMyPosition();
                SetupMapViewport();

                StopSpeedLevelObserver();
            }

            mapPresenter.WatermarkVisible = false;
            mapPresenter.ZoomButtonsVisible = true;
            closedBySetTrackingState = false;

            Deferred.Execute(() =>
            {
                dashboardPresenter.Resume();
                mapPresenter.EnablePanAndPinch();
            });
        }

        /// <summary>
        /// Restores the page when it is shown. A fresh instance loads the persisted map state and
        /// the last known center; a tombstoned instance restores panning, zooming, map state and
        /// the helicopter view from page state. Then it subscribes to guidance, updates the drawer
        /// tiles, and either handles a launch query or resumes or starts the drive mode through
        /// SetupNavigation.
        /// </summary>
        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            IDictionary<string, object> pageState = navigationPage.PageState;
            navigationPage.Visibility = Visibility.Visible;
            navigationPage.DrawerMenu.Cache = new BitmapCache();

            SetupMapPerspective();

            // The map state restore and the favorite icons presenter are set up only for a new
            // page instance; returning to a live instance keeps the existing ones.
            if (navigationPage.IsNewPageInstance)
            {
                if (!navigationPage.ComingBackFromTombstoning)
                {
                    mapPresenter.LoadPersistedState();

                    DeviceGeoCoordinate lastKnownCenter = ApplicationModel.Instance.LastKnownMapCenter;
                    if (lastKnownCenter != null && !lastKnownCenter.IsUnknown)
                    {
                        mapPresenter.Center = lastKnownCenter;
                    }
                }
                else
                {
                    isPanning = pageState.LoadValueFrom("IsPanning", false);
                    isZooming = pageState.LoadValueFrom("IsZooming", false);

                    mapPresenter.LoadStateFrom(pageState);
                    if (isPanning)
                    {
                        DrawerMenu.Fullscreen(useAnimation: false);
                    }

                    // The helicopter view is restarted only when a connection is available;
                    // otherwise the panned state is collapsed back to tracking on a deferred call.
                    bool wasHelicopterViewActive = pageState.LoadValueFrom("IsHelicopterView", false);
                    if (wasHelicopterViewActive)
                    {
                        if (ApplicationContext.Services.NetworkInfo.IsConnectionAvaliable())
                        {
                            StartHelicopterView();
                        }
                        else
                        {
                            Deferred.Execute(SetTrackingState);
                        }
                    }
                }

                favoriteIconsPresenter = new FavoriteIconsPresenter(mapPresenter);
                favoriteIconsPresenter.FavoriteSelected += OnFavoriteSelected;

                pickFromMapPresenter.AttachFavoriteIconsPresenter(favoriteIconsPresenter);
            }

            SubscribeToGuidance();

            locationBarPresenter.Start();
            mapPresenter.StartInteractiveCompass();
            SetupMapControlsVisibility(useAnimation: false);

            TimeSpan? timeSinceLastSuccessfulSubmit =
                FeedbackConfig.GetTimeSinceLastSuccessfulSubmit(AppResources.Get<string>("NPS.ProjectId"),
                    ApplicationService.GetCurrentVersionNumber());
            // Example: a last submit 30 hours ago enables the tile, one 5 hours ago disables it,
            // and no recorded submit enables it.
            navigationPage.IsFeedbackTileEnabled = (!timeSinceLastSuccessfulSubmit.HasValue || (timeSinceLastSuccessfulSubmit.Value.TotalHours >= FEEDBACK_TRESHOLD_HOURS));
            navigationPage.IsSignedIn = accountService.SignedInAccount != null;

            // Upgrade is offered only without a global license and with the upgrade feature
            // switched on.
            bool isUpgradePossible = !LicenseHelper.IsGlobalLicense(ApplicationContext.Services.LicenseService) &&
                                     FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.PossibilityToUpgrade);
            navigationPage.IsUpgradePossible = isUpgradePossible;

            navigationPage.IsOnline = appSettings.Online;

            DrawerMenu.UpdateMenuGridLayout();

            IDictionary<string, string> queryParameters = navigationPage.NavigationContext.QueryString;
            // A launch query is honored only on a fresh, non-tombstoned instance with a valid
            // destination; every other arrival goes through SetupNavigation.
            if (navigationPage.IsNewPageInstance &&
                !navigationPage.ComingBackFromTombstoning &&
                InternalUriHelper.HasValidTargetDestination(queryParameters))
            {
                HandleParamStart(queryParameters);
            }
            else
            {
                // Returning by back navigation during guidance resets pick-from-map on a deferred
                // call, before the mode resumes.
                if (e.NavigationMode == NavigationMode.Back && e.IsNavigationInitiator &&
                    ApplicationModel.Instance.CurrentDriveMode == ApplicationModel.DriveMode.Guidance)
                {
                    Deferred.Execute(() => ResetPickFromMap());
                }

                SetupNavigation();
            }

            SetupMapControlsVisibility(useAnimation: false);

            if (e.NavigationMode == NavigationMode.Back)
            {
                FwUtils.AddDarkTheme();
            }

            if (myRouteAvailability.IsEnabled)
            {
                mapPresenter.ShowMyRoute();
            }

            pickFromMapPresenter.NavigatedToPage(pageState, e, navigationPage.ComingBackFromTombstoning, navigationPage.IsNewPageInstance);

            // Orientation totals restart when returning to a live instance, after OnNavigatedFrom
            // has logged them.
            if (e.NavigationMode == NavigationMode.Back && !navigationPage.IsNewPageInstance && !navigationPage.ComingBackFromTombstoning)
            {
                ResetOrientationTime();
            }

            // We need to do this long after, so it happens outside this callstack (otherwise it doesn't remove the backEntry)
            Deferred.Execute(() => NavigationHelper.RemoveAllBackEntries(), 100);

            // Re-adds the layout children detached before an external navigation, then lays out
            // and shows the page again with a fresh bitmap cache.
            RestoreVisualTree();
            (navigationPage as NavigationPage).UpdateLayout();
            navigationPage.Visibility = Visibility.Visible;
            navigationPage.DrawerMenu.Cache = new BitmapCache();
        }

        /// <summary>
        /// Ignored while the traffic drawer is open. Otherwise it enters the panning state like
        /// SetPanningState, but without that method's early return and without the 170 delay before
        /// listening, and then passes the tapped favorite to LoadNonPickedDestination.
        /// </summary>
        private void OnFavoriteSelected(object sender, EventArgs<Destination> e)
        {
            if (mapPresenter.Map.RawTrafficControl.IsDrawerOpen)
            {
                return;
            }

            isPanning = true;

            mapTrackerPresenter.SetTrackingMode(MapTrackingMode.NotTracking, useAnimation: true);
            DrawerMenu.Fullscreen(true);

            SetupMapViewport();
            SetupMapControlsVisibility(useAnimation: false);

            StartSpeedLevelObserver();

            pickFromMapPresenter.StartListeningPickFromMap();
            pickFromMapPresenter.LoadNonPickedDestination(e.Value);
        }
        
        /// <summary>
        /// PauseMode records the running mode together with its resume and terminate actions; the
        /// parts shared by every mode are then paused here.
        /// </summary>
        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            locationBarPresenter.Stop();
            mapPresenter.SlideOutBatteryIcon();
            mapPresenter.StopInteractiveCompass();

            PauseMode(ApplicationModel.Instance.CurrentDriveMode);

            dashboardPresenter.Pause();
            mapTrackerPresenter.SetTrackingMode(MapTrackingMode.NotTracking, useAnimation: true);
            positionIconPresenter.SetTrackingMode(PositionIconTrackingMode.NotTracking);

            StopSpeedLevelObserver();

            if (myRouteAvailability.IsEnabled)
            {
                mapPresenter.RemoveMyRoute();
            }

            UnsubscribeFromGuidance();

            ApplicationModel.Instance.LastKnownMapCenter = mapPresenter.Center;

            if (navigationPage != null)
            {
                IDictionary<string, object> pageState = navigationPage.PageState;

                // Forward navigation saves panning, zooming, helicopter view and map state into
                // page state so a tombstoned instance can restore them; back navigation persists
                // the map state instead, which a fresh instance loads.
                if (pageState != null && e.NavigationMode != NavigationMode.Back)
                {
                    pageState["IsZooming"] = isZooming;
                    pageState["IsPanning"] = isPanning;
                    pageState["IsHelicopterView"] = helicopterViewPresenter != null;
                    mapPresenter.SaveStateTo(pageState);
                }
                else
                {
                    mapPresenter.PersistState();
                }
            }

            pickFromMapPresenter.NavigatedFromPage();

            if (panningStartedDeferred != null)
            {
                panningStartedDeferred.Cancel();
            }

            // A forced online connection is reverted whenever the page is left.
            if (forcedOnline)
            {
                RevertForceOnline();
            }

            // Logs the orientation totals and restarts timing.
            SaveOrientationTime(true);
        }

        /// <summary>
        /// Only navigations to external addresses do this work: the page's layout children are
        /// detached and kept in visualTreeSafe, the page is hidden, the drawer's bitmap cache is
        /// dropped and a garbage collection is requested. RestoreVisualTree puts the children back
        /// when the page returns or the app resumes.
        /// </summary>
        private void OnNavigatingFrom(object sender, NavigatingCancelEventArgs e)
        {
            if (NavigationHelper.IsExternalAddress(e.Uri))
            {
                visualTreeSafe = (navigationPage as NavigationPage).LayoutRoot.Children.ToList();
                (navigationPage as NavigationPage).LayoutRoot.Children.Clear();
                (navigationPage as NavigationPage).UpdateLayout();
                navigationPage.Visibility = Visibility.Collapsed;
                navigationPage.DrawerMenu.Cache = null;
                GC.Collect();
            }
        }

        private void OnResumingFromBackground(object sender, EventArgs e)
        {
            RestoreVisualTree();
        }
        
        /// <summary>
        /// Re-adds the children in their saved order and clears the list, so a second call does
        /// nothing.
        /// </summary>
        private void RestoreVisualTree()
        {
            if (visualTreeSafe != null)
            {
                foreach (var element in visualTreeSafe)
                {
                    (navigationPage as NavigationPage).LayoutRoot.Children.Add(element);
                }

                visualTreeSafe = null;
            }
        }

        /// <summary>
        /// Back closes one layer at a time in this priority order, cancelling the page navigation
        /// each time: traffic drawer, advanced dashboard, pick-from-map, panned map, drawer menu,
        /// then the stop dialogs for guidance or my-route assistance. Example: with the map panned
        /// and the drawer fullscreen, back first returns to tracking. In plain assistance with
        /// nothing open, the navigation is not cancelled.
        /// </summary>
        private void OnBackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mapPresenter.TrafficControl.IsDrawerOpen)
            {
                mapPresenter.TrafficControl.CloseDrawer(false);
                e.Cancel = true;
            }
            else if (advancedDashboardPresenter != null && advancedDashboardPresenter.IsOpen())
            {
                advancedDashboardPresenter.Close();
                e.Cancel = true;
            }
            else if (pickFromMapPresenter.IsActive)
            {
                pickFromMapPresenter.HandleGoBackRoutine(() => ResetPickFromMap());
                e.Cancel = true;
            }
            else if (isPanning)
            {
                analytics.LogEvent("MapMinimized", 0, "Source", "HardwareBackButtonPressed");
                SetTrackingState();
                e.Cancel = true;
            }
            else if (DrawerMenu.IsOpen())
            {
                DrawerMenu.Close(useAnimation: true);
                e.Cancel = true;
            }
            else if (ApplicationModel.Instance.GuidanceMode)
            {
                ShowStopGuidanceDialog();
                e.Cancel = true;
            }
            else if (ApplicationModel.Instance.MyRouteAssistanceMode)
            {
                ShowStopMyRouteAssistanceDialog();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Lays out the drawer and viewport for the new orientation and closes an open drawer
        /// unless the startup opening is still pending. While panned, the map is moved linearly to
        /// its own center. The time spent in the previous orientation is then recorded.
        /// </summary>
        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            DrawerMenu.SetOrientation(e.Orientation);
            SetupMapViewport();

            if (!startupDrawerMenuOpen.IsRunning && DrawerMenu.IsOpen())
            {
                DrawerMenu.Close(useAnimation: true);
            }

            if (isPanning)
            {
                mapPresenter.MoveTo(mapPresenter.Center, Animation.Linear);
            }

            SaveOrientationTime();
        }

        /// <summary>
        /// Any page resize lays out the map viewport again.
        /// </summary>
        private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetupMapViewport();
        }

        /// <summary>
        /// Final teardown when the page leaves the back stack. My-route assistance is ended whether
        /// it is running or paused. favoriteIconsPresenter is used without a check, so
        /// OnNavigatedTo must have created it. Service and observer subscriptions are removed, and
        /// the drawer stops observing the map.
        /// </summary>
        private void OnRemovedFromJournal(object sender, JournalEntryRemovedEventArgs e)
        {
            if (ApplicationModel.Instance.MyRouteAssistanceMode || pausedMode == ApplicationModel.DriveMode.MyRouteAssistance)
            {
                TerminateMyRouteAssistance();
            }
            pickFromMapPresenter.Terminate();
            favoriteIconsPresenter.Terminate();
            dashboardPresenter.Terminate();
            mapPresenter.Terminate();
            locationBarPresenter.Terminate();
            mapTrackerPresenter.Terminate();
            positionIconPresenter.Terminate();

            if (roamingCheckPresenter != null)
            {
                roamingCheckPresenter.Terminate();
            }

            if (advancedDashboardPresenter != null)
            {
                advancedDashboardPresenter.ValuesReset -= OnDashboardValuesReset;
                advancedDashboardPresenter.Terminate();
            }

            if (maneuverPanelPresenter != null)
            {
                DrawerMenu.UnsubscribeControl(navigationPage.ManeuverPanel);
                maneuverPanelPresenter.Stop();
            }

            UnsubscribeFromGuidance();

            positioning.PositionChanged -= OnStartupPositionAdquired;
            mapSettings.MapSettingsChanged -= OnMapSettingsChanged;
            guidanceSettings.GuidanceSettingsChanged -= OnGuidanceSettingsChanged;

            StopSpeedLevelObserver();

            DrawerMenu.UnsubscribeControl(navigationPage.RichMap);
            DrawerMenu.UnsubscribeControl(navigationPage.RichMap as IDragObserver);
        }

        /// <summary>
        /// Runs only once, because it unsubscribes itself. On a fresh launch outside guidance and
        /// my-route assistance, it schedules the drawer's startup opening and replaces the
        /// cancelled placeholder, so the pan, zoom, menu and orientation handlers can still cancel
        /// it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            navigationPage.Loaded -= OnLoaded;

            bool shouldOpenMenu = !navigationPage.ComingBackFromTombstoning &&
                                  !ApplicationModel.Instance.MyRouteAssistanceMode &&
                                  !ApplicationModel.Instance.GuidanceMode;
            if (shouldOpenMenu)
            {
                startupDrawerMenuOpen = Deferred.Execute(DrawerMenu.StartUp, STARTUP_DRAWER_OPEN_DELAY);
            }
        }
    }
}
