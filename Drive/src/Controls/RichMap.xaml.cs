/*
 * Hosts a map together with a gesture-enabled map extension, keeps the overlay buttons inside a
 * viewport rectangle, and runs the traffic layers and traffic status indicators. SetViewport takes
 * the drawer offset last stored by GetTargetOffset, resizes the map and the traffic control, and
 * then either places the controls frame at once or animates the zoom and compass buttons to the
 * new viewport. The two traffic dependency properties switch layers on the extension and add or
 * remove a raster tile source, then raise their change events. Callbacks passed when changing the
 * transform center are queued and run once by the map's TransformCenterChanged handler.
 */
namespace Drive.Controls
{
    #region Using Directives

    using System;
    using System.Device.Location;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using Microsoft.Phone.Maps.Controls;
    using Microsoft.Phone.Maps.Toolkit;
    using Nokia.CALTATO;

    using Services;

    using Drive.Common.Assets.i18n;
    using Drive.Controls.Interfaces;
    using Drive.ExtensionMethods.Structs;
    using Drive.FrameworkExtensions;
    using Drive.FrameworkExtensions.Types;
    using Drive.HereMapUtils.Common;
    using Drive.Services.Interfaces;
    using Drive.Utils;

    #endregion Using Directives

    /// <summary>
    /// Drive's Map Control.
    /// </summary>
    public partial class RichMap : DrawerControl, IRichMap, IDragObserver
    {
        #region Constants

        /// <summary>
        /// Shared margin used for both the back-to-my-position button and the battery icon.
        /// </summary>
        private const double BACK_TO_MY_POSITION_MARGIN = 12;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Backing delegates for the custom events below; each is raised only when it has
        /// subscribers.
        /// </summary>
        private EventHandler onBeforeTransformCenterChanged;
        private EventHandler<EventArgs<bool>> onTrafficFlowEnabledChanged;
        private EventHandler<EventArgs<bool>> onTrafficOnRouteEnabledChanged;
        private EventHandler<GestureEventArgs> onTrafficErrorBarTapped;
        private EventHandler<EventArgs<bool>> onFullScreenChanged;

        private BackToMyPosition backToMyPositionButton;
        private IBatteryIcon batteryIcon;

        /// <summary>
        /// Last raw map size applied, compared in SetViewport so map and traffic control sizes are
        /// only reassigned when it changes.
        /// </summary>
        private Size rawMapSize;
        /// <summary>
        /// Drawer offset computed by GetTargetOffset and subtracted from the viewport's Y in the
        /// next SetViewport call.
        /// </summary>
        private double targetOffset;

        /// <summary>
        /// Opacity animation aimed at MapControlsFrame; InitializeDragAnimation sets its target
        /// value, duration and easing, and DragAnimation exposes it.
        /// </summary>
        private DoubleAnimation opacityAnimation;

        private Nokia.CALTATO.MapExtensionWithGestures mapExtension;
        /// <summary>
        /// Null whenever no raster traffic source is registered with the map extension.
        /// </summary>
        private Nokia.CALTATO.RasterTileSource trafficTileSource;

        /// <summary>
        /// Starts as a no-op so it can be invoked without a null check; callbacks pile up with +=
        /// and are reset to a no-op after each transform center change.
        /// </summary>
        private Action transformCenterCallbacks = () => { return; };

        #endregion Fields

        #region Public Events

        /// <summary>
        /// Subscriptions are forwarded straight to the map's UI element event provider, so handlers
        /// are attached to that element rather than stored here.
        /// </summary>
        public event EventHandler<ManipulationStartedEventArgs> MapManipulationStarted
        {
            add { MapUIElementEventProvider.ManipulationStarted += value; }
            remove { MapUIElementEventProvider.ManipulationStarted -= value; }
        }

        public event EventHandler<ManipulationDeltaEventArgs> MapManipulationDelta
        {
            add { MapUIElementEventProvider.ManipulationDelta += value; }
            remove { MapUIElementEventProvider.ManipulationDelta -= value; }
        }

        public event EventHandler<ManipulationCompletedEventArgs> MapManipulationCompleted
        {
            add { MapUIElementEventProvider.ManipulationCompleted += value; }
            remove { MapUIElementEventProvider.ManipulationCompleted -= value; }
        }

