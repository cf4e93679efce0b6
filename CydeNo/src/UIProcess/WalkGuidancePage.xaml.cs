#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Shell;
using CydeNo.Extensions;
using CydeNo.Navigation;
using CydeNo.Navigation.Mapper;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Events;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.MapEngines.Layers;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIComponents.Routes;
using CydeNo.UIComponents.Routes.RouteEngines;
using CydeNo.UIComponents.Routes.RouteEngines.NMAA;
using CydeNo.UIProcess.ViewModels;
using Environment = System.Environment;
using ScreenHelper = CydeNo.OneWorld.ScreenHelper;
using MapResolveCompletedEventArgs = CydeNo.OneWorld.MapResolveCompletedEventArgs;

#endregion

namespace CydeNo.UIProcess
{
    public partial class WalkGuidancePage : PhoneApplicationPage
    {
        protected virtual void OnInfoBubbleTapped(object sender, InfoBubbleTapEventArgs args) { }
        // Url of this page.
        internal const string PageUrl = "/CydeNo;component/UIProcess/WalkGuidancePage.xaml";

        // Key used to store walk guidance navigation message.
        private const string MessageKey = "WalkGuidancePage-Message";

        // Maneuver's icon location template formatter.
        private const string ManeuverIconLocationTemplate = "/CydeNo;component/Images/icons/dark/{0}";

        // Positions map zoom level for the 'My Position' panorama item.
        private const int MyPositionZoomLevel = 18;

        // Outer margin around the visible map area.
        private readonly Thickness outerMargin = new Thickness(25);

        // Margin of the visible map area.
        private readonly Thickness innerMargin = new Thickness(50, 150, 50, 90);

        // View model instance.
        private readonly GuidanceModel model;

        // Map control instance.
        private readonly CydeNo.UIComponents.MapControl map;

        // Stores the bounding box set by the SetView method.
        private LocationRectangle requestedBbox;

        // Stores the margin set by the SetView method.
        private Thickness requestedMargin;

        // Stores the orientation set by the SetView method.
        private int requestedOrientation;

        // Navigation should be off after loading the page.
        private bool navigateBack;

        // The guidance was manually stopped.
        private bool stoppedGuidance;

        // Maneuver update timer that only updates the map if the last updated is at least
        // 5 seconds apart from the new location.
        private readonly DispatcherTimer nextManeuverUpdateTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(5)
        };

        // The map should keep the original heading (north) to the moment the compass is tapped twice.
        private bool mapHeadingFix;

        // Re-enables heads-up mode when location feed is recovered, after being lost.
        private bool reenableHeadsUp;

        // Layer used to show route
        private readonly RouteLayer routeLayer;

        // Timer watching the GPS positioning timeout.
        private DispatcherTimer gpsTimeoutTimer;

        // Location handlers still waiting for an Available status.
        private readonly List<EventHandler<GeoCoordinate>> pendingLocationHandlers = new List<EventHandler<GeoCoordinate>>();

        /// <summary>
        /// Creates a new instance of <see cref="WalkGuidancePage" />
        /// </summary>
        public WalkGuidancePage()
        {
            this.InitializeComponent();

            // Use the empty view model until the actual view model is restored
            this.model = new GuidanceModel();
            this.DataContext = this.model;

            // Set proper flow direction
            this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;

            // Use main map instance.
            this.map = MapService.Current.MapControl;

            // Bind to proper map theme color.
            BindingOperations.SetBinding(this, SystemTray.ForegroundColorProperty, new Binding("MapThemeColor")
            {
                Source = SettingsService.Current.ApplicationSettings
            });

            // Collapse finish navigation button by default
            if (NokiaUriMapper.EntryPoint == AppEntrypoint.Protocol)
            {
                this.FinishNavigationButton.Visibility = Visibility.Collapsed;
            }

            this.routeLayer = AppLayers.RouteLayer;
        }

        /// <inheritdoc />
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The map is always null-checked and navigateBack is set when an earlier GoBack threw,
            // so the page leaves immediately. The rest of this method still runs afterwards.
            if (this.navigateBack || this.map == null)
            {
                this.GoBack();
            }

            LiveSightHelper.SetLivesightEnabled(false, AppLayers.PinLayer);
            // Map matching is turned on for guidance. OnNavigatedFrom turns it off again.
            var mapMatch = true;

            base.OnNavigatedTo(e);

            UIComponents.InfoBubble.DirectionsSecondaryActionBehavior.IsEnabled = false;

            MapService.Current.VenueWrapper.EnableVenuePageNavigation = false;

