/*
 * Shows a stored commute's first three tracks on a map and in a track browser, and leads into
 * route assistance when the user presses start or a speed change arrives. Setup reads services and
 * the current commute and track ids, builds the map and track browser presenters, hooks page and
 * map events, and starts two dispatcher timers: one refreshes traffic and one briefly ignores
 * speed changes. Navigation events block or allow route storage sync, restore or save panning
 * state, and fit the map to the commute's bounding box. The isPanning flag switches layout between
 * overview and free map use, and removal from the journal unhooks the timers and observers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using Drive.Common.Assets.i18n;
using Drive.Entities;
using Drive.Entities.Enums;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Presenters.Controls;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Controls;
using Nokia.CALTATO;
using IApplicationContext = Drive.FrameworkExtensions.IApplicationContext;

namespace Drive.Presenters.Pages
{
    public class CommuteOverviewPagePresenter : ApplicationPagePresenter
    {
        /// <summary>
        /// Zoom level set on a new page instance together with the initial center, before any
        /// bounding-box fit changes the view.
        /// </summary>
        const int DEFAULT_ZOOM_LEVEL = 14;
        /// <summary>
        /// Length in milliseconds of the guard window after setup or a track selection change
        /// during which speed level changes are ignored.
        /// </summary>
        const int SPEED_TRIGGER_THRESHOLD = 3000;

        ICommuteOverviewPage commuteOverviewPage;
        ITrackBrowserPresenter trackBrowserPresenter;
        IRichMapPresenter mapPresenter;
        IPositionIconPresenter positionIcon;

        IMyRouteService myRoute;
        IMyRouteStorageService myRouteStorage;
        IPositioningService positioning;
        ISpeedLevelService speedLevelObserver;
        IFavoritesService favorites;
        IAnalyticsService analytics;
        ITrafficSettingsService trafficSettings;

        /// <summary>
        /// Resolved from the commute end in SetupEndPosition; its position places the destination
        /// icon.
        /// </summary>
        Destination endPosition;

        ICommute selectedCommute;
        ICommuteOverview commuteOverview;
        IMapIcon endWaypointIcon;

        Size pageSize;
        /// <summary>
        /// Pending delayed zoom from ZoomToBoundingBox, kept so a newer request can cancel one that
        /// has not yet run.
        /// </summary>
        Deferred zoomToBoundingBoxDeferred;
        /// <summary>
        /// True while the user has taken over the map; it decides viewport size, traffic flow
        /// display and whether size and orientation changes refit the bounding box.
        /// </summary>
        bool isPanning;

        /// <summary>
        /// Set by RestartSpeedTriggerGuardTimer and cleared when the guard timer ticks; while it is
        /// set, OnSpeedLevelChanged does nothing.
        /// </summary>
        bool ignoreSpeedChanges;
        DispatcherTimer trafficUpdateTimer;
        DispatcherTimer speedTriggerGuardTimer;

        public override void Setup(IPage page)
        {
            var services = (IApplicationContext)ApplicationContext;
            myRoute = services.Services.MyRoute;
            myRouteStorage = services.Services.MyRouteStorage;
            positioning = services.Services.Positioning;
            speedLevelObserver = services.Services.SpeedLevelObserver;
            favorites = services.Services.FavoritesService;
            analytics = services.Services.Analytics;
            trafficSettings = services.Services.TrafficSettings;

            // The page must implement ICommuteOverviewPage; otherwise the as cast yields null and
            // the map presenter cannot be built.
            commuteOverviewPage = page as ICommuteOverviewPage;
            mapPresenter = new RichMapPresenter(commuteOverviewPage.MapControl);
            positionIcon = new PositionIconPresenter(mapPresenter);

            mapPresenter.SetMapControlsVisibility(false);
            mapPresenter.CompassButtonVisibile = false;
            mapPresenter.HelicopterViewButtonVisibile = false;
            mapPresenter.PanningStarted += OnMapPanningStarted;
            mapPresenter.Tap += OnMapUserInteraction;
            mapPresenter.PinchStarted += OnMapUserInteraction;
            mapPresenter.SetCompassButtonEnabled(false);

            page.NavigatedTo += OnPageNavigatedTo;
            page.NavigatedFrom += OnPageNavigatedFrom;
            page.RemovedFromJournal += OnPageRemovedFromJournal;
            page.OrientationChanged += OnOrientationChanged;
            page.BackKeyPress += OnBackKeyPressed;

            pageSize = ScreenResolutionHelper.GetVirtualPageSize(page.Orientation);
            commuteOverviewPage.SizeChanged += OnPageSizeChanged;

            // Both ids are read with .Value, so the application model must hold them before Setup
            // runs, or the nullable access throws.
            var commuteId = ApplicationModel.Instance.CurrentCommuteId.Value;
            var trackId = ApplicationModel.Instance.CurrentTrackId.Value;

            selectedCommute = myRouteStorage.GetCommuteById(commuteId);
            commuteOverview = myRoute.CreateCommuteOverview();
            // Only the first three tracks are drawn; the same Take(3) limit is used for the track
            // browser, traffic updates and start logging.
            foreach (var track in selectedCommute.Tracks.Take(3))
            {
                commuteOverview.ShowTrack(track, TrackOrder.TopMost);
            }

            mapPresenter.ShowMyCommuteOverview(commuteOverview);
            trackBrowserPresenter = new TrackBrowserPresenter(commuteOverviewPage.TrackBrowserControl);
            trackBrowserPresenter.Bind(selectedCommute.Tracks.Take(3));
            trackBrowserPresenter.SelectionChanged += OnSelectionChanged;
            trackBrowserPresenter.StartButtonClick += OnStartButtonClicked;
            trackBrowserPresenter.SetSelectedTrackById(trackId);
            // Traffic is fetched once right away, so the first figures do not wait for the timer's
            // first tick.
            UpdateTraffic();

            trafficUpdateTimer = new DispatcherTimer();
            trafficUpdateTimer.Interval = MyRouteService.TRAFFIC_UPDATE_INTERVAL;
            trafficUpdateTimer.Tick += OnTrafficUpdateTimerTick;
            trafficUpdateTimer.Start();

            // RestartSpeedTriggerGuardTimer checks for null, so a call made before this timer
            // exists only sets the ignore flag.
            speedTriggerGuardTimer = new DispatcherTimer();
            speedTriggerGuardTimer.Tick += OnSpeedTriggerGuardTimerTicked;
            speedTriggerGuardTimer.Interval = TimeSpan.FromMilliseconds(SPEED_TRIGGER_THRESHOLD);
            // Opens the first guard window, so speed changes in the first three seconds after
            // setup are ignored.
            RestartSpeedTriggerGuardTimer();
        }

        void OnBackKeyPressed(object sender, CancelEventArgs e)
        {
            // An open traffic drawer is closed first and panning mode is left second. Each of
            // these cancels the back navigation, and only when neither applies does the page
            // navigate back.
            if(mapPresenter.TrafficControl.IsDrawerOpen)
            {
                mapPresenter.TrafficControl.CloseDrawer(false);
                e.Cancel = true;
                return;
            }

            if(isPanning)
            {
                e.Cancel = true;
                StopPanning();
            }
        }

        void OnMapPanningStarted(object sender, EventArgs e)
        {
            // Panning, tap and pinch all enter panning mode once; further events while already
            // panning change nothing.
            if(isPanning == false)
            {
                StartPanning();
            }
        }

        void OnMapUserInteraction(object sender, EventArgs e)
        {
            if(isPanning == false)
            {
                StartPanning();
            }
        }

        void OnStartButtonClicked(object sender, EventArgs e)
        {
            StartMyRouteAssistance();
        }

        void OnSelectionChanged(object sender, EventArgs e)
        {
            // Redraws the chosen track without changing stacking order, then restarts the guard so
            // a speed change right after choosing a track does not start assistance.
            commuteOverview.ShowTrack(trackBrowserPresenter.SelectedTrack, TrackOrder.UnChanged);
            mapPresenter.InvalidateMap();
            RestartSpeedTriggerGuardTimer();
        }

        void OnTrafficUpdateTimerTick(object sender, EventArgs e)
        {
            UpdateTraffic();
        }

        void OnSpeedTriggerGuardTimerTicked(object sender, EventArgs e)
        {
            // The timer stops itself, so each guard is a single window rather than a repeating
            // tick.
            speedTriggerGuardTimer.Stop();
            ignoreSpeedChanges = false;
        }

        void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            trackBrowserPresenter.Orientation = commuteOverviewPage.Orientation;
            SetupMapViewport();

            // Outside panning the map is refit to the commute; while panning, the user's view is
            // kept.
            if(!isPanning)
            {
                SetupBoundingBox();
            }
        }

        void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            pageSize = e.NewSize;

            SetupMapViewport();
            if(!isPanning)
            {
                SetupBoundingBox();
            }
        }

        void OnSpeedLevelChanged(object sender, EventArgs e)
        {
            // Starts assistance marked as speed triggered, unless the user has touched the map or
            // the guard window is still open.
            if(!(mapPresenter.HasUserInteraction || ignoreSpeedChanges))
            {
                StartMyRouteAssistance(true);
            }
        }

        async void OnPageNavigatedTo(object sender, NavigationEventArgs e)
        {
            // did cancel previous task  (critial task must be completed)
            myRouteStorage.IsSyncAllowed = false;
            // Being an async void handler, everything below runs only after the cancellation
            // completes; the returned error is not used.
            var cancelSyncTaskError = await myRouteStorage.CancelSynchronizeAsync();

            // One-time setup for a new page instance: center from the last known map center if
            // there is one, else the current position, then the fixed zoom. Tombstoned state is
            // restored, and the speed observer is hooked here and unhooked only when the page
            // leaves the journal.
            if(commuteOverviewPage.IsNewPageInstance)
            {
                mapPresenter.SetRelativeTransformedCenter(new Point(0.5, 0.5));

                if(ApplicationModel.Instance.LastKnownMapCenter != null)
                {
                    mapPresenter.Center = ApplicationModel.Instance.LastKnownMapCenter;
                }
                else
                {
                    mapPresenter.Center = positioning.Position;
                }

                mapPresenter.ZoomLevel = DEFAULT_ZOOM_LEVEL;

                if(commuteOverviewPage.ComingBackFromTombstoning)
                {
                    // May set isPanning, which decides below whether the bounding box is fit or
                    // panning mode is re-entered.
                    LoadStateFrom(commuteOverviewPage.PageState);
                }

                speedLevelObserver.SpeedLevelChanged += OnSpeedLevelChanged;
                speedLevelObserver.Start();
            }

            positionIcon.SetTrackingMode(PositionIconTrackingMode.AssistanceTracking);
            positionIcon.FollowPositionProviders = true;
            mapPresenter.SetupColorScheme();
            mapPresenter.StartInteractiveCompass();

            // Runs on every arrival; the end position must be resolved first because the icon is
            // placed at its position.
            SetupEndPosition();
            SetupMapDestinationIcon();

            // When panning was restored from tombstoned state, StartPanning reapplies that layout,
            // and it also fits the bounding box. When panning on any other arrival, the current
            // view is left as it was.
            if(!isPanning)
            {
                SetupBoundingBox();
            }
            else if(commuteOverviewPage.ComingBackFromTombstoning)
            {
                StartPanning();
            }
        }

        void OnPageNavigatedFrom(object sender, NavigationEventArgs e)
        { 
            // allow sync again while page is not visible.
            myRouteStorage.IsSyncAllowed = true;

            mapPresenter.StopInteractiveCompass();
            positionIcon.SetTrackingMode(PositionIconTrackingMode.NotTracking);

            if(e.NavigationMode != NavigationMode.Back)
            {
                // save state only if the page stays in the back stack
                SaveStateTo(commuteOverviewPage.PageState);

                // Stored so a later Setup reselects this track through CurrentTrackId.
                ApplicationModel.Instance.CurrentTrackId = trackBrowserPresenter.SelectedTrack.Id;
            }
        }

        void OnPageRemovedFromJournal(object sender, JournalEntryRemovedEventArgs e)
        {
            // Handlers are removed before stopping, so neither timer nor the speed observer keeps
            // calling this presenter.
            trafficUpdateTimer.Tick -= OnTrafficUpdateTimerTick;
            trafficUpdateTimer.Stop();

            speedTriggerGuardTimer.Tick -= OnSpeedTriggerGuardTimerTicked;
            speedTriggerGuardTimer.Stop();

            positionIcon.Terminate();
            mapPresenter.Terminate();

            speedLevelObserver.SpeedLevelChanged -= OnSpeedLevelChanged;
            speedLevelObserver.Stop();
        }

        void SetupEndPosition()
        {
            // Prefers a stored destination for the commute end; if none is found, the end place
            // itself is converted.
            endPosition = myRouteStorage.GetDestinationForPlace(selectedCommute.End) ?? selectedCommute.End.ToDriveDestination();
        }

        void StartPanning()
        {
            // isPanning must be set first because SetupMapViewport reads it to drop the track
            // browser and timestamp heights. While panning, traffic flow follows the traffic
            // setting alone.
            isPanning = true;
            commuteOverviewPage.SlideOutTrackBrowser();
            SetupMapViewport();
            mapPresenter.SetMapControlsVisibility(true);
            SetupBoundingBox();
            mapPresenter.TrafficFlowEnabled = trafficSettings.TrafficEnabled;
        }

        void StopPanning()
        {
            // Reverses StartPanning: the viewport shrinks back above the track browser, and
            // traffic flow shows only when traffic is enabled and is not hidden outside the route.
            isPanning = false;
            mapPresenter.SetMapControlsVisibility(false);
            commuteOverviewPage.SlideInTrackBrowser();
            SetupMapViewport();
            SetupBoundingBox();
            mapPresenter.TrafficFlowEnabled = trafficSettings.TrafficEnabled && (!trafficSettings.HideTrafficOutsideRoute);
        }

        void UpdateTraffic()
        {
            // On success the overview, the first three tracks in the browser and the timestamp
            // text are refreshed. On error only the info text changes, to a fixed resource string.
            myRoute.UpdateTraffic(selectedCommute,
            timestamp =>
            {
                commuteOverview.Update();
                trackBrowserPresenter.UpdateTracks(selectedCommute.Tracks.Take(3));
                commuteOverviewPage.TrafficUpdateInfo = string.Format(StringResources.wp7_drive_MyCommute_Overview_Updated, TimeFormatter.FormatShortString(timestamp));
            },
            error =>
            {
                commuteOverviewPage.TrafficUpdateInfo = StringResources.WP_Drive_MyCommute_TimeStamp_2;
            });
        }

        void RestartSpeedTriggerGuardTimer()
        {
            // Stop followed by Start resets the pending tick, so each guard window is measured
            // from the latest call.
            ignoreSpeedChanges = true;
            if(speedTriggerGuardTimer != null)
            {
                speedTriggerGuardTimer.Stop();
                speedTriggerGuardTimer.Start();
            }
        }

        void StartMyRouteAssistance(bool speedTrigger = false)
        {
            // Stores the selected track and drive mode in the application model before logging and
            // navigating. The deep-link flag is true when parsing the page URI yields at least one
            // parameter.
            var selectedTrackId = trackBrowserPresenter.SelectedTrack.Id;
            ApplicationModel.Instance.CurrentTrackId = selectedTrackId;
            ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.MyRouteAssistance;
            LogStartEvent(speedTrigger, selectedTrackId);

            var paramsURI = UriParamHelper.ParseURIParameters(Page.Uri.OriginalString);
            var fromDeepLink = paramsURI.Count > 0;
            NavigationHelper.GotoNavigationPage(fromDeepLink);
        }

        void LogStartEvent(bool speedTrigger, uint selectedTrackId)
        {
            // Keys: SpeedTrigger Yes or No; ETT1 to ETT3 holding the estimated time, "Blocked", or
            // "0" for a missing slot; Route holding the selected track's 1-based slot. Example:
            // two tracks, the first blocked and the second selected gives ETT1=Blocked, ETT2=its
            // time, ETT3=0, Route=2. A null track leaves its key out, and Route is absent if the
            // selection is not among the first three.
            var logParams = new Dictionary<string, string>();
            logParams["SpeedTrigger"] = speedTrigger ? "Yes" : "No";

            var tracks = selectedCommute.Tracks.Take(3).ToList();
            // Note: if less than 3 tracks are present, use 0 instead.
            for (int i = 0; i < 3; i++)
            {
                string trackParamKey = "ETT" + (i + 1);
                if (tracks.Count() > i)
                {
                    var track = tracks[i];
                    if (track != null)
                    {
                        if (track.IsBlocking)
                        {
                            logParams[trackParamKey] = "Blocked";
                        }
                        else
                        {
                            logParams[trackParamKey] = track.EstimatedTime.ToString();
                        }

                        // if track is the selected one, log also which button is it: 1st, 2nd, 3rd
                        if (track.Id == selectedTrackId)
                        {
                            logParams["Route"] = (i + 1).ToString();
                        }
                    }
                }
                else
                {
                    logParams[trackParamKey] = "0";
                }
            }

            analytics.LogEvent("MC_start", parameters: logParams);
        }

        void SetupMapDestinationIcon()
        {
            // The icon is created once, with image, anchor and z-index; later calls only move it
            // to the current end position.
            if(endWaypointIcon == null)
            {
                endWaypointIcon = mapPresenter.AddIcon(endPosition.Position, DestinationImageHelper.GetDestinationImage());
                endWaypointIcon.AnchorPoint = DestinationImageHelper.GetDestinationAnchorPoint();
                endWaypointIcon.ZIndex = (uint)AppResources.Get<int>("UI_ZIndex_DestinationIcon");
            }
            else
            {
                endWaypointIcon.Location = endPosition.Position.ToNMAACoordinates();
            }
        }

        void SaveStateTo(IDictionary<string, object> state)
        {
            // The same "isMapPanned" key is read by LoadStateFrom; the map presenter stores its
            // own entries in the same dictionary.
            state["isMapPanned"] = isPanning;
            mapPresenter.SaveStateTo(state);
        }

        void LoadStateFrom(IDictionary<string, object> state)
        {
            // A missing key leaves isPanning as it was, which is false on a new instance.
            if(state.ContainsKey("isMapPanned"))
            {
                isPanning = (bool)state["isMapPanned"];
            }
            mapPresenter.LoadStateFrom(state);
        }

        void SetupMapViewport(double animationDuration = 0)
        {
            // While panning the viewport is the full page. Otherwise the track browser height (per
            // orientation) and the timestamp height are subtracted, clamped at zero. Example: page
            // height 800, browser 200 and timestamp 40 give a viewport 560 high at the origin. The
            // full page size is passed alongside it.
            var initialPageSize = pageSize;
            var actualPageSize = initialPageSize;
            var isLandscape = commuteOverviewPage.Orientation.IsLandscape();
            var trackBrowserHeight = isPanning ? 0 : AppResources.Get<double>(isLandscape ? "UI_TrackBrowser_Landscape_Height" : "UI_TrackBrowser_Portrait_Height");
            var timestampHeight = isPanning ? 0 : AppResources.Get<double>("UI_CommuteOverview_Timestamp_Height");
            var availableHeight = actualPageSize.Height - trackBrowserHeight - timestampHeight;
            if(availableHeight > 0)
            {
                actualPageSize.Height = availableHeight;
            }
            else
            {
                actualPageSize.Height = 0;
            }
            var mapViewport = new Rect(new Point(0, 0), actualPageSize);
            mapPresenter.SetViewport(mapViewport, initialPageSize, isPanning, animationDuration);
        }

        void ZoomToBoundingBox(IGeoRect boundingBox, Thickness margin, Animation animation)
        {
            // Any zoom scheduled earlier but not yet run is cancelled, and a new one runs 150 ms
            // later, so rapid calls end in one zoom.
            Action transformCompleted = () =>
            {
                if(zoomToBoundingBoxDeferred != null)
                {
                    zoomToBoundingBoxDeferred.Cancel();
                }
                zoomToBoundingBoxDeferred = Deferred.Execute(() =>
                {
                    mapPresenter.ZoomToRect(boundingBox, margin, animation);
                }, 150);
            };
            var transformationCompleted = mapPresenter.SetAbsoluteTransformedCenter(new Point(0.5, 0.5), transformCompleted);
            // When the centering call returns false, the callback is invoked here instead of by
            // the map presenter.
            if(transformationCompleted == false)
            {
                transformCompleted();
            }
        }

        void SetupBoundingBox(bool useAnimation = true)
        {
            // Fits the commute's bounding box inside icon margins, animated unless useAnimation is
            // false.
            var viewportMargins = GetViewportMargins();
            var animation = useAnimation ? Animation.Parabolic : Animation.None;
            ZoomToBoundingBox(selectedCommute.BoundingBox, viewportMargins, animation);
        }

        Thickness GetViewportMargins()
        {
            // The icon size resource depends on screen resolution: one value for WVGA or qHD,
            // another for the rest.
            var positionIconSize = ScreenResolutionHelper.IsWvga || ScreenResolutionHelper.IsQHD ?
            AppResources.Get<double>("UI_PositionIcon_Size_WVGA")
            : AppResources.Get<double>("UI_PositionIcon_Size");
            var halfPositionIconSize = positionIconSize / 2;
            var destinationIconSize = new Size();
            if(endWaypointIcon != null)
            {
                destinationIconSize.Height = endWaypointIcon.IconSize.Height;
                destinationIconSize.Width = endWaypointIcon.IconSize.Width;
            }

            // Each side gets half the position icon size; right and top grow to the destination
            // icon's width and height when those are larger. Example: position icon 40 and
            // destination 30 by 50 give Left 20, Right 30, Top 50, Bottom 20. Before the
            // destination icon exists its size is zero, so all sides are 20.
            var viewportMargins = new Thickness
            {
                Left = halfPositionIconSize,
                Right = destinationIconSize.Width > halfPositionIconSize ? destinationIconSize.Width : halfPositionIconSize,
                Top = destinationIconSize.Height > halfPositionIconSize ? destinationIconSize.Height : halfPositionIconSize,
                Bottom = halfPositionIconSize
            };
            return viewportMargins;
        }
    }
}