        /// <summary>
        /// Touch start and end are surfaced through the element's MouseEnter and MouseLeave events.
        /// </summary>
        public event MouseEventHandler MapTouchStarted
        {
            add { MapUIElementEventProvider.MouseEnter += value; }
            remove { MapUIElementEventProvider.MouseEnter -= value; }
        }

        public event MouseEventHandler MapTouchEnded
        {
            add { MapUIElementEventProvider.MouseLeave += value; }
            remove { MapUIElementEventProvider.MouseLeave -= value; }
        }

        /// <summary>
        /// Forwards to the map's own event; the constructor also attaches OnTransformCenterChanged
        /// to it, so queued callbacks run alongside these handlers.
        /// </summary>
        public event EventHandler<MapTransformCenterChangedEventArgs> TransformCenterChanged
        {
            add { MapControl.TransformCenterChanged += value; }
            remove { MapControl.TransformCenterChanged -= value; }
        }

        public event EventHandler BeforeTransformCenterChanged
        {
            add { onBeforeTransformCenterChanged += value; }
            remove { onBeforeTransformCenterChanged -= value; }
        }

        public event EventHandler<EventArgs<bool>> TrafficFlowEnabledChanged
        {
            add { onTrafficFlowEnabledChanged += value; }
            remove { onTrafficFlowEnabledChanged -= value; }
        }

        public event EventHandler<EventArgs<bool>> TrafficOnRouteEnabledChanged
        {
            add { onTrafficOnRouteEnabledChanged += value; }
            remove { onTrafficOnRouteEnabledChanged -= value; }
        }

        public event EventHandler<GestureEventArgs> TrafficErrorBarTap
        {
            add { onTrafficErrorBarTapped += value; }
            remove { onTrafficErrorBarTapped -= value; }
        }

        public event EventHandler<EventArgs<bool>> FullScreenChanged
        {
            add { onFullScreenChanged += value; }
            remove { onFullScreenChanged -= value; }
        }
        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Area of the raw map, in map pixels, where the overlay controls sit; assigned only inside
        /// SetViewport.
        /// </summary>
        public Rect Viewport { get; private set; }

        public bool IsFullScreen { get; private set; }

        public double Heading
        {
            get { return MapControl.Heading; }
            set { MapControl.Heading = value; }
        }

        public GeoCoordinate Center
        {
            get { return MapControl.Center; }
            set { MapControl.Center = value; }
        }

        public double ZoomLevel
        {
            get { return MapControl.ZoomLevel; }
            set { MapControl.ZoomLevel = value; }
        }

        public double Pitch
        {
            // The getter reads the map's ActualPitch while the setter writes Pitch.
            get { return MapControl.ActualPitch; }
            set { MapControl.Pitch = value; }
        }

        public ICompassButton CompassButton
        {
            get { return this.CompassButtonControl; }
        }

        public Map RawMapControl
        {
            get { return MapControl; }
        }

        public MapExtensionWithGestures MapExtension
        {
            get { return this.mapExtension; }
        }

        public TrafficControl RawTrafficControl
        {
            get { return this.TrafficControl; }
        }

        /// <summary>
        /// Defaults to false; because dependency property callbacks fire only on an actual change,
        /// assigning the current value again does not touch the traffic layers or raise the event.
        /// </summary>
        public static readonly DependencyProperty TrafficOnRouteEnabledProperty =
            DependencyProperty.Register(
                "TrafficOnRouteEnabled",
                typeof(bool),
                typeof(RichMap),
                new PropertyMetadata(false, OnTrafficOnRouteEnabledChanged));

        public bool TrafficOnRouteEnabled
        {
            get { return (bool)GetValue(TrafficOnRouteEnabledProperty); }
            set { SetValue(TrafficOnRouteEnabledProperty, value); }
        }

        /// <summary>
        /// Defaults to false; turning it on or off also adds or removes the raster traffic tiles
        /// through OnTrafficFlowEnabledChanged.
        /// </summary>
        public static readonly DependencyProperty TrafficFlowEnabledProperty =
            DependencyProperty.Register(
                "TrafficFlowEnabled",
                typeof(bool),
                typeof(RichMap),
                new PropertyMetadata(false, OnTrafficFlowEnabledChanged));

