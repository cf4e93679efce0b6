/*
 * Shows a position button on a map and, when the GPS position is off screen, an arrow pointing
 * from the map center toward it. Tapping the button centers the map, then switches to tracking and
 * heads-up. Location-source status and location changes arrive through weak event listeners, and
 * map view, center, tracking and heads-up changes arrive as direct handlers. Both feed
 * UpdatePositioningImages, which turns the source status and map modes into a PositionState visual
 * state. Arrow updates are throttled: each triggering event starts a 500 ms one-shot timer whose
 * tick recomputes the center and the arrow angle. The map is supplied through MapProvider, whose
 * setter rebinds events and reruns the load logic.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Device.Location;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Maps.Toolkit;
using System.Windows.Media.Animation;
using CydeNo.OneWorld;

namespace CydeNo.OneWorld
{
    internal partial class PositionControl : UserControl
    {
        /// <summary>
        /// The weak listeners are created before BindEvents, which subscribes them to the source.
        /// DataContext is the control itself so the XAML can bind to the brush and opacity
        /// properties. The map is still null here, so only the source, the timer, Unloaded and the
        /// visibility binding get wired.
        /// </summary>
        public PositionControl(ILocationSource source, EnablerSettings settings)
        {
            this.InitializeComponent();
            this.statusWeakListener = new WeakEventListener<PositionControl, object, LocationStatus>(this);
            this.statusWeakListener.OnEventAction = (instance, source2, eventArgs) => instance.OnLocationStatusChanged();

            this.locChangeWeakEventListener = new WeakEventListener<PositionControl, object, GeoCoordinate>(this);
            this.locChangeWeakEventListener.OnEventAction = (instance, source2, eventArgs) => instance.OnLocationChanged();

            locationSource = source;
            this.enablerSettings = settings;

            LayoutRoot.DataContext = this;

            BindEvents();

            Loaded += OnLoaded;
            UseOptimizedManipulationRouting = false;
            tappedCount = 0;
        }

        /// <summary>
        /// Triggered when the positional state has changed.
        /// </summary>
        public event EventHandler<PositionState> PositionStateChanged = (param1, param2) => { };

        /// <summary>
        /// The current positional state
        /// </summary>
        public PositionState CurrentState
        {
            // Stored in a dependency property whose change callback raises PositionStateChanged.
            // It is written only by SetVisualState(PositionState).
            get { return (PositionState)GetValue(CurrentStateProperty); }
            private set { SetValue(CurrentStateProperty, value); }
        }

        /// <summary>
        /// The gps center coordinate.
        /// The gps center is the location where the pointer should be pointing towards.        
        /// </summary>
        public GeoCoordinate Center { get; set; }

        /// <summary>
        /// The actual position of the GPS sensor.
        /// </summary>
        public GeoCoordinate Location
        {
            get
            {
                // Falls back to the stored last known position when there is no source, or the
                // source has no usable fix, so callers may get that stored value instead of a live
                // one.
                if (locationSource == null ||
                    locationSource.Location == null ||
                    locationSource.Location.IsUnknown)
                {
                    return enablerSettings.LastKnownPosition;
                }

                return locationSource.Location;
            }
        }

        /// <summary>
        /// Sets a map which the position control can listen to.
        /// Therefore the control is able to aligned the arrow at the 
        /// map center without any extenal action.
        /// </summary>
        public Map MapProvider
        {
            get { return map; }
            set
            {
                // Handlers are removed from the old map before the field is replaced, because
                // UnbindEvents works on whatever map the field currently holds. OnLoaded then
                // rebinds to the new map and refreshes state, but only when both the source and
                // the new map are non-null; assigning null leaves everything unbound.
                UnbindEvents();
                this.map = value;
                OnLoaded(null, null);
            }
        }

        /// <summary>
        /// Angle of the position pointer.
        /// </summary>
        public double PointerAngle
        {
            // Setting this runs OnPointerAngleChanged, which hands the value to RotatePointerTo.
            get { return (double)GetValue(PointerAngleProperty); }
            set { SetValue(PointerAngleProperty, value); }
        }

        /// <summary>
        /// Select command which can be bound on a button for example.
        /// </summary>
        public ICommand SelectCommand
        {
            get
            {
                // A new command is built on each read. A tap is ignored unless positioning is
                // enabled, the location is known and the position marker is shown.
                return new GenericCommand(() =>
                {
                    if (!CheckPositioningEnabled()
                      || Location == GeoCoordinate.Unknown
                      || !IsPositionMarkerVisible()) return;

                    int myCountBeforeInc;
                    // Post-increment: the first tap reads 0 and goes on, leaving the count at 1. A
                    // second tap before the pending handler runs reads 1 and returns, leaving 2.
                    // The handler reads that 2 (tappedCount > 1) to decide on heads-up.
                    myCountBeforeInc = tappedCount++;

                    // Tap count > 0
                    // def handler for the map view change
                    if (myCountBeforeInc > 0)
                    {
                        return;
                    }

                    // root current page before tracking
                    PhoneApplicationFrame frame = Application.Current.RootVisual as PhoneApplicationFrame;
                    // Remembers the page shown at tap time so the handler can abort if navigation
                    // happened while the map was animating.
                    string originalPage = null;
                    if (frame != null && frame.CurrentSource != null)
                        originalPage = frame.CurrentSource.OriginalString;

                    // Captured at tap time; if the status was still being awaited, the handler
                    // will not switch heads-up on.
                    bool invokedOnStatusChange = waitingForStatus;

                    EventHandler<MapViewChangedEventArgs> moveToCenteredLocationHandler = null;
                    // Declared as null first so the lambda can refer to itself and unsubscribe
                    // after its first run.
                    moveToCenteredLocationHandler = new EventHandler<MapViewChangedEventArgs>((s, e) =>
                    {
                        // Unsubscribe
                        map.ViewChanged -= moveToCenteredLocationHandler;

                        // abort if the current page does not match with the one which should be implemented
                        frame = Application.Current.RootVisual as PhoneApplicationFrame;
                        string currentPage = null;
                        if (frame != null && frame.CurrentSource != null)
                            currentPage = frame.CurrentSource.OriginalString;

                        // Aborts when the view change was canceled and the map is not tracking, or
                        // when the page changed. Resetting tappedCount lets the next tap start a
                        // fresh sequence.
                        if ((e != null && e.Canceled && !map.IsTracking) || (currentPage != null && !currentPage.Equals(originalPage)))
                        {
                            tappedCount = 0;
                            return;
                        }

                        bool zoomed = map.IsTracking;
                        bool headsUp = map.IsHeadsUp;
                        map.IsTracking = true;
                        // Heads-up is switched on only if the map was already tracking or a second
                        // tap arrived, heads-up was off, the source is Ready and no status wait
                        // was pending. Otherwise it is switched off. Example: tracking, not
                        // heads-up, Ready, not waiting gives true; a tap while already heads-up
                        // gives false.
                        map.IsHeadsUp = (zoomed || tappedCount > 1)
                                && !map.IsHeadsUp
                                && locationSource.Status == LocationStatus.Ready
                                && !invokedOnStatusChange;

                        double pixelDistance = MapMathHelper.GetDistanceBetweenPoints(map.ConvertGeoCoordinateToViewportPoint(Location), map.ConvertGeoCoordinateToViewportPoint(map.Center));
                        // Moves the view only when heads-up was just turned off, so the map turns
                        // back north, or when the position lies more than 3 pixels from the
                        // viewport center.
                        if (((headsUp && !map.IsHeadsUp)
                                || (Location != GeoCoordinate.Unknown
                                    && (pixelDistance > 3))))
                        {
                            // Leaving heads-up forces a heading of 0. Otherwise the current
                            // heading is kept, and a heading within 0.01 degrees of 0 is treated
                            // as north-up.
                            double azimuth = (headsUp && !map.IsHeadsUp) ? 0 : map.Heading;

                            if (Math.Abs(azimuth - 0) < 0.01)
                            {
                                if (map != null)
                                {
                                    map.RotateNorthUp();
                                }
                                else
                                {
                                    map.SetView(MapAnimationKind.Linear, Location, map.ZoomLevel, azimuth);
                                }
                            }
                            else
                            {
                                // Centers on the position at the current zoom, keeping the
                                // non-zero heading.
                                map.SetView(MapAnimationKind.Linear, Location, map.ZoomLevel, azimuth);
                            }
                        }

                        UpdatePositioningImages();
                        tappedCount = 0;
                    });

                    // GetDistanceTo returns meters, so this checks whether the position is within
                    // 1000 m of the map center. The zoom rule below then gives DefaultZoom when
                    // the zoom is under 7.01 (e.g. 5), or when it is above DefaultZoom and the
                    // position is farther than that radius. In every other case the current zoom
                    // is kept.
                    var containedWithinRadius = map.Center.GetDistanceTo(Location) < PositionControl.KeepLowZoomRadius;

                    // do not change the zoom level when were not close to some edge case
                    var targetZoom = map.ZoomLevel < 7.01
                        || (map.ZoomLevel > Map.DefaultZoom && !containedWithinRadius)
                        ? Map.DefaultZoom : map.ZoomLevel;

                    // check zoomlevel diff
                    var pixelDiff = MapMathHelper.GetDistanceBetweenPoints(map.ConvertGeoCoordinateToViewportPoint(Location), map.ConvertGeoCoordinateToViewportPoint(map.Center));
                    // Already within 3 pixels and 0.1 zoom levels of the target means SetView
                    // would raise no ViewChanged, so the handler is called directly. Its null
                    // arguments skip the cancel check.
                    var pixelThresholdSatisfied = pixelDiff <= 3;
                    var zoomThresholdSatisfied = Math.Abs(map.ZoomLevel - targetZoom) < 0.1;

                    // check if view bounds has been changed before - if true then directly 
                    // invoke the handler as no changed to the view bounds will be lead to 
                    // a MapViewChanged event
                    if (pixelThresholdSatisfied && zoomThresholdSatisfied)
                    {
                        moveToCenteredLocationHandler(null, null);
                    }
                    else
                    {
                        // Subscribes before SetView so the ViewChanged that ends the animation
                        // runs the handler. Any ongoing fling is stopped first, and the arrow is
                        // hidden while the map flies.
                        map.ViewChanged += moveToCenteredLocationHandler;
                        map.MapExtension.CancelKineticEngine();
                        map.SetView(MapAnimationKind.Parabolic, Location, targetZoom);
                        this.HideArrow();
                    }

                    // Refreshes the button at once; the handler refreshes it again once the view
                    // has settled.
                    UpdatePositioningImages();
                });
            }
        }

        /// <summary>
        /// Bindable appearance values for the XAML, chosen by theme. Each brush getter returns a
        /// new brush.
        /// </summary>
        public SolidColorBrush BackgroundColor { get { return new SolidColorBrush(IsDarkTheme ? Colors.Black : Colors.White); } }
        public double BackgroundOpacity { get { return IsDarkTheme ? 0.6000059843063354 : 0.7000059843063354; } }
        public SolidColorBrush BorderColor { get { return new SolidColorBrush(IsDarkTheme ? Colors.White : Colors.Black); } }
        /// <summary>
        /// The border has no opacity in the dark theme.
        /// </summary>
        public double BorderOpacity { get { return IsDarkTheme ? 0 : 0.19999699294567108; } }
        public SolidColorBrush FillColor { get { return new SolidColorBrush(Color.FromArgb(255, 60, 140, 0)); } }
        public SolidColorBrush InactiveFillColor { get { return new SolidColorBrush(Color.FromArgb(255, 119, 119, 119)); } }
        public SolidColorBrush RingColor { get { return new SolidColorBrush(Colors.White); } }
        public SolidColorBrush OuterRingColor { get { return new SolidColorBrush(IsDarkTheme ? Colors.White : Color.FromArgb(255, 31, 31, 31)); } }
        /// <summary>
        /// The outer ring is fully transparent in the dark theme and opaque in the light one.
        /// </summary>
        public double OuterRingOpacity { get { return IsDarkTheme ? 0 : 1; } }
        public SolidColorBrush ArrowColor { get { return OuterRingColor; } }
        public SolidColorBrush ConeColor { get { return new SolidColorBrush(IsDarkTheme ? Colors.White : Color.FromArgb(255, 73, 73, 73)); } }
        public double ConeOpacity { get { return IsDarkTheme ? 0.40 : 0.35; } }

        public double PointerTop { get { return 23; } }
        public double PointerCenterY { get { return IsDarkTheme ? 14 : 16; } }
        /// <summary>
        /// The negative of PointerCenterY: -14 in the dark theme, -16 in the light one.
        /// </summary>
        public double PointerTranslateY { get { return -PointerCenterY; } }

        /// <summary>
        /// Expects the PhoneDarkThemeOpacity resource to exist and hold a double; only a value of
        /// exactly 1 counts as dark.
        /// </summary>
        private static bool IsDarkTheme { get { return ((double)Application.Current.Resources["PhoneDarkThemeOpacity"]).Equals(1); } }

        private bool IsArrowEnabled
        {
            // The arrow is allowed only in the Active state; in tracking, heads-up or inactive
            // states UpdateArrowPosition hides it.
            get { return CurrentState == PositionState.Active; }
        }

        /// <summary>
        /// Passed to CalculateDuration to scale the rotation animation's length.
        /// </summary>
        public const double PointerRotationSpeedFactor = 1000.0;

        /// <summary>
        /// Meters; used by the tap logic to decide whether a high zoom may be kept.
        /// </summary>
        public const double KeepLowZoomRadius = 1000.0;

        /// <summary>
        /// Degrees of accumulated change needed before the pointer animates.
        /// </summary>
        private const double AngleThreshold = 5.0;

        /// <summary>
        /// Returns false only when there is no source or the source is Disabled. With default
        /// handling, a NoFix or Initializing status that is not yet being awaited sets
        /// waitingForStatus and subscribes to status changes; OnLocationStatusChanged clears the
        /// flag once the status leaves those two values.
        /// </summary>
        public bool CheckPositioningEnabled(bool applyDefaultHandling = true)
        {
            if (locationSource == null)
            {
                return false;
            }
            // if WaitingForStatus is false, which means that 
            // myCurrentLocationChanged event is disabled and
            // needs to be readded in this method to evaluate 
            // the current positional status.
            if (applyDefaultHandling && !waitingForStatus)
            {
                // Just for the case that GPS status is NoFix/Initializing/Disabled but GPS
                // becomes active while always being a part of the tracking worklow.
                if (locationSource.Status == LocationStatus.NoFix ||
                    locationSource.Status == LocationStatus.Initializing)
                {
                    waitingForStatus = true;
                    locationSource.StatusChanged += statusWeakListener.OnEvent;
                }
            }

            if (locationSource.Status == LocationStatus.Disabled)
            {

                // The null-conditional yields null when Sensors is null, so the comparison is
                // false and no dialog appears. The dialog shows only when the sensors report
                // Ready.
                if (NmaaRuntime.Current.Runtime.Sensors?.Status == Nokia.CALTATO.PositioningStatus.Ready)
                {
                    MessageBox.Show(I18n.SdkResources.MAPSSDK_POSITIONING_SYSTEM_DISABLED_DIALOG_MESSAGE,
                        I18n.SdkResources.MAPSSDK_POSITIONING_SYSTEM_DISABLED_DIALOG_CAPTION,
                        MessageBoxButton.OK);
                }
            }

            return locationSource.Status != LocationStatus.Disabled;
        }

        public void HideArrow()
        {
            // isArrowVisible mirrors the pointer visual state so UpdateArrowPosition switches it
            // only on an actual change.
            isArrowVisible = false;
            SetVisualState(PointerState.HiddenArrow, true);
        }

        public void ShowArrow()
        {
            isArrowVisible = true;
            SetVisualState(PointerState.VisibleArrow, true);
        }

        protected void BindEvents()
        {
            // Unbinding first keeps repeated calls (from the constructor, OnLoaded and
            // MapProvider) from stacking duplicate handlers; removing a handler that is not
            // subscribed does nothing.
            UnbindEvents();
            this.Unloaded += OnUnloaded;
            arrowUpdateTimer.Tick += OnTimerTick;

            if (locationSource != null)
            {
                locationSource.StatusChanged += statusWeakListener.OnEvent;
                locationSource.LocationChanged += locChangeWeakEventListener.OnEvent;
            }

            if (map != null)
            {
                map.ViewChanging += OnMapViewChanging;
                map.CenterChanged += OnMapCenterChanged;
                map.IsTrackingChanged += OnMapIsTrackingChanged;
                map.IsHeadsUpChanged += OnMapIsHeadsUpChanged;
            }

            // Binds Visibility two-way to the InternalVisibility path on this control;
            // InternalVisibilityProperty's callback refreshes the images when the value becomes
            // Visible.
            this.SetBinding(VisibilityProperty, new Binding("InternalVisibility") { Source = this, Mode = BindingMode.TwoWay });
        }

        /// <summary>
        /// Also called by the MapProvider setter with null arguments. Nothing happens until both a
        /// source and a map exist.
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.locationSource == null || this.map == null)
            {
                return;
            }

            BindEvents();
            UpdateCenter();
            UpdateArrowAllowedStatus();
            UpdatePositioningImages();
        }

        protected void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnbindEvents();
        }

        protected void RotatePointerTo(double angle)
        {
            // NaN angles and any state other than Active are ignored.
            if (double.IsNaN(angle))
                return;

            if (!IsArrowEnabled)
                return;

            double currentAngle = PointerAngle % 360;
            double diff = Math.Abs(angle - currentAngle);

            // a relative small change will dropped
            // this will lead to a nicer looking of the 
            // the arow rotation
            if (angleCollector + diff >= PositionControl.AngleThreshold)
            {
                angleCollector = 0;
                // Stores the angle reduced modulo 360 before the animation starts from it.
                PointerAngle = currentAngle;

                // The shortest-angle helper chooses the rotation direction, and the duration is
                // scaled by the speed factor.
                angle = MapMathHelper.CalculateShortestAngle(angle, currentAngle);
                PointerRotateAnimation.Duration = MapMathHelper.CalculateDuration(currentAngle, angle, PositionControl.PointerRotationSpeedFactor);
                PointerRotateAnimation.To = angle;

                try
                {
                    // Any exception from starting the storyboard is caught, and that rotation does
                    // not play.
                    PointerRotateStoryboard.Begin();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                angleCollector += diff;
            }
        }

        /// <summary>
        /// Works on the current map field, so callers must run it before replacing the map.
        /// </summary>
        protected void UnbindEvents()
        {
            Unloaded -= OnUnloaded;
            arrowUpdateTimer.Tick -= OnTimerTick;

            if (locationSource != null)
            {
                locationSource.StatusChanged -= statusWeakListener.OnEvent;
                locationSource.LocationChanged -= locChangeWeakEventListener.OnEvent;
            }

            if (map != null)
            {
                map.ViewChanging -= OnMapViewChanging;
                map.CenterChanged -= OnMapCenterChanged;
                map.IsTrackingChanged -= OnMapIsTrackingChanged;
                map.IsHeadsUpChanged -= OnMapIsHeadsUpChanged;
            }
        }

        protected void UpdateArrowAllowedStatus()
        {
            // Throttle: the timer starts only if it is not already running, so a burst of events
            // within 500 ms produces a single tick 500 ms after the first one.
            if (arrowUpdateTimer.IsEnabled)
            {
                return;
            }

            arrowUpdateTimer.Start();
        }

        protected void UpdateArrowPosition()
        {
            // Without the Active state or a map, the arrow is hidden and no angle is computed.
            if (!IsArrowEnabled || map == null)
            {
                HideArrow();
                return;
            }

            // Bearing from the map center to the position, converted from radians to degrees.
            double angle = MapMathHelper.RadianToDegree(
                MapMathHelper.GetBearingBetweenCoordinates(Center, Location));

            Rect visibleBounds = map.GetViewPixelBounds();

            // The arrow is hidden when the known position lies inside the visible pixel bounds.
            // Otherwise, including when the location is null or unknown, it is shown.
            if (Location != null
                && !Location.IsUnknown
                && visibleBounds.Contains(map.ConvertGeoCoordinateToViewportPoint(Location)))
            {
                if (isArrowVisible)
                {
                    HideArrow();
                }
            }
            else
            {
                if (!isArrowVisible && IsArrowEnabled)
                {
                    ShowArrow();
                }

                // Subtracting the map heading makes the arrow relative to the rotated map.
                // Example: a bearing of 90 and a heading of 30 give a pointer angle of 60.
                angle -= map.Heading;
                PointerAngle = angle;
            }
        }

        protected void UpdateCenter()
        {
            // Leaves Center unchanged when there is no map or the map has no center.
            if (map == null || map.Center == null)
            {
                return;
            }

            Center = this.map.Center;
        }

        protected void UpdatePositioningImages()
        {
            if (locationSource == null)
            {
                return;
            }

            // Maps the source status to a visual state. Statuses other than the four handled leave
            // the state as it was.
            switch (locationSource.Status)
            {
                // disabled GPS
                case LocationStatus.Disabled:
                    SetVisualState(PositionState.DisabledGPS, true);
                    break;

                // initializing or GPS unavailable
                case LocationStatus.NoFix:
                case LocationStatus.Initializing:
                    SetVisualState(PositionState.Inactive, true);
                    break;

                // active GPS
                case LocationStatus.Ready:
                    // heads up and/or tracking -> inverse
                    if (map != null && map.IsTracking && map.CompassService.IsSupported)
                    {
                        SetVisualState((map.IsHeadsUp ? PositionState.HeadsUp : PositionState.Tracking), true);
                    }
                    // else let the user tap again to activate tracking
                    else
                    {
                        SetVisualState(PositionState.Active, true);
                    }
                    break;

                default:
                    break;
            }
        }

        protected void UpdateHeadsUpMode()
        {
            // Can only turn heads-up off, whenever the source is not Ready; it never turns it on.
            if (map != null && map.IsHeadsUp)
            {
                // Deactivate heads up mode when GPS is cut off 
                map.IsHeadsUp = locationSource.Status == LocationStatus.Ready;
            }
        }

        private static void OnPositionStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PositionControl pointer = sender as PositionControl;
            if (pointer != null)
            {
                // PositionStateChanged starts with an empty handler, so it is never null here.
                pointer.PositionStateChanged(pointer, (PositionState)e.NewValue);
            }
        }

        private static void OnPointerAngleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PositionControl pos = sender as PositionControl;
            if (pos == null)
            {
                return;
            }

            double angle = (double)e.NewValue;
            pos.RotatePointerTo(angle);
        }

        private static void OnVisibilityPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reacts only when the value becomes Visible. The refresh is queued on the dispatcher
            // rather than run inside the property callback.
            if ((Visibility)e.NewValue != Visibility.Visible) return;

            PositionControl positionalControl = sender as PositionControl;
            if (positionalControl != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(positionalControl.UpdatePositioningImages);
            }
        }

        /// <summary>
        /// Evaluates if the positioning object is currently visualized on the map
        /// </summary>
        private bool IsPositionMarkerVisible()
        {
            // Reads the map's layers, so a map must already be set.
            var positionLayer = this.map.Layers.PositionLayer;

            if (positionLayer == null ||
                positionLayer.MapObjects == null ||
                !positionLayer.MapObjects.Any())
            {
                return false;
            }

            // Get the pos marker
            IMarker positionMarker = null;
            // Matches only markers whose exact runtime type is MyPositionInfoBubbleData, so
            // subclasses are excluded. If several match, the last one enumerated is used.
            var markers = from marker in positionLayer.MapObjects.OfType<IMarker>()
                          where marker.GetType() == typeof(MyPositionInfoBubbleData)
                          select marker;

            foreach (var marker in markers)
            {
                positionMarker = marker;
            }

            if (positionMarker != null)
            {
                // The marker counts as shown only if its map icon reports Visible.
                var markerStatus = positionLayer.MapObjects.GetMapIcon(positionMarker);
                return markerStatus.Visible;
            }
            else
            {
                return false;
            }
        }

        private void OnLocationChanged()
        {
            UpdateHeadsUpMode();
            UpdateArrowAllowedStatus();
        }

        private void OnLocationStatusChanged()
        {

            // Heads-up is checked first so a lost fix drops heads-up before the images are chosen.
            UpdateHeadsUpMode();
            UpdatePositioningImages();
            UpdateArrowAllowedStatus();

            // continue to register for status changes only if it's not been started waiting
            if (locationSource == null ||
                locationSource.Status == LocationStatus.NoFix ||
                locationSource.Status == LocationStatus.Initializing)
            {
                return;
            }

            // disable positioning status
            waitingForStatus = false;
        }

        private void OnMapCenterChanged(object sender, MapCenterChangedEventArgs e)
        {
            UpdateCenter();
            UpdateArrowAllowedStatus();
        }

        private void OnMapIsTrackingChanged(object sender, EventArgs e)
        {
            UpdatePositioningImages();
        }

        private void OnMapIsHeadsUpChanged(object sender, EventArgs e)
        {
            UpdatePositioningImages();
        }

        private void OnMapViewChanging(object sender, MapViewChangingEventArgs e)
        {
            // The arrow is hidden while the view moves; the timer tick shows it again if it is
            // still needed.
            HideArrow();
            UpdateArrowAllowedStatus();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Stopping the timer makes each start a one-shot delay.
            if (arrowUpdateTimer.IsEnabled == true) arrowUpdateTimer.Stop();

            UpdateCenter();
            UpdateArrowPosition();
        }

        private void SetVisualState(PositionState state, bool useTransitions)
        {
            // Setting CurrentState raises PositionStateChanged. The visual state name is the enum
            // member name, so the template must use the same names.
            CurrentState = state;
            VisualStateManager.GoToState(this.PositionButton, state.ToString(), useTransitions);
        }

        private void SetVisualState(PointerState state, bool useTransitions)
        {
            // Changes only the pointer visual state and leaves CurrentState untouched.
            VisualStateManager.GoToState(this.PositionButton, state.ToString(), useTransitions);
        }

        #region inner classes
        /// <summary>
        /// Indicator for location status.
        /// </summary>
        public enum PositionState
        {
            /// <summary>
            /// GPS is turned off.
            /// </summary>
            DisabledGPS,

            /// <summary>
            /// gps position not available 
            /// (diabled, initializing, no fix)
            /// </summary>
            Inactive,

            /// <summary>
            /// GPS position is available (but not tracked).
            /// </summary>
            Active,

            /// <summary>
            /// Tracking mode is on.
            /// </summary>
            Tracking,

            /// <summary>
            /// Heading up mode is on.
            /// </summary>
            HeadsUp
        }

        /// <summary>
        /// Its member names double as visual state names on the position button.
        /// </summary>
        public enum PointerState
        {
            /// <summary>
            /// Arrow is hidden or not visible.
            /// </summary>
            HiddenArrow,

            /// <summary>
            /// Arrow is visible inside camera operational bounds.
            /// </summary>
            VisibleArrow
        }
        #endregion inner classes

        #region properties
        /// <summary>
        /// Defaults to 0 degrees.
        /// </summary>
        public static readonly DependencyProperty PointerAngleProperty = DependencyProperty.Register(
            "PointerAngle",
            typeof(double),
            typeof(PositionControl),
            new PropertyMetadata(0.0, OnPointerAngleChanged));

        /// <summary>
        /// Defaults to DisabledGPS; the default value itself never runs the change callback.
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty = DependencyProperty.Register(
            "CurrentState",
            typeof(PositionState),
            typeof(PositionControl),
            new PropertyMetadata(PositionState.DisabledGPS, OnPositionStateChanged));

        private static readonly DependencyProperty InternalVisibilityProperty = DependencyProperty.Register(
            "InternalVisibility",
            typeof(Visibility),
            typeof(PositionControl),
            new PropertyMetadata(OnVisibilityPropertyChanged));
        #endregion

        /// <summary>
        /// A 500 ms delay used as a one-shot throttle for arrow updates.
        /// </summary>
        private readonly DispatcherTimer arrowUpdateTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };

        #region fields
        private readonly ILocationSource locationSource;
        private readonly EnablerSettings enablerSettings;
        private readonly WeakEventListener<PositionControl, object, LocationStatus> statusWeakListener;
        private readonly WeakEventListener<PositionControl, object, GeoCoordinate> locChangeWeakEventListener;

        /// <summary>
        /// Sum of sub-threshold angle changes since the last animation; reset to 0 when the pointer
        /// rotates.
        /// </summary>
        private double angleCollector;
        private bool isArrowVisible;
        private Map map;
        /// <summary>
        /// True while an extra status subscription waits for the source to leave NoFix or
        /// Initializing.
        /// </summary>
        private bool waitingForStatus;
        /// <summary>
        /// Counts taps while a centering move is pending; reset to 0 when the handler finishes or
        /// aborts.
        /// </summary>
        private int tappedCount;
        #endregion fields
    }
}
