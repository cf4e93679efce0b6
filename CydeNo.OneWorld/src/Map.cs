using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Data;
using System.ComponentModel;
using System.Device.Location;
using Microsoft.Phone.Maps.Controls;
using System.Threading.Tasks;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using CydeNo.OneWorld.Venue.Controls.InfoBubbles;
using System.Windows.Interactivity;
using CydeNo.OneWorld.Venue.Controls;
using System.Globalization;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Derives from DependencyObject so that it can own the private MsftHeading dependency
    /// property. That property is bound two-way to the Maps control's Heading and is the property
    /// animated by RotateNorthUp.
    /// </summary>
    internal sealed class Map : DependencyObject, IMap
    {
        #region Constants

        internal const double LatitudeMaxValue = 90;

        /// <summary>
        /// Besides its use as a bounds fallback, RotateNorthUp also uses this value as the
        /// 180-degree split that decides which way the heading animates back to north.
        /// </summary>
        internal const double LongitudeMaxValue = 180;

        /// <summary>
        /// Fallback for MinimumZoom when the app resource is missing or outside the range accepted
        /// by ReadZoomFromAppSettings.
        /// </summary>
        internal const double DefaultMinimumZoom = 2;

        private const double DefaultMaximumZoom = 20;

        private const double DefaultMapZoom = 16;

        /// <summary>
        /// Milliseconds a single finger must stay down and nearly still before OnTouchTimerTicked
        /// starts the long-press animation.
        /// </summary>
        private const long TouchTimerDelay = 300;

        /// <summary>
        /// Distance in raw pixels, multiplied by ScaleFactor in TwoFingerMinimumDistance. At
        /// ScaleFactor 1.5 two fingers must be more than 300 pixels apart before their frame is
        /// stored in prevTouchPoints.
        /// </summary>
        private const int TwoFingerMinimumDistanceConst = 200;

        /// <summary>
        /// The single-finger Move case compares against this raw value directly. A move of under 10
        /// pixels from the touch-down point keeps the pending long press and moves its anchor, and
        /// a longer move cancels it. TwoFingerDistanceThreshold gives the scaled value.
        /// </summary>
        private const int TwoFingerDistanceThresholdConst = 10;

        /// <summary>
        /// Multiplied by the compass HeadingAccuracy to get the smallest heading change that
        /// OnCompassValueChanged acts on. With an accuracy of 10 degrees, changes under 2 degrees
        /// are ignored.
        /// </summary>
        private const double HeadingAccuracyOffset = 0.2;

        /// <summary>
        /// Degrees of tolerance around north for IsNorthUp. A heading below 3 or above 357 counts
        /// as north up.
        /// </summary>
        private const int NorthUpThreshold = 3;

        #endregion

        #region Static variables

        /// <summary>
        /// Zoom levels added by an unhandled double tap. The sum is clamped to the MinimumZoom to
        /// MaximumZoom range, so 15 becomes 17 and 19.5 becomes 20.
        /// </summary>
        public static readonly double DoubleTapZoomLevelsFactor = 2;

        /// <summary>
        /// Relative transform center given to the Maps control at construction. It is centered
        /// horizontally and sits slightly above the vertical middle, so the Center coordinate is
        /// drawn there rather than at the exact middle.
        /// </summary>
        public static readonly Point CenterTransformInTracking = new Point(0.5, 0.4525);

        /// <summary>
        /// Private heading property that is bound two-way to the Maps control's Heading. Its change
        /// callback raises HeadingChanged and the property-changed notification, and RotateNorthUp
        /// animates it through a storyboard.
        /// </summary>
        private static readonly DependencyProperty MsftHeadingProperty = DependencyProperty.Register("MsftHeading", typeof(double), typeof(Map), new PropertyMetadata(OnMsftHeadingPropertyChanged));

        /// <summary>
        /// Fallback returned by DefaultCenter when the app resources hold no usable center.
        /// </summary>
        private static readonly GeoCoordinate DefaultMapCenter = new GeoCoordinate(52.5160699244589, 13.3788138907403);     // Berlin

        /// <summary>
        /// These nullable statics cache the zoom values read from app settings. They are shared by
        /// every Map instance and are filled the first time each property is read.
        /// </summary>
        private static double? minimumZoom;

        private static double? maximumZoom;

        private static double? streetZoom;

        private static double? cityZoom;

        private static double? defaultZoom;

        /// <summary>
        /// Cache for DefaultCenter, filled on the first read.
        /// </summary>
        private static GeoCoordinate defaultCenter;

        #endregion  

        #region Fields

        /// <summary>
        /// Grid exposed as VisualRoot. The Maps control is added first and the ellipse second, so
        /// the ellipse draws on top of the map.
        /// </summary>
        private readonly Panel visualRoot;

        /// <summary>
        /// 800 ms storyboard that grows the ellipse from scale 1 to 3 and fades it from transparent
        /// to half opacity. SetupLongPressAnimation fills in its children.
        /// </summary>
        private readonly Storyboard longPressAnimation;

        /// <summary>
        /// Maps each raster tile source to whether it is currently attached to the map extension.
        /// The Unloaded handler detaches every source and marks it false, and the Loaded handler
        /// attaches the false entries again.
        /// </summary>
        private readonly Dictionary<Nokia.CALTATO.IRasterTileSource, bool> rasterTiles;

        /// <summary>
        /// 60 pixel accent circle shown at the long-press point. It is positioned through its
        /// margin, and scaled around its middle because RenderTransformOrigin is 0.5, 0.5.
        /// </summary>
        private readonly Ellipse ellipse;

        /// <summary>
        /// Fires once, TouchTimerDelay after a single-finger touch-down. OnTouchTimerTicked stops
        /// it before starting the animation.
        /// </summary>
        private readonly DispatcherTimer touchTimer;

        private readonly Nokia.CALTATO.MapExtensionWithGestures mapExtension;

        private readonly Nokia.CALTATO.IRuntime runtime;

        /// <summary>
        /// Wraps the ILocationSource passed to the constructor. The LocationSource property returns
        /// this provider itself, not the wrapped source.
        /// </summary>
        private readonly LocationProvider locationProvider;

        /// <summary>
        /// Listener objects that must later be removed are kept in fields, so the same OnEvent
        /// delegate can be subscribed and unsubscribed. This one is attached to
        /// CompassService.StateChanged only while heads-up mode is starting or running.
        /// </summary>
        private readonly WeakEventListener<Map, object, CompassService.CompassState> calibrationEventListener;

        private readonly WeakEventListener<Map, object, ICompassReading> compassWeakListener;

        /// <summary>
        /// Attached to the map extension's TouchFrameOnMapReported in OnMsftMapLoaded and removed
        /// in OnMsftMapUnloaded.
        /// </summary>
        private readonly WeakEventListener<Map, object, Nokia.CALTATO.TouchFrameOnMapEventArgs> touchFrameWeakListener;

        /// <summary>
        /// Created by ShowTrafficTiles when the theme gains the traffic flag. HideTrafficTiles
        /// removes the matching source and clears trafficTileSource when the flag goes away.
        /// </summary>
        private TrafficTileProvider trafficTileProvider;

        private Nokia.CALTATO.RasterTileSource trafficTileSource;

        /// <summary>
        /// Viewport point where the long-press ellipse is centered. It is set on touch-down and
        /// follows small single-finger moves.
        /// </summary>
        private Point longPressPoint;

        /// <summary>
        /// First two-finger frame seen with the fingers farther apart than TwoFingerMinimumDistance
        /// and neither finger lifting. DropTouchArtifacts clears it.
        /// </summary>
        private TouchPointCollection prevTouchPoints;

        /// <summary>
        /// Single-finger touch-down point that later Move frames measure their distance from. It is
        /// null until the first Down and again after DropTouchArtifacts.
        /// </summary>
        private System.Windows.Input.TouchPoint touchDownPoint;

        /// <summary>
        /// True while a double-tap zoom is running, so further double taps do not start another
        /// zoom. A one-shot ViewChanged handler clears it.
        /// </summary>
        private bool isDoubleTapActive;

        /// <summary>
        /// Set when heads-up starts, so the first accepted compass reading animates the map with
        /// RotateToHeading. Later readings set Heading directly.
        /// </summary>
        private bool shouldRotateToHeading;

        /// <summary>
        /// Last accepted heading after orientation correction, normalized into 0 to 360.
        /// StopHeadUpMode resets it to 0.
        /// </summary>
        private double lastHeading;

        /// <summary>
        /// True between the Maps control's Loaded and Unloaded events. While it is false, the
        /// SetView overloads apply values directly or defer the work to Loaded.
        /// </summary>
        private bool loaded;

        /// <summary>
        /// Pending heads-up start that PrepareHeadsUp awaits. StartHeadUpMode completes it with
        /// true, and a new request completes an earlier one with false.
        /// </summary>
        private TaskCompletionSource<bool> asyncHeadsUpProcess;

        /// <summary>
        /// Token returned by CompassService.Start. StopHeadUpMode hands it back to Stop and then
        /// clears it.
        /// </summary>
        private ICompassToken compassToken;

        /// <summary>
        /// Currently highlighted transit lines. OnMapThemeChanged selects them again, because a
        /// theme change alters the transit layer.
        /// </summary>
        private IEnumerable<Nokia.CALTATO.ITransitLineInfo> selectedPtLines;

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: the settings and location provider must exist before the Maps control,
        /// the map extension before the gesture setup and Theme, and Theme before the Layers
        /// collection that receives the extension.
        /// </summary>
        public Map(ILocationSource source, EnablerSettings settings, Func<bool> hasVisualParent)
        {
            this.longPressAnimation = new Storyboard() { Duration = TimeSpan.FromMilliseconds(800) };
            this.ellipse = new Ellipse()
            {
                Fill = new SolidColorBrush() { Color = (Color)Application.Current.Resources["PhoneAccentColor"] },
                Width = 60,
                Height = 60,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Visibility = Visibility.Collapsed,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
            this.touchTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(TouchTimerDelay) };

            // IsTrackingChanged and NotifyMapControlPropertyChanged are invoked elsewhere without
            // a null check. These empty subscribers keep those calls from throwing when nobody
            // else has subscribed.
            this.IsHeadsUpChanged += (sender, args) =>
            {
                //no op
            };
            this.IsTrackingChanged += (sender, args) =>
            {
                //no op
            };
            this.NotifyMapControlPropertyChanged += p =>
            {
                //no op
            };

            // In the designer the constructor stops here, after only the storyboard, ellipse,
            // timer and the empty event subscribers have been created.
            if (System.ComponentModel.DesignerProperties.IsInDesignTool)
            {
                return;
            }

            if (hasVisualParent == null)
            {
                throw new ArgumentNullException("hasVisualParent");
            }

            this.Settings = settings;
            this.HasVisualParent = hasVisualParent;

            // Initialized Location Provider
            this.locationProvider = new LocationProvider();

            // The source is registered before the status subscription is made and before the
            // provider is started.
            this.locationProvider.RegisterLocationSource(source);
            // Subscriptions to publishers that live longer than the map go through
            // WeakEventListener. Each lambda works on the instance argument it receives rather
            // than capturing this.
            this.locationProvider.StatusChanged += new WeakEventListener<Map, object, LocationStatus>(this) { OnEventAction = (i, s, e) => i.OnLocationProviderStatusChanged(s, e) }.OnEvent;
            this.Settings.IsPositioningEnabledChanged += new WeakEventListener<Map, object, EventArgs>(this) { OnEventAction = (i, s, e) => i.OnIsPositioningEnabledChanged(s, e) }.OnEvent;

            // Start Location provider
            if (this.Settings.IsPositioningEnabled)
            {
                // Later changes to IsPositioningEnabled start or stop the provider through
                // OnIsPositioningEnabledChanged.
                this.locationProvider.Start();
            }

            // Initialize MSFT Map
            this.MsftMap = new Microsoft.Phone.Maps.Controls.Map
            {
                TransformCenter = CenterTransformInTracking,
                Center = new GeoCoordinate(DefaultCenter.Latitude, DefaultCenter.Longitude),
                ZoomLevel = Map.MinimumZoom,
                IsEnabled = false
            };

            // The ellipse shares the grid cell with the map and is top-left aligned, so its margin
            // alone sets its viewport position.
            this.visualRoot = new Grid();
            this.visualRoot.Children.Add(this.MsftMap);
            this.visualRoot.Children.Add(this.ellipse);

            // Has to run after the ellipse exists, because the storyboard targets the ellipse and
            // its ScaleTransform.
            this.SetupLongPressAnimation();

            // The Maps control's view, center, zoom, resolve and pitch events are re-raised
            // through the map's own events with the map as sender.
            this.MsftMap.ViewChanging += new EventHandler<Microsoft.Phone.Maps.Controls.MapViewChangingEventArgs>(this.OnViewChanging);

            this.MsftMap.CenterChanged += new EventHandler<Microsoft.Phone.Maps.Controls.MapCenterChangedEventArgs>(this.OnCenterChanged);

            this.MsftMap.ZoomLevelChanged += new EventHandler<Microsoft.Phone.Maps.Controls.MapZoomLevelChangedEventArgs>(this.OnMapZoomLevelChanged);

            this.MsftMap.ResolveCompleted += new EventHandler<Microsoft.Phone.Maps.Controls.MapResolveCompletedEventArgs>(this.OnMapResolveCompleted);

            this.MsftMap.ViewChanged += new EventHandler<Microsoft.Phone.Maps.Controls.MapViewChangedEventArgs>(this.OnMapViewChanged);

            this.MsftMap.PitchChanged += new EventHandler<Microsoft.Phone.Maps.Controls.MapPitchChangedEventArgs>(this.OnMapPitchChanged);

            // For tracking/headsup heading binding
            this.MsftMap.SetBinding(Microsoft.Phone.Maps.Controls.Map.HeadingProperty, new Binding("MsftHeading") { Source = this, Mode = BindingMode.TwoWay });

            // Long press is on by default. StartLongpressTouchTimer and OnMapTouchAndHoldTriggered
            // check this flag.
            this.IsLongPressEnabled = true;
            this.InfoBubbleTemplateResolver = new InfoBubbleTemplateResolver();

            // The resource disposer is owned by this map. The network service and a shared
            // CompassService are registered as global resources, and the location provider is
            // registered as a local one.
            this.ResourceManager = new CydeNo.OneWorld.Services.ResourceDisposer(this);
            this.ResourceManager.AddGlobalResource<NetworkConnectivityService>(() => NetworkConnectivityService.Current);
            this.CompassService = this.ResourceManager.AddGlobalResource<CompassService>(() => new CompassService());
            // LocationSource returns locationProvider here, so the provider itself is the resource
            // that gets registered.
            this.ResourceManager.AddLocalResource(this.LocationSource);

            this.runtime = NmaaRuntime.Current.Runtime;

            this.Settings.MapThemeChanged += new WeakEventListener<Map, object, EventArgs>(this) { OnEventAction = (i, s, e) => i.OnMapThemeChanged(s, e) }.OnEvent;

            // This listener is created here but is subscribed to CompassService.StateChanged only
            // in StartHeadUpMode.
            this.calibrationEventListener = new WeakEventListener<Map, object, CompassService.CompassState>(this) { OnEventAction = (i, s, e) => i.OnCompassStateChanged(e) };

            NetworkConnectivityService.Current.NetworkConnectivityChanged += new WeakEventListener<Map, object, EventArgs>(this) { OnEventAction = (i, s, e) => i.OnNetworkConectivityChanged() }.OnEvent;
            // Sets the runtime's online flag once at startup. Network, activation and deactivation
            // events call the same method later.
            this.UpdateNmaaOnlineMode();

            this.rasterTiles = new Dictionary<Nokia.CALTATO.IRasterTileSource, bool>();

            // The map extension wraps the Maps control, and every gesture, object selection and
            // pixel-to-geo conversion below goes through it.
            this.mapExtension = new Nokia.CALTATO.MapExtensionWithGestures(this.MsftMap)
            {
                LandmarksVisibility = true,
                UsingEnhancedGestures = true,
                ExtrudedBuildingsVisible = true
            };

            // Setup gestures for the new MapExtension API.
            this.MapExtension.ConfigureGesture(Nokia.CALTATO.MapGesture.Pinch, Nokia.CALTATO.MapGestureBehavior.Disabled);
            // Pinch is disabled and every other gesture listed keeps its default behavior.
            this.MapExtension.ConfigureGesture(Nokia.CALTATO.MapGesture.DoubleTap, Nokia.CALTATO.MapGestureBehavior.Default);
            this.MapExtension.ConfigureGesture(Nokia.CALTATO.MapGesture.Drag, Nokia.CALTATO.MapGestureBehavior.Default);
            this.MapExtension.ConfigureGesture(Nokia.CALTATO.MapGesture.HoldingTouch, Nokia.CALTATO.MapGestureBehavior.Default);
            this.MapExtension.ConfigureGesture(Nokia.CALTATO.MapGesture.GhostDrag, Nokia.CALTATO.MapGestureBehavior.Default);
            this.MapExtension.ConfigureGesture(Nokia.CALTATO.MapGesture.Tap, Nokia.CALTATO.MapGestureBehavior.Default);
            this.MapExtension.ConfigureGesture(Nokia.CALTATO.MapGesture.Wheel, Nokia.CALTATO.MapGestureBehavior.Default);
            this.MapExtension.ConfigureGesture(Nokia.CALTATO.MapGesture.TwoFingerTap, Nokia.CALTATO.MapGestureBehavior.Default);

            // This listener is only attached when the map loads, because touch frames are ignored
            // while the control is not in the visual tree.
            this.touchFrameWeakListener = new WeakEventListener<Map, object, Nokia.CALTATO.TouchFrameOnMapEventArgs>(this) { OnEventAction = (i, s, e) => i.OnTouchFrameEventReported(s, e) };
            this.MapExtension.MapTouchAndHoldTriggered += new EventHandler<Nokia.CALTATO.MapTouchAndHoldEventArgs>(this.OnMapTouchAndHoldTriggered);
            this.MapExtension.MapDoubleTapTriggered += new EventHandler<Nokia.CALTATO.MapDoubleTapEventArgs>(this.OnMapDoubleTapTriggered);
            this.MapExtension.MapTapTriggered += new EventHandler<Nokia.CALTATO.MapTapEventArgs>(this.OnMapTapTriggered);
            this.MapExtension.MapPanTriggered += new EventHandler<Nokia.CALTATO.MapPanEventArgs>(this.OnMapPanTriggered);

            // Map map minimum Z value to 1 to ensure we don't get any issue on odd emulator screen sizes
            this.MapExtension.MinZoomLevel = 1;

            // Going through the Theme setter also picks the configuration scheme and, for traffic
            // themes, adds the traffic tile source, so the map extension has to exist first.
            this.Theme = this.Settings.MapTheme;

            this.Layers = new LayerCollection(this.MapExtension, this, this.LocationSource, this.Settings);

            this.compassWeakListener = new WeakEventListener<Map, object, ICompassReading>(this) { OnEventAction = (map, o, arg) => map.OnCompassValueChanged(arg) };
            // The settings change handler sets IsTracking. The setter's equality check stops the
            // loop that starts when IsTracking writes the value back into settings.
            this.Settings.IsTrackingChanged += new WeakEventListener<Map, object, EventArgs>(this) { OnEventAction = (map, o, arg) => map.IsTracking = map.Settings.IsTracking }.OnEvent;
            // A zoom or center stored in settings is applied only when location is not ready or
            // tracking is off, so it does not override the view while the map follows the user.
            this.Settings.ZoomLevelChanged += new WeakEventListener<Map, object, EventArgs>(this) { OnEventAction = (map, o, arg) => { if (map.locationProvider.Status != LocationStatus.Ready || !map.IsTracking) map.ZoomLevel = map.Settings.ZoomLevel; } }.OnEvent;
            this.Settings.CenterChanged += new WeakEventListener<Map, object, EventArgs>(this) { OnEventAction = (map, o, arg) => { if (map.locationProvider.Status != LocationStatus.Ready || !map.IsTracking) map.Center = map.Settings.Center; } }.OnEvent;

            // OnMsftMapLoaded unsubscribes itself and subscribes to Unloaded, and the Unloaded
            // handler does the reverse, so exactly one of the two is wired at a time.
            this.MsftMap.Loaded += this.OnMsftMapLoaded;

            this.Layers.BubbleLayer.InfoBubbleTap += new WeakEventListener<Map, object, InfoBubbleTapEventArgs>(this) { OnEventAction = (map, o, arg) => map.OnForwardInfoBubbleTapped(arg) }.OnEvent;

            // Activation and deactivation both refresh the runtime's online mode from the current
            // network state.
            PhoneApplicationService.Current.Activated += new WeakEventListener<Map, object, ActivatedEventArgs>(this) { OnEventAction = (map, service, arg) => map.OnPhoneApplicationServiceActivated() }.OnEvent;
            PhoneApplicationService.Current.Deactivated += new WeakEventListener<Map, object, DeactivatedEventArgs>(this) { OnEventAction = (map, service, arg) => map.OnPhoneApplicationServiceDectivated() }.OnEvent;
        }

        #endregion

        #region Finalizer

        ~Map()
        {
        }

        #endregion

        #region EventHandler

        public event EventHandler<MapViewChangedEventArgs> ViewChanged;

        public event EventHandler<MapViewChangingEventArgs> ViewChanging;

        public event EventHandler<MapResolveCompletedEventArgs> ResolveCompleted;

        /// <summary>
        /// Raised by FireObjectTapped when a tapped object exists and the object's own Tapped
        /// handler did not mark the tap handled.
        /// </summary>
        public event MapObjectTappedEventHandler ObjectTap;

        public event EventHandler ThemeChanged;

        public event MapCenterChangedEventHandler CenterChanged;

        public event EventHandler IsTrackingChanged;

        public event EventHandler<MapHeadingChangedEventArgs> HeadingChanged;

        public event EventHandler IsHeadsUpChanged;

        public event EventHandler<MapPitchChangedEventArgs> PitchChanged;

        public event MapZoomLevelChangedEventHandler ZoomLevelChanged;

        /// <summary>
        /// Raised only for taps that hit neither the info bubble nor a map object that was handled.
        /// </summary>
        public event MapGestureEventHandler Tap;

        /// <summary>
        /// Default destination for info bubble taps. OnForwardInfoBubbleTapped routes bubbles of
        /// known data types to the more specific events below.
        /// </summary>
        public event InfoBubbleTapEventHandler InfoBubbleTap;

        public event InfoBubbleTapEventHandler PanAndScanInfoBubbleTap;

        public event InfoBubbleTapEventHandler MyPositionInfoBubbleTap;

        public event InfoBubbleTapEventHandler PublicTransitInfoBubbleTap;

        public event InfoBubbleTapEventHandler VenueInfoBubbleTap;

        public event MapGestureEventHandler DoubleTap;

        /// <summary>
        /// Raised for each touch frame that has a first touch point, but only while HasVisualParent
        /// returns true.
        /// </summary>
        public event MapGestureEventHandler TouchFrameEventReported;

        public event EventHandler<MapGestureEventArgs> Hold;

        /// <summary>
        /// Raised by the IsRotatingToHeading setter, and only when the value actually changes.
        /// </summary>
        internal event EventHandler<bool> IsRotating;

        /// <summary>
        /// Receives the name of the property that changed, for example "Center" or "Theme".
        /// </summary>
        internal event Nokia.CALTATO.PropertyChangedHandler NotifyMapControlPropertyChanged;

        #endregion

        #region Properties

        public bool IsPedestrianFeatureEnabled
        {
            get
            { return this.MsftMap.PedestrianFeaturesEnabled; }

            set
            { this.MsftMap.PedestrianFeaturesEnabled = value; }
        }

        /// <summary>
        /// DefaultZoom, MinimumZoom and MaximumZoom read their app setting once per process and
        /// cache it in a static field. A value outside 2 to 20 falls back to the built-in default.
        /// </summary>
        public static double DefaultZoom
        {
            get
            {
                if (!Map.defaultZoom.HasValue)
                {
                    Map.defaultZoom = ReadZoomFromAppSettings("CydeNo.OneWorld.MapDefaultZoom", DefaultMapZoom);
                }
                return Map.defaultZoom.Value;
            }
        }

        public static double MinimumZoom
        {
            get
            {
                if (!Map.minimumZoom.HasValue)
                {
                    Map.minimumZoom = ReadZoomFromAppSettings("CydeNo.OneWorld.MapMinimumZoom", DefaultMinimumZoom);
                }
                return Map.minimumZoom.Value;
            }
        }

        public static double MaximumZoom
        {
            get
            {
                if (!Map.maximumZoom.HasValue)
                {
                    Map.maximumZoom = ReadZoomFromAppSettings("CydeNo.OneWorld.MapMaximumZoom", DefaultMaximumZoom);
                }
                return Map.maximumZoom.Value;
            }
        }

        /// <summary>
        /// Both this level and ZoomCityLevel default to 2 when no app setting is present.
        /// </summary>
        public static double ZoomStreetLevel
        {
            get
            {
                if (!Map.streetZoom.HasValue)
                {
                    Map.streetZoom = ReadZoomFromAppSettings("CydeNo.OneWorld.ZoomStreetLevel", 2);
                }
                return Map.streetZoom.Value;
            }
        }

        public static double ZoomCityLevel
        {
            get
            {
                if (!Map.cityZoom.HasValue)
                {
                    Map.cityZoom = ReadZoomFromAppSettings("CydeNo.OneWorld.ZoomCityLevel", 2);
                }
                return Map.cityZoom.Value;
            }
        }

        /// <summary>
        /// Converts the host's percentage scale factor into a multiplier, for example 150 becomes
        /// 1.5.
        /// </summary>
        public static double ScaleFactor
        {
            get
            {
                return Application.Current.Host.Content.ScaleFactor / 100;
            }
        }

        /// <summary>
        /// The app resource is used only when it is a GeoCoordinate whose IsUnknown is false.
        /// Otherwise DefaultMapCenter is cached and returned.
        /// </summary>
        public static GeoCoordinate DefaultCenter
        {
            get
            {
                if (Map.defaultCenter == null)
                {
                    Map.defaultCenter = Map.DefaultMapCenter;

                    if (Application.Current.Resources.Contains("CydeNo.OneWorld.MapDefaultCenter"))
                    {
                        var center = Application.Current.Resources["CydeNo.OneWorld.MapDefaultCenter"] as GeoCoordinate;
                        if (center != null && !center.IsUnknown)
                        {
                            Map.defaultCenter = center;
                        }
                    }
                }

                return Map.defaultCenter;
            }
        }

        public InfoBubbleTemplateResolver InfoBubbleTemplateResolver
        {
            get;
            private set;
        }

        public bool IsViewChanging
        {
            get;
            private set;
        }

        /// <summary>
        /// Fixed provider identifier that does not depend on the theme or the runtime.
        /// </summary>
        public string MapProvider
        {
            get { return "nlp-hybrid"; }
        }

        public string MapVersion
        {
            get { return this.runtime.MapVersion; }
        }

        public double MapPixelDensity
        {
            get { return this.MapExtension.PixelDensity; }
        }

        [Obsolete("Will be removed in the next version of OneWorld")]
        public Nokia.CALTATO.MapExtensionWithGestures MapExtension
        {
            get { return this.mapExtension; }
        }

        /// <summary>
        /// The change notification fires only when the value differs. InternalTransformCenter
        /// writes the same property without sending a notification.
        /// </summary>
        public Point TransformCenter
        {
            get
            {
                return this.MsftMap.TransformCenter;
            }

            set
            {
                if (this.MsftMap.TransformCenter == value)
                {
                    return;
                }
                this.MsftMap.TransformCenter = value;

                this.NotifyMapControlPropertyChanged("TransformCenter");
            }
        }

        public bool IsStateAutoRestoreEnabled
        {
            get;
            set;
        }

        public LayerCollection Layers
        {
            get;
            private set;
        }

        private bool isTracking = false;

        /// <summary>
        /// The setter stores the value, mirrors it into Settings, then raises IsTrackingChanged and
        /// the property notification. Settings raises IsTrackingChanged back into this setter, and
        /// the equality check ends that round trip.
        /// </summary>
        public bool IsTracking
        {
            get
            {
                return this.isTracking;
            }

            set
            {
                if (this.isTracking == value)
                {
                    return;
                }

                this.isTracking = value;

                this.Settings.SetIsTracking(value, this);

                this.IsTrackingChanged(this, EventArgs.Empty);

                this.NotifyMapControlPropertyChanged("IsTracking");
            }
        }

        public Panel VisualRoot
        {
            get { return visualRoot; }
        }

        /// <summary>
        /// The getter returns the provider, not the source registered in it. The setter compares
        /// against the provider's registered source, so registering the same source again does
        /// nothing.
        /// </summary>
        public ILocationSource LocationSource
        {
            get
            {
                return this.locationProvider;
            }

            set
            {
                if (this.locationProvider.LocationSource == value)
                {
                    return;
                }
                this.locationProvider.RegisterLocationSource(value);
            }
        }

        private bool isHeadsUp = false;
        /// <summary>
        /// Ignored when the compass is not supported or the value is unchanged. The backing field
        /// is written inside PrepareHeadsUp, which can wait for a view change to finish, so the
        /// getter may still return false right after true is set.
        /// </summary>
        public bool IsHeadsUp
        {
            get
            {
                return this.isHeadsUp;
            }

            set
            {
                if (!this.CompassService.IsSupported || this.isHeadsUp == value)
                {
                    return;
                }

                PrepareHeadsUp(value);
            }
        }

        /// <summary>
        /// Heads-up always counts as not north up. Otherwise a heading of 2 or 358 is north up, and
        /// 3 is not.
        /// </summary>
        public bool IsNorthUp
        {
            get
            {
                return !this.IsHeadsUp && (this.Heading < NorthUpThreshold || this.Heading > 360 - NorthUpThreshold);
            }
        }

        /// <summary>
        /// The base view is chosen by the first flag that matches, in the order Map, Satellite,
        /// SatelliteDay, and Transit wins over Traffic when both are set. For example, going from
        /// plain Map to Map plus Traffic selects MapTrafficView and adds the traffic tiles. The
        /// traffic source is removed only when the old theme had traffic and the new one does not,
        /// and added only in the opposite case.
        /// </summary>
        public ThemeType Theme
        {
            get
            {
                return this.CurrentMapMode;
            }
            set
            {
                if (value == this.CurrentMapMode) return;

                // Cleanup for previous mode
                bool newUsingTransit = value.HasFlag(ThemeType.Transit);
                bool newUsingTraffic = value.HasFlag(ThemeType.Traffic);
                bool oldUsingTraffic = CurrentMapMode.HasFlag(ThemeType.Traffic);

                if (oldUsingTraffic && !newUsingTraffic)
                {
                    HideTrafficTiles();
                }

                if (value.HasFlag(ThemeType.Map))
                {
                    // The TileType result is cast back to ThemeType, so CurrentMapMode holds the
                    // combined tile value, and the early-return comparison above compares against
                    // that value.
                    this.CurrentMapMode = (ThemeType)(newUsingTransit ? TileType.MapTransitView : (newUsingTraffic ? TileType.MapTrafficView : TileType.MapView));

                    if (!newUsingTransit && !newUsingTraffic)
                    {
                        this.IsPedestrianFeatureEnabled = true;
                    }
                }
                else if (value.HasFlag(ThemeType.Satellite))
                {
                    this.CurrentMapMode = (ThemeType)(newUsingTransit ? TileType.SatelliteTransitView : (newUsingTraffic ? TileType.SatelliteTrafficView : TileType.SatelliteView));
                }
                else if (value.HasFlag(ThemeType.SatelliteDay))
                {
                    this.CurrentMapMode = (ThemeType)(newUsingTransit ? TileType.SatelliteDayTransitView : (newUsingTraffic ? TileType.SatelliteDayTrafficView : TileType.SatelliteDayView));
                }
                else
                {
                    // With none of the three base flags set, the map falls back to the plain map
                    // view with pedestrian features on.
                    this.IsPedestrianFeatureEnabled = true;
                    this.CurrentMapMode = (ThemeType)TileType.MapView;
                }

                if (!oldUsingTraffic)
                {
                    if (newUsingTraffic)
                    {
                        ShowTrafficTiles();
                    }
                }

                // The scheme is derived from the stored mode. Settings is updated with the map as
                // sender, and OnMapThemeChanged is then called with this, which stops it from
                // assigning Theme again.
                this.MapExtension.ConfigurationScheme = TileTypeToMapScheme(this.CurrentMapMode);
                this.Settings.SetMapTheme(value, this);
                this.OnMapThemeChanged(this, EventArgs.Empty);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.MsftMap.IsEnabled;
            }
            set
            {
                this.MsftMap.IsEnabled = value;
            }
        }

        /// <summary>
        /// Null, unknown or unchanged coordinates are ignored. Otherwise the Maps control is moved,
        /// the value is stored in Settings and a notification is raised.
        /// </summary>
        public GeoCoordinate Center
        {
            get
            {
                return this.MsftMap.Center;
            }

            set
            {
                if (value == null || value.IsUnknown || value.Equals(this.MsftMap.Center))
                {
                    return;
                }
                this.MsftMap.Center = value;
                this.Settings.SetCenter(value, this);

                this.NotifyMapControlPropertyChanged("Center");
            }
        }

        /// <summary>
        /// The getter drops the fraction, so 359.7 reads as 359. The setter compares the full
        /// double value, raises HeadingChanged at once and then notifies.
        /// </summary>
        public double Heading
        {
            get
            {
                return (int)this.MsftMap.Heading;
            }

            set
            {
                if (this.MsftMap.Heading.Equals(value))
                {
                    return;
                }
                this.MsftMap.Heading = value;
                this.RaiseHeadingChanged(value);

                this.NotifyMapControlPropertyChanged("Heading");
            }
        }

        /// <summary>
        /// Values are clamped first, so with the default limits 25 becomes 20 and 1 becomes 2. Only
        /// a clamped value that differs from the current one is applied and stored in Settings.
        /// </summary>
        public double ZoomLevel
        {
            get
            {
                return this.MsftMap.ZoomLevel;
            }

            set
            {
                var newZoom = MapMathHelper.Cut<double>(value, Map.MinimumZoom, Map.MaximumZoom);

                if (this.MsftMap.ZoomLevel.Equals(newZoom))
                {
                    return;
                }
                this.MsftMap.ZoomLevel = newZoom;
                this.Settings.SetZoomLevel(newZoom, this);

                this.NotifyMapControlPropertyChanged("ZoomLevel");
            }
        }

        /// <summary>
        /// The getter drops the fraction. After the setter runs, if the rendered pitch is at most 1
        /// and still differs from the requested pitch, PitchChanged is raised directly.
        /// </summary>
        public double Pitch
        {
            get
            {
                return (int)this.MsftMap.Pitch;
            }

            set
            {
                if (!this.MsftMap.Pitch.Equals(value))
                {
                    this.MsftMap.Pitch = value;
                    this.NotifyMapControlPropertyChanged("Pitch");
                }

                if (this.MsftMap.ActualPitch <= 1.0 && Math.Abs(this.MsftMap.ActualPitch - this.MsftMap.Pitch) > 0.0)
                {
                    OnMapPitchChanged(null, null);
                }
            }
        }

        private bool isRotatingToHeading = false;
        /// <summary>
        /// Set while heads-up animates toward the first compass heading.
        /// OnRotationToHeadingCompleted clears it.
        /// </summary>
        public bool IsRotatingToHeading
        {
            get
            {
                return this.isRotatingToHeading;
            }

            set
            {
                if (this.isRotatingToHeading == value)
                {
                    return;
                }

                this.isRotatingToHeading = value;
                if (this.IsRotating != null)
                {
                    this.IsRotating(this, value);
                }
            }
        }

        public bool IsLongPressEnabled
        {
            get;
            set;
        }

        [Obsolete("Friend applications should NOT use this property to set settings. MapControl constructor or MapControl.RestoreSettings should be used instead.")]
        public EnablerSettings Settings { get; set; }

        /// <summary>
        /// Called for every touch frame, and frames are dropped while it returns false. The
        /// constructor rejects a null delegate.
        /// </summary>
        internal Func<bool> HasVisualParent
        {
            get;
            set;
        }

        internal CompassService CompassService
        {
            get;
            private set;
        }

        internal CydeNo.OneWorld.Services.ResourceDisposer ResourceManager { get; private set; }

        internal Point InternalTransformCenter
        {
            get { return this.TransformCenter; }
            set { this.MsftMap.TransformCenter = value; }
        }

        /// <summary>
        /// Page orientation used by OnCompassValueChanged to turn the compass heading into a screen
        /// heading.
        /// </summary>
        internal PageOrientation Orientation { get; set; }

        /// <summary>
        /// Raw threshold multiplied by the display scale, so 10 becomes 15 at ScaleFactor 1.5.
        /// </summary>
        private static double TwoFingerDistanceThreshold
        {
            get
            {
                return TwoFingerDistanceThresholdConst * Map.ScaleFactor;
            }
        }

        private static double TwoFingerMinimumDistance
        {
            get
            {
                return TwoFingerMinimumDistanceConst * Map.ScaleFactor;
            }
        }

        private Microsoft.Phone.Maps.Controls.Map MsftMap { get; set; }

        private ThemeType CurrentMapMode { get; set; }

        #endregion

        #region Public and internal methods

        /// <summary>
        /// Projects the top-left point at the horizon line and the bottom-right corner of the
        /// control into coordinates. Starting at the horizon rather than at pixel 0 keeps the sky
        /// area of a pitched view out of the projection. A corner that cannot be projected gets a
        /// fallback value. An infinite render size or a rectangle that cannot be built yields an
        /// empty LocationRectangle.
        /// </summary>
        public Microsoft.Phone.Maps.Controls.LocationRectangle GetViewGeoBounds()
        {
            if (double.IsInfinity(this.MsftMap.RenderSize.Width) || double.IsInfinity(this.MsftMap.RenderSize.Height))
            {
                return new Microsoft.Phone.Maps.Controls.LocationRectangle();
            }

            var horizon = this.MapExtension.HorizonYCoordinate;
            GeoCoordinate northWest = this.ConvertViewportPointToGeoCoordinate(new Point(0, horizon));

            // checking if lower bound is visible
            if (northWest.IsUnknown)
            {
                northWest = new GeoCoordinate(-90.0, -180.0);
            }

            GeoCoordinate southEast = this.ConvertViewportPointToGeoCoordinate(new Point(this.MsftMap.RenderSize.Width, this.MsftMap.RenderSize.Height));

            // checking if upper bound is visible
            if (southEast.IsUnknown)
            {
                southEast = new GeoCoordinate(LatitudeMaxValue, LongitudeMaxValue);
            }

            Microsoft.Phone.Maps.Controls.LocationRectangle locationRectangle;

            try
            {
                // Min and max order the corners whatever way the view is rotated. For corners (53,
                // 14) and (52, 13) the result is north-west (53, 13) and south-east (52, 14).
                locationRectangle = new Microsoft.Phone.Maps.Controls.LocationRectangle(
                    new GeoCoordinate(Math.Max(northWest.Latitude, southEast.Latitude), Math.Min(northWest.Longitude, southEast.Longitude)),
                    new GeoCoordinate(Math.Min(northWest.Latitude, southEast.Latitude), Math.Max(northWest.Longitude, southEast.Longitude)));
            }
            catch (Exception)
            {
                return new Microsoft.Phone.Maps.Controls.LocationRectangle();
            }

            return locationRectangle;
        }

        /// <summary>
        /// Pixel rectangle of the control from its current RenderSize, with its origin at 0, 0.
        /// </summary>
        public Rect GetViewPixelBounds()
        {
            return new Rect(new Point(), new Size(this.MsftMap.RenderSize.Width, this.MsftMap.RenderSize.Height));
        }

        /// <summary>
        /// Null or unknown input returns (0, 0), which callers cannot tell apart from a real
        /// top-left pixel.
        /// </summary>
        public Point ConvertGeoCoordinateToViewportPoint(GeoCoordinate geoCoordinate)
        {
            Point result = new Point(0, 0);
            if (geoCoordinate == null || geoCoordinate.IsUnknown)
            {
                return result;
            }

            Windows.Foundation.Point point = this.mapExtension.GeoToPixel(new Nokia.CALTATO.GeoCoordinates(geoCoordinate.Latitude, geoCoordinate.Longitude));
            result.X = point.X;
            result.Y = point.Y;

            return result;
        }

        /// <summary>
        /// Returns GeoCoordinate.Unknown when the pixel does not map to a valid coordinate or when
        /// the conversion throws.
        /// </summary>
        public GeoCoordinate ConvertViewportPointToGeoCoordinate(Point viewportPoint)
        {
            GeoCoordinate result = GeoCoordinate.Unknown;

            try
            {
                var geoCoordiantes = this.mapExtension.PixelToGeo(new Windows.Foundation.Point(viewportPoint.X, viewportPoint.Y));
                if (geoCoordiantes.IsValid())
                {
                    result = new GeoCoordinate(geoCoordiantes.Latitude, geoCoordiantes.Longitude);
                }
            }
            catch (System.Exception)
            {
            }

            return result;
        }

        public double ConvertZoomScaleToZoomLevel(int zoomScale)
        {
            return this.MapExtension.ZoomScaleToZoomLevel(zoomScale);
        }

        /// <summary>
        /// Before Loaded the values are applied through the properties, which also writes them into
        /// Settings, and ViewChanged is raised at once with true. After Loaded the Maps control
        /// moves to the new center, keeping the current zoom and heading.
        /// </summary>
        public void SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind animationKind, GeoCoordinate center)
        {
            if (center == null)
            {
                System.Diagnostics.Debug.WriteLine("center must not be null");
                return;
            }

            if (!this.loaded)
            {
                this.Center = center;

                if (this.ViewChanged != null)
                {
                    this.ViewChanged(this, new MapViewChangedEventArgs(true));
                }

                return;
            }

            this.MsftMap.SetView(center, this.ZoomLevel, this.MsftMap.Heading, animationKind);
        }

        /// <summary>
        /// Same as the center-only overload, but the zoom level is clamped to the MinimumZoom to
        /// MaximumZoom range first.
        /// </summary>
        public void SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind animationKind, GeoCoordinate center, double zoomLevel)
        {
            if (center == null)
            {
                System.Diagnostics.Debug.WriteLine("center must not be null");
                return;
            }

            zoomLevel = this.ValidateZoomLevel(zoomLevel);

            if (!this.loaded)
            {
                this.Center = center;
                this.ZoomLevel = zoomLevel;

                if (this.ViewChanged != null)
                {
                    this.ViewChanged(this, new MapViewChangedEventArgs(true));
                }

                return;
            }

            this.MsftMap.SetView(center, zoomLevel, this.MsftMap.Heading, animationKind);
        }

        /// <summary>
        /// A NaN heading becomes 0 before use. Before Loaded it is applied through the Heading
        /// setter, which raises HeadingChanged.
        /// </summary>
        public void SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind animationKind, GeoCoordinate center, double zoomLevel, double heading)
        {
            if (center == null)
            {
                System.Diagnostics.Debug.WriteLine("center must not be null");
                return;
            }

            if (double.IsNaN(heading))
            {
                heading = 0;
            }

            zoomLevel = this.ValidateZoomLevel(zoomLevel);

            if (!this.loaded)
            {
                this.Center = center;
                this.ZoomLevel = zoomLevel;
                this.Heading = heading;

                if (this.ViewChanged != null)
                {
                    this.ViewChanged(this, new MapViewChangedEventArgs(true));
                }

                return;
            }

            this.MsftMap.SetView(center, zoomLevel, heading, animationKind);
        }

        /// <summary>
        /// The only overload that sets pitch, and before Loaded that goes through the Pitch setter.
        /// </summary>
        public void SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind animationKind, GeoCoordinate center, double zoomLevel, double heading, double pitch)
        {
            if (center == null)
            {
                System.Diagnostics.Debug.WriteLine("center must not be null");
                return;
            }

            if (double.IsNaN(heading))
            {
                heading = 0;
            }

            zoomLevel = this.ValidateZoomLevel(zoomLevel);

            if (!this.loaded)
            {
                this.Center = center;
                this.ZoomLevel = zoomLevel;
                this.Heading = heading;
                this.Pitch = pitch;

                if (this.ViewChanged != null)
                {
                    this.ViewChanged(this, new MapViewChangedEventArgs(true));
                }

                return;
            }

            this.MsftMap.SetView(center, zoomLevel, heading, pitch, animationKind);
        }

        /// <summary>
        /// No margins and a heading of 0 are passed on to the full overload.
        /// </summary>
        public void SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind animationKind, Microsoft.Phone.Maps.Controls.LocationRectangle boundingRectangle)
        {
            this.SetView(animationKind, boundingRectangle, new Thickness());
        }

        public void SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind animationKind, Microsoft.Phone.Maps.Controls.LocationRectangle boundingRectangle, Thickness desiredMargins)
        {
            this.SetView(animationKind, boundingRectangle, desiredMargins, 0);
        }

        /// <summary>
        /// A null rectangle is ignored. Before Loaded the fit is postponed by a one-shot Loaded
        /// handler that removes itself, raises ViewChanging, applies the heading and rectangle
        /// without animation and then raises ViewChanged. In that deferred path the requested
        /// animationKind is not used.
        /// </summary>
        public void SetView(Microsoft.Phone.Maps.Controls.MapAnimationKind animationKind, Microsoft.Phone.Maps.Controls.LocationRectangle boundingRectangle, Thickness desiredMargins, double heading)
        {
            if (boundingRectangle == null)
            {
                return;
            }

            if (!this.loaded)
            {
                RoutedEventHandler handler = null;
                handler = new RoutedEventHandler((s, e) =>
                {
                    if (ViewChanging != null)
                    {
                        ViewChanging(this, new MapViewChangingEventArgs());
                    }

                    MsftMap.Loaded -= handler;
                    MsftMap.Heading = heading;
                    MsftMap.SetView(boundingRectangle, desiredMargins, Microsoft.Phone.Maps.Controls.MapAnimationKind.None);

                    if (this.ViewChanged != null)
                    {
                        this.ViewChanged(this, new MapViewChangedEventArgs(true));
                    }
                });
                this.MsftMap.Loaded += handler;
                return;
            }

            this.MsftMap.Heading = heading;
            this.MsftMap.SetView(boundingRectangle, desiredMargins, animationKind);
        }

        /// <summary>
        /// Lock, Unlock and TryLock pass straight through to the map extension.
        /// </summary>
        public void Lock()
        {
            this.MapExtension.Lock();
        }

        public void Unlock()
        {
            this.MapExtension.Unlock();
        }

        public bool TryLock()
        {
            return this.MapExtension.TryLock();
        }

        /// <summary>
        /// The listener is detached before OnEvent is subscribed again. Any rotation in progress is
        /// then marked finished through Dispatcher.EnsureSync.
        /// </summary>
        public void SubscribeToCompassEvents()
        {
            this.compassWeakListener.Detach();
            this.CompassService.CurrentValueChanged += this.compassWeakListener.OnEvent;
            base.Dispatcher.EnsureSync(() => OnRotationToHeadingCompleted(this, null));
        }

        /// <summary>
        /// Marks any rotation as finished and removes the compass subscription, both inside the
        /// same dispatcher call.
        /// </summary>
        public void UnsubscribeFromCompassEvents()
        {
            base.Dispatcher.EnsureSync(() =>
            {
                this.OnRotationToHeadingCompleted(this, null);
                this.CompassService.CurrentValueChanged -= this.compassWeakListener.OnEvent;
            });
        }

        /// <summary>
        /// Returns an empty list for points outside the control. Otherwise the objects the
        /// extension selects at the point are matched against each layer's icons in layer order,
        /// each layer's matches are read from last to first, and every icon that has attached data
        /// is collected.
        /// </summary>
        public IList<IMapObject> GetMapObjects(Point point)
        {
            IList<IMapObject> mapObjects = new List<IMapObject>();

            if (MapMathHelper.WithinBounds(this.GetViewPixelBounds(), point))
            {
                var resultMapObjects = this.MapExtension.SelectObjects(System.Convert.ToUInt32(point.X), System.Convert.ToUInt32(point.Y));
                var iconEqualityComparer = new IconEqualityComparer();

                foreach (var layer in this.Layers)
                {
                    var intersectedIcons = layer.MapObjects.MapIcons.Intersect<Nokia.CALTATO.IMapObject>(resultMapObjects, iconEqualityComparer).ToList();

                    int iconsCount = intersectedIcons.Count();
                    for (int i = iconsCount; i > 0; i--)
                    {
                        var dataObject =
                            layer.MapObjects.GetMapObjectData(intersectedIcons.ElementAt(i - 1) as Nokia.CALTATO.IMapUserObject);
                        if (dataObject != null)
                        {
                            mapObjects.Add(dataObject);
                        }
                    }
                }
            }

            return mapObjects;
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Map plus Transit gives NormalNight, Map plus Traffic gives TrafficDay and plain Map
        /// gives NormalDay. Satellite gives SatelliteDayTransit with Transit and SatelliteDay
        /// without it, SatelliteDay gives DarkNight, and anything else gives NormalDay.
        /// SelectPtLines treats NormalNight and SatelliteDayTransit as transit schemes.
        /// </summary>
        internal static Nokia.CALTATO.MapScheme TileTypeToMapScheme(ThemeType themeType)
        {
            bool newUsingTransit = themeType.HasFlag(ThemeType.Transit);
            bool newUsingTraffic = themeType.HasFlag(ThemeType.Traffic);
            Nokia.CALTATO.MapScheme result;

            if (themeType.HasFlag(ThemeType.Map))
            {
                result = newUsingTransit ? Nokia.CALTATO.MapScheme.NormalNight : (newUsingTraffic ? Nokia.CALTATO.MapScheme.TrafficDay : Nokia.CALTATO.MapScheme.NormalDay);
            }
            else if (themeType.HasFlag(ThemeType.Satellite))
            {
                result = newUsingTransit ? Nokia.CALTATO.MapScheme.SatelliteDayTransit : Nokia.CALTATO.MapScheme.SatelliteDay;
            }
            else if (themeType.HasFlag(ThemeType.SatelliteDay))
            {
                result = Nokia.CALTATO.MapScheme.DarkNight;
            }
            else
            {
                result = Nokia.CALTATO.MapScheme.NormalDay;
            }

            return result;
        }

        /// <summary>
        /// Null and unknown coordinates are reported as not visible without asking the extension.
        /// </summary>
        internal bool IsCoordinateVisible(GeoCoordinate coord)
        {
            return coord != null
                && coord != GeoCoordinate.Unknown
                && this.mapExtension.HasValidGeoCoordinates(coord.ToNmaaGeoCoordinate());
        }

        internal Windows.Foundation.Point ConvertGeoCoordinatesToViewportPoint(Nokia.CALTATO.GeoCoordinates geoCoordinate)
        {
            if (geoCoordinate == null || geoCoordinate.IsUnknown)
            {
                return new Windows.Foundation.Point(0,0);
            }

            return this.mapExtension.GeoToPixel(geoCoordinate);
        }

        /// <summary>
        /// Returns null when the pixel does not map to a valid coordinate or the conversion throws.
        /// Otherwise it returns the extension's own GeoCoordinates object when it has that type, or
        /// a copy.
        /// </summary>
        internal Nokia.CALTATO.GeoCoordinates ConvertViewportPointToGeoCoordinates(Windows.Foundation.Point viewportPoint)
        {
            Nokia.CALTATO.GeoCoordinates result = null;

            try
            {
                var geoCoordiantes = this.mapExtension.PixelToGeo(new Windows.Foundation.Point(viewportPoint.X, viewportPoint.Y));
                if (geoCoordiantes.IsValid())
                {
                    if (geoCoordiantes is Nokia.CALTATO.GeoCoordinates)
                    {
                        result = geoCoordiantes as Nokia.CALTATO.GeoCoordinates;
                    }
                    else
                    {
                        result = new Nokia.CALTATO.GeoCoordinates(geoCoordiantes.Latitude, geoCoordiantes.Longitude);
                    }
                }
                else
                {
                    var unknownGeo = new Nokia.CALTATO.GeoCoordinates(0, 0);
                    unknownGeo.IsUnknown = true;
                    geoCoordiantes = unknownGeo;
                }
            }
            catch (System.Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Any transit line highlight is cleared first. Marker-like objects get their own Tapped
        /// event, and if that marks the tap handled the method returns true. Otherwise ObjectTap is
        /// raised when there is an object and a subscriber. A false result lets OnMapTapTriggered
        /// raise the plain Tap.
        /// </summary>
        internal bool FireObjectTapped(IMapObject tappedObject, CydeNo.OneWorld.Entities.MapObjectTapOrigin tapOrigin, Nokia.CALTATO.MapTapEventArgs e, Point pos)
        {
            this.SelectPtLines(ptLines: null);

            if (RaiseMapObjectTapped(tappedObject).Handled)
            {
                return true;
            }

            if (tappedObject != null && this.ObjectTap != null)
            {
                this.ObjectTap(this, new MapObjectTappedEventArgs(this, e, pos, tappedObject) { TapOrigin = tapOrigin });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null clears the highlight. Data with stop lines highlights them at once. Data with only
        /// a known location waits for the next ResolveCompleted, then hit-tests that location and
        /// highlights the lines of any stop found there, or clears the highlight.
        /// </summary>
        internal void SelectPtLines(PtInfoBubbleData data)
        {
            if (data == null)
            {
                this.SelectPtLines(new List<Nokia.CALTATO.ITransitLineInfo>());
                return;
            }

            if (data.StopInfo != null && data.StopInfo.Lines != null && data.StopInfo.Lines.Count > 0)
            {
                this.SelectPtLines(data.StopInfo.Lines);
                return;
            }
            else if (data.Location != GeoCoordinate.Unknown)
            {
                // The handler unsubscribes itself first, so it runs for only one resolve.
                EventHandler<MapResolveCompletedEventArgs> handler = null;
                handler = (s, e) =>
                {
                    this.ResolveCompleted -= handler;
                    Point point = this.MsftMap.ConvertGeoCoordinateToViewportPoint(data.Location);
                    var resolvedData = this.GetTappedMapObject(point) as PtInfoBubbleData;
                    this.SelectPtLines(resolvedData == null || resolvedData.StopInfo == null ? null : resolvedData.StopInfo.Lines);
                };

                this.ResolveCompleted += handler;
            }
        }

        internal void AddLayer(Microsoft.Phone.Maps.Controls.MapLayer layer)
        {
            this.MsftMap.Layers.Add(layer);
        }

        internal void AddRasterTileSource(Nokia.CALTATO.IRasterTileSource rasterTile)
        {
            // An entry with value true means the source is attached, so a repeat call does
            // nothing. A false entry is switched to true and attached again.
            if (this.rasterTiles.ContainsKey(rasterTile) && this.rasterTiles[rasterTile])
            {
                return;
            }

            if (this.rasterTiles.ContainsKey(rasterTile))
            {
                this.rasterTiles[rasterTile] = true;
            }
            else
            {
                this.rasterTiles.Add(rasterTile, true);
            }
            this.mapExtension.AddRasterTileSource(rasterTile);
        }

        /// <summary>
        /// Removes the entry completely, so the next Loaded event will not attach the source again.
        /// </summary>
        internal void RemoveRasterTileSource(Nokia.CALTATO.IRasterTileSource rasterTile)
        {
            this.rasterTiles.Remove(rasterTile);
            this.mapExtension.RemoveRasterTileSource(rasterTile);
        }

        /// <summary>
        /// Animates MsftHeading over 500 ms toward 0 for headings from 0 to 180 and toward 359
        /// otherwise, so a heading of 270 turns through 359 instead of back through 180. When it
        /// completes, the heading is forced to exactly 0, events are raised and IsViewChanging is
        /// cleared. IsViewChanging is true while it runs, which makes StartHeadUpMode wait.
        /// </summary>
        internal void RotateNorthUp()
        {
            var duration = new Duration(TimeSpan.FromMilliseconds(500));
            var animation = new DoubleAnimation { Duration = duration };
            var sb = new Storyboard { Duration = duration };
            sb.Children.Add(animation);
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(MsftHeadingProperty));

            // Less than 180 then 0, otherwise 359
            var to = (this.Heading >= 0 && this.Heading <= LongitudeMaxValue) ? 0 : 359;

            animation.From = this.Heading;
            animation.To = to;

            EventHandler handler = null;
            handler = (o, args) =>
            {
                sb.Completed -= handler;

                IsViewChanging = false;
                Heading = 0;
                MsftMap.Heading = 0;
                RaiseHeadingChanged(0);
                NotifyMapControlPropertyChanged("Heading");
            };

            sb.Completed += handler;

            IsViewChanging = true;
            sb.Begin();
        }

        /// <summary>
        /// Also reached from the Maps control's ZoomLevelChanged event, and reports the zoom level
        /// at the time of the call.
        /// </summary>
        internal void FireZoomLevelChanged()
        {
            if (this.ZoomLevelChanged != null)
            {
                this.ZoomLevelChanged(this, new MapZoomLevelChangedEventArgs(this.ZoomLevel));
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Values from 2 to 20 are accepted. Anything else, for example 25 or 1, returns the given
        /// default, and so does a setting that does not parse.
        /// </summary>
        private static double ReadZoomFromAppSettings(String appResourceName, double defaultValue)
        {
            var zoom = ResourceHelper.ReadFromAppSettings<double>(appResourceName, defaultValue, Double.TryParse);

            const double minZoom = 2;
            if (zoom >= minZoom && zoom <= DefaultMaximumZoom)
            {
                return zoom;
            }

            return defaultValue;
        }

        /// <summary>
        /// Raised through the two-way binding whenever the Maps control's heading or the animated
        /// property changes.
        /// </summary>
        private static void OnMsftHeadingPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var map = sender as Map;
            if (null != map)
            {
                map.RaiseHeadingChanged(map.MsftMap.Heading);
                map.NotifyMapControlPropertyChanged("Heading");
            }
        }

        /// <summary>
        /// Markers, polylines, polygons and routes raise their own Tapped event and return its
        /// result. Null or any other object gives fresh arguments whose Handled flag is false.
        /// </summary>
        private static MapHandledEventArgs RaiseMapObjectTapped(IMapObject obj)
        {
            if (obj != null && obj is Marker)
            {
                return (obj as Marker).RaiseTapped();
            }
            if (obj != null && obj is Polyline)
            {
                return (obj as Polyline).RaiseTapped();
            }
            if (obj != null && obj is Polygon)
            {
                return (obj as Polygon).RaiseTapped();
            }
            if (obj != null && obj is Route)
            {
                return (obj as Route).RaiseTapped();
            }
            return new MapHandledEventArgs();
        }

        /// <summary>
        /// Depth-first search through the visual tree that returns the first descendant whose type
        /// is exactly targetType. Subclasses do not match.
        /// </summary>
        private static FrameworkElement FindFrameworkElement(DependencyObject parent, Type targetType)
        {
            if (parent == null)
            {
                return null;
            }

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < childrenCount; i++)
            {
                var child = (FrameworkElement)VisualTreeHelper.GetChild(parent, i);
                if (child.GetType() == targetType)
                {
                    return child;
                }

                var target = FindFrameworkElement(child, targetType);
                if (target != null)
                {
                    return target;
                }
            }

            return null;
        }

        private void OnPhoneApplicationServiceActivated()
        {
            this.UpdateNmaaOnlineMode();
        }

        private void OnPhoneApplicationServiceDectivated()
        {
            this.UpdateNmaaOnlineMode();
        }

        private void OnNetworkConectivityChanged()
        {
            this.UpdateNmaaOnlineMode();
        }

        /// <summary>
        /// Does nothing when the runtime or its connection is missing. Otherwise the connection is
        /// online only while the network service reports the Online mode.
        /// </summary>
        private void UpdateNmaaOnlineMode()
        {
            if (this.runtime == null || this.runtime.Connection == null)
            {
                return;
            }

            this.runtime.Connection.Online = NetworkConnectivityService.Current.CurrentNetworkMode == NetworkConnectivityService.NetworkMode.Online;
        }

        /// <summary>
        /// Any center change hides the long-press ellipse before CenterChanged is forwarded.
        /// </summary>
        private void OnCenterChanged(Object sender, Microsoft.Phone.Maps.Controls.MapCenterChangedEventArgs mapCenterChangedEventArgs)
        {
            this.StopLongPressAnimation();

            if (null != this.CenterChanged)
            {
                this.CenterChanged(this, new MapCenterChangedEventArgs(this.MsftMap.Center));
            }
        }

        private void RaiseHeadingChanged(double newValue)
        {
            if (this.HeadingChanged != null)
            {
                this.HeadingChanged(this, new MapHeadingChangedEventArgs(newValue));
            }
        }

        private void OnMapPitchChanged(object sender, Microsoft.Phone.Maps.Controls.MapPitchChangedEventArgs mapPitchChangedEventArgs)
        {
            if (this.PitchChanged != null)
            {
                this.PitchChanged(this, new MapPitchChangedEventArgs());
            }
        }

        /// <summary>
        /// DoubleTap is raised before anything else. A handled double tap only reapplies the
        /// current view without animation. An unhandled one zooms in by DoubleTapZoomLevelsFactor
        /// and centers on the tapped point, or keeps the current center while tracking, and it is
        /// ignored while a previous double-tap zoom is still running.
        /// </summary>
        private void OnMapDoubleTapTriggered(object sender, Nokia.CALTATO.MapDoubleTapEventArgs e)
        {
            Windows.Foundation.Point nmaaPosition = e.Position;

            Point position = new Point()
            {
                X = nmaaPosition.X,
                Y = e.Position.Y
            };

            MapGestureEventArgs ev = new MapGestureEventArgs(sender, e, position);

            if (this.DoubleTap != null)
            {
                this.DoubleTap(this, ev);
            }

            if (this.isDoubleTapActive)
            {
                return;
            }

            if (ev.Handled)
            {
                this.SetView(MapAnimationKind.None, this.Center, this.ZoomLevel, this.Heading);
            }
            else
            {
                this.isDoubleTapActive = true;

                // Make Copy of our parameters, because they can change at some point later in time
                Point copyPosition = position;
                // The tapped coordinate is computed before the view moves, because the same pixel
                // would point elsewhere once the animation starts.
                double copyZoomLevel = this.ZoomLevel;
                GeoCoordinate copyGeoPosition = this.IsTracking ? this.Center : this.ConvertViewportPointToGeoCoordinate(copyPosition);

                var mapZoomLevel = MapMathHelper.Cut<double>(copyZoomLevel + DoubleTapZoomLevelsFactor, Map.MinimumZoom, Map.MaximumZoom);

                // One-shot handler that clears isDoubleTapActive when the next view change ends.
                EventHandler<MapViewChangedEventArgs> handler = null;
                handler = (s, args) =>
                {
                    this.ViewChanged -= handler;
                    this.isDoubleTapActive = false;
                };

                this.ViewChanged += handler;
                this.SetView(MapAnimationKind.Linear, copyGeoPosition, mapZoomLevel);
            }
        }

        /// <summary>
        /// The long-press ellipse is hidden even when long press is disabled. When it is enabled,
        /// Hold is raised and then tracking and heads-up are switched off.
        /// </summary>
        private void OnMapTouchAndHoldTriggered(object sender, Nokia.CALTATO.MapTouchAndHoldEventArgs e)
        {
            this.StopLongPressAnimation();

            if (!this.IsLongPressEnabled)
            {
                return;
            }

            if (this.Hold != null)
            {
                this.Hold(this, new MapGestureEventArgs(sender, e, new Point() { X = e.Position.X, Y = e.Position.Y }));
            }

            this.IsTracking = false;
            this.IsHeadsUp = false;
        }

        private void OnFirstTouch()
        {
            // map some magic up to make sure maps doesnt take ownership of the touch point
            this.MsftMap.Center = this.MsftMap.Center;
        }

        /// <summary>
        /// A change that came from Settings, with another sender, is applied through Theme first.
        /// ThemeChanged is then raised and the stored transit line highlight is applied again,
        /// because the new scheme can change whether the transit layer is shown.
        /// </summary>
        private void OnMapThemeChanged(object sender, EventArgs e)
        {
            if (sender != this)
            {
                this.Theme = this.Settings.MapTheme;
            }

            if (this.ThemeChanged != null)
            {
                this.ThemeChanged(this, EventArgs.Empty);
            }
            
            this.SelectPtLines(this.selectedPtLines);

            this.NotifyMapControlPropertyChanged("Theme");
        }

        /// <summary>
        /// Clears the highlight, makes the transit layer visible for Transit themes and transit
        /// schemes, and stores the new lines. Null leaves nothing selected, and an empty list
        /// behaves the same way.
        /// </summary>
        private void SelectPtLines(IEnumerable<Nokia.CALTATO.ITransitLineInfo> ptLines = null)
        {
            this.MapExtension.ClearTransitSelection();
            bool hasTransit = this.Theme.HasFlag(ThemeType.Transit);
            this.MapExtension.TransitLayerVisible = hasTransit || this.MapExtension.ConfigurationScheme == Nokia.CALTATO.MapScheme.NormalNight || this.MapExtension.ConfigurationScheme == Nokia.CALTATO.MapScheme.SatelliteDayTransit;

            this.selectedPtLines = ptLines;

            if (ptLines == null)
            {
                return;
            }

            foreach (var line in this.selectedPtLines)
            {
                this.MapExtension.SelectTransitLine(line);
            }
        }

        /// <summary>
        /// Each call builds a new provider and source, with the cache time and zoom range taken
        /// from TrafficTileProvider, and registers it through AddRasterTileSource so that unloading
        /// and reloading detach and reattach it.
        /// </summary>
        private void ShowTrafficTiles()
        {
            this.trafficTileProvider = new TrafficTileProvider();
            this.trafficTileSource = new Nokia.CALTATO.RasterTileSource("TrafficTile", this.trafficTileProvider)
            {
                Type = Nokia.CALTATO.RasterTileType.Traffic,
                CacheTime = TrafficTileProvider.CacheTimeout,
                CoordinateShift = true
            };
            this.trafficTileSource.SetZoomLevelRange(TrafficTileProvider.TrafficMinZoomlevel, TrafficTileProvider.TrafficMaxZoomlevel);
            this.AddRasterTileSource(this.trafficTileSource);
        }

        private void HideTrafficTiles()
        {
            this.RemoveRasterTileSource(this.trafficTileSource);
            this.trafficTileSource = null;
        }

        /// <summary>
        /// Turning on cancels any earlier pending start by completing it with false, then starts
        /// heads-up mode. The method awaits only when the start was deferred because the view was
        /// moving. The flag, IsHeadsUpChanged and the notification are applied afterwards, once the
        /// start or stop has happened.
        /// </summary>
        private async void PrepareHeadsUp(bool isHUp)
        {
            if (isHUp)
            {
                // First we disable HUP to cover the situation if we are in rotating
                // HUP mode, therefore interrupting existing process
                if (this.asyncHeadsUpProcess != null)
                {
                    this.asyncHeadsUpProcess.SetResult(false);
                    this.asyncHeadsUpProcess = null;
                }

                this.asyncHeadsUpProcess = new TaskCompletionSource<Boolean>();

                this.StartHeadUpMode();
                if (this.asyncHeadsUpProcess != null)
                {
                    await this.asyncHeadsUpProcess.Task;
                }
            }
            else
            {
                this.StopHeadUpMode();
            }

            this.isHeadsUp = isHUp;

            if (this.IsHeadsUpChanged != null)
            {
                this.IsHeadsUpChanged(this, EventArgs.Empty);
            }

            NotifyMapControlPropertyChanged("IsHeadsUp");
        }
        /// <summary>
        /// While the view is changing, the start is retried from a one-shot ViewChanged handler.
        /// Otherwise the compass is started, the first reading is set up to animate, compass values
        /// are subscribed, the state listener is attached once by removing it before adding it, and
        /// the pending task is completed.
        /// </summary>
        private void StartHeadUpMode()
        {
            if (this.IsViewChanging)
            {
                EventHandler<MapViewChangedEventArgs> handler = null;
                handler = (sender, args) =>
                {
                    this.ViewChanged -= handler;
                    this.StartHeadUpMode();
                };
                this.ViewChanged -= handler;
                this.ViewChanged += handler;
                return;
            }

            this.compassToken = this.CompassService.Start();
            this.shouldRotateToHeading = true;

            this.SubscribeToCompassEvents();

            this.CompassService.StateChanged -= this.calibrationEventListener.OnEvent;
            this.CompassService.StateChanged += this.calibrationEventListener.OnEvent;

            if (this.asyncHeadsUpProcess != null)
            {
                this.asyncHeadsUpProcess.SetResult(true);
                this.asyncHeadsUpProcess = null;
            }
        }

        /// <summary>
        /// Switches to watching Unloaded, starts receiving touch frames and attaches every raster
        /// tile source marked false. The keys are copied to an array first, because
        /// AddRasterTileSource writes to the dictionary inside the loop.
        /// </summary>
        private void OnMsftMapLoaded(object sender, RoutedEventArgs e)
        {
            this.MsftMap.Loaded -= this.OnMsftMapLoaded;
            this.MsftMap.Unloaded += this.OnMsftMapUnloaded;

            this.mapExtension.TouchFrameOnMapReported += this.touchFrameWeakListener.OnEvent;
            this.loaded = true;

            var notAttachedRasterTiles = this.rasterTiles.Keys.ToArray();
            foreach (var rasterTile in notAttachedRasterTiles)
            {
                if (!this.rasterTiles[rasterTile])
                {
                    this.AddRasterTileSource(rasterTile);
                }
            }
        }

        /// <summary>
        /// The mirror image of OnMsftMapLoaded: it detaches every raster source and marks it false,
        /// so the next Loaded event attaches it again.
        /// </summary>
        private void OnMsftMapUnloaded(object sender, RoutedEventArgs e)
        {
            this.MsftMap.Unloaded -= this.OnMsftMapUnloaded;
            this.MsftMap.Loaded += this.OnMsftMapLoaded;

            this.mapExtension.TouchFrameOnMapReported -= this.touchFrameWeakListener.OnEvent;
            this.loaded = false;

            var RasterTilesArray = this.rasterTiles.Keys.ToArray();
            foreach (var rasterTile in RasterTilesArray)
            {
                this.mapExtension.RemoveRasterTileSource(rasterTile);
                this.rasterTiles[rasterTile] = false;
            }
        }

        /// <summary>
        /// The tap goes to the first of three handlers that accepts it: the open info bubble, then
        /// a tapped map object through FireObjectTapped, then the plain Tap event.
        /// </summary>
        private void OnMapTapTriggered(object sender, Nokia.CALTATO.MapTapEventArgs e)
        {
            Point nmaaPosition = new Point()
            {
                X = e.Position.X,
                Y = e.Position.Y
            };

            if (TryInfoBubbleTap(nmaaPosition))
            {
                return;
            }

            if (FireObjectTapped(GetTappedMapObject(nmaaPosition), CydeNo.OneWorld.Entities.MapObjectTapOrigin.Map, e, nmaaPosition))
            {
                return;
            }

            if (this.Tap != null)
            {
                this.Tap(this, new MapGestureEventArgs(this, e, nmaaPosition));
            }
        }

        /// <summary>
        /// Reports the end of a pan as ViewChanged, passing the IsViewChanging value from before it
        /// is cleared.
        /// </summary>
        private void OnMapPanTriggered(object sender, Nokia.CALTATO.MapPanEventArgs e)
        {
            if (this.ViewChanged != null)
            {
                var wasManual = this.IsViewChanging;
                this.IsViewChanging = false;
                this.ViewChanged(this, new MapViewChangedEventArgs(wasManual));
            }
        }

        /// <summary>
        /// Rebuilds the bubble's on-screen rectangle from its anchor position, anchor offset and
        /// render origin. For a bubble anchored at (100, 200) with offset (0, -10), origin (0.5, 1)
        /// and size 200 by 80, the rectangle starts at (0, 110). A secondary action control takes a
        /// strip of its own width at the right edge for left-to-right content, or at the left edge
        /// otherwise, and a hit there fires only that control.
        /// </summary>
        private bool TryInfoBubbleTap(Point pos)
        {
            var infoBubble = this.Layers.BubbleLayer == null || this.Layers.BubbleLayer.InfoBubble == null ? null : this.Layers.BubbleLayer.InfoBubble;

            if (infoBubble != null && infoBubble.Data != null)
            {
                Point infoBubblePosition = this.ConvertGeoCoordinateToViewportPoint(infoBubble.Location);
                Rect infoBubbleViewportRect = new Rect()
                {
                    X = infoBubblePosition.X + infoBubble.Data.AnchorOffset.X - infoBubble.RenderTransformOrigin.X * infoBubble.ActualWidth,
                    Y = infoBubblePosition.Y + infoBubble.Data.AnchorOffset.Y - infoBubble.RenderTransformOrigin.Y * infoBubble.ActualHeight,
                    Width = infoBubble.ActualWidth,
                    Height = infoBubble.ActualHeight
                };

                if (infoBubbleViewportRect.Contains(pos))
                {
                    var bubbleContent = infoBubble.BubbleContent == null ? null : infoBubble.BubbleContent.Content as InfoBubbleBase;
                    var actionControl = FindFrameworkElement(bubbleContent, typeof(SecondaryActionControl)) as SecondaryActionControl;

                    if (actionControl != null)
                    {
                        infoBubbleViewportRect.X += bubbleContent == null || bubbleContent.FlowDirection == FlowDirection.LeftToRight ? infoBubbleViewportRect.Width - actionControl.ActualWidth : 0;
                        infoBubbleViewportRect.Width = actionControl.ActualWidth;

                        if (infoBubbleViewportRect.Contains(pos))
                        {
                            actionControl.FireTapped();
                            return true;
                        }
                    }

                    infoBubble.FireTapped();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Single-finger frames handle the long press: Down starts the timer, Move cancels tracking
        /// and heads-up and either moves or cancels the long press, and Up clears the stored touch
        /// state. Two-finger frames cancel the long press and record the first widely spaced pair.
        /// Frames with any other count only raise TouchFrameEventReported.
        /// </summary>
        private void OnTouchFrameEventReported(object sender, Nokia.CALTATO.TouchFrameOnMapEventArgs e)
        {
            var touchPoints = e.TouchPoints;

            if (!this.HasVisualParent())
            {
                return;
            }

            System.Windows.Input.TouchPoint touchPoint;
            try
            {
                touchPoint = e.TouchPoints == null || e.TouchPoints.Count < 1 ? null : e.TouchPoints[0];
            }
            catch (ArgumentException)
            {
                // weird exception bug inside map, 
                // unexpected FORMAT error because of wrong ActiveTouches number
                return;
            }

            if (touchPoint == null)
            {
                return;
            }

            var newEventArg = new MapGestureEventArgs(sender, e, touchPoint.Position);

            if (this.TouchFrameEventReported != null)
            {
                this.TouchFrameEventReported(this, newEventArg);
            }

            if (touchPoints.Count == 1)
            {
                switch (touchPoints[0].Action)
                {
                    case TouchAction.Down:
                        this.touchDownPoint = touchPoints[0];
                        this.StartLongpressTouchTimer(touchPoints[0].Position);
                        this.OnFirstTouch();
                        break;
                    case TouchAction.Move:
                        this.DisableTrackingAndHeadsUp();

                        // Without a stored touch-down point, the default of 100 is above the
                        // threshold, so the move cancels the long press.
                        double diff = 100;

                        if (this.touchDownPoint != null)
                        {
                            diff = this.touchDownPoint.Position.Distance(touchPoints[0].Position);
                        }

                        if (diff < TwoFingerDistanceThresholdConst)
                        {
                            this.longPressPoint = touchPoints[0].Position;
                        }
                        else
                        {
                            this.ResetLongTouch();
                        }

                        break;
                    case TouchAction.Up:
                        // State machine
                        this.DropTouchArtifacts();
                        break;
                }

                return;
            }

            if (touchPoints.Count != 2)
            {
                return;
            }

            // Any two-finger frame cancels a pending long press, because it is not a hold gesture.
            this.ResetLongTouch();

            // We lost second touch point, drop everything
            if (touchPoints[1] == null)
            {
                this.DropTouchArtifacts();
                return;
            }

            if (touchPoints[0].Action == TouchAction.Move || touchPoints[1].Action == TouchAction.Move)
            {
                this.DisableTrackingAndHeadsUp();
            }

            var distance = touchPoints[0].Position.Distance(touchPoints[1].Position);

            // Only the first qualifying pair is kept. Later frames leave prevTouchPoints alone
            // until DropTouchArtifacts clears it.
            if (distance > Map.TwoFingerMinimumDistance)
            {
                if (this.prevTouchPoints == null && touchPoints[0].Action != TouchAction.Up && touchPoints[1].Action != TouchAction.Up)
                {
                    this.prevTouchPoints = touchPoints;
                }
            }

            // Lifting the first finger ends the two-finger gesture and clears the stored touch
            // state.
            if (touchPoints[0].Action == TouchAction.Up)
            {
                this.DropTouchArtifacts();
            }
        }

        private void OnMapZoomLevelChanged(object sender, Microsoft.Phone.Maps.Controls.MapZoomLevelChangedEventArgs e)
        {
            this.FireZoomLevelChanged();
        }

        /// <summary>
        /// The flag set here is read by StartHeadUpMode, OnMapResolveCompleted and
        /// OnMapPanTriggered.
        /// </summary>
        private void OnViewChanging(object sender, Microsoft.Phone.Maps.Controls.MapViewChangingEventArgs e)
        {
            this.IsViewChanging = true;

            if (this.ViewChanging != null)
            {
                this.ViewChanging(this, new MapViewChangingEventArgs());
            }
        }

        private void OnMapViewChanged(object sender, Microsoft.Phone.Maps.Controls.MapViewChangedEventArgs e)
        {
            this.IsViewChanging = false;

            if (this.ViewChanged != null)
            {
                // The sender passed on is the Maps control, and Canceled is forwarded as the
                // event's boolean argument.
                this.ViewChanged(sender, new MapViewChangedEventArgs(e.Canceled));
            }
        }

        /// <summary>
        /// Handles the <see cref="Microsoft.Phone.Maps.Controls.Map.ResolveCompleted"/> event
        /// of the <see cref="MsftMap"/> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Microsoft.Phone.Maps.Controls.MapResolveCompletedEventArgs"/> instance containing the event data.</param>
        private void OnMapResolveCompleted(object sender, Microsoft.Phone.Maps.Controls.MapResolveCompletedEventArgs e)
        {
            // While the view is moving, each resolve also reports the current heading and center,
            // so listeners can follow an animation before ViewChanged arrives.
            if (this.IsViewChanging)
            {
                this.Dispatcher.EnsureSync(() => this.RaiseHeadingChanged(this.MsftMap.Heading));
                if (this.CenterChanged != null)
                {
                    this.CenterChanged(this, new MapCenterChangedEventArgs(this.MsftMap.Center));
                }
            }

            if (this.ResolveCompleted != null && e != null)
            {
                this.ResolveCompleted(this, new MapResolveCompletedEventArgs());
            }
        }

        /// <summary>
        /// Both flags are cleared together and only when one of them is set. Clearing IsHeadsUp
        /// goes through PrepareHeadsUp and stops the compass.
        /// </summary>
        private void DisableTrackingAndHeadsUp()
        {
            if (this.IsTracking || this.IsHeadsUp)
            {
                this.IsTracking = false;
                this.IsHeadsUp = false;
            }
        }

        private double ValidateZoomLevel(double newZoomLevel)
        {
            return MapMathHelper.Cut<double>(newZoomLevel, Map.MinimumZoom, Map.MaximumZoom);
        }

        /// <summary>
        /// Unsubscribes from compass values and state, stops the compass with the stored token,
        /// resets the last heading and clears any rotation in progress.
        /// </summary>
        private void StopHeadUpMode()
        {
            this.UnsubscribeFromCompassEvents();
            this.CompassService.StateChanged -= this.calibrationEventListener.OnEvent;
            this.CompassService.Stop(this.compassToken);
            this.compassToken = null;
            this.CompassService.CurrentValueChanged -= this.compassWeakListener.OnEvent;
            this.lastHeading = 0;

            this.OnRotationToHeadingCompleted(this, null);
        }

        /// <summary>
        /// If the compass stops on its own, heads-up is turned off on the UI thread and the stop
        /// sequence runs.
        /// </summary>
        private void OnCompassStateChanged(CompassService.CompassState e)
        {
            if (e == CompassService.CompassState.Stopped)
            {
                this.Dispatcher.EnsureSync(() =>
                {
                    this.IsHeadsUp = false;
                    this.StopHeadUpMode();
                });
            }
        }

        /// <summary>
        /// Subtracts the screen rotation from the true heading: in LandscapeRight a reading of 100
        /// becomes 10, and in LandscapeLeft it becomes -170, which turns into 190. Readings that
        /// differ from the last accepted one by less than accuracy times 0.2 are dropped. The first
        /// accepted reading after start animates the view, and later readings set Heading directly
        /// on the UI thread.
        /// </summary>
        private void OnCompassValueChanged(ICompassReading args)
        {
            double currentHeading = args.TrueHeading;
            switch (this.Orientation)
            {
                case PageOrientation.LandscapeLeft:
                    currentHeading -= 270;
                    break;
                case PageOrientation.LandscapeRight:
                    currentHeading -= 90;
                    break;
                case PageOrientation.PortraitDown:
                    currentHeading -= 180;
                    break;
                default:
                    currentHeading = args.TrueHeading;
                    break;
            }

            if (Math.Abs(this.lastHeading - currentHeading) < args.HeadingAccuracy * HeadingAccuracyOffset)
            {
                return;
            }

            currentHeading = currentHeading < 0 ? 360 + currentHeading : currentHeading;
            this.lastHeading = currentHeading;

            if (this.shouldRotateToHeading)
            {
                this.shouldRotateToHeading = false;
                this.Dispatcher.EnsureSync(() =>
                {
                    // Heads-up may have been switched off before the dispatcher call runs, and
                    // then no rotation is started.
                    if (!this.IsHeadsUp)
                    {
                        return;
                    }

                    this.IsRotatingToHeading = true;
                    this.RotateToHeading(currentHeading);
                });
                return;
            }

            this.Dispatcher.EnsureSync(() =>
            {
                this.RaiseHeadingChanged(currentHeading);

                // native msft map heading
                this.Heading = currentHeading;
            });
        }

        private void OnIsPositioningEnabledChanged(object sender, EventArgs e)
        {
            if (this.Settings.IsPositioningEnabled)
            {
                this.locationProvider.Start();
            }
            else
            {
                this.locationProvider.Stop();
            }
        }

        /// <summary>
        /// Positioning is reported as off only for the Disabled status, and every other status
        /// reports it as on.
        /// </summary>
        private void OnLocationProviderStatusChanged(object sender, LocationStatus e)
        {
            this.Settings.SetIsPositioningEnabled(!(e == LocationStatus.Disabled), this);
        }

        /// <summary>
        /// The next HeadingChanged event, raised during the SetView animation, runs
        /// OnRotationToHeadingCompleted and unsubscribes it.
        /// </summary>
        private void RotateToHeading(double heading)
        {
            this.HeadingChanged += this.OnRotationToHeadingCompleted;
            this.SetView(MapAnimationKind.Linear, this.Center, this.ZoomLevel, heading);
        }

        private void OnRotationToHeadingCompleted(object sender, EventArgs args)
        {
            this.IsRotatingToHeading = false;
            this.HeadingChanged -= this.OnRotationToHeadingCompleted;
        }

        /// <summary>
        /// When nothing is found, the search probes 3 pixels to the left, above, to the right and
        /// below. A tap at (100, 100) tries (97, 100), (100, 97), (103, 100) and (100, 103), and
        /// then gives up. A probe that falls outside the control returns null at once.
        /// </summary>
        private IMapObject GetTappedMapObject(Point point, int iteration = 0)
        {
            if (!MapMathHelper.WithinBounds(this.GetViewPixelBounds(), point))
            {
                return null;
            }

            var resultMapObjects = this.MapExtension.SelectObjects(System.Convert.ToUInt32(point.X), System.Convert.ToUInt32(point.Y));

            if (resultMapObjects == null || resultMapObjects.Count == 0)
            {
                if (iteration > 3)
                {
                    return null;
                }

                // Probe left, above, right and below the tapped point
                switch (iteration)
                {
                    case 0:
                        point.X -= 3;
                        break;
                    case 1:
                        point.X += 3;
                        point.Y -= 3;
                        break;
                    case 2:
                        point.X += 3;
                        point.Y += 3;
                        break;
                    default:
                        point.X -= 3;
                        point.Y += 3;
                        break;
                }
                return GetTappedMapObject(point, iteration + 1);
            }

            // Only layers that are hit-test visible and visible are searched, highest ZIndex
            // first. The first layer that has a visible matching icon returns the data of its
            // highest-ZIndex icon.
            var myLayers = (from myLayer in Layers.AllLayers orderby myLayer.ZIndex descending where myLayer.IsHitTestVisible && myLayer.IsVisible select myLayer).ToList();

            // Get IMapObject from layer`s mapobjects
            var iconEqualityComparer = new IconEqualityComparer();

            foreach (var layer in myLayers)
            {
                var intersectedIcons = layer.MapObjects.MapIcons.Intersect<Nokia.CALTATO.IMapObject>(resultMapObjects, iconEqualityComparer).ToList();

                IMapObject dataObject = null;
                int iconsCount = intersectedIcons.Count();
                for (int i = iconsCount; i > 0; i--)
                {
                    var icon = intersectedIcons.ElementAt(i - 1);
                    var castedIcon = icon as Nokia.CALTATO.IMapUserObject;

                    if (castedIcon != null && castedIcon.Visible)
                    {
                        if (dataObject == null || dataObject.ZIndex < castedIcon.ZIndex)
                        {
                            // We just take the highest object available
                            dataObject = layer.MapObjects.GetMapObjectData(castedIcon);
                        }
                    }
                }
                if (dataObject != null)
                {
                    return dataObject;
                }
            }

            // If no layer object matched, the search continues in this order: transit stop,
            // transit access point, traffic event, route. The first hit that carries the needed
            // info is wrapped in bubble data or in a Route.
            var transitStop = resultMapObjects.OfType<Nokia.CALTATO.IMapTransitStop>().FirstOrDefault();

            if (transitStop != null && transitStop.TransitStopInfo != null)
            {
                return new PtInfoBubbleData(this.Settings)
                {
                    Location = transitStop.TransitStopInfo.Position.ToDeviceGeoCoordinate(),
                    Title = transitStop.TransitStopInfo.OfficialName,
                    StopInfo = transitStop.TransitStopInfo
                };
            }

            var transitAccess = resultMapObjects.OfType<Nokia.CALTATO.IMapTransitAccess>().FirstOrDefault();

            if (transitAccess != null && transitAccess.TransitAccessInfo != null && transitAccess.TransitAccessInfo.StopInfo != null)
            {
                return new PtInfoBubbleData(this.Settings)
                {
                    Location = transitAccess.Position.ToDeviceGeoCoordinate(),
                    Title = transitAccess.TransitAccessInfo.StopInfo.OfficialName,
                    StopInfo = transitAccess.TransitAccessInfo.StopInfo
                };
            }

            var trafficEvent = resultMapObjects.OfType<Nokia.CALTATO.IMapTrafficEvent>().FirstOrDefault();
            if (trafficEvent != null && trafficEvent.TrafficEvent != null)
            {
                // The traffic event's update time is a Unix timestamp. It is converted to local
                // time and formatted with the invariant culture.
                return new DescriptionInfoBubbleData
                {
                    Location = trafficEvent.Position.ToDeviceGeoCoordinate(),
                    Title = trafficEvent.TrafficEvent.EventText,
                    Description = GeneralHelper.TimeFromUnixTimestamp(trafficEvent.TrafficEvent.UpdateDate).ToLocalTime().ToString(CultureInfo.InvariantCulture)
                };
            }

            var route = resultMapObjects.OfType<Nokia.CALTATO.IMapRoute>().FirstOrDefault();
            if (route == null)
            {
                return null;
            }

            return new Route
            {
                MapRoute = route
            };
        }

        /// <summary>
        /// Walks up the visual parents looking for an exact type match. It returns false at the top
        /// of the tree, or at a FrameworkElement whose UseOptimizedManipulationRouting is false.
        /// </summary>
        private bool TypeInParentTree(DependencyObject root, Type targetType)
        {
            if (root == null)
            {
                return false;
            }

            if (root.GetType() == targetType)
            {
                return true;
            }

            if (root is FrameworkElement && !((FrameworkElement)root).UseOptimizedManipulationRouting)
            {
                return false;
            }

            return this.TypeInParentTree(VisualTreeHelper.GetParent(root), targetType);
        }

        /// <summary>
        /// Resets any earlier long press and stores the new point. No timer is started when the
        /// point does not map to a coordinate or long press is disabled. The Tick handler is
        /// removed before it is added, so it is never subscribed twice.
        /// </summary>
        private void StartLongpressTouchTimer(Point longPp)
        {
            this.ResetLongTouch();
            this.longPressPoint = longPp;
            var geo = this.ConvertViewportPointToGeoCoordinate(this.longPressPoint);
            if (geo.IsUnknown)
            {
                return;
            }

            this.touchTimer.Tick -= this.OnTouchTimerTicked;
            if (!this.IsLongPressEnabled)
            {
                return;
            }

            this.touchTimer.Tick += this.OnTouchTimerTicked;
            this.touchTimer.Start();
        }

        /// <summary>
        /// The timer is stopped first, so the animation runs only once per touch-down.
        /// </summary>
        private void OnTouchTimerTicked(object sender, EventArgs e)
        {
            this.touchTimer.Stop();
            this.AnimateLongPress();
        }

        /// <summary>
        /// Ends a touch sequence by cancelling the long press and forgetting both the two-finger
        /// pair and the touch-down point.
        /// </summary>
        private void DropTouchArtifacts()
        {
            this.ResetLongTouch();
            this.prevTouchPoints = null;
            this.touchDownPoint = null;
        }

        private void ResetLongTouch()
        {
            this.touchTimer.Stop();
            this.StopLongPressAnimation();
        }

        /// <summary>
        /// The offset of 30 is half the ellipse's 60 pixel size, which centers the circle on
        /// longPressPoint before the storyboard restarts.
        /// </summary>
        private void AnimateLongPress()
        {
            this.longPressAnimation.Stop();
            this.ellipse.Margin = new Thickness() { Left = this.longPressPoint.X - 30, Top = this.longPressPoint.Y - 30 };
            this.ellipse.Visibility = Visibility.Visible;
            this.longPressAnimation.Begin();
        }

        private void StopLongPressAnimation()
        {
            this.ellipse.Visibility = Visibility.Collapsed;
            this.longPressAnimation.Stop();
        }

        /// <summary>
        /// All three animations share the storyboard's 800 ms duration and an ease-out curve. The
        /// scale animations target a new ScaleTransform that becomes the ellipse's RenderTransform,
        /// and opacity targets the ellipse itself.
        /// </summary>
        private void SetupLongPressAnimation()
        {
            var easing = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            var duration = this.longPressAnimation.Duration;

            // http://stackoverflow.com/questions/6823105/animating-accent-color-in-silverlight-wp7
            var scaleXAnimation = new DoubleAnimation { From = 1, To = 3, EasingFunction = easing, Duration = duration };
            var scaleYAnimation = new DoubleAnimation { From = 1, To = 3, EasingFunction = easing, Duration = duration };
            var opacityAnimation = new DoubleAnimation { From = 0, To = 0.5, EasingFunction = easing, Duration = duration };

            this.longPressAnimation.Children.Add(scaleXAnimation);
            this.longPressAnimation.Children.Add(scaleYAnimation);
            this.longPressAnimation.Children.Add(opacityAnimation);

            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath(ScaleTransform.ScaleXProperty));
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath(ScaleTransform.ScaleYProperty));
            var scaleTransform = new ScaleTransform();
            Storyboard.SetTarget(scaleXAnimation, scaleTransform);
            Storyboard.SetTarget(scaleYAnimation, scaleTransform);
            this.ellipse.RenderTransform = scaleTransform;
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("Opacity"));
            Storyboard.SetTarget(opacityAnimation, this.ellipse);

            // The ellipse is hidden again when the animation finishes without interruption.
            this.longPressAnimation.Completed += (sender, args) => this.ellipse.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Picks a more specific event from the bubble data type, falling back to InfoBubbleTap.
        /// Facility bubbles get no event. If the chosen event has no subscribers, a places URI is
        /// built from the data: coordinates for reverse-geocode and transit bubbles, and ids for
        /// space and building bubbles. The URI is launched only when one could be built.
        /// </summary>
        private async void OnForwardInfoBubbleTapped(InfoBubbleTapEventArgs args)
        {
            InfoBubbleTapEventHandler eventHandler = this.InfoBubbleTap;
            if (args.InfoBubbleData is MyPositionInfoBubbleData)
            {
                eventHandler = this.MyPositionInfoBubbleTap;
            }
            else if ((args.InfoBubbleData as RevGeoInfoBubbleData) != null && (args.InfoBubbleData as RevGeoInfoBubbleData).UseMapCenter)
            {
                eventHandler = this.PanAndScanInfoBubbleTap;
            }
            else if (args.InfoBubbleData.GetType() == typeof(PtInfoBubbleData))
            {
                eventHandler = this.PublicTransitInfoBubbleTap;
            }
            else if (args.InfoBubbleData is BuildingInfoBubbleData || args.InfoBubbleData is SpaceInfoBubbleData)
            {
                eventHandler = this.VenueInfoBubbleTap;
            }
            else if (args.InfoBubbleData is FacilityInfoBubbleData)
            {
                // Since InfoBubbles are managed by inidividual map objects now, we just don't forward events anymore
                // otherwise we'd get two events in Map and the MapObject instance handling the events
                eventHandler = null;
            }

            if (eventHandler != null)
            {
                eventHandler(this, args);

                return;
            }

            var url = string.Empty;
            // The first placeholder takes the building id, and the space format adds a second
            // placeholder for the space id.
            const string indoorLookup = "places://v2.1/show/details/?buildingId={0}";
            const string indoorLookupSpace = indoorLookup + "&spaceId={1}";

            if ((args.InfoBubbleData is RevGeoInfoBubbleData && (args.InfoBubbleData as RevGeoInfoBubbleData).ContainsValidData) || args.InfoBubbleData is PtInfoBubbleData)
            {
                // For RevGeo based InfoBubbleData we just use the coords
                url = string.Format(CultureInfo.InvariantCulture, "places://v2.0/show/details/?latlon={0},{1}", args.InfoBubbleData.Location.Latitude, args.InfoBubbleData.Location.Longitude);
            }
            else if (args.InfoBubbleData is SpaceInfoBubbleData)
            {
                var spaceData = args.InfoBubbleData as SpaceInfoBubbleData;
                // Space and building lookups need non-empty ids. Otherwise the URI stays empty and
                // nothing is launched.
                url = spaceData.Space != null && !string.IsNullOrEmpty(spaceData.Space.Id) && !string.IsNullOrEmpty(spaceData.BuildingId) ?
                    string.Format(CultureInfo.InvariantCulture, indoorLookupSpace, spaceData.BuildingId, spaceData.Space.Id) : string.Empty;
            }
            else if (args.InfoBubbleData is BuildingInfoBubbleData)
            {
                var buildingData = args.InfoBubbleData as BuildingInfoBubbleData;
                url = buildingData.Building != null && !string.IsNullOrEmpty(buildingData.Building.Id) ?
                    string.Format(CultureInfo.InvariantCulture, indoorLookup, buildingData.Building.Id) : string.Empty;
            }

            // We only try to launch when we have an url
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            await Windows.System.Launcher.LaunchUriAsync(new Uri(url));
        }
        #endregion
    }
}