        public bool TrafficFlowEnabled
        {
            get
            {
                return (bool)GetValue(TrafficFlowEnabledProperty);
            }
            set
            {
                base.SetValue(TrafficFlowEnabledProperty, value);
            }
        }

        public bool TrafficEventsTapEnabled { get; set; }

        /// <summary>
        /// True only when flow traffic is on and the zoom is strictly above the vector traffic
        /// threshold.
        /// </summary>
        private bool IsVectorTraffic
        {
            get
            {
                return ZoomLevel > ApplicationContext.Services.TrafficSettings.MinZoomLevelVectorTraffic && TrafficFlowEnabled;
            }
        }

        /// <summary>
        /// Removes any existing raster source first, so repeated calls leave exactly one
        /// registered. The zoom range ends one level below the vector threshold; with a raster
        /// minimum of 8 and a vector minimum of 14, raster tiles would cover levels 8 to 13 and
        /// higher levels are left to the vector layers.
        /// </summary>
        public void SetupTrafficTiles()
        {
            if (this.trafficTileSource != null)
            {
                RemoveTrafficTiles();
            }

            var isChinaVariant = ApplicationService.IsChinaVariant;
            var tileProvider = new TrafficTileProvider(isChinaVariant);
            this.trafficTileSource = new RasterTileSource("TrafficTile", tileProvider);
            this.trafficTileSource.Type = RasterTileType.TRANSIT;
            this.trafficTileSource.CacheTime = ApplicationContext.Services.TrafficSettings.RasterCacheTimeout;
            this.trafficTileSource.CoordinateShift = true;
            this.trafficTileSource.SetZoomLevelRange(ApplicationContext.Services.TrafficSettings.MinZoomLevelRasterTraffic, ApplicationContext.Services.TrafficSettings.MinZoomLevelVectorTraffic - 1);

            this.mapExtension.AddRasterTileSource(this.trafficTileSource);
        }

        /// <summary>
        /// Unregisters the current raster source and clears the field so SetupTrafficTiles knows
        /// nothing is registered.
        /// </summary>
        private void RemoveTrafficTiles()
        {
            this.mapExtension.RemoveRasterTileSource(this.trafficTileSource);
            this.trafficTileSource = null;
        }