            // Check if the page is navigated to for the first time.
            if (e.NavigationMode == NavigationMode.New)
            {
                // Remove navigation message from walk guidance page.
                var msg = NavigationMessage.Current as WalkGuidanceNavigationMessage;
                // The shared message is cleared at once so that a later navigation does not pick
                // up this destination again.
                NavigationMessage.Current = null;

                if (MapsLocationWatcher.Current != null)
                    MapsLocationWatcher.Current.EnableMapMatching = mapMatch;
                this.stoppedGuidance = false;

                // Show only a message, if GPS positioning is enabled, but waiting for position fix times out.
                Action pageResetAction = async () =>
                {
                    // A silent check is made only when the app was launched from its main entry
                    // point. For other entry points, the user is told if location is disabled.
                    bool locationActive = LocationHelper.CheckPositioningEnabled(applyDefaultHandling: false, showEnableGpsMessage: NokiaUriMapper.EntryPoint != AppEntrypoint.Main);
                    if (locationActive)
                    {
                        await MapsLocationWatcher.WaitForGpsFix();
                    }

                    // If tombstoned from directions page, location might not be available (even though it was enabled when last starting walk guidance).
                    if (this.map.LocationSource.Status == LocationStatus.NotAvailable)
                    {
                        // IsLocationDisabledHandled is set so the directions page does not prompt
                        // about disabled location again.
                        NavigationMessage.Current = new DirectionsNavigationMessage(NavigationMessageType.RoutePicker, msg != null ? msg.Destination : null, new RouteOptions()) { IsLocationDisabledHandled = true };
                        NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/DirectionsPage.xaml", UriKind.Relative));
                    }
                    else
                    {
                        this.BindEvents();
                        this.GuidancePano.Loaded += this.OnGuidancePanoLoaded;

                        // When no in-memory message exists, for example on a protocol launch, the
                        // destination is parsed from a well-formed page URI.
                        if (msg == null && e.Uri != null && e.Uri.IsWellFormedOriginalString())
                        {
                            msg = WalkGuidanceUriMapper.HandleQueryString(e.Uri);
                        }

                        if (msg != null && msg.Destination != null)
                        {
                            // The message is persisted under MessageKey so that the Back branch
                            // can restore the destination after tombstoning.
                            Storage.SetTombstoneKey(MessageKey, msg);

                            // Reverse geocode a bookmarked destination if the title information is missing.
                            if (string.IsNullOrEmpty(msg.Destination.Title))
                            {
                                // A destination with an empty or null title is replaced by the
                                // reverse-geocoded place at its location before guidance starts.
                                var geo = await MapService.Current.RevGeoCoderService.GetReverseLookupAsync(msg.Destination.Location);
                                var place = geo;
                                msg.Destination = CydeNo.Services.Helper.LocationToPlace(place);
                            }

                            this.model.Destination = msg.Destination;
                            this.model.StartGuidance(msg.Destination);
                        }

                        var compassButton = this.map.CompassButton.Content as CompassButton;
                        if (compassButton != null)
                        {
                            compassButton.IsCompassAlwaysVisible = true;
                        }
                    }
                };

                // ShowTimeoutMessage is shown after 15 seconds without a settled location status.
                // pageResetAction can still run if a fix arrives later.
                this.ExecuteWhenLocationAvailable(pageResetAction, this.ShowTimeoutMessage);
            }
            // App is resumed to live.
            else if (e.NavigationMode == NavigationMode.Back)
            {
                // Restore walk guidance navigation message received from EntryPointPage.
                var msg = Storage.GetTombstoneValue<WalkGuidanceNavigationMessage>(MessageKey, null);
                if (msg != null)
                    this.model.Destination = msg.Destination;

                // On resume, an existing route with route elements means the session is still
                // alive, and only the events and panorama view are refreshed.
                Action backAction = () =>
                {
                    this.BindEvents();
                    
                    // Update panorama selection when UI is created.
                    this.UpdatePanoSelection();

                    // Restore guidance session again if needed.
                    if (this.model.Guidance.Route != null && this.model.Guidance.Route.RouteElements != null)
                    {
                        return;
                    }

                    // OnModelRestored is subscribed before Restore is called so the restoration
                    // completion is not missed. It unsubscribes itself on first use.
                    this.model.ModelRestored += this.OnModelRestored;
                    // Any partial session is stopped before it is restored, so Restore starts from
                    // a stopped model.
                    this.model.StopGuidance();                    
                    
                    // it could happen that the Model does not have destination as per the TCs(Walk0182), in that case journey rstoration would fail on the page.
                    if (this.model.Destination != null)
                    {
                        MapsLocationWatcher.Current.EnableMapMatching = mapMatch;
                        this.model.Restore();
                    }
                    else
                    {
                        // Without a restored destination no route can be rebuilt, so the page is
                        // left.
                        this.GoBack();
                    }
                };

                // No timeout callback is passed here, so on resume no timeout message is ever
                // shown.
                this.ExecuteWhenLocationAvailable(backAction);
            }

