/*
 * Runs the parked-car page: it shows where the car was saved, the distance to it from the current
 * position, and a map framed around both. Setup and OnNavigatedTo load the stored
 * MyCarLocationModel, choose its location from the auto-saver, the stored value or the live
 * sensor, and start reverse geocoding to fill in the address. The page then switches between a
 * normal mode, where the drawer is visible and the map is framed automatically, and a panning mode
 * that starts on any map touch. It also frees the page's visual tree when leaving for an external
 * address and rebuilds it on return.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages;
using Drive.Pages.Interfaces;
using Drive.Presenters.Controls;
using Drive.Presenters.Controls.Interfaces;
using Drive.ProtocolHandlers;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using HERE.Analytics.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld;
using Nokia.CALTATO;
using IAnalyticsService = Drive.Services.Interfaces.IAnalyticsService;
using IApplicationServices = Drive.Services.Interfaces.IApplicationServices;
using IReverseGeoCoder = Drive.Services.Interfaces.IReverseGeoCoder;
using ReverseGeoCodeResult = Drive.Services.Interfaces.ReverseGeoCodeResult;
using ReverseGeocodingMode = Drive.Services.Interfaces.ReverseGeocodingMode;
using Size = Windows.Foundation.Size;

namespace Drive.Presenters.Pages
{
    public class MyCarLocationPagePresenter : ApplicationPagePresenter
    {
        #region Constants

        /// <summary>
        /// Zoom used whenever only one point is shown, and for the first centering of a new page
        /// instance.
        /// </summary>
        private const int DEFAULT_ZOOM_LEVEL = 14;

        /// <summary>
        /// Formatted with the car's latitude and longitude in invariant culture, so the decimal
        /// separator is always a dot whatever the phone's locale.
        /// </summary>
        private const string GET_DIRECTIONS_URI =
            "directions://v2.0/route/destination/?latlon={0},{1}&mode=pedestrian";

        /// <summary>
        /// Passed to the reverse geocoder as its time limit in milliseconds.
        /// </summary>
        private const int REVERSE_GEOCODER_TIMEOUT_MS = 5000;

        #endregion

        #region Private Fields

        private IMyCarLocationPage myCarLocationPage;

        /// <summary>
        /// Tracks the Start tile for this page, and is asked for IsPinned on every navigation so
        /// the page's pin state matches the tile.
        /// </summary>
        private readonly Pinner pinner = new MyCarLocationPinner();

        private IPositionIconPresenter positionIcon;

        private MyCarLocationModel model;

        private IReverseGeoCoder reverseGeoCoder;

        /// <summary>
        /// True while the user is moving the map freely, with the drawer slid out. It is saved
        /// across tombstoning under "isMapPanned".
        /// </summary>
        private bool isPanning;
        private IRichMapPresenter mapPresenter;

        private ISimplePositioningService rawPositioning;
        private IAnalyticsService analytics;
        private IMyCarLocationIconPresenter myCarIconPresenter;

        /// <summary>
        /// One-shot work run on the next MapViewportReady event and then cleared, so the map is
        /// framed only once its viewport exists.
        /// </summary>
        private Action mapViewportReadyAction;

        private ICarLocationAutoSaverService carLocationAutoSaver;

        #endregion

        #region Public Methods

        public MyCarLocationPagePresenter() { }

        #endregion

        #region Overrides of ApplicationPagePresenter

        /// <summary>
        /// Order matters here: the page must be assigned before SetupModelLocation, which may call
        /// ShowDisabledUI on it. The model must exist before MyCarLocationIconPresenter takes it,
        /// and mapPresenter must exist before RegisterToEvents subscribes to it.
        /// </summary>
        public override void Setup(IPage page)
        {
            myCarLocationPage = (IMyCarLocationPage) page;

            rawPositioning = ApplicationContext.Services.SensorsPositionService;
            carLocationAutoSaver = ApplicationContext.Services.CarLocationAutoSaver;
            analytics = ApplicationContext.Services.Analytics;
            reverseGeoCoder = ApplicationContext.Services.CreateReverseGeoCoder();

            model = GetCarLocationModel();
            SetupModelLocation();
            SaveCarDetails();

            mapPresenter = new RichMapPresenter(myCarLocationPage.Map);
            positionIcon = new CirclePositionIconPresenter(mapPresenter);
            myCarIconPresenter = new MyCarLocationIconPresenter(mapPresenter, model);
            mapPresenter.SetMapControlsVisibility(false);
            mapPresenter.CompassButtonVisibile = false;
            mapPresenter.HelicopterViewButtonVisibile = false;
            mapPresenter.SetCompassButtonEnabled(false);

            RegisterToEvents();

            myCarLocationPage.IsPinnedToStart = pinner.IsPinned();
            myCarLocationPage.Address = model.CarAddress;
        }

        private void RegisterToEvents()
        {
            myCarLocationPage.DetailsItemClick += OnDetailsItemClicked;
            myCarLocationPage.PointMeThereItemClick += OnPointMeThereItemClicked;
            myCarLocationPage.PinToStartItemClick += OnPinToStartItemClicked;
            myCarLocationPage.GetDirectionsItemClick += OnGetDirectionsItemClicked;
            myCarLocationPage.ShareItemClick += OnShareItemClick;
            myCarLocationPage.NavigatedTo += OnNavigatedTo;
            myCarLocationPage.Loaded += OnLoaded;
            myCarLocationPage.NavigatedFrom += OnNavigatedFrom;
            myCarLocationPage.NavigatingFrom += OnNavigatingFrom;
            myCarLocationPage.RemovedFromJournal += OnRemovedFromJournal;
            myCarLocationPage.BackKeyPress += OnBackKeyPressed;
            myCarLocationPage.OrientationChanged += OnOrientationChanged;
            myCarLocationPage.MapViewportReady += OnMapViewportReady;
            myCarLocationPage.ResumingFromBackground += OnResumingFromBackground;

            // Panning start, tap and pinch all lead to OnMapUserInteraction: the first one enters
            // panning mode and later ones cancel a running map animation.
            mapPresenter.PanningStarted += OnMapUserInteraction;
            mapPresenter.Tap += OnMapUserInteraction;
            mapPresenter.PinchStarted += OnMapUserInteraction;
        }

        /// <summary>
        /// Acts only when leaving for an external address. It detaches the position and model
        /// handlers, moves every LayoutRoot child into visualTreeSafe, collapses the page and
        /// forces a collection, which keeps the backgrounded app small. RestoreVisualTree puts the
        /// children back later.
        /// </summary>
        private void OnNavigatingFrom(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri.IsExternalAddress())
            {
                rawPositioning.PositionChanged -= OnPositionChanged;
                model.PropertyChanged -= OnMyCarLocationModelPropertyChanged;

                visualTreeSafe = ((MyCarLocationPage) myCarLocationPage).LayoutRoot.Children.ToList();
                ((MyCarLocationPage) myCarLocationPage).LayoutRoot.Children.Clear();
                ((MyCarLocationPage) myCarLocationPage).UpdateLayout();
                myCarLocationPage.Visibility = Visibility.Collapsed;
                myCarLocationPage.PanoramaDrawer.CacheMode = null;

                GC.Collect();
            }
        }

        private void OnResumingFromBackground(object sender, EventArgs e)
        {
            RestoreVisualTree();
        }

        /// <summary>
        /// Holds the detached LayoutRoot children between OnNavigatingFrom and the next resume or
        /// NavigatedTo. Null means nothing is detached.
        /// </summary>
        IList<UIElement> visualTreeSafe;

        private void RestoreVisualTree()
        {
            if (visualTreeSafe != null)
            {
                foreach (UIElement element in visualTreeSafe)
                {
                    ((MyCarLocationPage) myCarLocationPage).LayoutRoot.Children.Add(element);
                }
                // Cleared so that a second restore, from both resume and NavigatedTo, does not add
                // the same elements twice.
                visualTreeSafe = null;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            MapControl.SpinUp(myCarLocationPage.RootPanel);
        }

        /// <summary>
        /// Final teardown once the page leaves the back stack. It stops the position updates and
        /// terminates the icon and map presenters before spinning the map control down.
        /// </summary>
        private void OnRemovedFromJournal(object sender, JournalEntryRemovedEventArgs e)
        {
            rawPositioning.PositionChanged -= OnPositionChanged;
            myCarIconPresenter.Terminate();
            positionIcon.Terminate();
            mapPresenter.Terminate();
            MapControl.SpinDown();
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // A protocol launch whose "view" parameter is "mycarlocation" makes this page the root
            // by clearing the back stack.
            CheckAndRemoveBackEntries(e.Uri);

            // The model is reloaded here only when it is missing, using the same sequence as
            // Setup.
            if (model == null)
            {
                model = GetCarLocationModel();
                SetupModelLocation();
                SaveCarDetails();
            }

            // The handler is removed before it is added so that repeated navigations never attach
            // it twice. The same pattern is used for PositionChanged below.
            model.PropertyChanged -= OnMyCarLocationModelPropertyChanged;
            model.PropertyChanged += OnMyCarLocationModelPropertyChanged;
            myCarLocationPage.Address = model.CarAddress;
            myCarLocationPage.IsPinnedToStart = pinner.IsPinned();

            UpdateUiState();

            // Initial camera for a fresh page: the last known map center, or else the sensor
            // position, at zoom 14. Tombstoned map and panning state is then loaded on top of it.
            if (myCarLocationPage.IsNewPageInstance)
            {
                mapPresenter.SetRelativeTransformedCenter(new Point(0.5, 0.5), null);

                GeoCoordinate lastKnownMapCenter = ApplicationModel.Instance.LastKnownMapCenter ??
                                                   rawPositioning.Position;
                if (lastKnownMapCenter != null)
                {
                    mapPresenter.Center = lastKnownMapCenter;
                    mapPresenter.ZoomLevel = DEFAULT_ZOOM_LEVEL;
                }

                if (myCarLocationPage.ComingBackFromTombstoning)
                {
                    LoadStateFrom(myCarLocationPage.PageState);
                }
            }

            positionIcon.SetTrackingMode(PositionIconTrackingMode.AssistanceTracking);
            positionIcon.FollowPositionProviders = true;
            rawPositioning.PositionChanged -= OnPositionChanged;
            rawPositioning.PositionChanged += OnPositionChanged;
            mapPresenter.SetupColorScheme();
            mapPresenter.StartInteractiveCompass();

            // If not panning, the map is fitted to the car and the user 800 ms after the viewport
            // becomes ready. A page restored in panning mode instead replays StartPanning, so the
            // drawer and map controls match the restored flag.
            if (!isPanning)
            {
                mapViewportReadyAction = () =>
                {
                    Deferred.Execute(() => UpdateBoundingBox(), 800);
                };
            }
            else if (myCarLocationPage.ComingBackFromTombstoning)
            {
                mapViewportReadyAction = StartPanning;
            }

            RestoreVisualTree();
            ((MyCarLocationPage) myCarLocationPage).UpdateLayout();
            myCarLocationPage.Visibility = Visibility.Visible;
            myCarLocationPage.PanoramaDrawer.CacheMode = new System.Windows.Media.BitmapCache();
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            StopReverseGeoCoding();
            // Back navigation means the page is being popped, so its state is only saved for
            // forward or outgoing navigation.
            if (e.NavigationMode != NavigationMode.Back)
            {
                SaveStateTo(myCarLocationPage.PageState);
            }
            mapPresenter.StopInteractiveCompass();
        }

        private void SaveCarDetails()
        {
            var store = new MyCarLocationStore();
            store.SaveCarDetails(model);
        }

        private void OnMyCarLocationModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CarAddress")
            {
                myCarLocationPage.Address = model.CarAddress;
            }
        }

        /// <summary>
        /// Runs the pending action at most once per assignment, because it is set to null right
        /// after running.
        /// </summary>
        private void OnMapViewportReady(object sender, EventArgs e)
        {
            if (mapViewportReadyAction != null)
            {
                mapViewportReadyAction();
                mapViewportReadyAction = null;
            }
        }

        private void OnShareItemClick(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/MyCarLocationSharePage.xaml");
        }

        private async void OnGetDirectionsItemClicked(object sender, RoutedEventArgs e)
        {
            analytics.LogEvent("Car_Position_WalkThere", 0);

            string query = string.Format(GET_DIRECTIONS_URI,
                                         model.CarLocation.Latitude.ToString(CultureInfo.InvariantCulture),
                                         model.CarLocation.Longitude.ToString(CultureInfo.InvariantCulture));

            await Windows.System.Launcher.LaunchUriAsync(new Uri(query));
        }

        private void OnPointMeThereItemClicked(object sender, RoutedEventArgs e)
        {
            analytics.LogEvent("Car_Position_FindViaLivesight", 0);
            NavigationHelper.Navigate("/Pages/MyCarLocationLiveSightPage.xaml");
        }

        /// <summary>
        /// Toggles the Start tile. Only pinning is logged to analytics, and the page flag is set to
        /// the opposite of the state read before the change.
        /// </summary>
        private void OnPinToStartItemClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            bool isPinned = pinner.IsPinned();
            if (isPinned)
            {
                pinner.Unpin();
            }
            else
            {
                pinner.Pin();
                analytics.LogEvent("Car_Position_Pinned_to_start", 0);
            }
            myCarLocationPage.IsPinnedToStart = !isPinned;
        }

        private void OnDetailsItemClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/MyCarLocationDetailsPage.xaml");
        }

        private void OnMapUserInteraction(object sender, EventArgs e)
        {
            if (!isPanning)
            {
                StartPanning();
            }
            else
            {
                mapPresenter.CancelAnimation();
            }
        }

        /// <summary>
        /// Leaves panning mode when the tap lands on a map icon whose location is within 0.01 of
        /// the car location by DistanceTo. Taps are ignored outside panning mode, when the drawer
        /// is open, and when no car location exists.
        /// </summary>
        private void OnCarIconTapping(object sender, EventArgs<IEnumerable<Nokia.CALTATO.IMapObject>> e)
        {
            if (isPanning && !myCarLocationPage.PanoramaDrawer.IsOpen && e.Value != null && model.CarLocation != null)
            {
                var carLocation = model.CarLocation.ToNMAACoordinates();
                if (e.Value.OfType<MapIcon>()
                     .Any(i => i.Location != null && i.Location.DistanceTo(carLocation) < 0.01))
                {
                    StopPanning();
                }
            }
        }

        /// <summary>
        /// Back first closes an open drawer, then leaves panning mode. Only when neither applies
        /// does the navigation go ahead.
        /// </summary>
        private void OnBackKeyPressed(object sender, CancelEventArgs e)
        {
            if (myCarLocationPage.PanoramaDrawer.IsOpen)
            {
                e.Cancel = true;
                myCarLocationPage.PanoramaDrawer.IsOpen = false;
            }
            else if (isPanning)
            {
                e.Cancel = true;
                StopPanning();
            }
        }

        private void OnPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            if (HasSavedCarLocation)
            {
                UpdateDistanceToCarLocation();
            }
        }

        /// <summary>
        /// In normal mode the framing is recalculated for the new screen shape. A map the user is
        /// panning is left alone.
        /// </summary>
        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (!isPanning)
            {
                UpdateBoundingBox();
            }
        }

        public static void CheckAndRemoveBackEntries(Uri uri)
        {
            IProtocolHandler protocolHandler = ProtocolManager.GetProtocolHandler(uri.OriginalString);
            if (protocolHandler != null)
            {
                IDictionary<string, string> parameters;
                var parsedParameters = protocolHandler.TryParseParameters(out parameters);

                // Reads the "view" key from the parsed parameters, if present.
                string view;
                if (parsedParameters != null && parsedParameters.TryGetValue("view", out view) && view == "mycarlocation")
                {
                    NavigationHelper.RemoveAllBackEntries();
                }
            }
        }

        #endregion

        #region Model

        private MyCarLocationModel GetCarLocationModel()
        {
            var store = new MyCarLocationStore();
            return store.GetCarLocationModel();
        }

        /// <summary>
        /// Picks the car location in priority order. First comes a known auto-saver position that
        /// differs from the model, stamped with the saver's LastSaved time. Next is the stored
        /// model location, which is geocoded only if its address is empty. Last is the current
        /// sensor position stamped now; with none of these the page shows the disabled UI.
        /// </summary>
        private void SetupModelLocation()
        {
            var position = carLocationAutoSaver.CarLocation;

            if (position != null && !position.Equals(model.CarLocation) && !position.IsUnknown)
            {
                UpdateCarLocation(position, carLocationAutoSaver.LastSaved);
            }
            else if (model.CarLocation != null && !model.CarLocation.IsUnknown)
            {
                if (string.IsNullOrEmpty(model.CarAddress))
                {
                    StartReverseGeoCoding();
                }
            }
            else
            {
                if (HasValidPosition)
                {
                    UpdateCarLocation(rawPositioning.Position, DateTime.Now);
                }
                else
                {
                    myCarLocationPage.ShowDisabledUI();
                }
            }
        }

        /// <summary>
        /// Clearing the address before geocoding stops the old location's address from showing
        /// against the new coordinates.
        /// </summary>
        private void UpdateCarLocation(GeoCoordinate position, DateTime? updateTime)
        {
            model.CarLocation = position;
            model.LastUpdated = updateTime;
            model.CarAddress = null;
            StartReverseGeoCoding();
        }

        /// <summary>
        /// Async void, so the page can navigate away mid-request; StopReverseGeoCoding in
        /// OnNavigatedFrom cancels it. A cancelled request or one without a destination leaves the
        /// address unchanged, but the UI state is still refreshed.
        /// </summary>
        private async void StartReverseGeoCoding()
        {
            if (HasSavedCarLocation)
            {
                myCarLocationPage.ShowSavingCarLocationUI();
                ReverseGeoCodeResult result =
                    await reverseGeoCoder.ReverseGeoCode(model.CarLocation, ReverseGeocodingMode.OfflineOnline,
                                                         REVERSE_GEOCODER_TIMEOUT_MS);
                if (result.Error != FinderError.RequestCanceled && result.Destination != null)
                {
                    model.CarAddress = result.Destination.FullAddressTitle;
                    SaveCarDetails();
                }
                UpdateUiState();
            }
        }

        private void UpdateDistanceToCarLocation()
        {
            if (HasSavedCarLocation)
            {
                // Shows a distance of 0 when there is no usable current position, instead of
                // skipping the update.
                double distance = HasValidPosition ? rawPositioning.Position.GetDistanceTo(model.CarLocation) : 0;
                myCarLocationPage.SetDistanceToMyCarLocation(distance);
            }
        }

        private void UpdateUiState()
        {
            if (HasSavedCarLocation)
            {
                UpdateDistanceToCarLocation();
                myCarLocationPage.ShowNormalUI();
            }
            else
            {
                myCarLocationPage.ShowDisabledUI();
            }
        }

        private bool HasValidPosition
        {
            get { return rawPositioning.Position != null && !rawPositioning.Position.IsUnknown; }
        }

        private bool HasSavedCarLocation
        {
            get { return model.CarLocation != null && !model.CarLocation.IsUnknown; }
        }

        #endregion

        #region State

        /// <summary>
        /// The map presenter writes its own entries into the same dictionary, so keys must not
        /// collide with "isMapPanned".
        /// </summary>
        private void SaveStateTo(IDictionary<string, object> state)
        {
            state["isMapPanned"] = isPanning;
            mapPresenter.SaveStateTo(state);
        }

        private void LoadStateFrom(IDictionary<string, object> state)
        {
            if (state.ContainsKey("isMapPanned"))
            {
                isPanning = (bool) state["isMapPanned"];
            }

            mapPresenter.LoadStateFrom(state);
        }

        #endregion

        #region Private Methods

        private void StopReverseGeoCoding()
        {
            if (reverseGeoCoder != null)
            {
                reverseGeoCoder.CancelAll();
            }
        }

        /// <summary>
        /// Frames the car and the user with the user at the center. The car is mirrored through the
        /// user's position: a user at 10,20 with the car at 12,23 gives 8,17, and the box from
        /// 12,23 to 8,17 is centered on 10,20. An out-of-range mirror falls back to the user's own
        /// position, and a single point gets a plain move at zoom 14.
        /// </summary>
        private void UpdateBoundingBox(bool useAnimation = true)
        {
            Animation animation = useAnimation ? Animation.Linear : Animation.None;

            var locations = new List<GeoCoordinate>();
            if (HasSavedCarLocation)
            {
                locations.Add(model.CarLocation);
            }

            if (HasSavedCarLocation && HasValidPosition)
            {
                var mirrorCoordinateX = 2 * rawPositioning.Position.Latitude - model.CarLocation.Latitude;
                var mirrorCoordinateY = 2 * rawPositioning.Position.Longitude - model.CarLocation.Longitude;

                var mirrorLocation = GeoHelper.IsValidCoordinatePair(mirrorCoordinateX, mirrorCoordinateY)
                                         ? new GeoCoordinate(mirrorCoordinateX, mirrorCoordinateY)
                                         : rawPositioning.Position;

                if (!locations.Contains(mirrorLocation))
                {
                    locations.Add(mirrorLocation);
                }
            }
            else if (HasValidPosition && !locations.Contains(rawPositioning.Position))
            {
                locations.Add(rawPositioning.Position);
            }

            if (locations.Count == 1)
            {
                MoveTo(locations[0], DEFAULT_ZOOM_LEVEL, animation);
            }
            else if (locations.Count > 0)
            {
                var boundingBox = LocationRectangle.CreateBoundingRectangle(locations);
                IGeoRect geoRect = boundingBox.LocationRectToGeoRect();

                // Half the car icon's size is used as the margin on each side, so an icon at the
                // box edge is not clipped.
                var iconSizeRadius = myCarIconPresenter.IconSize.Width / 2;
                var margin = new Thickness(iconSizeRadius, myCarIconPresenter.IconSize.Height / 2, iconSizeRadius,
                                           myCarIconPresenter.IconSize.Height / 2);

                ZoomToBoundingBox(geoRect, margin, animation);
            }
        }

        private void ZoomToBoundingBox(IGeoRect boundingBox, Thickness margin, Animation animation)
        {
            var zoomAction = new Action(() =>
            {
                FwUtils.RunInUiThread(() => { mapPresenter.ZoomToRect(boundingBox, margin, animation); });
            });

            // The zoom is run by the centering call when it reports that it is animating, and run
            // directly otherwise. Either way it goes through the UI thread.
            bool animating = mapPresenter.SetAbsoluteTransformedCenter(new Point(0.5, 0.5), zoomAction);
            if (!animating)
            {
                zoomAction();
            }
        }

        private void MoveTo(GeoCoordinate position, int zoomLevel, Animation animation)
        {
            var moveAction = new Action(() => mapPresenter.MoveTo(position, zoomLevel, animation));

            bool animating = mapPresenter.SetRelativeTransformedCenter(new Point(0.5, 0.5), moveAction);
            if (!animating)
            {
                moveAction();
            }
        }

        /// <summary>
        /// Entering panning mode slides the drawer out, shows the map controls and reframes the
        /// map. It then starts listening for taps on the car icon, which end the mode.
        /// </summary>
        private void StartPanning()
        {
            isPanning = true;
            myCarLocationPage.SlideOutPanoramaDrawer();
            mapPresenter.SetMapControlsVisibility(true);
            UpdateBoundingBox();

            mapPresenter.Tap -= OnCarIconTapping;
            mapPresenter.Tap += OnCarIconTapping;
        }

        /// <summary>
        /// The exact reverse of StartPanning. It also detaches the car-tap handler, so taps in
        /// normal mode only go to OnMapUserInteraction.
        /// </summary>
        private void StopPanning()
        {
            isPanning = false;
            mapPresenter.SetMapControlsVisibility(false);
            myCarLocationPage.SlideInPanoramaDrawer();
            UpdateBoundingBox();

            mapPresenter.Tap -= OnCarIconTapping;
        }

        #endregion
    }
}