        /// <summary>
        /// Bars are shown only in full screen, with at least one traffic property on, and for any
        /// state except ERROR_NOT_AVAILABLE; otherwise both are hidden. Within that, ERROR shows
        /// the error bar, REQUESTING and DECODING show the progress bar, and every other state
        /// hides both.
        /// </summary>
        public void SetTrafficProgressState(TrafficRequestState state)
        {
            if (this.IsFullScreen && state != TrafficRequestState.ERROR_NOT_AVAILABLE && (this.TrafficFlowEnabled || this.TrafficOnRouteEnabled))
            {
                switch (state)
                {
                    case TrafficRequestState.ERROR:
                        this.TrafficErrorBar.Visibility = Visibility.Visible;
                        this.TrafficProgressBar.Visibility = Visibility.Collapsed;
                        break;
                    case TrafficRequestState.DECODING:
                    case TrafficRequestState.REQUESTING:
                        this.TrafficErrorBar.Visibility = Visibility.Collapsed;
                        this.TrafficProgressBar.Visibility = Visibility.Visible;
                        break;
                    default:
                        this.TrafficProgressBar.Visibility = Visibility.Collapsed;
                        this.TrafficErrorBar.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            else
            {
                this.TrafficProgressBar.Visibility = Visibility.Collapsed;
                this.TrafficErrorBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the dialog matching the error on the current page; error values not listed in the
        /// switch show nothing and the action is never called.
        /// </summary>
        public void ShowTrafficErrorDialog(TrafficErrors error, Action action)
        {
            var page = CommonDialogHelper.CurrentPage();
            switch (error)
            {
                // Uses the shared go-online dialog helper, which receives the action directly.
                case TrafficErrors.DriveOffline:
                    CommonDialogHelper.ShowGoOnlineDialog(StringResources.wp_drive_connection_dlg_a1i, action, page, false, null, StringResources.wp_drive_button_1, string.Empty);
                    break;

                // The action runs only when the dialog is closed with its close button; any other
                // close reason discards it.
                case TrafficErrors.PhoneOffline:
                    Dialog d1 = new Dialog { Message = StringResources.wp_drive_connection_dlg_a1j, FirstButtonText = StringResources.WP_Drive_PhoneSettings, CloseCallback = (e) => { if (e == CloseReason.CloseButton) { action(); } } };
                    d1.Show(page);
                    break;

                case TrafficErrors.NoInternet:
                    Dialog d2 = new Dialog { Message = StringResources.wp_drive_connection_a1k, FirstButtonText = StringResources.wp7_drive_mycommute_serverdown_err_tryagain_btn, CloseCallback = (e) => { if (e == CloseReason.CloseButton) { action(); } } };
                    d2.Show(page);
                    break;
            }
        }

        #endregion  // Public Properties

        #region Interface implementations

        public IZoomButtons ZoomButtons
        {
            get { return ZoomButtonsControl; }
        }

        public IMapImageButton HelicopterViewButton
        {
            get { return this.HelicopterViewImageButton; }
        }

        /// <summary>
        /// The visibility setters below are write-only; SetMapControlsVisibility sets several of
        /// them together.
        /// </summary>
        public Visibility WatermarkVisibility
        {
            set { this.Watermark.Visibility = value; }
        }

        public Visibility ZoomButtonsVisibility
        {
            set { this.ZoomButtonsControl.Visibility = value; }
        }

        public Visibility CompassButtonVisibility
        {
            set { this.CompassButtonControl.Visibility = value; }
        }

        public Visibility HelicopterViewButtonVisibility
        {
            set { this.HelicopterViewImageButton.Visibility = value; }
        }

        public DoubleAnimation DragAnimation
        {
            get { return opacityAnimation; }
        }

        #endregion  // Interface implementations

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first because the animation and event wiring use elements
        /// named in the markup. The map extension is created over the raw map with guidance updates
        /// off and extruded buildings shown.
        /// </summary>
        public RichMap()
        {
            InitializeComponent();

            opacityAnimation = new DoubleAnimation();
            Storyboard.SetTarget(opacityAnimation, MapControlsFrame);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            // Needed so callbacks queued by SetAbsoluteTransformedCenter run once the map has
            // moved its transform center.
            MapControl.TransformCenterChanged += OnTransformCenterChanged;

            this.mapExtension = new MapExtensionWithGestures(this.RawMapControl)
            {
                GuidanceUpdateMode = GuidanceUpdateMode.Off,
                ExtrudedBuildingsVisible = true
            };
        }

        #endregion Constructors

        #region Public methods

        public Visibility MapButtonsVisibility
        {
            get
            {
                return LowerButtonsContainer.Visibility;
            }

            set
            {
                LowerButtonsContainer.Visibility = value;
            }
        }

        /// <summary>
        /// FullScreenChanged is raised on every call, even when the flag does not change. The
        /// viewport is shifted by the stored drawer offset: with targetOffset at -220, a viewport
        /// at Y 0 becomes Y 220. With a zero transition the frame is placed at once; otherwise the
        /// buttons are animated and the frame is placed when the storyboard completes.
        /// </summary>
        public void SetViewport(
            Rect viewport,
            Size newRawMapSize,
            bool isFullScreen,
            double transitionTime = 0.0)
        {
            IsFullScreen = isFullScreen;

            if (this.onFullScreenChanged != null)
            {
                this.onFullScreenChanged(this, new EventArgs<bool>(IsFullScreen));
            }

            // Applied before the equality check, so a drawer offset change alone is enough to move
            // the controls.
            viewport.Y -= targetOffset;

            if (!rawMapSize.Equals(newRawMapSize))
            {
                rawMapSize = newRawMapSize;
                MapControl.Width = newRawMapSize.Width;
                MapControl.Height = newRawMapSize.Height;

                this.TrafficControl.Width = newRawMapSize.Width;
                this.TrafficControl.Height = newRawMapSize.Height;
            }

            if (!Viewport.Equals(viewport))
            {
                if (transitionTime == 0.0)
                {
                    Viewport = viewport;

                    UpdateMapControlFrame(transitionTime);
                }
                else
                {
                    // Must run before Viewport is replaced, because the animation setup works out
                    // its offsets from the old Viewport.
                    AnimateViewport(viewport, transitionTime);
                    Viewport = viewport;
                }
            }
        }

        /// <summary>
        /// Returns false without queuing the callback when the point equals the current transform
        /// center or the map has no laid-out height yet. Otherwise the callback is queued,
        /// BeforeTransformCenterChanged is raised, and only then is the map's center moved.
        /// </summary>
        public bool SetAbsoluteTransformedCenter(Point transformedCenter, Action callback)
        {
            bool changed = transformedCenter != MapControl.TransformCenter && MapControl.ActualHeight > 0;
            if (changed)
            {
                if (callback != null)
                {
                    transformCenterCallbacks += callback;
                }
                if (this.onBeforeTransformCenterChanged != null)
                {
                    this.onBeforeTransformCenterChanged(this, EventArgs.Empty);
                }

                MapControl.TransformCenter = transformedCenter;
            }

            return changed;
        }

        /// <summary>
        /// Converts a point relative to the viewport (0 to 1 on each axis) into a fraction of the
        /// raw map. With viewport X 0, Y 100, 480 by 600, a 480 by 800 map and point (0.5, 0.5): x
        /// = 240 / 480 = 0.5 and y = (300 + 100) / 800 = 0.5. Only y is required to be strictly
        /// between 0 and 1; otherwise nothing changes and false is returned.
        /// </summary>
        public bool SetRelativeTransformedCenter(Point transformedCenter, Action callback)
        {
            bool changed = false;

            double x = (Viewport.Width * transformedCenter.X + Viewport.X) / RawMapControl.Width;
            double y = (Viewport.Height * transformedCenter.Y + Viewport.Y) / RawMapControl.Height;

            if (y > 0 && y < 1)
            {
                transformedCenter.X = x;
                transformedCenter.Y = y;
                changed = SetAbsoluteTransformedCenter(transformedCenter, callback);
            }

            return changed;
        }

        /// <summary>
        /// The helicopter view button is left as it is; the back-to-my-position button is changed
        /// only if it has been created.
        /// </summary>
        public void SetMapControlsVisibility(bool visible)
        {
            Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;

            this.CompassButtonVisibility = visibility;
            this.WatermarkVisibility = visibility;
            this.ZoomButtonsVisibility = visibility;

            if (this.backToMyPositionButton != null)
            {
                this.backToMyPositionButton.Visibility = visibility;
            }
        }

        /// <summary>
        /// Satellite mode takes precedence for the background brush, but the watermark image
        /// depends only on day or night mode.
        /// </summary>
        public void SetupControlsColor(bool isSatelite, bool isDayMode)
        {
            string backgroundColor = isSatelite ? "BackgroundColorSatelite" : (isDayMode ? "BackgroundColorDay" : "BackgroundColorNight");
            this.LayoutRoot.Background = AppResources.Get<SolidColorBrush>(backgroundColor);
            this.MapControl.Background = AppResources.Get<SolidColorBrush>(backgroundColor);

            string watermarkImage = isDayMode ? "/Assets/Images/RichMap/here_watermark_dayview.png" : "/Assets/Images/RichMap/here_watermark_nightview.png";
            this.Watermark.Source = new BitmapImage(new Uri(watermarkImage, UriKind.Relative));
        }

        /// <summary>
        /// Each call adds a new button to the lower container; the field keeps the latest one, and
        /// that is the one SetMapControlsVisibility toggles.
        /// </summary>
        public IBackToMyPosition CreateBackToMyPosition()
        {
            this.backToMyPositionButton = new BackToMyPosition()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                Margin = new Thickness(BACK_TO_MY_POSITION_MARGIN)
            };

            LowerButtonsContainer.Children.Add(this.backToMyPositionButton);

            return this.backToMyPositionButton;
        }

        /// <summary>
        /// The icon goes into MapControlsFrame, so it fades with drag opacity. It gets its own
        /// TranslateTransform, which the offset and reset methods below change; they need this
        /// method to have run first.
        /// </summary>
        public IBatteryIcon CreateBatteryIcon()
        {
            this.batteryIcon = new BatteryIcon()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(BACK_TO_MY_POSITION_MARGIN)
            };

            var control = this.batteryIcon as Control;
            this.MapControlsFrame.Children.Add(control);

            control.RenderTransform = new TranslateTransform();

            return this.batteryIcon;
        }

        #endregion

        #region IDragObserver implementation

        /// <summary>
        /// Opacity falls linearly with the drag proportion: 0 leaves the controls fully visible,
        /// and 0.25 gives 0.75.
        /// </summary>
        public void Drag(double proportion)
        {
            this.MapControlsFrame.Opacity = 1 - proportion;
        }

        /// <summary>
        /// Only sets the animation's end value, duration (in milliseconds) and easing; starting it
        /// is left to whoever uses DragAnimation.
        /// </summary>
        public void InitializeDragAnimation(double proportion, double duration, IEasingFunction easingFunction)
        {
            this.opacityAnimation.To = (1 - proportion);
            this.opacityAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            this.opacityAnimation.EasingFunction = easingFunction;
        }

        /// <summary>
        /// Reads the frame's current effective opacity, which is the animated value while an
        /// animation holds it, and stores it as the frame's value.
        /// </summary>
        public void DragAnimationDone()
        {
            this.MapControlsFrame.Opacity = this.MapControlsFrame.Opacity;
        }

        /// <summary>
        /// Moves the battery icon vertically through its TranslateTransform without changing its
        /// layout margin.
        /// </summary>
        public void OffsetBatteryIconVerticalPosition(double yPixels)
        {
            Control control = this.batteryIcon as Control;
            (control.RenderTransform as TranslateTransform).Y = yPixels;
        }

        public void ResetBatteryIconVerticalPositionOffset()
        {
            Control control = this.batteryIcon as Control;
            (control.RenderTransform as TranslateTransform).Y = 0;
        }

        #endregion // IDragObserver implementation

        #region IDrawerControl implementation

        /// <summary>
        /// In the reduced state, any page after the first moves the map up by its full height; the
        /// first page moves it by -PanelTargetOffset + TopControlHeight, for example -300 + 80 =
        /// -220. Every other state uses 0. The result is also stored for SetViewport.
        /// </summary>
        protected override double GetTargetOffset(DrawerMenuState state, uint pageNumber)
        {
            if (state == DrawerMenuState.Reduced)
            {
                targetOffset = pageNumber > 0 ? - ActualHeight : - PanelTargetOffset + TopControlHeight;
            }
            else
            {
                targetOffset = 0;
            }

            return targetOffset;
        }

        #endregion // IDrawerControl implementation

        #region Private Methods

        /// <summary>
        /// Places the controls frame at the viewport's top-left and gives it the viewport's size.
        /// </summary>
        private void UpdateMapControlFrame(double transitionTime)
        {
            MapControlsFrame.Margin = new Thickness(Viewport.Left, Viewport.Top, 0, 0);
            MapControlsFrame.Width = Viewport.Width;
            MapControlsFrame.Height = Viewport.Height;
        }

        /// <summary>
        /// A storyboard that is still running is stopped first, so Begin restarts it with the new
        /// By values instead of continuing the old ones.
        /// </summary>
        private void AnimateViewport(Rect targetViewport, double transitionTime)
        {
            if (ViewportAnimation.GetCurrentState() != ClockState.Stopped)
            {
                ViewportAnimation.Stop();
            }

            SetupZoomButtonsViewportAnimation(targetViewport, transitionTime);
            SetupCompassViewportAnimation(targetViewport, transitionTime);

            ViewportAnimation.Begin();
        }

        private void SetupZoomButtonsViewportAnimation(Rect targetViewport, double transitionTime)
        {
            // Vertical position of vertically centered zoom buttons, corrected by the frame's
            // second row and the viewport top. With zoom buttons 200 high and that row 50 high, a
            // viewport at top 0 and 800 high gives (800 - 200) / 2 - 50 = 250, and a target at top
            // 0 and 600 high gives 150, so the buttons move by -100.
            var startCenter = (Viewport.Height - ZoomButtonsControl.Height) / 2 - MapControlsFrame.RowDefinitions[1].ActualHeight + Viewport.Top;
            var endCenter = (targetViewport.Height - ZoomButtonsControl.Height) / 2 - MapControlsFrame.RowDefinitions[1].ActualHeight + targetViewport.Top;

            var offset = endCenter - startCenter;

            ZoomButtonsButtonViewportAnimation.By = offset;
            ZoomButtonsButtonViewportAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(transitionTime));
        }

        private void SetupCompassViewportAnimation(Rect targetViewport, double transitionTime)
        {
            // Compass position is tied to the viewport's bottom edge, so the offset equals the
            // change in Top + Height; moving the bottom from 800 to 700 moves the compass by -100.
            var startCenter = Viewport.Height - CompassButtonControl.ActualHeight + Viewport.Top;
            var endCenter = targetViewport.Height - CompassButtonControl.ActualHeight + targetViewport.Top;

            var offset = endCenter - startCenter;

            CompassButtonViewportAnimation.By = offset;
            CompassButtonViewportAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(transitionTime));
        }