            // The visual state is applied right away from the model's current state, before any
            // deferred action has run.
            this.UpdateVisualState(this.model.CurrentState);
        }

        /// <inheritdoc />
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            MapsLocationWatcher.Current.EnableMapMatching = false;
            // LiveSight stays disabled only while the map options page is opened on top of
            // guidance. Every other navigation away re-enables it.
            if (!e.Uri.ToString().Contains("/CydeNo.OneWorld;component/Pages/MapOptionsPage.xaml"))
            {
                LiveSightHelper.SetLivesightEnabled(true, AppLayers.PinLayer);
            }

            base.OnNavigatedFrom(e);

            // Events are unbound before the guidance is stopped and cleared below, so the handlers
            // do not react to that teardown.
            this.UnbindEvents();

            MapService.Current.VenueWrapper.EnableVenuePageNavigation = true;

            // Reset map tracking mode.
            this.ResetMap();

            // Stop the current arrow guidance session.
            this.model.StopGuidance();

            // Stop next maneuver timer
            this.nextManeuverUpdateTimer.Stop();

            // Restore map view if destination has been reached and walk guidance session has ended.
            if (e.NavigationMode == NavigationMode.Back)
            {
                // Heading, heads-up and compass visibility are reset only when leaving backwards,
                // which returns the shared map to a north-up state for the previous page.
                this.map.IsHeadsUp = false;

                // Reset map orientation.
                var compassButton = this.map.CompassButton.Content as CompassButton;
                if (compassButton != null)
                {
                    this.map.Heading = 0;
                    compassButton.IsCompassAlwaysVisible = false;
                    compassButton.IsCompassAlwaysHidden = false;
                }

                var navigationMessageType = NavigationMessageType.Open;
                var destination = this.model.Destination;
                var routeOptions = new RouteOptions
                {
                    Mode = RouteProvider.TransportMode.Walk,
                    TransportToggleVisibility = true
                };

                // The directions panel opens expanded unless the destination was reached.
                var expComponentData = new ExpandableComponentData()
                {
                    IsOpen = this.model.CurrentState != GuidanceModel.GuidanceState.DestinationReached ? true : false,
                    IsUserInteracted = true
                };

                // Check if destination has been reached and end marker was clicked
                NavigationMessage.Current = new DirectionsNavigationMessage(
                    navigationMessageType,
                    destination,
                    routeOptions,
                    null,
                    expComponentData)
                {
                    InfoBubbleData = 
                    (this.model.CurrentState == GuidanceModel.GuidanceState.DestinationReached && this.map.InfoBubbleData == this.routeLayer.GetMarkerData(this.routeLayer.End))
                    ? this.routeLayer.GetMarkerData(this.routeLayer.End)
                    : null
                };
            }
            else
            {
                MapService.Current.CloseInfoBubble(false);
            }

            // Clear guidance to avoid deadlock (try to render an collection, which has been deleted by the system).
            this.model.Guidance.Clear();

            // Map matching was already switched off at the start of this method. This null-checked
            // repeat runs after the guidance is torn down.
            if (MapsLocationWatcher.Current != null)
            {
                MapsLocationWatcher.Current.EnableMapMatching = false;
            }

            UIComponents.InfoBubble.DirectionsSecondaryActionBehavior.IsEnabled = true;
        }

        /// <inheritdoc />
        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
            base.OnRemovedFromJournal(e);

            // Detach location handlers and the timeout timer that are still waiting.
            foreach (var pending in this.pendingLocationHandlers)
            {
                this.map.LocationSource.LocationChanged -= pending;
            }

            this.pendingLocationHandlers.Clear();
            this.StopTimer();
        }

        /// <inheritdoc />
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // A back press already cancelled by someone else is left alone.
            if (e.Cancel)
            {
                return;
            }

            // Once the destination is reached, back navigates without a confirmation or a cancel
            // event.
            if (this.model == null || this.model.CurrentState == GuidanceModel.GuidanceState.DestinationReached)
            {
                base.OnBackKeyPress(e);
                return;
            }

            // The cancel analytics event is fired on every confirmed-capable back press, before
            // the user answers the dialog. It is logged even if the user then chooses Cancel.
            if (CydeNo.Services.Analytics.AnalyticsService.Current != null)
            {
                var segmentations = new Dictionary<object, object>
                {
                    { CydeNo.Services.Analytics.AnalyticsService.HACObjectKeys.SearchResult, this.model.Destination },
                    { CydeNo.Services.Analytics.AnalyticsService.HACObjectKeys.Activity, CydeNo.Services.Analytics.AnalyticsService.HACActivity.WalkGuidanceCancel }
                };

                CydeNo.Services.Analytics.AnalyticsService.Current.FireAnalyticsEvent(
                    this,
                    new CydeNo.Services.Events.AnalyticsEventArgs(segmentations));
            }

            // The navigation is always cancelled here. Leaving happens only through GoBack after
            // the user confirms.
            e.Cancel = true;

            base.OnBackKeyPress(e);

            // Show confirmation dialog box.
            this.Dispatcher.BeginInvoke(() =>
            {
                // Any result other than Cancel counts as confirmation.
                if (MessageBox.Show(string.Empty,
                        CydeNo.i18n.LocalizedResourceStrings.WALKNAV_DIALOG_STOPNAV_TITLE,
                        MessageBoxButton.OKCancel) != MessageBoxResult.Cancel)
                {
                    // stoppedGuidance stops view-change and status handlers from forcing the map
                    // back into heads-up tracking while the page is leaving.
                    this.stoppedGuidance = true;
                    this.GoBack();
                }
            });
        }

        private void ShowTimeoutMessage()
        {
            MessageBox.Show(
                CydeNo.i18n.LocalizedResourceStrings.POSITIONING_GPS_FAILED_MESSAGE,
                CydeNo.i18n.LocalizedResourceStrings.COMMUNICATION_CONNECTION_TIMEOUT_CAPTION,
                MessageBoxButton.OK
                );
        }

        /// <summary>
        /// Executes the action, when a locationstatus change has been detected 
        /// </summary>
        /// <param name="action">Action to be executed when LocationStatus changes</param>
        /// <param name="timeoutCallback">Called if Location is not recived in given timeout</param>
        private void ExecuteWhenLocationAvailable(Action action, Action timeoutCallback = null)
        {
            try
            {
                // Both NotAvailable and Available count as settled states, so the action runs at
                // once. Only the states in between (for example Initializing) defer it until a
                // location update arrives with status Available.
                if (this.map.LocationSource.Status == LocationStatus.NotAvailable || this.map.LocationSource.Status == LocationStatus.Available)
                {
                    StopTimer();
                    action();
                }
                else
                {
                    // When a timeout callback is given, a fresh 15-second timer replaces any
                    // earlier one, so only one timeout can be pending. The location handler below
                    // still attaches even without a timeout callback, and it waits indefinitely
                    // for an Available status.
                    if (timeoutCallback != null)
                    {
                        StopTimer();
                        gpsTimeoutTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
                        gpsTimeoutTimer.Tick += (s, e) =>
                        {
                            try
                            {
                                // The timer is stopped before the callback runs, so the message is
                                // shown at most once per wait. The location handler stays
                                // attached, so the action can still run if a position arrives
                                // later.
                                StopTimer();
                                timeoutCallback();
                            }
                            catch (Exception)
                            {
                                // do nothing
                            }
                        };
                        gpsTimeoutTimer.SafeStart();
                    }

                    // The handler must reference itself to unsubscribe, so it is declared as null
                    // first and then assigned. Without the removal it would run the action again
                    // on every later location update.
                    EventHandler<GeoCoordinate> handler = null;
                    handler = (s, a) =>
                    {
                        try
                        {
                            // Location updates that arrive while the status is still not Available
                            // are ignored, and the handler stays attached.
                            if (this.map.LocationSource.Status != LocationStatus.Available)
                            {
                                return;
                            }

                            this.map.LocationSource.LocationChanged -= handler;
                            this.pendingLocationHandlers.Remove(handler);
                            // Stopping the timer before the action runs keeps the timeout callback
                            // from firing after the action has already executed.
                            StopTimer();

                            action();
                        }
                        catch (Exception )
                        {
                                // do nothing
                        }
                    };

                    this.map.LocationSource.LocationChanged += handler;
                    this.pendingLocationHandlers.Add(handler);
                }
            }
            catch (Exception )
            {
                // do nothing
            }
         }

        /// <summary>
        /// Stops and removes the Gps positioning timeout timer.
        /// </summary>
        private void StopTimer()
        {
            // Calling this with no active timer does nothing, so it is safe to call before every
            // start.
            if (gpsTimeoutTimer == null)
            {
                return;
            }

            gpsTimeoutTimer.SafeStop();
            this.gpsTimeoutTimer = null;
        }

        #region Event Binding Helpers

        /// <summary>
        ///     Hooks up all event callbacks.
        /// </summary>
        private void BindEvents()
        {
            // Stop gesture bubbling for this page.
            this.MapStopperGrid.StopGesturesBubbling();

            // Monitor panorama selection changed event.
            this.GuidancePano.SelectionChanged += this.OnGuidancePanoSelectionChanged;
            this.GuidancePano.Tap += this.OnGuidancePanoTapped;

            // Monitor panorama layout changes.
            this.GuidancePano.LayoutUpdated += this.OnGuidancePanoLayoutUpdated;

            // Monitor destination reach.
            this.model.DestinationReachedEvent += this.OnDestinationReachedEvent;

            // Monitor when a guidance event has triggered.
            this.model.ManeuverAvailableEvent += this.OnManeuverAvailableEvent;

            // Monitor event when a guidance state has updated
            this.model.VisualStateUpdated += this.OnModelErrorStateUpdated;

            // Monitor tracking mode changes.
            this.map.IsTrackingChanged += this.OnTrackingChanged;

            // For walk guidance page we only want InfoBubble to resize map when it is opened
            this.map.InfoBubbleOpenStateChanged += this.OnInfoBubbleOpenStateChanged;

            // Monitor mouse events to stop next maneuver mode updates.
            this.map.MouseMove += this.OnMapMouseMove;

            // Attach time out event handler
            this.map.LocationSource.StatusChanged += this.OnLocationSourceStatusChanged;

            this.map.VenueInfoBubbleTap += OnInfoBubbleTapped;
            this.map.PublicTransitInfoBubbleTap += OnInfoBubbleTapped;
            this.map.PanAndScanInfoBubbleTap += OnInfoBubbleTapped;
            this.map.MyPositionInfoBubbleTap += OnInfoBubbleTapped;

            // Handles the compass double-tap case
            CompassButton.CompassTap += this.OnCompassButtonTap;

            // Monitor next maneuver update timer.
            this.nextManeuverUpdateTimer.Tick += this.OnNextManeuverUpdateTimerTick;
        }

        private void OnLocationSourceStatusChanged(object sender, LocationStatus e)
        {
            // Any loss of the Available status arms re-enabling heads-up. The next return to
            // Available consumes that flag once.
            if (e != LocationStatus.Available)
            {
                this.reenableHeadsUp = true;
            }
            else if (this.reenableHeadsUp)
            {
                this.reenableHeadsUp = false;

                // Go back to my position item if the GPS signal is autimatically recovered
                if (this.GuidancePano.SelectedItem == this.MyPositionItem)
                {
                    if (this.stoppedGuidance)
                    {
                        return;
                    }

                    // Heads-up is restored only if the map is still tracking and the My Position
                    // item is shown. Otherwise, the flag is cleared without any effect.
                    if (this.map.IsTracking)
                    {
                        this.map.IsHeadsUp = true;
                    }
                }
            }

            this.UpdateVisualState(this.model.CurrentState);
        }

        private void OnInfoBubbleOpenStateChanged(
            object sender,
            InfoBubbleStatusEventArgs args)
        {
            // Map objects can tilt only while their info bubble is open. Closing the bubble makes
            // them flat again.
            args.MapObject.IsTiltable = args.Action == InfoBubbleStatusEventArgs.Status.Opened;
        }
        /// <summary>
        ///     Called when the size available for the <see cref="Panorama" /> changes.
        /// </summary>
        private void OnGuidancePanoLayoutUpdated(object sender, EventArgs e)
        {
            // Adjust the map's margin (without setting the map view) when the panorama control changes its height.
            this.map.HiddenMapMarginBottom = (int)this.GuidancePano.ActualHeight;
        }

        private void OnMapMouseMove(object sender, MouseEventArgs e)
        {
            this.StopNextManeuverModeUpdate();
        }

        /// <summary>
        ///     Unhooks all event callbacks.
        /// </summary>
        private void UnbindEvents()
        {
            // Clear stop gesture bubbling setting for this page.
            this.MapStopperGrid.ClearStopGesturesBubbling();

            // Clear the possibility that Loaded event has not exist in the stack
            this.GuidancePano.Loaded -= this.OnGuidancePanoLoaded;

            // Unmonitor panorama selection changed event.
            this.GuidancePano.SelectionChanged -= this.OnGuidancePanoSelectionChanged;
            this.GuidancePano.Tap -= this.OnGuidancePanoTapped;

            // Unmonitor panorama layout changes.
            this.GuidancePano.LayoutUpdated -= this.OnGuidancePanoLayoutUpdated;

            // Unmonitor destination reach.
            this.model.DestinationReachedEvent -= this.OnDestinationReachedEvent;

            // Unmonitor when a guidance event has been triggered.
            this.model.ManeuverAvailableEvent -= this.OnManeuverAvailableEvent;

            // Unmonitor event when a guidance state has updated.
            this.model.VisualStateUpdated -= this.OnModelErrorStateUpdated;

            // Unmonitor tracking mode changes.
            this.map.IsTrackingChanged -= this.OnTrackingChanged;
            // ViewChanged is not subscribed in BindEvents. It is added per view request and must
            // also be removed here.
            this.map.ViewChanged -= this.OnViewChanged;

            // Unmonitor mouse events to stop next maneuver mode updates.
            this.map.MouseMove -= this.OnMapMouseMove;

            // Unmonitor the InfoBubbleOpenStateChanged
            this.map.InfoBubbleOpenStateChanged -= this.OnInfoBubbleOpenStateChanged;

            // Detach time out event handler
            this.map.LocationSource.StatusChanged -= this.OnLocationSourceStatusChanged;

            this.map.VenueInfoBubbleTap -= OnInfoBubbleTapped;
            this.map.PublicTransitInfoBubbleTap -= OnInfoBubbleTapped;
            this.map.PanAndScanInfoBubbleTap -= OnInfoBubbleTapped;
            this.map.MyPositionInfoBubbleTap -= OnInfoBubbleTapped;

            // Unhook double-tap handler
            CompassButton.CompassTap -= this.OnCompassButtonTap;

            // Monitor next maneuver update timer.
            this.nextManeuverUpdateTimer.Tick -= this.OnNextManeuverUpdateTimerTick;

            // Unmonitor location source change event
            this.map.LocationSource.LocationChanged -= this.OnLocationChanged;
        }

        /// <summary>
        ///     Resets the map view.
        /// </summary>
        private void ResetMap()
        {
            // This is deferred through the dispatcher so it runs after the navigation-out handling
            // has finished.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                this.TriggerMyPositionMode(false);
            });
        }

        #endregion

        #region Map Managment

        /// <summary>
        /// Updates route panorama view according to the new item currently selected by the user.
        /// </summary>
        private async Task UpdatePanoSelection()
        {
            await MapService.Current.CloseInfoBubble(false);

            // Next-maneuver updates are always stopped first. They restart only when the
            // next-maneuver item is selected and a next maneuver exists.
            this.StopNextManeuverModeUpdate();

            this.TriggerMyPositionMode(this.GuidancePano.SelectedItem == this.MyPositionItem);

            if (this.GuidancePano.SelectedItem == this.RouteOverviewItem)
            {
                // Detach my position mode.
                MapService.Current.IsMapTracking = false;

                this.TriggerRouteOverviewMode();
            }
            else if (this.GuidancePano.SelectedItem == this.NextManeuverItem && this.model.NextManeuver != null)
            {
                // Detach my position mode.
                MapService.Current.IsMapTracking = false;

                this.UpdateNextManeuverView();
                this.StartNextManeuverModeUpdate();
            }
        }

        /// <summary>
        ///     Updates the panorama selection without awaiting the caller.
        /// </summary>
        private async void RefreshPanoSelection()
        {
            await this.UpdatePanoSelection();
        }

        /// <summary>
        /// Updates next maneuver view in 'NextManeuver' panorama page.
        /// </summary>
        private void UpdateNextManeuverView()
        {
            if (this.model.NextManeuver == null)
            {
                return;
            }

            var nmLocation = this.model.NextManeuver.GeoCoordinates;
            // Before the first maneuver is passed, the last reroute point stands in for the
            // current maneuver.
            var cmLocation = (this.model.CurrentManeuver == null)
                ? this.model.LastRerouteLocation
                : this.model.CurrentManeuver.GeoCoordinates;

            this.requestedBbox = LocationRectangle.CreateBoundingRectangle(cmLocation, nmLocation);

            // If intersection is calculated based on my location and
            // zone/pin does not intersect with visible area without tilt, calculate the intersection based on 2 points.
            var locationbounds = LocationRectangle.CreateBoundingRectangle(this.map.LocationSource.Location);
            // When the user is outside the box spanned by the two maneuvers during normal
            // guidance, the user's position is added to that box.
            if (!this.requestedBbox.Intersects(locationbounds) && this.model.Guidance.GuidanceMode == ManagedGuidanceMode.Normal)
            {
                this.requestedBbox = LocationRectangle.CreateBoundingRectangle(
                    cmLocation, nmLocation, this.map.LocationSource.Location);
            }

            // Rotate map in direction so that the next maneuver is always fake-positioned in top. 
            this.requestedOrientation = 0;
            // The map is rotated only if the compass was not double-tapped and the points differ.
            // Otherwise, it stays north-up.
            if (!this.mapHeadingFix && cmLocation != nmLocation)
            {
                this.requestedOrientation =
                    (int)MapMathHelper.RadianToDegree(MapMathHelper.GetAngleBetweenGeoCoordinates(cmLocation, nmLocation));

                // Negative angles are wrapped into the range 0 to 359. For example, -90 becomes
                // (360 - 90) % 360 = 270, and 450 would become 90.
                this.requestedOrientation = (360 + this.requestedOrientation)%360;
            }

            // The bottom margin follows the panorama height, so the maneuvers are not covered by
            // it.
            this.requestedMargin = new Thickness
            {
                Left = this.innerMargin.Left,
                Top = this.innerMargin.Top,
                Right = this.innerMargin.Right,
                Bottom = this.GuidancePano.ActualHeight
            };

            // Readjust the map to the new view.
            this.map.GetExtension().CancelAnimation();
            // Any running animation is frozen in place first, so the new linear view starts from
            // the current camera.
            this.StopMapAnimation();
            this.map.SetView(MapAnimationKind.Linear,
                this.requestedBbox,
                this.requestedMargin,
                this.requestedOrientation);

            // Check if the new view bounds have been changed so that the current cmlocation
            // and nmlocation are not visible there. If yes, readjust the map to fit the new view 
            // to our desired readable bounds.
            this.map.ViewChanged -= this.OnViewChanged;
            this.map.ViewChanged += this.OnViewChanged;
        }

        /// <summary>
        /// Triggers or resets fake-positioning on the map.
        /// </summary>
        /// <param name="active">true, if fake-positioning mode should be activated.</param>
        private void TriggerMyPositionMode(bool active)
        {
            if (active)
            {
                this.map.GetExtension().CancelAnimation();
                this.map.SetView(MapAnimationKind.Linear,
                    this.map.LocationSource.Location,
                    MyPositionZoomLevel,
                    this.map.LocationSource.Location.Course);

                // If intersection is calculated based on my location and
                // zone/pin does not intersect with visible area without tilt, calculate the intersection based on 2 points.
                this.map.ViewChanged -= this.OnViewChanged;
                this.map.ViewChanged += this.OnViewChanged;
            }
            else
            {
                if (this.model != null && this.model.Guidance != null)
                {
                    // Leaving My Position mode puts the guidance engine back to partial updates
                    // instead of resetting the view.
                    this.map.GetExtension().GuidanceUpdateMode = ManagedGuidanceUpdateMode.Part;
                }
            }
        }

        /// <summary>
        /// Triggers fake-positioning on the map.
        /// </summary>
        private void TriggerRouteOverviewMode()
        {
            this.map.GetExtension().CancelAnimation();
            this.StopMapAnimation();

            if (this.model.Guidance.Route != null && this.model.Guidance.Route.BoundingBox != null)
            {
                this.requestedMargin = CydeNo.UIComponents.MapControl.DefaultMargins;
                // The panorama height is added to the default bottom margin so the whole route
                // stays above it.
                this.requestedMargin.Bottom += this.GuidancePano.ActualHeight;

                this.requestedBbox = CydeNo.Services.Helper.CreateBoundingRectangle(
                    this.model.Guidance.Route.BoundingBox.North,
                    this.model.Guidance.Route.BoundingBox.West,
                    this.model.Guidance.Route.BoundingBox.South,
                    this.model.Guidance.Route.BoundingBox.East);

                this.map.SetView(
                    MapAnimationKind.Linear,
                    this.requestedBbox,
                    this.requestedMargin,
                    this.requestedOrientation = 0);

                this.map.ViewChanged -= this.OnViewChanged;
                this.map.ViewChanged += this.OnViewChanged;
            }
        }

        private void GoBack()
        {
            if (this.NavigationService.CanGoBack)
            {
                try
                {
                    this.NavigationService.GoBack();
                }
                catch (InvalidOperationException)
                {
                    this.navigateBack = true;
                }
            }
            else
            {
                // With no page to return to, settings are saved before the app terminates, so they
                // are not lost.
                SettingsService.Current.Save();
                Application.Current.Terminate();
            }
        }

        private void UpdateVisualState(GuidanceModel.GuidanceState state)
        {
            switch (state)
            {
                case GuidanceModel.GuidanceState.DestinationReached:
                    VisualStateManager.GoToState(this, "DestinationReached", false);
                    break;
                case GuidanceModel.GuidanceState.OffRoute:
                    VisualStateManager.GoToState(this, "OffRoute", false);
                    break;
                case GuidanceModel.GuidanceState.Rerouting:
                    MapService.Current.CloseInfoBubble(false);
                    VisualStateManager.GoToState(this, "Error", false);
                    break;
                case GuidanceModel.GuidanceState.NoGps:
                    VisualStateManager.GoToState(
                        this, (model == null || model.HasRouteInformation()) ? "Error" : "ErrorNoInfo", false);
                    break;
                default:
                    VisualStateManager.GoToState(this, "Normal", false);
                    break;
            }

            this.model.RefreshErrorText();
        }

        /// <summary>
        ///     Starts updating the map in next maneuver mode.
        /// </summary>
        private void StartNextManeuverModeUpdate()
        {
            // Location-driven re-centering on the next maneuver happens only in Normal guidance
            // mode.
            if (this.model.Guidance.GuidanceMode == ManagedGuidanceMode.Normal)
            {
                this.map.LocationSource.LocationChanged -= this.OnLocationChanged;
                this.map.LocationSource.LocationChanged += this.OnLocationChanged;
            }
        }

        /// <summary>
        ///     Stops updating the map in nex maneuver mode.
        /// </summary>
        private void StopNextManeuverModeUpdate()
        {
            this.map.LocationSource.LocationChanged -= this.OnLocationChanged;

            if (this.nextManeuverUpdateTimer.IsEnabled)
            {
                this.nextManeuverUpdateTimer.Stop();
            }
        }

        /// <summary>
        ///     Stop the map animation if it exists.
        /// </summary>
        private void StopMapAnimation()
        {
            // Setting the current view without animation cancels any animation in progress.
            this.map.SetView(MapAnimationKind.None, this.map.Center, this.map.ZoomLevel, this.map.Heading);
        }

        /// <summary>
        ///     Returns true if my position is within the bounds of the visible area.
        /// </summary>
        private bool IsPositionWithinVisibleBounds()
        {
            // The panorama height is removed from the bottom of the view, and a 25-pixel outer
            // margin is then removed from each side before the position is tested.
            var totalBounds = MapMathHelper.GetAdjustedViewPixelBounds(
                this.map.GetViewPixelBounds(), new Thickness(0, 0, 0, this.GuidancePano.ActualHeight));

            // Add outer side margins to the visible map area.
            var visibleArea = new Rect(
                new Point(totalBounds.Left + this.outerMargin.Left, totalBounds.Top + this.outerMargin.Top),
                new Point(totalBounds.Right - this.outerMargin.Right, totalBounds.Bottom - this.outerMargin.Bottom));

            return visibleArea.Contains(this.map.ConvertGeoCoordinateToViewportPoint(this.map.LocationSource.Location));
        }

        /// <summary>
        ///     Uses for post-readjust the map view if needed.
        /// </summary>
        private void OnViewChanged(object sender, OneWorld.MapViewChangedEventArgs args)
        {
            // This is a one-shot handler. It detaches first so that its own SetView calls below do
            // not trigger it again.
            this.map.ViewChanged -= this.OnViewChanged;

            // Disable heads-up tracking and
            // restore the map view to fake-positioned view and synchronize the map heading with the arrow.
            if (this.GuidancePano.SelectedItem == this.MyPositionItem)
            {
                if (this.stoppedGuidance)
                {
                    return;
                }

                this.map.IsTracking = true;
                this.map.IsHeadsUp = true;

                const double tolerance = 0.05;
                // The view is snapped back only when the zoom differs from 18 by more than 0.05,
                // or the center is not the user's position.
                if (Math.Abs(this.map.ZoomLevel - MyPositionZoomLevel) > tolerance ||
                    !this.map.Center.Equals(this.map.LocationSource.Location))
                {
                    this.map.SetView(MapAnimationKind.None, this.map.LocationSource.Location, MyPositionZoomLevel,
                        this.map.LocationSource.Location.Course);
                }

                if (this.model != null && this.model.Guidance != null)
                {
                    this.map.GetExtension().GuidanceUpdateMode = ManagedGuidanceUpdateMode.Part;
                }
            }
            else if (this.requestedBbox != null && !this.map.GetViewGeoBounds().GetIntersection(this.requestedBbox).Equals(this.requestedBbox))
            {
                this.map.SetView(MapAnimationKind.Linear,
                    this.requestedBbox,
                    this.requestedMargin,
                    this.requestedOrientation);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        ///     A compass-double-tap has occured;
        ///     unhook the OnTrackingChanged() and force the map heading to remain fixed.
        /// </summary>
        private void OnCompassButtonTap(object sender, GestureEventArgs e)
        {
            // Disable heading sync.
            if (this.model != null)
            {
                // Guidance is switched off so the engine stops rotating the map, and the map keeps
                // its heading until the panorama selection changes.
                this.map.GetExtension().GuidanceUpdateMode = ManagedGuidanceUpdateMode.Off;
            }

            this.mapHeadingFix = true;

            // The compass no longer has to stay visible.
            var compassButton = this.map.CompassButton.Content as CompassButton;
            if(compassButton != null)
            {
                compassButton.IsCompassAlwaysVisible = false;
            }
        }

        /// <summary>
        ///     A guidance event has occured;
        ///     if the next maneuver is the current top item of the panorama show an updated map view for the next maneuver mode.
        /// </summary>
        private async void OnManeuverAvailableEvent(
            ManagedManeuver nextManeuver, ManagedManeuver currentManeuver)
        {
            if (this.routeLayer != null && nextManeuver != null)
            {
                // When no marker exists for the current maneuver, the last route flag in the layer
                // is used as the marker to replace.
                var markerData =
                    this.routeLayer.GetMarkerData(
                        currentManeuver,
                        // if coordinates don't match, remove maneuver marker with the same timestamp
                        false);

                if (markerData == null)
                {
                    IEnumerable<TransitMarkerData> flagData =
                        this.routeLayer.MapObjects.OfType<TransitMarkerData>()
                            // Flags are created from Routes/routeGroup2 - they are the origin for number assigning - markers aren`t 
                            .Where(flag => flag.Type == RouteFlagData.FlagType.Flag);

                    foreach (var data in flagData)
                    {
                        markerData = data;
                    }
                }

                // On arrival no new icon is added, and the old marker is removed together with its
                // open info bubble.
                if (nextManeuver.ActionId == ManagedActionId.Arrive && markerData != null)
                {
                    // Remove the old map marker if destination has been reached                        
                    this.routeLayer.MapObjects.Remove(markerData);

                    // if actual InfoBubble contains the actual route marker
                    if (this.map.InfoBubbleData == markerData)
                    {
                        await MapService.Current.CloseInfoBubble(false);
                    }
                }
                else if (nextManeuver.ActionId != ManagedActionId.Arrive)
                {
                    // Create and add a new map marker for next maneuver icon (make the new icon always on the top of maneuver arrow).
                    string id = string.Format(ManeuverIconLocationTemplate, NMAAHelper.GetManeuverIcon(nextManeuver));
                    MarkerImage flagImage = RouteFlagData.CreateRouteIconFlag(new Uri(id, UriKind.RelativeOrAbsolute));

                    // Whether the info bubble belonged to the removed marker is recorded before
                    // removal, because the comparison is impossible afterwards.
                    bool hasInfoBubble = false;
                    // Remove the old map marker if new route is ready
                    if (markerData != null)
                    {
                        // if actual InfoBubble contains the actual route marker
                        hasInfoBubble = (markerData == this.map.InfoBubbleData);
                        this.routeLayer.MapObjects.Remove(markerData);
                    }

                    var settings = this.map.EnablerSettings;
                    var routeFlag = new RouteFlagData(nextManeuver, settings)
                    {
                        Type = RouteFlagData.FlagType.Flag,
                        MarkerImage = flagImage,
                        Maneuver = nextManeuver,
                    };

                    markerData = routeFlag;
                    
                    // The new flag is added after the old one is removed, so only one
                    // next-maneuver flag exists at a time.
                    this.routeLayer.MapObjects.Add(markerData);

                    // close the infobubble of the removed marker
                    if (hasInfoBubble)
                    {
                        await MapService.Current.CloseInfoBubble(false);
                    }

                }                
            }

            // Do not auto-update camera view bounds if panorama is not in next maneuver mode.
            if (this.GuidancePano.SelectedItem == this.NextManeuverItem)
            {
                this.UpdateNextManeuverView();
            }

        }

        /// <summary>
        ///     Invoked when the destination has been reached.
        /// </summary>
        private async void OnDestinationReachedEvent(object sender, EventArgs e)
        {
            // Log analytics event if analytics service is connected.
            if (CydeNo.Services.Analytics.AnalyticsService.Current != null)
            {
                var segmentations = new Dictionary<object, object>
                {
                    { CydeNo.Services.Analytics.AnalyticsService.HACObjectKeys.SearchResult, this.model.Destination },
                    { CydeNo.Services.Analytics.AnalyticsService.HACObjectKeys.Activity, CydeNo.Services.Analytics.AnalyticsService.HACActivity.WalkGuidanceFinish }
                };

                CydeNo.Services.Analytics.AnalyticsService.Current.FireAnalyticsEvent(
                    this,
                    new CydeNo.Services.Events.AnalyticsEventArgs(segmentations));
            }

            // Unsubscribe to event
            this.GuidancePano.SelectionChanged -= this.OnGuidancePanoSelectionChanged;
            this.GuidancePano.Tap -= this.OnGuidancePanoTapped;

            // The handler is removed before it is added, so a repeated destination event cannot
            // attach two click handlers.
            this.FinishNavigationButton.Click -= this.OnFinishNavigationButtonClicked;
            this.FinishNavigationButton.Click += this.OnFinishNavigationButtonClicked;

            // Re-enable map tracking once the map has been resolved.
            EventHandler<MapResolveCompletedEventArgs> handler = null;
            // Tracking is re-enabled once, after the next map resolve, and the handler then
            // removes itself.
            handler = (s, args) =>
            {
                this.map.ResolveCompleted -= handler;
                MapService.Current.IsMapTracking = true;
            };

            this.map.ResolveCompleted += handler;

            // Return to my position item.
            this.TriggerMyPositionMode(true);

            // Open end maneuver marker if exist
            var markerData = routeLayer.GetMarkerData(routeLayer.End);
            if (markerData != null)
            {
                await markerData.Open();
            }

        }

        /// <summary>
        /// Finish navigation when finish navigation button is clicked
        /// </summary>
        private void OnFinishNavigationButtonClicked(object sender, RoutedEventArgs e)
        {
            this.FinishNavigationButton.Click -= this.OnFinishNavigationButtonClicked;

            // Stop navigation and go back
            this.GoBack();
        }  

        /// <summary>
        ///     May be automatically called when resuming the app and it has been initially tombstoned.
        /// </summary>
        private void OnModelRestored(object sender, EventArgs e)
        {
            this.model.ModelRestored -= this.OnModelRestored;

            // The panorama update is deferred through the dispatcher so it runs on the UI thread
            // after the restore has finished.
            Deployment.Current.Dispatcher.BeginInvoke(async () =>
            {
                await this.UpdatePanoSelection();
            });

            // Reactivate heading syncing with the compass.
            this.map.GetExtension().GuidanceUpdateMode = ManagedGuidanceUpdateMode.Part;
        }

        private void OnModelErrorStateUpdated(object sender, GeneralEventArgs e)
        {
            this.UpdateVisualState((GuidanceModel.GuidanceState)e.Result);
        }

        /// <summary>
        ///     Triggered when the map tracking mode changes;
        ///     usually invoked when one manually drag the map or
        ///     if the map's tracking mode has been automatically reset due to e.g. connection or position issues.
        /// </summary>
        private void OnTrackingChanged(object sender, EventArgs e)
        {
            // Any tracking change switches the guidance heading updates off. Only OnModelRestored
            // and the My Position view turn them back on.
            if (this.model != null && this.map.GetExtension().GuidanceUpdateMode != ManagedGuidanceUpdateMode.Off)
            {
                this.map.GetExtension().GuidanceUpdateMode = ManagedGuidanceUpdateMode.Off;
            }

            // Attach
            if (this.map.IsTracking)
            {
                return;
            }

            // Detach
            if (this.GuidancePano.SelectedItem == this.NextManeuverItem)
            {
                this.StopNextManeuverModeUpdate();
            }
        }

        /// <summary>
        ///     Panorama selection has been changed by the user manually.
        /// </summary>
        private void OnGuidancePanoSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any panorama interaction cancels the fixed heading set by a compass double-tap.
            this.mapHeadingFix = false;

            // recently it is required to keep the compass visible
            var compassButton = this.map.CompassButton.Content as CompassButton;
            if(compassButton != null)
            {
                compassButton.IsCompassAlwaysVisible = true;
            }

            this.UpdatePanoSelection();

            // Unselect panorama building
            this.map.Layers.VenueLayer.UnselectBuilding(true);
        }

        private void OnGuidancePanoTapped(object sender, GestureEventArgs e)
        {
            this.mapHeadingFix = false;

            // recently it is required to keep the compass visible
            var compassButton = this.map.CompassButton.Content as CompassButton;
            if(compassButton != null)
            {
                compassButton.IsCompassAlwaysVisible = true;
            }

            this.UpdatePanoSelection();

            // Unselect panorama building
            this.map.Layers.VenueLayer.UnselectBuilding(true);
        }

        /// <summary>
        ///     Invoked when the panorama control has been finished loading its UI elements
        ///     and start updating the panorama view.
        /// </summary>
        private async void OnGuidancePanoLoaded(object sender, RoutedEventArgs e)
        {
            // Update the panorama view again once the location is available.
            this.ExecuteWhenLocationAvailable(this.RefreshPanoSelection);

            if (this.model != null)
            {
                await this.UpdatePanoSelection();
            }
        }

        /// <summary>
        ///     Invoked when next maneuver timer is elapsed.
        /// </summary>
        private void OnNextManeuverUpdateTimerTick(object sender, EventArgs e)
        {
            // The timer is one-shot, so each out-of-view period causes at most one re-center every
            // 5 seconds.
            if (this.nextManeuverUpdateTimer.IsEnabled)
            {
                this.nextManeuverUpdateTimer.Stop();
            }

            this.UpdateNextManeuverView();
        }

        /// <summary>
        ///     Update next maneuver based on user's location.
        /// </summary>
        private void OnLocationChanged(object sender, GeoCoordinate e)
        {
            // The timer is started only when the user's position leaves the visible area. A
            // running timer is not restarted, so there is one update per 5-second window.
            if (!this.IsPositionWithinVisibleBounds() && !this.nextManeuverUpdateTimer.IsEnabled)
            {
                this.nextManeuverUpdateTimer.Start();
            }
        }

        #endregion
    }
}
