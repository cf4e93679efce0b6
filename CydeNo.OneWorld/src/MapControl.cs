using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using CydeNo.OneWorld.AugmentedReality.Services;
using CydeNo.OneWorld.Entities;
using CydeNo.OneWorld.Entities.Search;
using System;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Device.Location;
using System.ComponentModel;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;
using System.Security;
using CydeNo.OneWorld.Pages;
using CydeNo.OneWorld.Transit;
using Microsoft.Phone.Controls.Primitives;
using System.Windows.Data;
using CydeNo.OneWorld.Pages.Controls;
using System.Windows.Navigation;
using System.Threading.Tasks;
using System.Collections.Generic;
using CydeNo.OneWorld.Entities.Routing;
using System.Linq;
using System.Reflection;
using CydeNo.OneWorld.Venue.Controls;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// A map control with integrated live sight, venues, navigation and other entities.
    /// </summary>
    public partial class MapControl : ContentControl, IMap, IDisposable
    {
        public const string IsConeVisiblePropertyName = "IsConeVisible";

        private readonly Map map;
        private readonly WeakEventListener<MapControl, object, GeoCoordinate> locChangeWeakEventListener;
        private readonly WeakEventListener<MapControl, object, LocationStatus> statusChangeWeakEventListener;
        private DispatcherTimer transitionTimer;
        private Visibility controlsVisibility;
        private bool isLoaded;
        private GeoCoordinate lastPosition;
        private ArSecondaryActionBehavior revGeoBubbleArBehavior;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of MapControl with default settings.
        /// </summary>
        public MapControl()
            : this(DesignerProperties.IsInDesignTool ? null : EnablerSettings.Create(), null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of MapControl using the given location source.
        /// </summary>
        /// <param name="locationSource">The initial location source used for positioning.</param>
        public MapControl(ILocationSource locationSource)
            : this(DesignerProperties.IsInDesignTool ? null : EnablerSettings.Create(), null, locationSource)
        {
        }

        /// <summary>
        /// Initializes a new instance of MapControl using the given location source and settings.
        /// </summary>
        /// <param name="locationSource">The initial location source used for positioning.</param>
        /// <param name="mapSettings">The initial settings to use for the map control.</param>
        public MapControl(ILocationSource locationSource, IMapSettings mapSettings)
            : this(mapSettings, null, locationSource)
        {
        }

        /// <summary>
        /// Initializes a new instance of MapControl.
        /// </summary>
        /// <param name="mapSettings">The initial settings to use for the map control.</param>
        /// <param name="map">For internal use only! The map provider.</param>
        /// <param name="locationSource">The initial location source used for positioning.</param>
        internal MapControl(IMapSettings mapSettings, Map map = null, ILocationSource locationSource = null)
        {
            // Construction fails before any map work when the application resources lack any of
            // the three keys; the two credential values are then copied into the global maps
            // context, so every instance overwrites them with the current resource values.
            if (!Application.Current.Resources.Contains("AppName") ||
                !Application.Current.Resources.Contains("AppID") ||
                !Application.Current.Resources.Contains("AppToken"))
            {
                throw new ArgumentException("App NLP credentials not set");
            }
            MapsSettings.ApplicationContext.ApplicationId = (Application.Current.Resources["AppID"]).ToString();
            MapsSettings.ApplicationContext.AuthenticationToken = (Application.Current.Resources["AppToken"]).ToString();

            // InitializeComponent must run before anything touches the named elements; LayoutRoot,
            // MapContainer and the control hosts are null until it returns.
            InitializeComponent();

            // set DataContext AFTER InitializeComponent
            this.LayoutRoot.DataContext = this;

            // In the design tool no settings, location source or map are built, so this early
            // return leaves the map field null; every member that dereferences it must not be
            // reached at design time.
            if (DesignerProperties.IsInDesignTool)
            {
                this.AddDesignerMap();
                return;
            }

            // Settings that are not already EnablerSettings are wrapped, so the rest of the
            // constructor and the map always work against EnablerSettings.
            var settings = mapSettings as EnablerSettings ?? EnablerSettings.Create(mapSettings);

            // When the caller passes no location source, a default one is built from the same
            // settings object and also given it as its settings provider, so positioning and the
            // map read one set of settings.
            if (locationSource == null)
            {   // set up a default location source
                locationSource = new NmaaLocationSource(settings);
                ((NmaaLocationSource)locationSource).SettingsProvider = settings;
            }

            if (map == null)
            {
                // make sure when the embedded map is hosted inside a WebBrowser.xaml page
                // the embedded map/map control doesn't get disposed 
                Func<bool> isHostedInWebBrowser = () => this.Parent != null;
                // The callback is evaluated later by the map, so it reports whether this control
                // currently has a parent at that moment rather than at construction.
                map = new Map(locationSource, settings, isHostedInWebBrowser);
            }

            // Settings change events are subscribed through weak listeners so that the long-lived
            // settings object does not keep this control alive after the page holding it is gone.
            WeakEventListener<MapControl, object, EventArgs> zoomControlWeakEventListener = new WeakEventListener<MapControl, object, EventArgs>(this);
            zoomControlWeakEventListener.OnEventAction = (i, obj, args) =>
            {
                i.ZoomControlVisibility = i.Settings.IsZoomControlVisible ? Visibility.Visible : Visibility.Collapsed;
            };

            WeakEventListener<MapControl, object, EventArgs> venuesEnabledWeakEventListener = new WeakEventListener<MapControl, object, EventArgs>(this);
            venuesEnabledWeakEventListener.OnEventAction = (i, obj, args) =>
            {
                // Settings events may be raised off the UI thread; the dependency property must be
                // set on the dispatcher thread, hence the marshalling here.
                i.Dispatcher.EnsureSync((Action)(() =>
                {
                    i.AreVenuesEnabled = i.EnablerSettings.AreVenuesEnabled;
                }));
            };

            WeakEventListener<MapControl, object, EventArgs> landmarksVisibleWeakEventListener = new WeakEventListener<MapControl, object, EventArgs>(this);
            landmarksVisibleWeakEventListener.OnEventAction = (i, obj, args) =>
            {
                i.Dispatcher.EnsureSync((Action)(() =>
                {
                    i.AreLandmarksVisible = i.EnablerSettings.AreLandmarksVisible;
                }));
            };

            // These two listeners are kept in fields because OnMapIsTrackingChanged detaches and
            // re-attaches the same instances; a new listener each time could not be removed from
            // the location source.
            this.locChangeWeakEventListener = new WeakEventListener<MapControl, object, GeoCoordinate>(this);
            this.locChangeWeakEventListener.OnEventAction = (i, obj, args) => i.OnLocationChanged();

            this.statusChangeWeakEventListener = new WeakEventListener<MapControl, object, LocationStatus>(this);
            this.statusChangeWeakEventListener.OnEventAction = (i, obj, args) => i.OnStatusChanged();

            WeakEventListener<MapControl, object, EventArgs> myPositionInfoBubbleOpenedWeakEventListener = new WeakEventListener<MapControl, object, EventArgs>(this);
            myPositionInfoBubbleOpenedWeakEventListener.OnEventAction = (i, obj, args) => i.OnIsMyPositionInfoBubbleOpenedChanged();

            if (settings != null)
            {
                settings.IsZoomControlVisibleChanged += zoomControlWeakEventListener.OnEvent;
                settings.IsMyPositionInfoBubbleOpenedChanged += myPositionInfoBubbleOpenedWeakEventListener.OnEvent;
                settings.AreVenuesEnabledChanged += venuesEnabledWeakEventListener.OnEvent;
                settings.AreLandmarksVisibleChanged += landmarksVisibleWeakEventListener.OnEvent;
            }

            // The field is assigned only after the listeners are created; anything that reads
            // this.map before this line would see null.
            this.map = map;

            // Setup base map
            TileType savedTheme = TileType.GetByType(map.Settings.MapTheme);

            // An unknown or unset stored theme falls back to the default view and is written back
            // into the settings, so the next restore finds a valid theme.
            if (savedTheme == null)
            {
                savedTheme = TileType.DefaultView;
                this.map.Settings.SetMapTheme(savedTheme.ThemeType, this);
            }
            this.map.Theme = (ThemeType)savedTheme;

            this.map.TouchFrameEventReported += OnTouchFrameEventReported;
            this.map.CenterChanged += this.OnCenterChanged;
            this.map.ZoomLevelChanged += this.OnZoomLevelChanged;
            this.map.IsHeadsUpChanged += this.OnIsHeadsUpChanged;
            this.map.IsRotating += this.OnIsRotating;

            // Center and zoom are restored only when a center was saved; zoom alone is ignored
            // because without a center it cannot position the view.
            if (this.map.Settings.Center != null)
            {
                this.Center = this.map.Settings.Center;
                this.ZoomLevel = this.map.Settings.ZoomLevel;
            }

            this.ZoomControlVisibility = this.map.Settings.IsZoomControlVisible ? Visibility.Visible : Visibility.Collapsed;

            // This copies every readable and writable IMap property from the map into this control
            // and then starts listening for the map's own changes, so the dependency properties
            // start in step with the map.
            this.InitializeMapProperties();

            RoutedEventHandler loadHandler = null;
            // The handler removes itself on first use, so the internal controls are created once,
            // when the map's visual root first loads.
            loadHandler = (s, e) =>
            {
                this.map.VisualRoot.Loaded -= loadHandler;
                this.AddInternalControls();
            };
            this.map.VisualRoot.Loaded += loadHandler;

            this.PositionControl.Tap += this.OnPositionControlTap;
            this.map.IsTrackingChanged += this.OnMapIsTrackingChanged;

            // If the map is already tracking, the handler is run by hand because IsTrackingChanged
            // will not fire for a state that already holds, and the location listeners would
            // otherwise never be attached.
            if (this.map.IsTracking)
            {
                this.OnMapIsTrackingChanged(this.map, EventArgs.Empty);
            }

            this.MapContainer.Children.Add(this.map.VisualRoot);

            this.OptionsControl.Tap += this.OnMapOptionsSelected;

            WeakEventListener<MapControl, object, InfoBubbleStatusEventArgs> infoBubbleStateChangedWeakEventListener = new WeakEventListener<MapControl, object, InfoBubbleStatusEventArgs>(this);
            infoBubbleStateChangedWeakEventListener.OnEventAction = (i, s, e) => i.OnBubbleOpenStateChanged(s, e);

            WeakEventListener<MapControl, object, InfoBubbleStatusEventArgs> infoBubbleStateChangingWeakEventListener = new WeakEventListener<MapControl, object, InfoBubbleStatusEventArgs>(this);
            infoBubbleStateChangingWeakEventListener.OnEventAction = (i, s, e) => i.OnBubbleOpenStateChanging(s, e);

            WeakEventListener<MapControl, object, EventArgs> isLiveSightEnabledWeakEventListener = new WeakEventListener<MapControl, object, EventArgs>(this);
            isLiveSightEnabledWeakEventListener.OnEventAction = (i, s, e) => i.OnIsLiveSightEnabledChanged();

            // The bubble layer and layer collection belong to the map and can outlive this
            // control, so these subscriptions also go through weak listeners.
            Layers.BubbleLayer.InfoBubbleOpenStateChanged += infoBubbleStateChangedWeakEventListener.OnEvent;
            Layers.BubbleLayer.InfoBubbleOpenStateChanging += infoBubbleStateChangingWeakEventListener.OnEvent;
            Layers.IsLiveSightEnabledChanged += isLiveSightEnabledWeakEventListener.OnEvent;

            UpdateLogoBrush();
            this.map.ThemeChanged += OnMapThemeChanged;

            this.SizeChanged += OnSizeChanged;

            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;

            // The calibration monitor needs the overlay presenter, which exists only after
            // InitializeComponent, and the compass service, which is read from the map, so it must
            // be created after both.
            this.compassCalibrationMonitor = new CompassCalibrationMonitor(this.OverlayPresenter, this.CompassService);

            this.LiveSight = new LiveSight(this);

			// The secondary action on the position bubble switches live sight on with Bubble as
			// the reason; its availability follows whether live sight is enabled on the layers.
			this.revGeoBubbleArBehavior = new ArSecondaryActionBehavior(this.LocationSource)
			{
                ArNavigationCommand = new GenericCommand(() =>
                {
					this.LiveSight.InternalSetIsLiveSightIsVisible(true, LiveSightChangeReason.Bubble);
				}),
				IsAllowed = Layers.IsLiveSightEnabled
			};
			
			// Registering the behavior for MyPositionBubble attaches the live sight action to
			// every position bubble the resolver creates from now on.
			this.InfoBubbleTemplateResolver.RegisterBehavior(typeof(MyPositionBubble), this.revGeoBubbleArBehavior);
        }

        ~MapControl()
        {

        }
        #endregion Constructor

        #region Public API

        /// <summary>
        /// Applies the black screen workaround for camera preview on older versions of Windows Phone.
        /// </summary>
        /// <param name="workaroundContainer">Workaround panel instance provided by spining up.</param>
        public static void SpinUp(Panel workaroundContainer)
        {
            ApplyBlackscreenWorkaround(workaroundContainer);
        }

        /// <summary>
        /// Disposes BlackScreenHack objects to prevent SL camera preview from crashing.
        /// </summary>
        public static void SpinDown()
        {
            CleanupBlackscreenWorkaround();
        }

        #region IDisposable implementation

        /// <summary>
        /// Deconstructs the class and disposes MapControl
        /// </summary>
        public void Dispose()
        {
            // Dispose releases any workaround camera still held, empties the list of internal
            // controls, stops the transition timer and stops the location source; the map's other
            // event subscriptions stay attached.
            CleanupBlackscreenWorkaround();
            this.internalControls.Clear();

            this.StopTransitionTimer();
            if (this.map != null)
            {
                map.ThemeChanged -= this.OnMapThemeChanged;

                // Stop Locator on Dispose
                this.map.LocationSource.Stop();
            }
        }
        #endregion // IDisposable implementation

        /// <summary>
        /// Resets the Heading to 0 and turns off HeadsUp mode
        /// </summary>
        public void ResetToNorthUp()
        {
            // Heads-up is switched off before the heading is reset; in the other order the heading
            // set to 0 could be replaced again while heads-up is still on.
            this.IsHeadsUp = false;
            this.Heading = 0;
        }

        /// <summary>
        /// Stores a MapControl's settings as an array of bytes.
        /// 
        /// Use in conjuction with <see cref="RestoreSettings"/> to persist settings.
        /// </summary>
        /// <returns>Array of bytes of which the MapControl's settings consists.</returns>
        public byte[] StoreSettings()
        {
            return this.EnablerSettings.Store();
        }

        /// <summary>
        /// Restores MapControl's settings from a previous state.
        /// 
        /// Use in conjuction with <see cref="StoreSettings"/> to persist settings.
        /// </summary>
        /// <param name="bytes">Array of bytes previously produced using <see cref="StoreSettings"/></param>
        public void RestoreSettings(byte[] bytes)
        {
            // The bytes are parsed into a fresh settings object, whose values are then copied into
            // the live settings; the settings instance shared with the map is kept.
            var stored = EnablerSettings.Create(bytes);
            this.EnablerSettings.Restore(stored);
        }

        /// <summary>
        /// Intended to be called from within OnBackKeyPress event on a page which 
        /// MapControl instance is hosted in. Analyzes the chain of bubbles that happen
        /// as a result of back presses (e.g. from routed live sight back to navigation)
        /// and handles them.
        /// </summary>
        /// <param name="args">Should be directly proxied from the page.</param>
        public void OnBackKeyPress(CancelEventArgs args)
        {
            // A back press that some earlier handler has already cancelled is left alone, so live
            // sight sees only back presses that are still pending.
            if (args.Cancel || this.LiveSight == null)
            {
                return;
            }

            this.LiveSight.HandleBackKeyPressed(args);
        }

        /// <summary>
        /// Shows info bubble with user's current position.
        /// </summary>
        /// <param name="coordinate">Last observed position.</param>
        public async void ShowPanAndScanInfoBubble(GeoCoordinate coordinate = null)
        {
            // Without a coordinate the bubble opens at the current map center.
            await Layers.BubbleLayer.ShowPanAndScanBubble(true, coordinate ?? Center);
        }

        #endregion Public API

        #region Internal API

        /// <summary>
        /// Records the current view state by reflection so it can be put back later with
        /// ApplyMapSnapshot, and optionally changes venues, landmarks and traffic after the state
        /// has been captured. ControlsVisibility is always stored as Visible, so applying a
        /// snapshot shows the controls again.
        /// </summary>
        internal Dictionary<string, object> GetMapSnapshot(bool? setVenuesEnabled = null, bool? setLandmarksVisible = null, bool? setTrafficEnabled = null)
        {
            var snapshot = new Dictionary<string, object>
            { { "ControlsVisibility", Visibility.Visible } };

            string[] properties = new[] { "Heading", "IsHeadsUp", "Pitch", "RenderTransform", "Theme" };
            var type = this.GetType();
            foreach (var name in properties)
            {
                var property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Only properties that can be both read and written are stored, because
                // ApplyMapSnapshot writes each stored value back through the same property.
                if (property is PropertyInfo && property.CanRead && property.CanWrite)
                {
                    snapshot.Add(property.Name, property.GetValue(this));
                }
            }
            var compassButton = this.CompassButton.Content as CompassButton;
            if (compassButton is CompassButton)
            {
                // The key contains a dot, so ApplyMapSnapshot finds no property by that name and
                // handles this entry separately.
                snapshot.Add("CompassButton.IsCompassAlwaysHidden", compassButton.IsCompassAlwaysHidden);
            }

            // the visiblity of landmarks is independent of styles
            // the other two might be updated when loading a new style later
            if (setVenuesEnabled.HasValue)
            {
                this.InternalSetVenuesEnabled(setVenuesEnabled.Value);
            }

            if (setLandmarksVisible.HasValue)
            {
                this.InternalSetLandmarksVisible(setLandmarksVisible.Value);
            }

            // Traffic is changed only when the requested state differs from the current flag,
            // which avoids a theme change that would do nothing.
            if (setTrafficEnabled.HasValue && setTrafficEnabled != this.Theme.HasFlag(ThemeType.Traffic))
            {
                // Traffic is a flag within the theme; it is set with OR and cleared with AND NOT
                // so the other theme bits stay as they are. For example, with the Traffic bit set,
                // AND NOT leaves every other bit unchanged.
                this.Theme = setTrafficEnabled == true
                    ? this.Theme | ThemeType.Traffic
                    : this.Theme & ~ThemeType.Traffic;
            }

            return snapshot;
        }

        internal void ApplyMapSnapshot(Dictionary<String, Object> snapshot)
        {
            if (snapshot != null)
            {
                // In heads-up mode the heading follows the device, so the stored heading is
                // dropped rather than applied over the live value. This removes the entry from the
                // caller's dictionary.
                if (snapshot.ContainsKey("IsHeadsUp") && (bool)snapshot["IsHeadsUp"])
                {
                    snapshot.Remove("Heading");
                }

                var type = this.GetType();
                foreach (var kv in snapshot)
                {
                    // Keys are looked up as property names on this control; keys with no matching
                    // property, such as the compass key, are skipped here.
                    var propInfo = type.GetProperty(kv.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (propInfo != null)
                    {
                        propInfo.SetValue(this, kv.Value);
                    }
                }

                var compassButton = this.CompassButton.Content as CompassButton;
                if (compassButton is CompassButton && snapshot.ContainsKey("CompassButton.IsCompassAlwaysHidden"))
                {
                    compassButton.IsCompassAlwaysHidden = (bool)snapshot["CompassButton.IsCompassAlwaysHidden"];
                }
            }

            // these settings are independent of snapshots
            this.InternalSetVenuesEnabled(EnablerSettings.AreVenuesEnabled);
            // Venues and landmarks are always taken from the current settings, even for a null
            // snapshot, because GetMapSnapshot may have changed them only temporarily.
            this.InternalSetLandmarksVisible(EnablerSettings.AreLandmarksVisible);
            // The map container is shown again at the end, so it becomes visible whether or not a
            // snapshot was given.
            this.MapContainer.Visibility = Visibility.Visible;
        }
        #region Controls visibility
        internal Visibility ControlsVisibility
        {
            get
            {
                return this.controlsVisibility;
            }
            set
            {
                // Setting the same value again does nothing, so the loop over the internal
                // controls runs only on a real change.
                if (this.controlsVisibility == value)
                {
                    return;
                }
                this.controlsVisibility = value;
                this.OnControlsVisibilityChanged();
            }
        }
        #endregion //Controls visibility

        #region Map

        internal Point InternalMapTransformCenter
        {
            get { return this.map.TransformCenter; }
            set
            {
                this.map.InternalTransformCenter = value;
            }
        }

        internal void MoveMapRootCenter(double x, double y)
        {
            var transform = this.MapContainer.RenderTransform as TranslateTransform;
            if (transform != null)
            {
                transform.X = x;
                transform.Y = y;
            }
        }

        /// <summary>
        /// Sets the visibility of map elements which consist of:
        /// - Map control itself including Styles panel
        /// - Layers on top of the map control (e.g. MapUserControls)
        /// </summary>
        /// <param name="visibility"></param>
        internal void SetMapRootVisibility(Visibility visibility)
        {
            this.MapLayoutRoot.Visibility = visibility;
        }

        #endregion //Map

        #region Settings related

        internal void InternalSetLandmarksVisible(bool visible)
        {
            // Landmarks are written to the map extension only when turning them off, or when
            // turning them on outside an active venue layer and outside live sight; a request to
            // turn them on in either mode is dropped.
            var venuesOnly = Layers.VenueLayer.IsActivated && visible;
            var inLiveSightMode = this.LiveSight.IsVisible && visible;
            var mapExtensionAvailable = (map != null) && (map.MapExtension != null);

            if (!venuesOnly && !inLiveSightMode && mapExtensionAvailable)
            {
                map.MapExtension.LandmarksVisibility = visible;
            }
        }

        internal void InternalSetVenuesEnabled(bool enabled)
        {
            // Venues cannot be turned on while live sight is showing; turning them off is always
            // passed through.
            if (enabled && this.LiveSight.IsVisible)
            {
                return;
            }

            Layers.VenueLayer.IsEnabled = enabled;
        }

        internal EnablerSettings EnablerSettings
        {
            get { return this.map.Settings; }
        }


        #endregion // Settings related

        #region Orientation

        internal event EventHandler<OrientationChangedEventArgs> OrientationChanged = (sender, args) => { };

        internal PageOrientation Orientation
        {
            get { return this.orientation; }
            private set
            {
                if (this.orientation == value)
                {
                    return;
                }

                this.orientation = value;

                if (this.map != null)
                {
                    // The map is kept on the same orientation before listeners are told, so
                    // handlers of OrientationChanged see a map that already matches.
                    this.map.Orientation = this.orientation;
                }

                // The event is initialised to an empty delegate, so it is never null unless every
                // handler has been removed.
                if (this.OrientationChanged != null)
                {
                    this.OrientationChanged(this, new OrientationChangedEventArgs(this.orientation));
                }
            }
        }
        #endregion //orientation
        #endregion Internal API

        #region Dependency properties
        public static readonly DependencyProperty ControlsOpacityProperty =
            DependencyProperty.Register(
                "ControlsOpacity",
                typeof(double),
                typeof(MapControl),
                new PropertyMetadata(1.0));

        public static readonly DependencyProperty ControlsMarginProperty =
            DependencyProperty.Register(
                "ControlsMargin",
                typeof(Thickness),
                typeof(MapControl),
                new PropertyMetadata(OnControlsMarginChanged));

        public static readonly DependencyProperty LogoBrushProperty =
            DependencyProperty.Register(
                "LogoBrush",
                typeof(SolidColorBrush),
                typeof(MapControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty AreVenuesEnabledProperty =
            DependencyProperty.Register(
                "AreVenuesEnabled",
                typeof(bool),
                typeof(MapControl),
                new PropertyMetadata(true, OnAreVenuesEnabledChanged));

        public static readonly DependencyProperty AreLandmarksVisibleProperty =
            DependencyProperty.Register(
                "AreLandmarksVisible",
                typeof(bool),
                typeof(MapControl),
                new PropertyMetadata(true, OnAreLandmarksVisibleChanged));

        public static readonly DependencyProperty IsConeVisibleProperty =
            DependencyProperty.Register(
                IsConeVisiblePropertyName,
                typeof(bool),
                typeof(MapControl),
                new PropertyMetadata(OnIsConeVisibleChanged));

        private readonly System.Collections.Generic.List<FrameworkElement> internalControls = new System.Collections.Generic.List<FrameworkElement>();

        public static readonly DependencyProperty ZoomControlVisibilityProperty =
            DependencyProperty.Register(
                "ZoomControlVisibility",
                typeof(Visibility),
                typeof(MapControl),
                new PropertyMetadata(Visibility.Collapsed, OnZoomControlVisibilityChanged));

        public static readonly DependencyProperty TransformCenterProperty =
            DependencyProperty.Register(
                "TransformCenter",
                typeof(Point),
                typeof(MapControl),
                new PropertyMetadata(OnTransformCenterPropertyChanged));

        /// <summary>
        /// The backing delegates start as empty lambdas so the change callbacks can invoke them
        /// without a null check.
        /// </summary>
        private DependencyPropertyChangedEventHandler areVenuesEnabledChanged = (sender, args) => { };
        public event DependencyPropertyChangedEventHandler AreVenuesEnabledChanged
        {
            add { areVenuesEnabledChanged += value; }
            remove { areVenuesEnabledChanged -= value; }
        }

        private DependencyPropertyChangedEventHandler areLandmarksVisibleChanged = (sender, args) => { };
        public event DependencyPropertyChangedEventHandler AreLandmarksVisibleChanged
        {
            add { areLandmarksVisibleChanged += value; }
            remove { areLandmarksVisibleChanged -= value; }
        }

        /// <summary>
        /// A static flag shared by all instances: it starts as already applied when live sight is
        /// unsupported or the OS build needs no workaround, so those devices never open the camera.
        /// </summary>
        private static bool blackScreenHackApplied = !IsLiveSightSupported || !NeedsBlackscreenWorkaround();
        private static bool blackScreenHackApplying;
        private static bool blackScreenHackCameraInitialized;
        private static PhotoCamera blackScreenHackCamera;

        /// <summary>
        /// Detects if Live Sight is supported on this device.
        /// </summary>
        public static bool IsLiveSightSupported
        {
            get
            {
                return Microsoft.Devices.Sensors.Motion.IsSupported && AugmentedReality.Services.Camera.IsSupported;
            }
        }
        #endregion // Dependency properties

        #region Misc public properties
        /// <summary>
        /// Gets the underlying map settings.
        /// </summary>
        public IMapSettings Settings
        {
            get { return this.map.Settings; }
        }

        /// <summary>
        /// Gets or sets the opacity of controls that are layered in front of the map.
        /// </summary>
        public double ControlsOpacity
        {
            get { return (double)GetValue(ControlsOpacityProperty); }
            set { SetValue(ControlsOpacityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the spacing between controls and MapControl's bounds.
        /// </summary>
        public Thickness ControlsMargin
        {
            get { return (Thickness)GetValue(ControlsMarginProperty); }
            set { SetValue(ControlsMarginProperty, value); }
        }
        /// <summary>
        /// Gets or sets the visibility of the map's zoom controls.
        /// </summary>
        public Visibility ZoomControlVisibility
        {
            get { return (Visibility)GetValue(ZoomControlVisibilityProperty); }
            set { SetValue(ZoomControlVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the point where all transformations are applied. The default value is 0.
        /// </summary>
        /// <returns>
        /// The point where all transformations are applied.
        /// </returns>
        [TypeConverter(typeof(PointTypeConverter))]
        public Point TransformCenter
        {
            get { return (Point)GetValue(TransformCenterProperty); }
            set { SetValue(TransformCenterProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating if pedestrian feature is enabled.
        /// </summary>
        public bool IsPedestrianFeatureEnabled { get { return this.map.IsPedestrianFeatureEnabled; } set { this.map.IsPedestrianFeatureEnabled = value; } }

        /// <summary>
        /// Gets or sets a value indicating if the cone indicating the direction
        /// the device is looking to is visible.
        /// </summary>
        public bool IsConeVisible
        {
            get { return (bool)GetValue(IsConeVisibleProperty); }
            set { SetValue(IsConeVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the logo brush of our own logo
        /// </summary>
        public SolidColorBrush LogoBrush
        {
            get { return (SolidColorBrush)GetValue(LogoBrushProperty); }
            set { SetValue(LogoBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the map visualizes venues in its UI.
        /// </summary>
        public bool AreVenuesEnabled
        {
            get { return (bool)GetValue(AreVenuesEnabledProperty); }
            set { SetValue(AreVenuesEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the map visualizes landmarks in its UI.
        /// </summary>
        public bool AreLandmarksVisible
        {
            get { return (bool)GetValue(AreLandmarksVisibleProperty); }
            set { SetValue(AreLandmarksVisibleProperty, value); }
        }
        #endregion // Misc public properties

        #region Map related properties
        private Microsoft.Phone.Controls.PageOrientation orientation;

        #endregion //Map Related properties
        #region Event Handlers

        private EventHandler<InfoBubbleStatusEventArgs> infoBubbleStateChanged;
        private EventHandler<InfoBubbleStatusEventArgs> infoBubbleStateChanging;
        private EventHandler positionControlTapHandler;
        private EventHandler mapOptionsSelectedHandler;
        private EventHandler coneVisibilityChangedHandler;

        /// <summary>
        /// Occurs after a bubble is completely opened or closed.
        /// </summary>
        public event EventHandler<InfoBubbleStatusEventArgs> InfoBubbleOpenStateChanged
        {
            add { this.infoBubbleStateChanged += value; }
            remove { this.infoBubbleStateChanged -= value; }
        }

        /// <summary>
        /// Occurs when a bubble starts opening or closing.
        /// </summary>
        public event EventHandler<InfoBubbleStatusEventArgs> InfoBubbleOpenStateChanging
        {
            add { this.infoBubbleStateChanging += value; }
            remove { this.infoBubbleStateChanging -= value; }
        }

        /// <summary>
        /// Occurs when the <see cref="PositionControl"/> is tapped.
        /// </summary>
        public event EventHandler PositionControlTap
        {
            add { this.positionControlTapHandler += value; }
            remove { this.positionControlTapHandler -= value; }
        }

        /// <summary>
        /// Occurs when the map options control is tapped.
        /// </summary>
        [Obsolete("This will be removed in the next release. Please use MapOptionsPageNavigated instead.")]
        public event EventHandler MapOptionsSelected
        {
            add { this.mapOptionsSelectedHandler += value; }
            remove { this.mapOptionsSelectedHandler -= value; }
        }

        /// <summary>
        /// Occurs when cone is shown or hidden.
        /// </summary>
        public event EventHandler ConeVisibilityChanged
        {
            add { this.coneVisibilityChangedHandler += value; }
            remove { this.coneVisibilityChangedHandler -= value; }
        }

        #endregion // Event Handlers
       
        #region Map dependency properties

        const string CenterPropertyName = "Center";
        /// <summary>
        /// Identifies the <see cref="MapControl.Center"/> dependency property.
        /// </summary>
        /// <seealso cref="Center"/>
        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register(
                "Center",
                typeof(GeoCoordinate),
                typeof(MapControl),
                new PropertyMetadata((s, e) => OnMapPropertyChanged(s, e, CenterPropertyName))
                );

        /// <summary>
        /// Identifies the ZoomLevel dependency property.
        /// </summary>
        const string ZoomLevelPropertyName = "ZoomLevel";
        /// <summary>
        /// Identifies the <see cref="MapControl.ZoomLevel"/> dependency property.
        /// </summary>
        /// <seealso cref="ZoomLevel"/>
        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register(
                "ZoomLevel",
                typeof(double),
                typeof(MapControl),
                new PropertyMetadata((s, e) => OnMapPropertyChanged(s, e, ZoomLevelPropertyName))
                );

        /// <summary>
        /// Identifies the Heading dependency property.
        /// </summary>
        const string HeadingPropertyName = "Heading";
        /// <summary>
        /// Identifies the <see cref="MapControl.Heading"/> dependency property.
        /// </summary>
        /// <seealso cref="Heading"/>
        public static readonly DependencyProperty HeadingProperty =
            DependencyProperty.Register(
                "Heading",
                typeof(double),
                typeof(MapControl),
                new PropertyMetadata((s, e) => OnMapPropertyChanged(s, e, HeadingPropertyName))
                );

        /// <summary>
        /// Identifies the Pitch dependency property.
        /// </summary>
        const string PitchPropertyName = "Pitch";
        /// <summary>
        /// Identifies the <see cref="MapControl.Pitch"/> dependency property.
        /// </summary>
        /// <seealso cref="Pitch"/>
        public static readonly DependencyProperty PitchProperty =
            DependencyProperty.Register(
                "Pitch",
                typeof(double),
                typeof(MapControl),
                new PropertyMetadata((s, e) => OnMapPropertyChanged(s, e, PitchPropertyName))
                );

        /// <summary>
        /// Identifies the IsLongPressEnabled dependency property.
        /// </summary>
        const string IsLongPressEnabledPropertyName = "IsLongPressEnabled";
        /// <summary>
        /// Identifies the <see cref="MapControl.IsLongPressEnabled"/> dependency property.
        /// </summary>
        /// <seealso cref="IsLongPressEnabled"/>
        public static readonly DependencyProperty IsLongPressEnabledProperty =
            DependencyProperty.Register(
                "IsLongPressEnabled",
                typeof(bool),
                typeof(MapControl),
                new PropertyMetadata((s, e) => OnMapPropertyChanged(s, e, IsLongPressEnabledPropertyName))
                );

        /// <summary>
        /// Identifies the IsTracking dependency property.
        /// </summary>
        const string IsTrackingPropertyName = "IsTracking";
        /// <summary>
        /// Identifies the <see cref="MapControl.IsTracking"/> dependency property.
        /// </summary>
        /// <seealso cref="IsTracking"/>
        public static readonly DependencyProperty IsTrackingProperty =
            DependencyProperty.Register(
                "IsTracking",
                typeof(bool),
                typeof(MapControl),
                new PropertyMetadata((s, e) => OnMapPropertyChanged(s, e, IsTrackingPropertyName))
                );

        /// <summary>
        /// Identifies the Theme dependency property.
        /// </summary>
        const string ThemePropertyName = "Theme";
        /// <summary>
        /// Identifies the <see cref="MapControl.Theme"/> dependency property.
        /// </summary>
        /// <seealso cref="Theme"/>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register(
                "Theme",
                typeof(ThemeType),
                typeof(MapControl),
                new PropertyMetadata((s, e) => OnMapPropertyChanged(s, e, ThemePropertyName))
                );

        /// <summary>
        /// Identifies the IsHeadsUp dependency property.
        /// </summary>
        const string IsHeadsUpPropertyName = "IsHeadsUp";
        /// <summary>
        /// Identifies the <see cref="MapControl.IsHeadsUp"/> dependency property.
        /// </summary>
        /// <seealso cref="IsHeadsUp"/>
        public static readonly DependencyProperty IsHeadsUpProperty =
            DependencyProperty.Register(
                "IsHeadsUp",
                typeof(bool),
                typeof(MapControl),
                new PropertyMetadata((s, e) => OnMapPropertyChanged(s, e, IsHeadsUpPropertyName))
                );
        #endregion //Map depedency Properties

        /// <summary>
        /// Adds a hosted map.
        /// </summary>
        private void AddDesignerMap()
        {
            var image = new Image();
            image.Source = new BitmapImage(new Uri("/CydeNo.OneWorld;component/Images/WorldMap.png", UriKind.RelativeOrAbsolute));
            image.Stretch = Stretch.UniformToFill;
            this.MapContainer.Children.Add(image);
        }

        #region Transititon Timer

        /// <summary>
        /// Stops the _transition timer if it is active.
        /// </summary>
        private void StopTransitionTimer()
        {
            if (this.transitionTimer != null)
            {
                if (this.transitionTimer.IsEnabled)
                {
                    this.transitionTimer.Stop();
                }
                this.transitionTimer = null;
            }
        }
        #endregion Transititon Timer

        #region Touch Events

        /// <summary>
        /// Determines if the touch occurred on top of the control
        /// containers.  Does not check the controls themselves.
        /// </summary>
        /// <param name="position">Position of user’s first contact.</param>
        private bool TouchOnControl(Point position)
        {
            // A position of exactly 0,0 is treated as no real touch and never counts as a hit on a
            // control.
            if (position.X.Equals(0) && position.Y.Equals(0))
            {
                return false;
            }

            // Two hit tests are made: one limited to the controls container for the buttons, and
            // one over the whole control, because info bubbles are not inside the controls
            // container.
            var inputElements = VisualTreeHelper.FindElementsInHostCoordinates(position, this.ControlsContainer);
            var containerHit = inputElements.Any(element =>
                element is PositionControl ||
                element is ZoomControl ||
                element is MapOptionsButton ||
                element is Button);

            var inputElementsEx = VisualTreeHelper.FindElementsInHostCoordinates(position, this);
            var bubbleHit = inputElementsEx.Any(element => element is InfoBubble);

            return (containerHit || bubbleHit);
        }

        /// <summary>
        /// Checks if a gesture occurred on one of the map
        /// controls (zoom, location...)
        /// Rejects the gesture in such a case.
        /// </summary>
        private void OnTouchFrameEventReported(object sender, MapGestureEventArgs args)
        {
            // While the control is not hit-testable every map gesture is swallowed, so the map
            // cannot be panned or zoomed beneath it.
            if (!this.IsHitTestVisible)
            {
                args.Handled = true;
                return;
            }

            var touchFrame = args.OriginalEvent as TouchFrameEventArgs;

            if (touchFrame == null)
            {
                return;
            }

            // Passing null gives the touch point in root coordinates, which is what the hit tests
            // above expect.
            var position = touchFrame.GetPrimaryTouchPoint(null).Position;
            // Marking the gesture handled stops the map from reacting to touches that land on a
            // control or a bubble.
            args.Handled = this.TouchOnControl(position);
        }

        #endregion //Touch Events

        #region Internal Methods

        #region Control state management

        private void OnZoomControlVisibilityChanged(DependencyPropertyChangedEventArgs args)
        {
            // The control is passed as sender, so the settings can tell that the change came from
            // here.
            this.EnablerSettings.SetIsZoomControlVisible((Visibility)args.NewValue == Visibility.Visible, this);
        }

        private static void OnZoomControlVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapControl control = d as MapControl;
            if (control != null)
            {
                control.OnZoomControlVisibilityChanged(e);
            }
        }

        private static void OnAreVenuesEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as MapControl;
            if (control != null)
            {
                // Order matters: the layer is updated first, then the setting is stored, then
                // public listeners are told, so listeners see both already changed.
                control.InternalSetVenuesEnabled((bool)args.NewValue);
                control.EnablerSettings.SetAreVenuesEnabled((bool)args.NewValue, sender);
                control.areVenuesEnabledChanged(control, args);
            }
        }

        private static void OnAreLandmarksVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as MapControl;
            if (control != null)
            {
                control.InternalSetLandmarksVisible((bool)args.NewValue);
                control.EnablerSettings.SetAreLandmarksVisible((bool)args.NewValue, sender);
                control.areLandmarksVisibleChanged(control, args);
            }
        }

        #endregion // Control state management

        private static void OnControlsMarginChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as MapControl;
            if (control != null)
            {
                control.OnControlsMarginChanged();
            }
        }

        internal event EventHandler ControlsMarginsChanged;

        private void OnControlsMarginChanged()
        {
            var handler = this.ControlsMarginsChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region Cone

        /// <summary>
        /// The cone follows this property; when it is shown in heads-up mode the compass button is
        /// shown too, and listeners are told of every change whatever its value.
        /// </summary>
        private static void OnIsConeVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as MapControl;

            if (control == null)
            {
                return;
            }

            var isVisible = (bool)args.NewValue;

            control.Layers.PositionLayer.IsConeVisible = isVisible;

            if (isVisible && control.map.IsHeadsUp)
            {
                var button = control.CompassButton.Content as CompassButton;
                if (button is CompassButton)
                {
                    button.Visibility = Visibility.Visible;
                }
            }

            if (control.coneVisibilityChangedHandler != null)
            {
                control.coneVisibilityChangedHandler(control, EventArgs.Empty);
            }
        }

        #endregion // Cone

        private static void OnTransformCenterPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Point is a value type, so the boxed old and new values are separate objects and this
            // check only passes when both are null.
            if (Object.ReferenceEquals(args.NewValue, args.OldValue))
            {
                return;
            }

            var control = sender as MapControl;
            if (control != null && control.map != null)
            {
                control.OnNewTransformCenter((Point)args.NewValue);
            }
        }


        #region Blackscreen workaround for OS 8.0 and above

        private static bool NeedsBlackscreenWorkaround()
        {
            // Only builds before 8.0.10322 need the workaround; on later builds it is never
            // applied.
            return System.Environment.OSVersion.Version < new Version(8, 0, 10322, 0);
        }

        /// <summary>
        /// Opens the primary camera once through a hidden 1×1 video brush off the top-left corner,
        /// then disposes it after it has initialised. Applying and applied are shared statics that
        /// keep this from running twice at once.
        /// </summary>
        private static void ApplyBlackscreenWorkaround(Panel container)
        {
            if (container == null)
            {
                return;
            }

            if (blackScreenHackApplying || blackScreenHackApplied || !NeedsBlackscreenWorkaround())
            {
                return;
            }
            // The applying flag is set before the camera check, so on a device without a primary
            // camera it stays set and later calls return early without ever completing.
            blackScreenHackApplying = true;

            if (!Microsoft.Devices.Camera.IsCameraTypeSupported(CameraType.Primary))
            {
                return;
            }

            var videoBrush = new VideoBrush();
            var blackScreenHackRectangle = new Rectangle()
            {
                Width = 1,
                Height = 1,
                Margin = new Thickness(-1, -1, 0, 0),
                Fill = videoBrush
            };

            container.Children.Add(blackScreenHackRectangle);

            // The camera is stored in a static field, so cleanup can dispose it even if the
            // initialised callback never runs.
            blackScreenHackCamera = new PhotoCamera(CameraType.Primary);
            blackScreenHackApplied = false;

            EventHandler<CameraOperationCompletedEventArgs> cameraInitializedHandler = null;
            cameraInitializedHandler = (sender, args) =>
            {
                blackScreenHackCameraInitialized = true;
                // A null camera means cleanup already disposed it before initialisation finished,
                // so only the rectangle is removed.
                if (blackScreenHackCamera == null)
                {
                    Deployment.Current.Dispatcher.EnsureSync(
                        () =>
                        {
                            blackScreenHackRectangle.Visibility = System.Windows.Visibility.Collapsed;
                            container.Children.Remove(blackScreenHackRectangle);
                        });
                    return;
                }

                blackScreenHackCamera.Initialized -= new EventHandler<CameraOperationCompletedEventArgs>(cameraInitializedHandler);

                // A cleanup that ran meanwhile has already set the applied flag, so again only the
                // rectangle is removed.
                if (blackScreenHackApplied)
                {
                    Deployment.Current.Dispatcher.EnsureSync(
                        () =>
                        {
                            blackScreenHackRectangle.Visibility = System.Windows.Visibility.Collapsed;
                            container.Children.Remove(blackScreenHackRectangle);
                        });
                    return;
                }

                // We delay disposing camera to avoid video brush's camera access crash.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    blackScreenHackRectangle.Visibility = System.Windows.Visibility.Collapsed;
                    container.Children.Remove(blackScreenHackRectangle);

                    if (blackScreenHackApplied)
                    {
                        return;
                    }

                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (blackScreenHackCamera != null)
                        {
                            blackScreenHackCamera.Dispose();
                            blackScreenHackCamera = null;
                        }

                        // Completion is reported through a static event with null sender and null
                        // arguments; BlackscreenWorkaroundAsync waits on it.
                        blackScreenHackApplied = true;
                        blackScreenHackApplying = false;


                        var handler = BlackScreenHackApplyCompleted;

                        if (handler != null)
                        {
                            handler(null, null);
                        }
                    });
                });
            };
            // The handler is attached before SetSource starts the camera, so the Initialized event
            // cannot be missed.
            blackScreenHackCameraInitialized = false;
            blackScreenHackCamera.Initialized += cameraInitializedHandler;
            videoBrush.SetSource(blackScreenHackCamera);
        }

        private static void CleanupBlackscreenWorkaround()
        {
            // The camera is disposed only if it has already initialised; before that the
            // initialised callback runs the teardown on its own.
            if (blackScreenHackApplied || !NeedsBlackscreenWorkaround() || blackScreenHackCamera == null || !blackScreenHackCameraInitialized)
            {
                return;
            }

            blackScreenHackCamera.Dispose();
            blackScreenHackCamera = null;

            blackScreenHackApplied = true;
            var handler = BlackScreenHackApplyCompleted;
            if (handler != null)
            {
                handler(null, null);
            }
        }

        private static event EventHandler BlackScreenHackApplyCompleted;

        /// <summary>
        /// Returns a completed task when the workaround is already done; otherwise the task
        /// completes on the next completion event and never faults. If the workaround never
        /// completes, the task never completes.
        /// </summary>
        internal static Task<bool> BlackscreenWorkaroundAsync()
        {
            if (blackScreenHackApplied)
            {
                return Task.FromResult(true);
            }
            var taskSource = new TaskCompletionSource<bool>();

            EventHandler blackScreenWorkaroundAppliedHandler = null;
            blackScreenWorkaroundAppliedHandler = (sender, args) =>
            {
                // The handler removes itself, so a task completes at most once and is not kept
                // alive by the static event.
                BlackScreenHackApplyCompleted -= blackScreenWorkaroundAppliedHandler;

                taskSource.TrySetResult(true);
            };

            BlackScreenHackApplyCompleted += blackScreenWorkaroundAppliedHandler;

            return taskSource.Task;
        }

        #endregion Blackscreen workaround for OS 8.0 and above

        /// <summary>
        /// Builds the compass, position, options, zoom and floor controls once the map has loaded.
        /// The zoom control and compass button are left out of the list, so ControlsVisibility does
        /// not change them directly; their visibility comes from bindings and
        /// OnControlsVisibilityChanged.
        /// </summary>
        private void AddInternalControls()
        {
            this.internalControls.Clear();

            // Add compass control
            var compassButton = new CompassButton(this.CompassService);
            // The button starts collapsed; the binding below decides when it appears, based on the
            // heading.
            compassButton.Visibility = Visibility.Collapsed;

            compassButton.SetBinding(
                CydeNo.OneWorld.CompassButton.IsVisibleProperty,
                new Binding("Heading")
                {
                    Source = this,
                    Converter = new CompassIsVisibleConverter(this.map)
                });

            compassButton.SetBinding(
                CydeNo.OneWorld.CompassButton.CompassRotationProperty,
                new Binding("Heading")
                {
                    Source = this,
                    Converter = new InvertedDegreesConverter()
                });

            var compassButtonTapWeakEventListener = new WeakEventListener<MapControl, object, System.Windows.Input.GestureEventArgs>(this);
            compassButtonTapWeakEventListener.OnEventAction = (i, s, e) => i.OnCompassButtonTap();

            // CompassTap is a static event, so it goes through a weak listener to keep this
            // control from being held by the button type.
            CydeNo.OneWorld.CompassButton.CompassTap += compassButtonTapWeakEventListener.OnEvent;

            this.CompassButton.Content = compassButton;

            // Add the position marker control
            this.PositionControl.Content = new PositionControl(this.LocationSource, this.map.Settings)
            {
                MapProvider = this.map
            };
            this.internalControls.Add(this.PositionControl.Content as FrameworkElement);

            // Add the map options control
            this.OptionsControl.Content = new MapOptionsButton();
            this.internalControls.Add(this.OptionsControl.Content as FrameworkElement);

            // Add the zoom control
            this.ZoomControl.Content = new ZoomControl
            {
                MapProvider = this.map
            };

            this.FloorSelector.Content = new VenueFloorSelector(Layers.VenueLayer.BuildingCollection);
            this.internalControls.Add(this.FloorSelector.Content as FrameworkElement);
            Layers.VenueLayer.InitializeMapControl(this);

            this.internalControls.Add(this.MiddleStackPanel);
            this.internalControls.Add(this.Logo);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs args)
        {
            var minLSBounds = LiveSight.Settings.MinimumLiveSightSize;
            var currentLSBounds = LiveSight.GetVisibleSize(args.NewSize, this.ControlsMargin);

            // When the visible live sight area would be smaller than the minimum, the map is reset
            // to no margin and the default transform center; otherwise live sight lays the map out
            // for its animations.
            if (currentLSBounds.Width < minLSBounds.Width || currentLSBounds.Height < minLSBounds.Height)
            {
                this.MapContainer.Margin = new Thickness(0);
                this.InternalMapTransformCenter = this.TransformCenter;
            }
            else
            {
                this.LiveSight.AdjustMapForLiveSightAnimations(args.NewSize, this.TransformCenter);
            }
        }

        #endregion Internal Methods

        #region Event Dispatching
        private void OnIsLiveSightEnabledChanged()
        {
            // The live sight action is allowed only while the control is loaded and live sight is
            // enabled.
            this.revGeoBubbleArBehavior.IsAllowed = this.isLoaded && Layers.IsLiveSightEnabled;
        }

        private void OnControlsVisibilityChanged()
        {
            foreach (var internalControl in this.internalControls)
            {
                internalControl.Visibility = this.ControlsVisibility;
            }

            var button = this.CompassButton.Content as CompassButton;
            if (button is CompassButton)
            {
                // Collapsing hides the compass at once; showing asks the button to work out its
                // own visibility, since it may need to stay hidden because of the heading.
                if (ControlsVisibility == Visibility.Collapsed)
                {
                    button.Visibility = ControlsVisibility;
                }
                else
                {
                    button.UpdateCompassVisibility(true);  //forcing  to update visibility when live sight is activate/dactivate in portrait mode
                }
            }
        }

        private void OnCompassButtonTap()
        {
            this.IsConeVisible = false;
            this.IsHeadsUp = false;
            this.map.RotateNorthUp();
        }

        private void OnMapOptionsSelected(object sender, System.Windows.Input.GestureEventArgs e)
        {
            #region OnMapOptionsSelected
            if (this.mapOptionsSelectedHandler != null)
            {
                this.mapOptionsSelectedHandler(this, EventArgs.Empty);
            }

            // The navigation listener is attached before the page is opened, so the New navigation
            // to the options page is seen.
            var frame = Application.Current.RootVisual as PhoneApplicationFrame;

            if (frame != null)
            {
                var weakEvent = new WeakEventListener<MapControl, object, NavigationEventArgs>(this);
                weakEvent.OnEventAction = (i, s, args) =>
                {
                    MapOptionsPage page = args.Content as MapOptionsPage;

                    // Navigating New onto the options page gives the page a weak reference to this
                    // control so it does not keep the control alive.
                    var isFirstInstance = (page != null)
                        && (args.NavigationMode == NavigationMode.New);

                    // A back navigation that lands on the options page, or on a page other than
                    // the options page, ends the listening and reports the navigation; both parts
                    // of this test require a back navigation initiated by this app.
                    var isFirstLevel = ((page != null)
                        && (args.NavigationMode == NavigationMode.Back && args.IsNavigationInitiator))
                            || ((args.Uri.OriginalString != "/CydeNo.OneWorld;component/Pages/MapOptionsPage.xaml")
                        && (args.NavigationMode == NavigationMode.Back)
                        && args.IsNavigationInitiator);

                    if (isFirstInstance)
                    {
                        page.MapControlReference = new WeakReference<MapControl>(this);
                    }
                    else if (isFirstLevel)
                    {
                        frame.Navigated -= weakEvent.OnEvent;
                    }

                    if (isFirstInstance || isFirstLevel)
                    {
                        this.OnMapOptionsPageNavigated(args);
                    }
                };

                frame.Navigated += weakEvent.OnEvent;
            }

            Application.Current.Navigate(new Uri("/CydeNo.OneWorld;component/Pages/MapOptionsPage.xaml", UriKind.Relative));
            #endregion OnMapOptionsSelected
        }

        private void OnCenterChanged(object sender, MapCenterChangedEventArgs args)
        {
            this.map.Settings.SetCenter(args.Center, sender);
        }

        private void OnZoomLevelChanged(object sender, MapZoomLevelChangedEventArgs args)
        {
            this.map.Settings.SetZoomLevel(args.Zoom, sender);
        }

        private void OnIsHeadsUpChanged(object sender, EventArgs e)
        {
            this.IsConeVisible = this.map.IsHeadsUp;
        }

        private void OnNewTransformCenter(Point transformCenter)
        {
            this.map.InternalTransformCenter = transformCenter;
            // The live sight layout is adjusted only after the control has a real size; before the
            // first layout pass it waits for OnSizeChanged instead.
            if (RenderSize != Size.Empty &&
                (RenderSize.Width > 0 || RenderSize.Height > 0))
            {
                this.LiveSight.AdjustMapForLiveSightAnimations(this.RenderSize, transformCenter);
            }
        }

        private void OnFrameOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            this.Orientation = e.Orientation;
        }

        private void OnMapIsTrackingChanged(object sender, EventArgs e)
        {
            // The setting is stored first so it is kept even when there is no location source.
            this.map.Settings.SetIsTracking(this.map.IsTracking, sender);

            if (this.LocationSource == null)
            {
                return;
            }

            // Both handlers are removed before any are added, so repeated tracking changes never
            // attach a handler twice.
            this.LocationSource.LocationChanged -= this.locChangeWeakEventListener.OnEvent;
            this.LocationSource.StatusChanged -= this.statusChangeWeakEventListener.OnEvent;

            if (this.map.IsTracking)
            {
                this.LocationSource.LocationChanged += this.locChangeWeakEventListener.OnEvent;
                this.LocationSource.StatusChanged += this.statusChangeWeakEventListener.OnEvent;
            }
        }

        /// <summary>
        /// Moves the view to the latest position while tracking. It is skipped until the source is
        /// Ready, and also when the position is unchanged; equality here compares references.
        /// </summary>
        protected virtual void UpdateTrackedLocation()
        {
            // don't set view if location source status isn't ready
            // otherwise we set center to north pole
            if (this.LocationSource.Status != LocationStatus.Ready)
            {
                return;
            }

            var newPosition = this.LocationSource.Location;

            if (this.lastPosition == newPosition)
            {
                return;
            }

            this.lastPosition = newPosition;

            // During a running view change the new position is applied once that change has
            // finished; the one-shot handler then starts again only if tracking is still on and
            // the map center differs from the position.
            if (this.map.IsViewChanging)
            {
                // if view is currently being changed wait until it's finished
                // before setting the new one

                EventHandler<MapViewChangedEventArgs> viewChanged = null;
                viewChanged = (s, e) =>
                {
                    this.map.ViewChanged -= viewChanged;

                    // and only if we're still tracking and the position hasn't changed in the meantime
                    if (this.map.IsTracking && this.LocationSource.Location != this.map.Center)
                    {
                        // restart process
                        this.UpdateTrackedLocation();
                    }
                };

                this.map.ViewChanged += viewChanged;
            }
            else // otherwise just set the view immediately
            {
                this.map.SetView(MapAnimationKind.Linear, newPosition, this.map.ZoomLevel, this.map.Heading);
            }

        }

        private void OnStatusChanged()
        {
            this.UpdateTrackedLocation();
        }

        private void OnLocationChanged()
        {
            this.UpdateTrackedLocation();
        }

        private async void OnPositionMarkerAdded(object sender, EventArgs e)
        {
            // The handler removes itself, so the marker bubble opens at most once for each
            // subscription.
            this.Layers.PositionLayer.PositionMarkerAdded -= this.OnPositionMarkerAdded;
            if (this.Layers.PositionLayer.PositionMarker != null)
            {
                await this.Layers.PositionLayer.PositionMarker.Open(false);
            }
        }

        private async void OnPositionControlTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            #region OnPositionControlTap
            if (this.positionControlTapHandler != null)
            {
                this.positionControlTapHandler(this, EventArgs.Empty);
            }

            if (this.Layers.BubbleLayer.InfoBubble != null
                && this.Layers.BubbleLayer.InfoBubble.Data != null
                && this.Layers.BubbleLayer.InfoBubble.Data.GetType() == typeof(RevGeoInfoBubbleData))
            {
                // The position bubble is hidden unless the source is ready or positioning is
                // turned off, so a tap does not leave a stale address bubble on screen.
                if (!((this.LocationSource != null && this.LocationSource.Status == LocationStatus.Ready)
                    || (this.Settings != null && !this.Settings.IsPositioningEnabled)))
                {
                    await this.Layers.BubbleLayer.HideInfoBubble(true);
                }
            }
            #endregion OnPositionControlTap
        }

        private void OnIsRotating(object sender, bool isRotating)
        {
            // Rotation events may come from another thread; hit testing on the map container is
            // turned off while the map rotates.
            this.Dispatcher.EnsureSync(() => this.MapContainer.IsHitTestVisible = !isRotating);
        }

        private void OnMapThemeChanged(object sender, EventArgs e)
        {
            this.UpdateLogoBrush();

            if (this.Theme.HasFlag(ThemeType.Satellite) ||
                this.Theme.HasFlag(ThemeType.SatelliteDay))
            {
                // The last satellite theme is kept so switching back can restore the same
                // satellite variant.
                this.EnablerSettings.LastSatelliteThemeType = this.Theme.ToString();
            }
        }

        private void UpdateLogoBrush()
        {
            bool isSatelliteTheme = this.Theme.HasFlag(ThemeType.Satellite) ||
                this.Theme.HasFlag(ThemeType.SatelliteDay);

            // On satellite imagery the logo is white at 35% opacity; otherwise it is black at 10%.
            this.LogoBrush = new SolidColorBrush()
            {
                Color = isSatelliteTheme ? Colors.White : Colors.Black,
                Opacity = isSatelliteTheme ? 0.35 : 0.1
            };
        }

        private async void OnIsMyPositionInfoBubbleOpenedChanged()
        {
            try
            {
                // Exceptions are swallowed because this async void method is called from event
                // handlers and from OnLoaded, where a throw would crash the application.
                if (this.map.Settings != null && this.map.Settings.IsMyPositionInfoBubbleOpened)
                {
                    // Nothing is done when the marker's position is unknown or a bubble is already
                    // open; if there is no marker yet, the bubble opens when one is added.
                    if ((this.Layers.PositionLayer.PositionMarker != null
                        && this.Layers.PositionLayer.PositionMarker.Location.IsUnknown)
                        || (this.Layers.BubbleLayer.InfoBubble != null
                        && this.Layers.BubbleLayer.InfoBubble.Data != null
                        && this.Layers.BubbleLayer.InfoBubble.Data.IsOpen))
                    {
                        // no-op
                    }
                    else if (this.Layers.PositionLayer.PositionMarker == null)
                    {
                        WeakEventListener<MapControl, object, EventArgs> weakEventListener = new
                            WeakEventListener<MapControl, object, EventArgs>(this);
                        weakEventListener.OnEventAction = (i, s, e) =>
                        {
                            try
                            {
                                i.OnPositionMarkerAdded(s, e);
                            }
                            catch (Exception)
                            { }
                        };
                        var listener = weakEventListener;
                        // if position marker is NOT available actually add it to the event.
                        this.Layers.PositionLayer.PositionMarkerAdded += listener.OnEvent;
                    }
                    else
                    {
                        await this.Layers.PositionLayer.PositionMarker.Open(false);
                    }
                }
            }
            catch (Exception)
            { }
        }

        protected virtual void OnBubbleOpenStateChanging(object sender, InfoBubbleStatusEventArgs args)
        {
            if (this.infoBubbleStateChanging != null)
            {
                this.infoBubbleStateChanging(this, args);
            }

            // A handled change selects transit lines at once; otherwise the selection waits for
            // the next state-changed event. That deferred path uses the map object from this event
            // with the action of the later one.
            if (args.Handled)
            {
                this.map.SelectPtLines(args.Action == InfoBubbleStatusEventArgs.Status.Opening ? args.MapObject as PtInfoBubbleData : null);
            }
            else
            {
                EventHandler<InfoBubbleStatusEventArgs> stateChanged = null;
                stateChanged = (s, e) =>
                {
                    Layers.BubbleLayer.InfoBubbleOpenStateChanged -= stateChanged;
                    map.SelectPtLines(e.Action == InfoBubbleStatusEventArgs.Status.Opening ? args.MapObject as PtInfoBubbleData : null);
                };

                Layers.BubbleLayer.InfoBubbleOpenStateChanged += stateChanged;
            }
        }

        protected virtual void OnBubbleOpenStateChanged(object sender, InfoBubbleStatusEventArgs args)
        {
            if (args.Action == InfoBubbleStatusEventArgs.Status.Opening
                && !args.Handled
                && args.MapObject != null
                && args.Animated)
            {
                // Each margin is at least 20 pixels, so a bubble is never fitted right against the
                // edge.
                var margins = new Thickness(
                    Math.Max(20, this.ControlsMargin.Left),
                    Math.Max(20, this.ControlsMargin.Top),
                    Math.Max(20, this.ControlsMargin.Right),
                    Math.Max(20, this.ControlsMargin.Bottom));

                var newCenter = MapMathHelper.GetPointToFitObject(
                    this.ConvertGeoCoordinateToViewportPoint(args.MapObject.Location),
                    this.ConvertGeoCoordinateToViewportPoint(this.Center),
                    this.GetViewPixelBounds(),
                    this.Layers.BubbleLayer.InfoBubble,
                    margins);

                // Moving the view to fit the bubble turns tracking and heads-up off first, so they
                // do not move the map straight back.
                if (newCenter != this.ConvertGeoCoordinateToViewportPoint(this.Center))
                {
                    this.IsTracking = false;
                    this.IsHeadsUp = false;
                    this.SetView(MapAnimationKind.Linear, this.ConvertViewportPointToGeoCoordinate(newCenter), this.map.ZoomLevel);
                }
            }

            bool isMyPosOpen;

            if (args.MapObject is MyPositionInfoBubbleData)
            {
                isMyPosOpen = args.Action == InfoBubbleStatusEventArgs.Status.Opened;

                // The setting is written only when it changes, which avoids a round trip through
                // IsMyPositionInfoBubbleOpenedChanged.
                if (this.map.Settings.IsMyPositionInfoBubbleOpened != isMyPosOpen)
                {
                    this.map.Settings.SetIsMyPositionInfoBubbleOpened(isMyPosOpen, sender);
                }
            }

            if (this.infoBubbleStateChanged != null)
            {
                this.infoBubbleStateChanged(sender, args);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The control clips to its own arranged size, so the map and offset content never draw
            // outside it.
            RectangleGeometry rectangleGeometry = new RectangleGeometry();
            rectangleGeometry.Rect = new Rect(new Point(0, 0), finalSize);
            Clip = rectangleGeometry;
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Called when MapOptionsPage is navigated.
        /// </summary>
        protected virtual void OnMapOptionsPageNavigated(NavigationEventArgs args) { }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = true;

            var frame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (frame != null)
            {
                this.Orientation = frame.Orientation;
                frame.OrientationChanged += this.OnFrameOrientationChanged;
            }

            // LayoutRoot hosts the workaround rectangle; the static flags keep this from running
            // on every load.
            ApplyBlackscreenWorkaround(this.LayoutRoot);
            this.OnIsMyPositionInfoBubbleOpenedChanged();

            if (this.LiveSight != null)
            {
                this.LiveSight.IsSuspended = false;
            }

            this.revGeoBubbleArBehavior.IsAllowed = Layers.IsLiveSightEnabled;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = false;

            var frame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (frame != null)
            {
                frame.OrientationChanged -= this.OnFrameOrientationChanged;
            }

            if (this.LiveSight != null)
            {
                this.LiveSight.IsSuspended = true;
            }

            this.revGeoBubbleArBehavior.IsAllowed = false;
        }
        #endregion

        /// <summary>
        /// Writes a value onto a named public property by reflection; a missing name, a missing
        /// property or a property that is read-only or write-only is skipped without error.
        /// </summary>
        private static void HarmonizeMapAndMapControlProperty(string propName, DependencyObject targetObject, object value)
        {
            if (string.IsNullOrEmpty(propName) || targetObject == null)
            {
                return;
            }

            var props = targetObject.GetType().GetProperty(propName);
            if (props == null)
            {
                return;
            }

            if (props.CanRead && props.CanWrite)
            {
                props.SetValue(targetObject, value);
            }
        }

        private static void OnMapPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args, string propertyName)
        {
            // prevent infinite loop
            if (Object.ReferenceEquals(args.NewValue, args.OldValue))
            {
                return;
            }

            var control = sender as MapControl;
            if (control != null && control.map != null)
            {
                HarmonizeMapAndMapControlProperty(propertyName, control.map, args.NewValue);
            }
        }

        private void InitializeMapProperties()
        {
            PropertyInfo[] properties = typeof(IMap).GetProperties();
            foreach (var propertyInfo in properties)
            {
                // set this controls property to match the map's. This will synch us up.
                if (propertyInfo.CanRead && propertyInfo.CanWrite)
                {
                    propertyInfo.SetValue(this, propertyInfo.GetValue(this.map, null));
                }
            }

            this.map.NotifyMapControlPropertyChanged += this.SynchronizePropertyMapToMapControl;
        }

        /// <summary>
        /// CallerMemberName fills in the name of the member that calls this when no name is given,
        /// so the map property with that name is copied to this control.
        /// </summary>
        private void SynchronizePropertyMapToMapControl([CallerMemberName] string propName = null)
        {
            if (this.map == null || string.IsNullOrEmpty(propName))
            {
                return;
            }

            var props = this.map.GetType().GetProperty(propName);
            if (props == null)
            {
                return;
            }

            HarmonizeMapAndMapControlProperty(propName, this, props.GetValue(this.map));
        }

        #region IMap public members

        #region public Events
        public event MapCenterChangedEventHandler CenterChanged
        {
            add
            {
                this.map.CenterChanged += value;
            }
            remove
            {
                this.map.CenterChanged -= value;
            }
        }

        public event EventHandler<MapViewChangedEventArgs> ViewChanged
        {
            add
            {
                this.map.ViewChanged += value;
            }
            remove
            {
                this.map.ViewChanged -= value;
            }
        }

        public event EventHandler<MapViewChangingEventArgs> ViewChanging
        {
            add
            {
                this.map.ViewChanging += value;
            }
            remove
            {
                this.map.ViewChanging -= value;
            }
        }
        public event MapZoomLevelChangedEventHandler ZoomLevelChanged
        {
            add
            {
                this.map.ZoomLevelChanged += value;
            }
            remove
            {
                this.map.ZoomLevelChanged -= value;
            }
        }

        public event EventHandler<MapPitchChangedEventArgs> PitchChanged
        {
            add
            {
                this.map.PitchChanged += value;
            }
            remove
            {
                this.map.PitchChanged -= value;
            }
        }

        public event MapObjectTappedEventHandler ObjectTap
        {
            add
            {
                this.map.ObjectTap += value;
            }
            remove
            {
                this.map.ObjectTap -= value;
            }
        }

        public event EventHandler IsTrackingChanged
        {
            add
            {
                this.map.IsTrackingChanged += value;
            }
            remove
            {
                this.map.IsTrackingChanged -= value;
            }
        }

        public event EventHandler IsHeadsUpChanged
        {
            add
            {
                this.map.IsHeadsUpChanged += value;
            }
            remove
            {
                this.map.IsHeadsUpChanged -= value;
            }
        }

        public event MapGestureEventHandler Tap
        {
            add
            {
                this.map.Tap += value;
            }
            remove
            {
                this.map.Tap -= value;
            }
        }

        public event MapGestureEventHandler DoubleTap
        {
            add
            {
                this.map.DoubleTap += value;
            }
            remove
            {
                this.map.DoubleTap -= value;
            }
        }

        public event EventHandler<MapGestureEventArgs> Hold
        {
            add
            {
                this.map.Hold += value;
            }
            remove
            {
                this.map.Hold -= value;
            }
        }

        public event EventHandler<MapResolveCompletedEventArgs> ResolveCompleted
        {
            add
            {
                this.map.ResolveCompleted += value;
            }
            remove
            {
                this.map.ResolveCompleted -= value;
            }
        }

        public event InfoBubbleTapEventHandler InfoBubbleTap
        {
            add
            {
                this.map.InfoBubbleTap += value;
            }
            remove
            {
                this.map.InfoBubbleTap -= value;
            }
        }

        public event InfoBubbleTapEventHandler PanAndScanInfoBubbleTap
        {
            add
            {
                this.map.PanAndScanInfoBubbleTap += value;
            }
            remove
            {
                this.map.PanAndScanInfoBubbleTap -= value;
            }
        }

        public event InfoBubbleTapEventHandler MyPositionInfoBubbleTap
        {
            add
            {
                this.map.MyPositionInfoBubbleTap += value;
            }
            remove
            {
                this.map.MyPositionInfoBubbleTap -= value;
            }
        }

        public event InfoBubbleTapEventHandler PublicTransitInfoBubbleTap
        {
            add
            {
                this.map.PublicTransitInfoBubbleTap += value;
            }
            remove
            {
                this.map.PublicTransitInfoBubbleTap -= value;
            }
        }

        public event InfoBubbleTapEventHandler VenueInfoBubbleTap
        {
            add
            {
                this.map.VenueInfoBubbleTap += value;
            }
            remove
            {
                this.map.VenueInfoBubbleTap -= value;
            }
        }

        public event EventHandler ThemeChanged
        {
            add
            {
                this.map.ThemeChanged += value;
            }
            remove
            {
                this.map.ThemeChanged -= value;
            }
        }

        internal event MapGestureEventHandler TouchFrameEventReported
        {
            add
            {
                this.map.TouchFrameEventReported += value;
            }
            remove
            {
                this.map.TouchFrameEventReported -= value;
            }
        }

        #endregion //Public events

        #region Public properties

        /// <summary>
        /// Gets the provider of the embedded map visual, or an empty string if there is no embedded map visual.
        /// </summary>
        public string MapProvider
        {
            get { return this.map.MapProvider; }
        }

        /// <summary>
        /// Gets the version of the embedded map visual, or an empty string if there is no embedded map visual.
        /// </summary>
        public string MapVersion
        {
            get { return this.map.MapVersion; }
        }

        /// <summary>
        /// Gets a value that indicates whether the map view gesture is in progress.
        /// </summary>
        public bool IsViewChanging
        {
            get { return this.map.IsViewChanging; }
        }

        /// <summary>
        /// Gets the pixel density of the map.
        /// </summary>
        public double MapPixelDensity
        {
            get { return this.map.MapPixelDensity; }
        }

        /// <summary>
        /// Gets a collection of the LocationLayer instances that this map visual contains.
        /// </summary>
        public LayerCollection Layers
        {
            get { return this.map.Layers; }
        }

        public bool IsNorthUp
        {
            get { return this.map.IsNorthUp; }
        }

        public InfoBubbleTemplateResolver InfoBubbleTemplateResolver
        {
            get { return map.InfoBubbleTemplateResolver; }
        }
        #endregion // Public Properties

        #region Public methods

        /// <summary>
        /// Gets the rectangle that specifies the visible geographic bounds of the embedded map visual.
        /// </summary>
        /// <returns>The LocationRectangle value that is the geographic location of the corners of the embedded map visual.</returns>
        public LocationRectangle GetViewGeoBounds()
        {
            return this.map.GetViewGeoBounds();
        }

        /// <summary>
        /// Gets the rectangle that specifies the visible pixel bounds of the embedded map visual.
        /// </summary>
        /// <returns>The Rect value that is the pixel location of the corners of the embedded map visual.</returns>
        public Rect GetViewPixelBounds()
        {
            return this.map.GetViewPixelBounds();
        }

        /// <summary>
        /// Gets the map objects that support the IMapObject interface that are at a specific point on the screen.
        /// </summary>
        /// <param name="point">The pixel location on the screen.</param>
        /// <returns>A collection of objects that implement the IMapObject interface that is at a specified point on the screen.</returns>
        public IList<IMapObject> GetMapObjects(Point point)
        {
            return this.map.GetMapObjects(point);
        }

        /// <summary>
        /// Converts a geographic coordinate to a viewport point within the map visual.
        /// </summary>
        /// <param name="geoCoordinate">The geographic location in latitude and longitude.</param>
        /// <returns>The point on the UIElement that corresponds to the provided geographic location.</returns>
        public Point ConvertGeoCoordinateToViewportPoint(GeoCoordinate geoCoordinate)
        {
            return this.map.ConvertGeoCoordinateToViewportPoint(geoCoordinate);
        }

        /// <summary>
        /// Converts a viewport point to a geographic coordinate within the map visual.
        /// </summary>
        /// <param name="viewportPoint">The point on the UI element that corresponds to a geographic position.</param>
        /// <returns>The geographic location of the point, in latitude and longitude.</returns>
        public GeoCoordinate ConvertViewportPointToGeoCoordinate(Point viewportPoint)
        {
            return this.map.ConvertViewportPointToGeoCoordinate(viewportPoint);
        }

        internal Windows.Foundation.Point ConvertGeoCoordinatesToViewportPoint(Nokia.CALTATO.GeoCoordinates geoCoordinates)
        {
            return this.map.ConvertGeoCoordinatesToViewportPoint(geoCoordinates);
        }

        internal Nokia.CALTATO.GeoCoordinates ConvertViewportPointToGeoCoordinates(Windows.Foundation.Point viewportPoint)
        {
            return this.map.ConvertViewportPointToGeoCoordinates(viewportPoint);
        }

        /// <summary>
        /// Converts a zoom scale value to a map zoom level value.
        /// </summary>
        /// <param name="zoomScale">The zoom scale to convert.</param>
        /// <returns>The map zoom level that corresponds to the zoom scale.</returns>
        public double ConvertZoomScaleToZoomLevel(int zoomScale)
        {
            return this.map.ConvertZoomScaleToZoomLevel(zoomScale);
        }

        /// <summary>
        /// Changes the map view settings to specific values, using the specified animation kind.
        /// </summary>
        /// <param name="animationKind">The animation kind that represents the interpolation mode to use.</param>
        /// <param name="center">The center of the map view.</param>
        public void SetView(MapAnimationKind animationKind, GeoCoordinate center)
        {
            this.map.SetView(animationKind, center);
        }

        /// <summary>
        /// Changes the map view settings to the given center location and zoom level, using the specified animation kind.
        /// </summary>
        /// <param name="animationKind">The animation kind that represents the interpolation mode to use.</param>
        /// <param name="center">The center of the map view.</param>
        /// <param name="zoomLevel">The zoom level of the map view.</param>
        public void SetView(MapAnimationKind animationKind, GeoCoordinate center, double zoomLevel)
        {
            this.map.SetView(animationKind, center, zoomLevel);
        }

        /// <summary>
        /// Changes the map view settings to the given rectangle.
        /// </summary>
        /// <param name="boundingRectangle">The rectangle that describes the bounds of the map view.</param>
        public void SetView(MapAnimationKind animationKind, LocationRectangle boundingRectangle)
        {
            this.map.SetView(animationKind, boundingRectangle);
        }

        /// <summary>
        /// Changes the map view settings to the given rectangle.
        /// </summary>
        /// <param name="boundingRectangle">The rectangle that describes the bounds of the map view.</param>
        /// <param name="desiredMargins">The desired distances from the edges of the bounding box and the corresponding edge of the map view</param>
        public void SetView(MapAnimationKind animationKind, LocationRectangle boundingRectangle, Thickness desiredMargins)
        {
            this.map.SetView(animationKind, boundingRectangle, desiredMargins);
        }

        /// <summary>
        /// Changes the map view settings to the center location, zoom level, and heading, using the specified animation kind.
        /// </summary>
        /// <param name="animationKind"></param>
        /// <param name="center">The center location of the map view.</param>
        /// <param name="zoomLevel">The zoom level of the map view.</param>
        /// <param name="heading">The heading (direction, in degrees) of the map view.</param>
        public void SetView(MapAnimationKind animationKind, GeoCoordinate center, double zoomLevel, double heading)
        {
            this.map.SetView(animationKind, center, zoomLevel, heading);
        }

        /// <summary>
        /// Changes the map view settings to the center location, zoom level, heading, and pitch, using the specified animation kind.
        /// </summary>
        /// <param name="animationKind">The animation kind that represents the interpolation mode to use.</param>
        /// <param name="center">The center location of the map view.</param>
        /// <param name="zoomLevel">The zoom level of the map view.</param>
        /// <param name="heading">The heading (direction, in degrees) of the map view.</param>
        /// <param name="pitch">The pitch (angle on the horizontal, in degrees) of the map view.</param>
        public void SetView(MapAnimationKind animationKind, GeoCoordinate center, double zoomLevel, double heading, double pitch)
        {
            this.map.SetView(animationKind, center, zoomLevel, heading, pitch);
        }

        /// <summary>
        /// Changes the map view settings to the given rectangle and heading, using the specified animation kind.
        /// </summary>
        /// <param name="animationKind">The animation kind that represents the interpolation mode to use.</param>
        /// <param name="boundingRectangle">The rectangle that describes the bounds of the map view.</param>
        /// <param name="desiredMargins">The desired distances from the edges of the bounding box and the corresponding edge of the map view</param>
        /// <param name="heading">The heading (direction, in degrees) of the map view.</param>
        public void SetView(MapAnimationKind animationKind, LocationRectangle boundingRectangle, Thickness desiredMargins, double heading)
        {
            this.map.SetView(animationKind, boundingRectangle, desiredMargins, heading);
        }

        public void Lock()
        {
            this.map.Lock();
        }

        public void Unlock()
        {
            this.map.Unlock();
        }

        public bool TryLock()
        {
            return this.map.TryLock();
        }

        internal void FireObjectTapped(IMapObject tappedObject, MapObjectTapOrigin tapOrigin, System.Windows.Input.GestureEventArgs e, Point pos)
        {
            // The gesture arguments are not forwarded; the map always receives null in their
            // place.
            this.map.FireObjectTapped(tappedObject, tapOrigin, null, pos);
        }
        #endregion // Public methods
        #endregion // IMap public members

        internal CompassService CompassService
        {
            get { return this.map.CompassService; }
        }

        /// <summary>
        /// Gets the underlying map extension when it's entitled to interact directly with the NMAA Map properties.
        /// </summary>
        [Obsolete("Will be removed in the next version of OneWorld")]
        public global::Nokia.CALTATO.MapExtensionWithGestures MapExtension
        {
            get
            {
                return map.MapExtension;
            }
        }

        /// <summary>
        /// Compass Calibration Monitor
        /// </summary>
        private readonly CompassCalibrationMonitor compassCalibrationMonitor;

        internal CompassCalibrationMonitor CompassCalibrationMonitor
        {
            get { return this.compassCalibrationMonitor; }
        }

        /// <summary>
        /// Gets the presenter that shows overlays on top of the map.
        /// </summary>
        public OverlayPresenter OverlayPresenter
        {
            get { return this.OverlayPresenterComponent; }
        }

        /// <summary>
        /// Gets the live sight view hosted by this control.
        /// </summary>
        public LiveSight LiveSight { get; private set; }

        /// <summary>
        /// Gets or sets the geo coordinates of the center of the visible map area.
        /// </summary>
        [TypeConverter(typeof(GeoCoordinateTypeConverter))]
        public GeoCoordinate Center
        {
            get
            {
                // Each read first pulls the map's current value, so the getter returns the live
                // map state rather than the last value set.
                SynchronizePropertyMapToMapControl(CenterPropertyName);
                return (GeoCoordinate)GetValue(CenterProperty);
            }
            set
            {
                // A null center is ignored, so the map is never moved to a missing coordinate.
                if (value != null)
                {
                    SetValue(CenterProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance from the surface of the Earth to the virtual camera that renders the map, expressed in terms of level.
        /// </summary>
        public double ZoomLevel
        {
            get
            {
                SynchronizePropertyMapToMapControl(ZoomLevelPropertyName);
                return (double)GetValue(ZoomLevelProperty);
            }
            set
            {
                SetValue(ZoomLevelProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the heading of the map, expressed in degrees.
        /// </summary>
        public double Heading
        {
            get
            {
                SynchronizePropertyMapToMapControl(HeadingPropertyName);
                return (double)GetValue(HeadingProperty);
            }
            set
            {
                SetValue(HeadingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the pitch of the map, expressed in degrees.
        /// </summary>
        public double Pitch
        {
            get
            {
                SynchronizePropertyMapToMapControl(PitchPropertyName);
                return (double)GetValue(PitchProperty);
            }
            set
            {
                SetValue(PitchProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether a long press causes a ObjectTap or Hold event on the map visual.
        /// </summary>
        public bool IsLongPressEnabled
        {
            get { return (bool)GetValue(IsLongPressEnabledProperty); }
            set { SetValue(IsLongPressEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that determines whether the center of the map follows the current value of the Location property or GeoCoordinateWatcher's LocationChanged event.
        /// </summary>
        public bool IsTracking
        {
            get { return (bool)GetValue(IsTrackingProperty); }
            set { SetValue(IsTrackingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the theme mode that the control is set to display.
        /// </summary>
        [TypeConverter(typeof(ThemeTypeConverter))]
        public ThemeType Theme
        {
            get { return (ThemeType)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value whether the heads-up view mode is enabled.
        /// </summary>
        public bool IsHeadsUp
        {
            get { return (bool)GetValue(IsHeadsUpProperty); }
            set { SetValue(IsHeadsUpProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ILocationSource instance to use for determining geographic location.
        /// </summary>
        public ILocationSource LocationSource
        {
            get { return this.map.LocationSource; }
            set { this.map.LocationSource = value; }
        }

        /// <summary>
        /// Gets the root visual element of the embedded map visual, or null if there is no embedded map visual.
        /// </summary>
        public Panel VisualRoot
        {
            get { return this.map.VisualRoot; }
        }
    }
}