        /// <summary>
        /// Places the frame at the new Viewport, which was already assigned when the animation
        /// started, and then stops the storyboard so its By offsets are dropped and the frame
        /// layout holds the final position.
        /// </summary>
        private void StopAnimation()
        {
            UpdateMapControlFrame(1d);

            ViewportAnimation.Stop();
        }

        /// <summary>
        /// When the viewport storyboard finishes, the animated positions are swapped for the final
        /// frame layout.
        /// </summary>
        private void OnViewportAnimationCompleted(object sender, EventArgs e)
        {
            StopAnimation();
        }

        /// <summary>
        /// Runs every queued callback and then clears the queue, so each callback runs for one
        /// transform center change only.
        /// </summary>
        private void OnTransformCenterChanged(object sender, MapTransformCenterChangedEventArgs e)
        {
            transformCenterCallbacks();
            transformCenterCallbacks = () => { return; };
        }

        /// <summary>
        /// Raises TrafficErrorBarTap with this control as sender rather than the tapped bar.
        /// </summary>
        private void OnTrafficErrorBarTap(object sender, GestureEventArgs e)
        {
            if (this.onTrafficErrorBarTapped != null)
            {
                this.onTrafficErrorBarTapped(this, e);
            }
        }

        private void MapControlOwerlay_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
        }

        #endregion Private Methods

        #region TrafficFlowEnabled DP

        /// <summary>
        /// The on-route property switches both the on-route and the incidents layers together
        /// before raising its event.
        /// </summary>
        private static void OnTrafficOnRouteEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool enabled = (bool)e.NewValue;
            RichMap obj = (RichMap)d;

            obj.MapExtension.SetTrafficLayerEnabled(MapTrafficLayer.OnRoute, enabled);
            obj.MapExtension.SetTrafficLayerEnabled(MapTrafficLayer.Incidents, enabled);

            if (obj.onTrafficOnRouteEnabledChanged != null)
            {
                obj.onTrafficOnRouteEnabledChanged(obj, new EventArgs<bool>(enabled));
            }
        }

        /// <summary>
        /// Besides the vector flow layer, turning flow on registers the raster tiles used at lower
        /// zoom levels, and turning it off removes them.
        /// </summary>
        private static void OnTrafficFlowEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool enabled = (bool)e.NewValue;
            RichMap obj = (RichMap)d;

            obj.MapExtension.SetTrafficLayerEnabled(MapTrafficLayer.Flow, enabled);

            if (enabled)
            {
                obj.SetupTrafficTiles();
            }
            else
            {
                obj.RemoveTrafficTiles();
            }

            if (obj.onTrafficFlowEnabledChanged != null)
            {
                obj.onTrafficFlowEnabledChanged(obj, new EventArgs<bool>(enabled));
            }
        }

        #endregion TrafficFlowEnabled DP
    }
}
