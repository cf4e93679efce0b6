/*
 * Bridges a map control and an augmented-reality camera view. Dependency properties on LiveSight
 * are forwarded to a MapsArControl and its ArContext, and setting IsVisible runs a start or stop
 * flow. Starting snapshots the map state, subscribes to app lifecycle, map size, orientation and
 * layer events, initializes the AR control and starts an ArConditionMonitor whose progress updates
 * the sensor table; once every monitored component is ready the control enters AR. State changes
 * reported by the AR control hide the map controls, lock page orientation during playback, update
 * View and raise visibility events, and stopping undoes the subscriptions and reapplies the
 * snapshot. Markers from visible, LiveSight-enabled layers pass through Filter into the AR
 * context, capped at Maximum entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CydeNo.OneWorld.AugmentedReality.Controls;
using CydeNo.OneWorld.AugmentedReality.Entities;
using CydeNo.OneWorld.AugmentedReality.Events;
using CydeNo.OneWorld.Entities;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Allows users to interact with map data in new and innovative ways using the camera and sensors on their devices. 
    /// LiveSight uses the positioning sensors on a device to help users discover what's around them 
    /// as well as get details of specific items.
    /// </summary>
    public sealed class LiveSight : DependencyObject
    {
        /// <summary>
        /// Identifies the <see cref="LiveSight.IsVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(LiveSight), new PropertyMetadata(false, OnIsVisibleChanged));

        /// <summary>
        /// Identifies the <see cref="LiveSight.ArrowIndicatorBckColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ArrowIndicatorBckColorProperty = DependencyProperty.Register("ArrowIndicatorBckColor", typeof(Brush), typeof(LiveSight), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xCC, 0, 0, 0))));

        /// <summary>
        /// Identifies the <see cref="LiveSight.IsContentVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsContentVisibleProperty = DependencyProperty.Register("IsContentVisible", typeof(bool), typeof(LiveSight), new PropertyMetadata(true, OnIsContentVisibleChanged));

        /// <summary>
        /// Identifies the <see cref="LiveSight.IsSuspended"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSuspendedProperty = DependencyProperty.Register("IsSuspended", typeof(bool), typeof(LiveSight), new PropertyMetadata(true, OnIsSuspendedChanged));

        /// <summary>
        /// Identifies the <see cref="LiveSight.Filter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(Func<IEnumerable<IMarker>, IEnumerable<IMarker>>), typeof(LiveSight), new PropertyMetadata(OnFilterChanged));

        /// <summary>
        /// Identifies the <see cref="LiveSight.TextureProvider"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextureProviderProperty = DependencyProperty.Register("TextureProvider", typeof(ILiveSightTextureProvider), typeof(LiveSight), new PropertyMetadata(OnTextureProviderChanged));

        /// <summary>
        /// Identifies the <see cref="LiveSight.ActivationAnimation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActivationAnimationProperty = DependencyProperty.Register("ActivationAnimation", typeof(ActivationAnimation), typeof(LiveSight), new PropertyMetadata(OnActivationAnimationChanged));

        /// <summary>
        /// Identifies the <see cref="LiveSight.IsPauseSceneEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPauseSceneEnabledProperty = DependencyProperty.Register("IsPauseSceneEnabled", typeof(bool), typeof(LiveSight), new PropertyMetadata(true, OnIsPauseSceneEnabledChanged));

        /// <summary>
        /// Identifies the <see cref="LiveSight.PauseSceneFramesCount"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PauseSceneFramesCountProperty = DependencyProperty.Register("PauseSceneFramesCount", typeof(int), typeof(LiveSight), new PropertyMetadata(OnPauseSceneFramesCountChanged));

        /// <summary>
        /// Contains the maximum number of markers which are visualized at the same time.
        /// </summary>
        private const int Maximum = 100;

        /// <summary>
        /// AR control instance.
        /// </summary>
        private readonly MapsArControl arControl;

        /// <summary>
        /// Last known status of each LiveSightSensors value; ResetSensorsStatus refills it with
        /// Waiting for every enum member, and OnArConditionMonitorProgress overwrites single
        /// entries as the monitor reports.
        /// </summary>
        private readonly Dictionary<LiveSightSensors, SensorStatus> sensors;
        /// <summary>
        /// Filter used when Filter is set to null; keeps only markers whose IsVisible is true.
        /// OnFilterChanged puts it back whenever a null filter is assigned.
        /// </summary>
        private readonly Func<IEnumerable<IMarker>, IEnumerable<IMarker>> defaultFilter;
        /// <summary>
        /// One-element buffer reused by OnMarkerIsVisibleChanged so a single marker can be run
        /// through Filter, which takes a sequence; it is cleared after each use.
        /// </summary>
        private readonly List<IMarker> markersToBeFiltered = new List<IMarker>();
        /// <summary>
        /// Reason attached to the next IsVisible change; InternalSetIsLiveSightIsVisible sets it
        /// before assigning IsVisible, it is passed to IsVisibleChanging and IsVisibleChanged, and
        /// it is set back to null once the visibility event has been raised.
        /// </summary>
        private LiveSightChangeReason? source;
        /// <summary>
        /// Created on first use by SetConditionMonitor and kept for the lifetime of this instance;
        /// started and stopped rather than recreated.
        /// </summary>
        private ArConditionMonitor conditionMonitor;
        /// <summary>
        /// Callback run at the end of every AR state change to show first-use tips; null when both
        /// drag and pause-scene messages are disabled, see UpdateFtuActions.
        /// </summary>
        private Action<LiveSightStatusEventArgs> ftuLiveSightAction;
        /// <summary>
        /// Five-second timer that delays the drag tip; created only on the first activation, so it
        /// stays null until IsVisible has been set to true once.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dragTimer;
        /// <summary>
        /// Map state captured by PrepareArMap before AR starts and reapplied by MapToNormal, which
        /// also clears it.
        /// </summary>
        private Dictionary<string, object> preArMapSnapshot;

        /// <summary>
        /// Tracks whether StartArFlow has completed, independent of the AR control's own state;
        /// StartArFlow and StopArFlow use it to skip repeated calls.
        /// </summary>
        private InternalLiveSightFlowStatus liveSightFlowStatus;

        /// <summary>
        /// Page orientations saved by FreezeCurrentPageOrientation so
        /// UnfreezeCurrentPageOrientation can restore them after playback.
        /// </summary>
        private SupportedPageOrientation currentLiveSightPageSupportedOrientation;
        /// <summary>
        /// Weak reference so the page locked during playback is not kept alive by this object;
        /// cleared when the orientation is restored.
        /// </summary>
        private WeakReference<PhoneApplicationPage> currentLiveSightPage;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveSight"/> class.
        /// </summary>
        internal LiveSight(MapControl map)
        {
            // The AR context, the default texture provider and the container all come from the
            // map, so a null map is rejected before anything is built.
            if (map == null)
            {
                throw new ArgumentNullException("map", "Map cannot be null");
            }

            this.Map = map;

            // The AR control starts collapsed; it is added to the map's LiveSight container below
            // and only shown by its own enter sequence.
            arControl = new MapsArControl
            {
                Visibility = Visibility.Collapsed,
                ArContext = new ArContext(Map)
            };

            // Setting the property runs OnActivationAnimationChanged, which pushes Cropping into
            // the AR context created just above.
            ActivationAnimation = CydeNo.OneWorld.ActivationAnimation.Cropping;

            // These handlers connect the AR control back to this class: state changes drive the
            // whole visibility flow, map taps hide LiveSight, item taps are forwarded to the map
            // and radar taps may start compass calibration.
            arControl.StateChanged += OnArControlStateChanged;
            arControl.MapTapped += OnArControlMapTapped;
            arControl.ItemTapped += OnArControlItemTapped;
            arControl.RadarTapped += OnArControlRadarTapped;

            // Copying the context's own values into the dependency properties makes the getters
            // report what the AR context uses; the change callbacks write the same values back.
            TextureProvider = arControl.ArContext.TextureProvider;
            ActivationAnimation = arControl.ArContext.ActivationAnimation;
            // Assigning Filter and remembering the same delegate as defaultFilter lets
            // OnFilterChanged restore it when a caller sets null.
            Filter = defaultFilter = markers => markers.Where(marker => marker.IsVisible);

            // The AR control lives inside the map's visual tree for the whole lifetime of this
            // instance; visibility, not adding and removing, switches it on and off.
            Map.LiveSightContainer.Children.Add(arControl);
            // Created before ResetSensorsStatus, which fills it; the Sensors getter and the
            // monitor handlers depend on it holding one entry per sensor.
            sensors = new Dictionary<LiveSightSensors, SensorStatus>();
            ResetSensorsStatus();
        }

        /// <summary>
        /// This event is triggered when the LiveSight visibility is changed.
        /// </summary>
        public event EventHandler<LiveSightIsVisibleEventArgs> IsVisibleChanged = (sender, e) =>
        {
        };

        /// <summary>
        /// This event is triggered when the LiveSight visibility is going to be changed.
        /// </summary>
        public event EventHandler<LiveSightIsVisibleEventArgs> IsVisibleChanging = (sender, e) =>
        {
        };

        /// <summary>
        /// This event is triggered when the LiveSight view is changed.
        /// </summary>
        public event EventHandler<LiveSightViewChangedEventArgs> ViewChanged = (sender, e) =>
        {
        };

        /// <summary>
        /// This event is triggered when the status of a sensor is changed.
        /// </summary>
        public event EventHandler<SensorStatusEventArgs> SensorStatusChanged = (sender, e) =>
        {
        };

        /// <summary>
        /// Gets or sets the LiveSight visibility.
        /// </summary>
        public bool IsVisible
        {
            // Defaults to false; changing it runs OnIsVisibleChanged, which may refuse the change
            // and set the old value back.
            get { return (bool)GetValue(IsVisibleProperty); }
            // Assigning directly leaves the reason null unless InternalSetIsLiveSightIsVisible set
            // it first.
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background colour on the radar indicator.
        /// </summary>
        public Brush ArrowIndicatorBckColor
        {
            // Registered with a default brush of black at alpha 0xCC; no change callback is
            // attached, so readers of the property pick up new values themselves.
            get { return (Brush)GetValue(LiveSight.ArrowIndicatorBckColorProperty); }
            set { SetValue(LiveSight.ArrowIndicatorBckColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content visibility.
        /// </summary>
        public bool IsContentVisible
        {
            // Defaults to true; OnIsContentVisibleChanged maps true to Visible and false to
            // Collapsed on the AR control's content.
            get { return (bool)GetValue(LiveSight.IsContentVisibleProperty); }
            set { SetValue(LiveSight.IsContentVisibleProperty, value); }
        }

        /// <summary>
        /// Gets the LiveSight current view mode.
        /// Current possible view modes are:
        /// <see cref="LiveSightView.TiltedDown" />, <see cref="LiveSightView.TiltedUp" />, <see cref="LiveSightView.Playback" />
        /// </summary>
        public LiveSightView View { get; private set; }

        /// <summary>
        /// Gets or sets the activation animation.
        /// Current animation options:
        /// <see cref="CydeNo.OneWorld.ActivationAnimation.None"/>, <see cref="CydeNo.OneWorld.ActivationAnimation.Slicing"/>, and <see cref="CydeNo.OneWorld.ActivationAnimation.Cropping"/>.
        /// </summary>
        public ActivationAnimation ActivationAnimation
        {
            // OnActivationAnimationChanged copies each new value into the AR context, which is
            // where StopArFlow reads and temporarily overrides it.
            get { return (ActivationAnimation)GetValue(LiveSight.ActivationAnimationProperty); }
            set { SetValue(LiveSight.ActivationAnimationProperty, value); }
        }

        /// <summary>
        /// Gets the playback location.
        /// </summary>
        public GeoCoordinate PlaybackLocation { get { return arControl.PlaybackLocation; } }

        /// <summary>
        /// Gets the playback measure (distance between something and the the playback location).
        /// </summary>
        public double PlaybackMeasure { get { return arControl.PlaybackMeasure; } }

        /// <summary>
        /// Gets or sets the suspension state.
        /// </summary>
        public bool IsSuspended
        {
            // Defaults to true, so StartArFlow does nothing until the host sets this to false;
            // changes only act while IsVisible is true.
            get { return (bool)GetValue(LiveSight.IsSuspendedProperty); }
            set { SetValue(LiveSight.IsSuspendedProperty, value); }
        }

        /// <summary>
        /// Gets the sensors statuses.
        /// </summary>
        public ReadOnlyDictionary<LiveSightSensors, SensorStatus> Sensors
        {
            // ReadOnlyDictionary wraps the live dictionary rather than copying it, so a returned
            // instance reflects later sensor updates.
            get { return new ReadOnlyDictionary<LiveSightSensors, SensorStatus>(sensors); }
        }

        /// <summary>
        /// Gets or sets a custom texture provider, except you want to implement a fully offline LiveSight experience.
        /// </summary>
        public ILiveSightTextureProvider TextureProvider
        {
            // Setting null makes OnTextureProviderChanged build a default LiveSightTextureProvider
            // for the AR context, while this property itself keeps the null.
            get { return (ILiveSightTextureProvider)GetValue(TextureProviderProperty); }
            set { SetValue(TextureProviderProperty, value); }
        }

        /// <summary>
        /// Gets or sets a custom markers filter. 
        /// If filter is null then the visualization markers in AR scene is automatically switched back to the default filter. 
        /// </summary>
        public Func<IEnumerable<IMarker>, IEnumerable<IMarker>> Filter
        {
            // Read each time markers are added to the AR context; changing it does not re-filter
            // markers already shown.
            get { return (Func<IEnumerable<IMarker>, IEnumerable<IMarker>>)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        /// <summary>
        /// Gets or sets if pause scene should be enabled.
        /// </summary>
        public bool IsPauseSceneEnabled
        {
            // Defaults to true; the callback forwards changes to the AR settings, and StartArFlow
            // copies the current value again before initializing.
            get { return (bool)GetValue(LiveSight.IsPauseSceneEnabledProperty); }
            set { SetValue(LiveSight.IsPauseSceneEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets if the maximum number of frames used in pause scene.
        /// </summary>
        public int PauseSceneFramesCount
        {
            // Registered without a default value, so it reads as zero until set; each change is
            // written to the AR settings.
            get { return (int)GetValue(LiveSight.PauseSceneFramesCountProperty); }
            set { SetValue(LiveSight.PauseSceneFramesCountProperty, value); }
        }

        /// <summary>
        /// Gets the list of visible markers.
        /// </summary>
        public IReadOnlyCollection<IMarker> Markers
        {
            // Builds a new list from the AR context's item keys on every call, so the result does
            // not track later additions or removals.
            get { return arControl.ArContext.Items.Keys.ToList(); }
        }

        /// <summary>
        /// When true, OnArConditionMonitorReadyComponentsChanged enters AR as soon as camera and
        /// positioning are ready, without waiting for the compass.
        /// </summary>
        internal bool PostponeCompassCalibration { get; set; }

        internal MapControl Map { get; private set; }

        /// <summary>
        /// Shared with the AR control; the tip flags read and written in ShowLiveSightNotification
        /// live here.
        /// </summary>
        internal LiveSightSettings Settings { get { return arControl.ArContext.Settings; } }

        /// <summary>
        /// Get the Markers at the tapped location point.
        /// </summary>
        /// <param name="point">The position on the map.</param>
        /// <returns>An IList containing AR markers.</returns>
        public IList<IMarker> GetObjects(Point point)
        {
            // Hit testing is done by the AR control against its own scene, not against the flat
            // map.
            return arControl.GetObjectsAt(point);
        }

        /// <summary>
        /// Area left for the AR scene after the map's control margins; for a 480x800 map with
        /// margins left 10, right 10, top 50, bottom 0 the result is 460x750, and margins larger
        /// than the map clamp a side to 0 instead of going negative.
        /// </summary>
        internal static Size GetVisibleSize(Size mapSize, Thickness margins)
        {
            return new Size
            {
                Width = Math.Max(0, mapSize.Width - (margins.Left + margins.Right)),
                Height = Math.Max(0, mapSize.Height - (margins.Top + margins.Bottom))
            };
        }

        /// <summary>
        /// Back navigation handling: Stopped or Stopping let the page go back; Playback leaves
        /// playback and consumes the press; every other state hides LiveSight with reason Back and
        /// consumes the press.
        /// </summary>
        internal void HandleBackKeyPressed(CancelEventArgs args)
        {
            // A press already cancelled by another handler is left alone so the same press is not
            // handled twice.
            if (args.Cancel || arControl == null)
            {
                return;
            }

            switch (arControl.CurrentState)
            {
                case LiveSightStatus.Stopped:
                case LiveSightStatus.Stopping:
                    break;

                case LiveSightStatus.Playback:
                    arControl.ExitPlaybackMode();
                    args.Cancel = true;
                    break;

                default:
                    InternalSetIsLiveSightIsVisible(false, LiveSightChangeReason.Back);
                    args.Cancel = true;
                    break;
            }
        }

        /// <summary>
        /// The only path that tags a visibility change with a reason; source must be set before
        /// IsVisible because the property callback reads it synchronously.
        /// </summary>
        internal void InternalSetIsLiveSightIsVisible(bool activated, LiveSightChangeReason sourceTrigger)
        {
            this.source = sourceTrigger;
            this.IsVisible = activated;
        }

        /// <summary>
        /// The mask radius depends on the current screen orientation, so the same map size can give
        /// different radii in portrait and landscape.
        /// </summary>
        internal double FlatMapMaskXRadius(double width, double height)
        {
            return arControl.ArMapMaskXRadius(width, height, ScreenHelper.ScreenOrientation);
        }

        internal double FlatMapMaskYRadius(double width, double height)
        {
            return arControl.ArMapMaskYRadius(width, height, ScreenHelper.ScreenOrientation);
        }

        /// <summary>
        /// Grows the map by negative margins so the flat-map mask around transformCenter never runs
        /// off the map edge, and shifts transformCenter so it marks the same map point inside the
        /// enlarged container.
        /// </summary>
        internal void AdjustMapForLiveSightAnimations(Size mapSize, Point transformCenter)
        {
            //
            // mask radius depends on orientation:
            // flatMaskXRadius is used to validate horizontal center translation to prevent showing map content (4 not fit in a portrait map)
            // flatMaskYRadius is used to ensure the map is filling the device screen even if (in landscape) flatMask is 4 not fitting the map height
            //
            Thickness mapMargin = new Thickness(0);
            // Distance from transformCenter to the nearer vertical edge: for a 480 wide map and X
            // 0.25 this is 120, and for X 0.75 it is also 120.
            double leftPartOfMap = mapSize.Width * (transformCenter.X > 0.5 ? 1 - transformCenter.X : transformCenter.X);
            double topPartOfMap = mapSize.Height * (transformCenter.Y > 0.5 ? 1 - transformCenter.Y : transformCenter.Y);

            double flatMaskXRadius = FlatMapMaskXRadius(mapSize.Width, mapSize.Height);
            double flatMaskYRadius = FlatMapMaskYRadius(mapSize.Width, mapSize.Height);

            // Example: height 800, Y 0.25 gives topPartOfMap 200; with a Y radius of 300 the map
            // grows by 100 at top and bottom to 1000, and the center becomes (200 + 100) / 1000 =
            // 0.3, so it stays 300 from the top.
            if (topPartOfMap < flatMaskYRadius)
            {
                // stretching the map's height we add the missing part in the top and the bottom
                double deltaY = Math.Abs(topPartOfMap - flatMaskYRadius);

                // Equal growth on both sides keeps the map centered; the multiply and divide by
                // 100 in the next formula cancel out.
                mapMargin.Top = -deltaY;
                mapMargin.Bottom = -deltaY;

                // we translate down the center point to match the new center point in the resized map
                transformCenter.Y = (mapSize.Height * transformCenter.Y + deltaY) * 100 / (mapSize.Height + 2 * deltaY) / 100;
            }

            // Same correction horizontally: width 480, X 0.5 gives 240; with an X radius of 300
            // the width grows by 60 per side to 600 and the center stays (240 + 60) / 600 = 0.5.
            if (leftPartOfMap < flatMaskXRadius)
            {
                // stretching the map's width we add the missing part in the left and the right
                double deltaX = Math.Abs(leftPartOfMap - flatMaskXRadius);

                mapMargin.Left = -deltaX;
                mapMargin.Right = -deltaX;

                // we translate right the center point to match the new center point in the resized map
                transformCenter.X = (mapSize.Width * transformCenter.X + deltaX) * 100 / (mapSize.Width + 2 * deltaX) / 100;
            }

            //// NOTE: the map transform center depends directly from LiveSight animations which adds margin to the map which needs to be updated 
            this.Map.InternalMapTransformCenter = transformCenter;
            // Both values are written together because the transform center was computed for the
            // map size these margins produce.
            this.Map.MapContainer.Margin = mapMargin;
        }

        /// <summary>
        /// Suspension only matters while LiveSight is visible; while hidden the new value is just
        /// stored and StartArFlow checks it later.
        /// </summary>
        private static void OnIsSuspendedChanged(Object sender, DependencyPropertyChangedEventArgs args)
        {
            var liveSight = sender as LiveSight;
            if (liveSight == null || !liveSight.IsVisible)
            {
                return;
            }

            if ((bool)args.NewValue)
            {
                liveSight.InternalSuspendAr();
            }
            else
            {
                liveSight.InternalResumeAr();
            }
        }

        /// <summary>
        /// Forwarded straight to the AR settings, regardless of visibility.
        /// </summary>
        private static void OnIsPauseSceneEnabledChanged(Object sender, DependencyPropertyChangedEventArgs args)
        {
            var liveSight = sender as LiveSight;
            if (liveSight == null)
            {
                return;
            }

            liveSight.InternalEnablePauseScene((bool)args.NewValue);
        }

        private static void OnPauseSceneFramesCountChanged(Object sender, DependencyPropertyChangedEventArgs args)
        {
            var liveSight = sender as LiveSight;
            if (liveSight == null)
            {
                return;
            }

            liveSight.InternalUpdatePauseSceneFramesCount((int)args.NewValue);
        }

        /// <summary>
        /// Only the AR control's content is toggled; the control itself and its AR session are
        /// untouched.
        /// </summary>
        private static void OnIsContentVisibleChanged(Object sender, DependencyPropertyChangedEventArgs args)
        {
            var liveSight = sender as LiveSight;
            if (liveSight == null)
            {
                return;
            }

            liveSight.arControl.ContentVisibility = (bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Entry point of the start and stop flow for every IsVisible assignment, including the
        /// reverting ones made from inside this callback.
        /// </summary>
        private static void OnIsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs args)
        {
            var liveSight = sender as LiveSight;
            if (liveSight == null)
            {
                return;
            }

            var activated = (bool)args.NewValue;
            // CanChangeLiveSightIsVisibleStatus may raise IsVisibleChanging, so subscribers can
            // veto the change before anything starts or stops.
            if (liveSight.CanChangeLiveSightIsVisibleStatus(activated))
            {
                // An unchanged value still proceeds when IsRestoreNeeded finds the AR control's
                // started state out of line with the requested one.
                var hasChanged = (bool)args.OldValue != activated;
                if (hasChanged || liveSight.IsRestoreNeeded(activated))
                {
                    // The drag timer is created only once, on the first activation, and the tip
                    // callback is chosen at that moment.
                    if (liveSight.dragTimer == null)
                    {
                        if (activated)
                        {
                            liveSight.dragTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
                            liveSight.UpdateFtuActions();
                        }
                    }

                    if (activated)
                    {
                        liveSight.StartArFlow();
                    }
                    else
                    {
                        liveSight.StopArFlow();
                    }
                }
            }
            else
            {
                // A refused change is undone by setting the old value back with reason Cancel;
                // that re-enters this callback, and source is cleared once it returns.
                liveSight.InternalSetIsLiveSightIsVisible((bool)args.OldValue, LiveSightChangeReason.Cancel);
                liveSight.source = null;
            }
        }

        /// <summary>
        /// Only null is handled here: it is replaced by the default filter, which re-enters this
        /// callback with a non-null value and stops there.
        /// </summary>
        private static void OnFilterChanged(Object sender, DependencyPropertyChangedEventArgs args)
        {
            var liveSight = sender as LiveSight;
            if (liveSight == null)
            {
                return;
            }

            // Force the default filter if value is invalid
            var newFilter = args.NewValue as Func<IEnumerable<IMarker>, IEnumerable<IMarker>>;
            if (newFilter == null)
            {
                liveSight.Filter = liveSight.defaultFilter;
            }
        }

        /// <summary>
        /// A null provider is replaced in the AR context by a default one built from the map's
        /// location source and settings.
        /// </summary>
        private static void OnTextureProviderChanged(Object sender, DependencyPropertyChangedEventArgs args)
        {
            var liveSight = sender as LiveSight;
            if (liveSight == null)
            {
                return;
            }

            liveSight.arControl.ArContext.TextureProvider = args.NewValue as ILiveSightTextureProvider ??
                new LiveSightTextureProvider(liveSight.Map.LocationSource, liveSight.Map.Settings);
        }

        private static void OnActivationAnimationChanged(Object sender, DependencyPropertyChangedEventArgs args)
        {
            var liveSight = sender as LiveSight;
            // Values that are not an ActivationAnimation, such as null, are ignored so the AR
            // context keeps its last valid animation.
            if (liveSight == null || !(args.NewValue is ActivationAnimation))
            {
                return;
            }

            liveSight.arControl.ArContext.ActivationAnimation = (ActivationAnimation)args.NewValue;
        }

        /// <summary>
        /// Asynchronous start of AR: waits for two map tasks, then checks again whether it should
        /// still run, since IsVisible or the flow status can change during the awaits.
        /// </summary>
        private async void StartArFlow()
        {
            // A suspended instance does not start; InternalResumeAr or OnApplicationActivated
            // start it later through ResumeArFlow.
            if (IsSuspended || liveSightFlowStatus == InternalLiveSightFlowStatus.Started)
            {
                return;
            }

            if (PhoneApplicationService.Current != null)
            {
                // Removing before adding keeps exactly one subscription when StartArFlow runs
                // several times.
                PhoneApplicationService.Current.Activated -= OnApplicationActivated;
                PhoneApplicationService.Current.Activated += OnApplicationActivated;
                PhoneApplicationService.Current.Deactivated -= OnApplicationDeactivated;
                PhoneApplicationService.Current.Deactivated += OnApplicationDeactivated;
            }

            // Both tasks are started before either is awaited so they run at the same time.
            var blackscreenTask = MapControl.BlackscreenWorkaroundAsync();

            // closing info bubble for consistency with ar one-worldv2.
            var closeInfoBubbleTask = Map.Layers.CloseOpenInfoBubble(true);

            await blackscreenTask;
            await closeInfoBubbleTask;

            // HACK: code has to be after info bubble is closed to prevent main thread deadlock when device is waking up from standby
            if (liveSightFlowStatus == InternalLiveSightFlowStatus.Started)
            {
                // Another StartArFlow call may have finished during the awaits; this keeps the
                // rest from running twice.
                return;
            }

            // IsVisible was turned off during the awaits, so the lifecycle handlers added above
            // are removed again and nothing else is started.
            if (!IsVisible)
            {
                if (PhoneApplicationService.Current != null)
                {
                    PhoneApplicationService.Current.Activated -= OnApplicationActivated;
                    PhoneApplicationService.Current.Deactivated -= OnApplicationDeactivated;
                }

                return;
            }

            // The snapshot must be taken before the AR state changes the map, since MapToNormal
            // reapplies it on stop.
            PrepareArMap();
            Map.Layers.CollectionChanged += OnLayerCollectionChanged;
            // Existing layers are processed now; later additions and removals come through
            // OnLayerCollectionChanged.
            HandleLayersChanged(Map.Layers, true);
            UpdateFtuActions();
            Map.SizeChanged -= OnVisibleSizeChanged;
            Map.ControlsMarginsChanged -= OnVisibleSizeChanged;
            Map.SizeChanged += OnVisibleSizeChanged;
            Map.ControlsMarginsChanged += OnVisibleSizeChanged;
            Map.OrientationChanged -= OnApplicationOrientationChanged;
            Map.OrientationChanged += OnApplicationOrientationChanged;
            // Size and orientation are pushed before Initialize so the AR control starts with the
            // current visible area.
            UpdateArControlSizeAndOrientation();
            arControl.ArContext.Settings.IsPauseSceneEnabled = IsPauseSceneEnabled;
            arControl.SupportedOrientations = GetCurrentPageSupportedOrientations();
            arControl.Initialize();
            CompassOverlay.BackPress += OnCompassOverlayBackPress;
            // Sensor monitoring starts only when not suspended; its readiness events are what
            // eventually call EnterArMode.
            SetConditionMonitor(!IsSuspended);

            // Marked Started only after every step, so an early return above leaves the flow
            // Stopped and a later call tries again.
            liveSightFlowStatus = InternalLiveSightFlowStatus.Started;
        }

        /// <summary>
        /// Used on resume: a flow that never finished starting is started again, otherwise the
        /// existing AR control is brought back to the foreground.
        /// </summary>
        private void ResumeArFlow()
        {
            if (liveSightFlowStatus != InternalLiveSightFlowStatus.Started)
            {
                StartArFlow();
            }
            else
            {
                arControl.ToForeground();
                SetConditionMonitor(true);
            }
        }

        /// <summary>
        /// Unsubscribing from lifecycle, compass, size and orientation events runs even when the
        /// flow is already Stopped, so a half-finished start does not leave handlers behind.
        /// </summary>
        private void StopArFlow()
        {
            if (PhoneApplicationService.Current != null)
            {
                PhoneApplicationService.Current.Activated -= OnApplicationActivated;
                PhoneApplicationService.Current.Deactivated -= OnApplicationDeactivated;
            }

            CompassOverlay.BackPress -= OnCompassOverlayBackPress;
            SetConditionMonitor(false);
            Map.SizeChanged -= OnVisibleSizeChanged;
            Map.ControlsMarginsChanged -= OnVisibleSizeChanged;
            Map.OrientationChanged -= OnApplicationOrientationChanged;

            if (liveSightFlowStatus == InternalLiveSightFlowStatus.Stopped)
            {
                return;
            }

            liveSightFlowStatus = InternalLiveSightFlowStatus.Stopped;
            // From here on layer changes no longer reach the AR context.
            Map.Layers.CollectionChanged -= OnLayerCollectionChanged;

            // HACK: LiveSight can be still active while is starting up asynchronously
            if (!arControl.IsStarted)
            {
                // The AR control never finished entering, so there is no exit sequence to wait
                // for: the map, layer subscriptions and visibility event are handled here
                // directly.
                MapToNormal();
                HandleLayersChanged(Map.Layers, false);
                arControl.Uninitialize();
                IsVisibleChanged(this, new LiveSightIsVisibleEventArgs(false, source));
                source = null;
                return;
            }

            // When suspended the exit runs without animation; the previous setting is put back
            // right after so the next activation uses it again.
            bool suspended = IsSuspended;
            ActivationAnimation currentAnimationSetting = arControl.ArContext.ActivationAnimation;
            if (suspended)
            {
                arControl.ArContext.ActivationAnimation = ActivationAnimation.None;
            }

            // For a started control the map restore and the IsVisibleChanged event are handled by
            // OnArControlStateChanged on its Stopped transition.
            arControl.BeginExitAr();

            // restore it in case back is pressed and LiveSight goes into suspension.
            arControl.ArContext.ActivationAnimation = currentAnimationSetting;
            // LiveSight tips, both the one on screen and any still queued, are removed so none
            // appears after LiveSight is gone.
            LiveSightOverlay currentOverlay = Map.OverlayPresenter.Current as LiveSightOverlay;
            if (currentOverlay != null)
            {
                Map.OverlayPresenter.Hide(currentOverlay);
            }

            var overlays = Map.OverlayPresenter.Queue.OfType<LiveSightOverlay>().ToArray();
            foreach (var overlay in overlays)
            {
                Map.OverlayPresenter.Hide(overlay);
            }
        }

        /// <summary>
        /// Stops sensor monitoring before sending the AR control to the background.
        /// </summary>
        private void InternalSuspendAr()
        {
            SetConditionMonitor(false);
            arControl.ToBackground();
        }

        /// <summary>
        /// Resume path used when IsSuspended turns false while visible.
        /// </summary>
        private void InternalResumeAr()
        {
            // LiveSight start without being suspended but after page is restored
            if (!arControl.IsStarted)
            {
                // The AR control was never started, so the whole flow is resumed or started from
                // the beginning.
                ResumeArFlow();
                return;
            }

            // Size and orientation may have changed while suspended, so they are refreshed before
            // returning to the foreground.
            UpdateArControlSizeAndOrientation();
            var currentStatus = arControl.CurrentState;
            arControl.ToForeground();
            // Monitoring stays off during playback and while stopping, matching the rule in
            // OnArControlStateChanged.
            if (currentStatus == LiveSightStatus.PlaybackStarting ||
                currentStatus == LiveSightStatus.Playback ||
                currentStatus == LiveSightStatus.Stopping)
            {
                SetConditionMonitor(false);
            }
            else
            {
                SetConditionMonitor(true);
            }
        }

        private void InternalEnablePauseScene(bool enable)
        {
            arControl.ArContext.Settings.IsPauseSceneEnabled = enable;
        }

        private void InternalUpdatePauseSceneFramesCount(int maxFrames)
        {
            arControl.ArContext.Settings.PauseSceneFramesCount = maxFrames;
        }

        private void PrepareArMap()
        {
            // The arguments are three false flags passed to GetMapSnapshot; the result is kept
            // until MapToNormal consumes it.
            preArMapSnapshot = Map.GetMapSnapshot(false, false, false);
        }

        /// <summary>
        /// Called when the AR control leaves Stopped; hides the map's regular controls that would
        /// overlap the AR view.
        /// </summary>
        private void MapToAr()
        {
            // Disable controls
            Map.ControlsVisibility = Visibility.Collapsed;

            // This hides the main compass button
            var compassButton = Map.CompassButton.Content as CompassButton;
            // The compass button is set to stay hidden only when the content actually is a
            // CompassButton.
            if (compassButton != null)
            {
                compassButton.IsCompassAlwaysHidden = true;
            }

            // We need this to get the traffic info button to hide.
            Map.ControlsContainer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reapplies the snapshot from PrepareArMap and shows the controls container again; the
        /// field is cleared first so the same snapshot is not applied twice.
        /// </summary>
        private void MapToNormal()
        {
            var mapSnapshot = preArMapSnapshot;
            preArMapSnapshot = null;

            Map.ApplyMapSnapshot(mapSnapshot);
            Map.ControlsContainer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Turns sensor monitoring on or off; requests for the state it is already in return early.
        /// </summary>
        private void SetConditionMonitor(bool isActivated)
        {
            if (conditionMonitor == null)
            {
                // Created lazily because the map and AR control it needs are only known after
                // construction.
                conditionMonitor = new ArConditionMonitor(Map, arControl);
            }

            if ((isActivated && conditionMonitor.IsMonitoring) || (!isActivated && !conditionMonitor.IsMonitoring))
            {
                return;
            }

            // Handlers are detached before any change so enabling never subscribes them twice.
            conditionMonitor.ReadyComponentsChanged -= OnArConditionMonitorReadyComponentsChanged;
            conditionMonitor.Progress -= OnArConditionMonitorProgress;
            // Every sensor goes back to Waiting on each real start or stop, without raising
            // SensorStatusChanged.
            ResetSensorsStatus();
            // Once AR has started, zoom level is no longer a condition for the monitor.
            conditionMonitor.IgnoreZoomLevel = arControl.IsStarted;

            if (isActivated)
            {
                conditionMonitor.ReadyComponentsChanged += OnArConditionMonitorReadyComponentsChanged;
                conditionMonitor.Progress += OnArConditionMonitorProgress;
                conditionMonitor.Start();
            }
            else
            {
                conditionMonitor.Stop();
            }
        }

        /// <summary>
        /// Returns true when the AR control's started state differs from the requested one: started
        /// and asked to hide, or not started and asked to show.
        /// </summary>
        private bool IsRestoreNeeded(bool isToBeActivated)
        {
            bool isStarted = arControl.IsStarted;

            // Restore only if needed
            if (isStarted && !isToBeActivated || !isStarted && isToBeActivated)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Decides whether an IsVisible change may proceed, checking in order: forced deactivation,
        /// device support, then the IsVisibleChanging subscribers.
        /// </summary>
        private bool CanChangeLiveSightIsVisibleStatus(bool isActivated)
        {
            // ML will be false when is not sent
            if (!isActivated && source.HasValue && (source == LiveSightChangeReason.Error || source == LiveSightChangeReason.Cancel))
            {
                // Deactivation caused by an error or by a cancellation is never vetoed by
                // subscribers.
                return true; // ML deactivation due to error or cancel, can be changed
            }

            // According to new app lifecycle requirement, if device does not support LiveSight,
            // we should ignore activation request from source ML.
            if (isActivated && !MapControl.IsLiveSightSupported)
            {
                // Activation on a device without LiveSight support is refused before any
                // subscriber is asked.
                return false;
            }

            // ML will be true when is sent
            var handler = IsVisibleChanging;
            if (handler != null)
            {
                var args = new LiveSightIsVisibleEventArgs(isActivated, source);
                handler(this, args);
                return !args.Cancel;
            }

            return true;
        }

        /// <summary>
        /// Chooses the tip callback from the current settings; it is called again after each tip
        /// closes, so it becomes null once both drag and pause-scene messages are off.
        /// </summary>
        private void UpdateFtuActions()
        {
            if (!Settings.IsDragMessageEnabled && !Settings.IsPauseSceneMessageEnabled)
            {
                ftuLiveSightAction = null;
            }
            else
            {
                ftuLiveSightAction = ShowLiveSightNotification;
            }
        }

        /// <summary>
        /// Resets every sensor to Waiting, one entry per member of LiveSightSensors.
        /// </summary>
        private void ResetSensorsStatus()
        {
            sensors.Clear();
            foreach (LiveSightSensors sensor in Enum.GetValues(typeof(LiveSightSensors)))
            {
                sensors[sensor] = SensorStatus.Waiting;
            }
        }

        /// <summary>
        /// Shows a one-time usage tip for the new AR state: drag in LiveSight, tilt in Map, pause
        /// scene in Playback.
        /// </summary>
        private void ShowLiveSightNotification(LiveSightStatusEventArgs args)
        {
            // if suspended, under phone lock screen, or during ChooseSomeone wizard - no light tips displayed
            if (IsSuspended || (args.NewStatus != LiveSightStatus.Map && args.NewStatus != LiveSightStatus.LiveSight && args.NewStatus != LiveSightStatus.Playback))
            {
                return;
            }

            // Any drag tip still counting down is stopped before a new decision is made.
            dragTimer.SafeStop();

            // Check for old tilt notifications
            var currentLiveSightOverlay = Map.OverlayPresenter.Current as LiveSightOverlay; //labs specific origin
            // A tilt tip is looked for first among what is on screen, then in the queue.
            var oldTiltMessage = currentLiveSightOverlay != null && currentLiveSightOverlay.OverlayType == LiveSightOverlay.OverlayTypes.Tilt
                ? currentLiveSightOverlay
                : Map.OverlayPresenter.Queue.OfType<LiveSightOverlay>().FirstOrDefault(o => o != null && o.OverlayType == LiveSightOverlay.OverlayTypes.Tilt);

            // Reaching any state other than Map while a tilt tip exists means the user already
            // tilted, so the tip is removed and not shown again.
            if (oldTiltMessage != null && args.NewStatus != LiveSightStatus.Map)
            {
                Settings.IsTiltMessageEnabled = false;
                Map.OverlayPresenter.Hide(oldTiltMessage);
            }

            // The three flags are checked in order drag, tilt, pause scene; tilt is only offered
            // while the drag message is also enabled.
            var showLiveSightUsageMessage = args.NewStatus == LiveSightStatus.LiveSight && Settings.IsDragMessageEnabled;
            var showTiltTheMapUsageMessage = Settings.IsDragMessageEnabled && args.NewStatus == LiveSightStatus.Map && Settings.IsTiltMessageEnabled;
            var showPlaybackUsageMessage = args.NewStatus == LiveSightStatus.Playback && Settings.IsPauseSceneMessageEnabled;

            if (!showTiltTheMapUsageMessage && !showLiveSightUsageMessage && !showPlaybackUsageMessage)
            {
                return;
            }

            // When several flags are set the first in that order wins, for example drag over pause
            // scene.
            var messageType = showLiveSightUsageMessage
                                  ? LiveSightOverlay.OverlayTypes.Drag
                                  : showTiltTheMapUsageMessage
                                        ? LiveSightOverlay.OverlayTypes.Tilt
                                        : LiveSightOverlay.OverlayTypes.PauseScene;
            //
            // Since 'Active' message can be displayed at the time 'Suspension' message was generated, it is better to remove 'Suspension' message from queue first
            //
            LiveSightOverlay overlay = Map.OverlayPresenter.Queue.OfType<LiveSightOverlay>().FirstOrDefault(o => o != null && o.OverlayType == messageType) ?? ((Map.OverlayPresenter.Current as LiveSightOverlay)?.OverlayType == messageType ? (LiveSightOverlay)Map.OverlayPresenter.Current : new LiveSightOverlay { OverlayType = messageType }); // labs-specific

            // At this stage we are sure any previous tilt or drag notification should be closed, since some place else has been called
            // Register the message handler
            EventHandler<GestureEventArgs> hideHandler = (s, e) =>
                                                         {
                                                             // Tapping the tip's button hides it, which then
                                                             // triggers hiddenHandler below.
                                                             Map.OverlayPresenter.Hide(s as Overlay);
                                                         };

            EventHandler<OverlayEventArgs> hiddenHandler = null;
            hiddenHandler = (s, e) =>
                            {
                                // Runs whenever the presenter's content changes, and acts on the
                                // first change whose previous content is any LiveSightOverlay.
                                var currentOverlay = e.Previous as LiveSightOverlay;
                                if (currentOverlay == null)
                                {
                                    return;
                                }

                                // The handler removes itself and the button handler so they run
                                // only once per shown tip.
                                Map.OverlayPresenter.ContentChanging -= hiddenHandler;
                                currentOverlay.ButtonTapped -= hideHandler;

                                // The type of tip that just closed is switched off for good, and
                                // the others keep their current flags; UpdateFtuActions then drops
                                // the callback if nothing is left.
                                Settings.IsTiltMessageEnabled = currentOverlay.OverlayType != LiveSightOverlay.OverlayTypes.Tilt && Settings.IsTiltMessageEnabled;
                                Settings.IsDragMessageEnabled = currentOverlay.OverlayType != LiveSightOverlay.OverlayTypes.Drag && Settings.IsDragMessageEnabled;
                                Settings.IsPauseSceneMessageEnabled = currentOverlay.OverlayType != LiveSightOverlay.OverlayTypes.PauseScene && Settings.IsPauseSceneMessageEnabled;
                                UpdateFtuActions();
                            };

            Map.OverlayPresenter.ContentChanging += hiddenHandler;
            overlay.ButtonTapped += hideHandler;
            //
            // Drag message appears after a delay of 5 seconds: verify after delay if the message should be shown
            //
            if (overlay.OverlayType == LiveSightOverlay.OverlayTypes.Drag)
            {
                EventHandler handler = null;
                dragTimer.Tick += handler = (sender, eventArgs) =>
                                            {
                                                dragTimer.SafeStop();
                                                // By the time the timer fires the user may have left
                                                // LiveSight, opened another overlay, suspended or
                                                // hidden LiveSight, or the drag tip may have been
                                                // disabled; in any of these cases nothing is shown.
                                                if (arControl.CurrentState != LiveSightStatus.LiveSight || Map.OverlayPresenter.Current != null || IsSuspended || !IsVisible || !Settings.IsDragMessageEnabled)
                                                {
                                                    return;
                                                }

                                                Map.OverlayPresenter.Show(overlay);
                                            };

                dragTimer.SafeStart();
            }
            else
            {
                Map.OverlayPresenter.Show(overlay);
            }
        }

        /// <summary>
        /// Turns each monitor progress report into a sensor status update, and hides LiveSight when
        /// a required component fails.
        /// </summary>
        private void OnArConditionMonitorProgress(object sender, ArConditionProgressArgs checkArgs)
        {
            if (checkArgs == null)
            {
                return;
            }

            // 1. sensors info
            if (checkArgs.Component == LiveSightMonitoredComponents.Positioning ||
                checkArgs.Component == LiveSightMonitoredComponents.Compass ||
                checkArgs.Component == LiveSightMonitoredComponents.Camera)
            {
                // Positioning, compass and camera map one to one onto LiveSightSensors; other
                // components skip this block.
                var sensor = checkArgs.Component == LiveSightMonitoredComponents.Positioning ?
                    LiveSightSensors.Positioning : (checkArgs.Component == LiveSightMonitoredComponents.Compass ? LiveSightSensors.Compass : LiveSightSensors.Camera);
                // Ready becomes Operating, Waiting stays Waiting, and every other state becomes
                // Disabled.
                var status = checkArgs.State == MonitoredComponentState.Ready ?
                    SensorStatus.Operating :
                    checkArgs.State == MonitoredComponentState.Waiting ?
                    SensorStatus.Waiting :
                    SensorStatus.Disabled;

                // The table is updated before the event so subscribers reading Sensors see the new
                // value.
                sensors[sensor] = status;
                SensorStatusChanged(this, new SensorStatusEventArgs(sensor, status));
            }

            // 2. Exit Ar Mode
            if (checkArgs.Component != LiveSightMonitoredComponents.Compass &&
                (checkArgs.State == MonitoredComponentState.Error ||
                checkArgs.State == MonitoredComponentState.Disabled))
            {
                // A disabled positioning component is tolerated while the map's location source is
                // On; the sensor update above is enough then.
                if (checkArgs.State == MonitoredComponentState.Disabled &&
                    checkArgs.Component == LiveSightMonitoredComponents.Positioning &&
                    Map.LocationSource.Status == LocationSourceStatus.On)
                {
                    // SensorsInfo is enough information, no need to exit AR-mode
                    return;
                }

                // Call back to app to stop LiveSight
                InternalSetIsLiveSightIsVisible(false, checkArgs.State == MonitoredComponentState.Error ? LiveSightChangeReason.Error : LiveSightChangeReason.Sensor);
            }
        }

        /// <summary>
        /// Decides when to enter AR from the set of ready components; ignored once the AR control
        /// has started.
        /// </summary>
        private void OnArConditionMonitorReadyComponentsChanged(object sender, LiveSightMonitoredComponents e)
        {
            if (arControl.IsStarted)
            {
                return;
            }

            // IsSet with All means every monitored component is ready.
            if (conditionMonitor.ReadyComponents.IsSet(LiveSightMonitoredComponents.All))
            {
                // Enter AR-mode if all conditions are met.
                EnterArMode();
            }
            else if (conditionMonitor.ReadyComponents.IsSet(LiveSightMonitoredComponents.Camera) &&
                conditionMonitor.ReadyComponents.IsSet(LiveSightMonitoredComponents.Positioning)) // labs-specific
            {
                // Camera and positioning are ready but not everything else, so compass calibration
                // monitoring starts; AR is entered right away only when PostponeCompassCalibration
                // is true.
                Map.CompassCalibrationMonitor.Start();
                if (PostponeCompassCalibration) //// compass calibration is postponed till LiveSight is on
                {
                    EnterArMode();
                }
            }
        }

        /// <summary>
        /// Begins the AR enter sequence; calling it again after the control has started does
        /// nothing.
        /// </summary>
        private void EnterArMode()
        {
            if (arControl.IsStarted)
            {
                return;
            }

            // Close compass overlay
            CompassOverlay.BackPress -= OnCompassOverlayBackPress;
            // The returned task is not awaited here, so the enter sequence begins while the bubble
            // is still closing.
            Map.Layers.CloseOpenInfoBubble(true);
            arControl.BeginEnterAr();
        }

        /// <summary>
        /// Exit used when compass calibration is abandoned; stops monitoring and hides LiveSight
        /// with reason Error, unless the flow is already stopped.
        /// </summary>
        private void ExitArModeOnError()
        {
            if (liveSightFlowStatus == InternalLiveSightFlowStatus.Stopped)
            {
                return;
            }

            SetConditionMonitor(false);
            InternalSetIsLiveSightIsVisible(false, LiveSightChangeReason.Error);
        }

        /// <summary>
        /// Central reaction to AR control state changes: map controls, page orientation, visibility
        /// events, View, sensor monitoring and tips, in that order.
        /// </summary>
        private void OnArControlStateChanged(object sender, LiveSightStatusEventArgs args)
        {
            if (args.PreviousStatus == LiveSightStatus.Stopped)
            {
                // Any move away from Stopped means the AR view is taking over the screen.
                MapToAr();
            }

            if (args.NewStatus == LiveSightStatus.PlaybackStarting)
            {
                // Orientation is locked as playback begins and released when playback ends or the
                // start of playback ends in any state other than Playback.
                FreezeCurrentPageOrientation();
            }
            else if (args.PreviousStatus == LiveSightStatus.Playback || (args.PreviousStatus == LiveSightStatus.PlaybackStarting && args.NewStatus != LiveSightStatus.Playback))
            {
                UnfreezeCurrentPageOrientation();
            }

            // Visibility events are raised on Started, on Stopped, and when Starting falls back to
            // Map or LiveSight.
            if (args.NewStatus == LiveSightStatus.Started || args.NewStatus == LiveSightStatus.Stopped ||
                (args.PreviousStatus == LiveSightStatus.Starting && (args.NewStatus == LiveSightStatus.Map || args.NewStatus == LiveSightStatus.LiveSight)))
            {
                //// in case Starting -> Map means starting has been cancelled - just put map back on
                if (args.NewStatus == LiveSightStatus.Stopped)
                {
                    // On Stopped the pre-AR map state is always restored first.
                    MapToNormal();
                    if (IsVisible)
                    {
                        // The AR control stopped while IsVisible is still true, so the property is
                        // turned off with reason Error; the visibility flow started by that
                        // assignment continues from there, and the rest of this handler is
                        // skipped.
                        InternalSetIsLiveSightIsVisible(false, LiveSightChangeReason.Error);
                        return;
                    }
                    else
                    {
                        // Layer event handlers are removed only here, when IsVisible is already
                        // false.
                        HandleLayersChanged(Map.Layers, false);
                    }
                }

                // Only Started reports true; Stopped and the fallback from Starting report false.
                IsVisibleChanged(this, new LiveSightIsVisibleEventArgs(args.NewStatus == LiveSightStatus.Started, source));
                source = null;
            }

            SetView(args);
            // Monitoring runs only while not suspended and outside Stopped, Stopping,
            // PlaybackStarting and Playback.
            bool startMonitor = !IsSuspended && args.NewStatus != LiveSightStatus.Stopped
                                && args.NewStatus != LiveSightStatus.Stopping
                                && args.NewStatus != LiveSightStatus.PlaybackStarting &&
                                args.NewStatus != LiveSightStatus.Playback;
            SetConditionMonitor(startMonitor);

            if (ftuLiveSightAction != null)
            {
                // Tips are evaluated after everything else so they see the final View and monitor
                // state.
                ftuLiveSightAction(args);
            }
        }

        /// <summary>
        /// Maps the new AR state to a view and raises ViewChanged only when the view actually
        /// changes.
        /// </summary>
        private void SetView(LiveSightStatusEventArgs args)
        {
            LiveSightView newView;
            switch (args.NewStatus)
            {
                case LiveSightStatus.LiveSight:
                case LiveSightStatus.LiveSightResuming:
                    newView = LiveSightView.TiltedUp;
                    break;
                case LiveSightStatus.PlaybackStarting:
                    // PlaybackStarting keeps the current view until Playback is reached.
                    newView = View;
                    break;
                case LiveSightStatus.Playback:
                    newView = LiveSightView.Playback;
                    break;
                default:
                    newView = LiveSightView.TiltedDown;
                    break;
            }

            if (View == newView)
            {
                return;
            }

            LiveSightView previousView = View;
            View = newView;
            // The last argument is true only for a move from PlaybackStarting straight to
            // LiveSight.
            ViewChanged(this, new LiveSightViewChangedEventArgs(View, previousView, args.PreviousStatus == LiveSightStatus.PlaybackStarting && args.NewStatus == LiveSightStatus.LiveSight));
        }

        /// <summary>
        /// Locks the current page to its present portrait or landscape family and remembers the
        /// original setting.
        /// </summary>
        private void FreezeCurrentPageOrientation()
        {
            var rootVisual = Application.Current.RootVisual as PhoneApplicationFrame;
            var page = rootVisual?.Content as PhoneApplicationPage;
            if (page == null)
            {
                return;
            }

            currentLiveSightPage = new WeakReference<PhoneApplicationPage>(page);
            currentLiveSightPageSupportedOrientation = page.SupportedOrientations;
            // Any landscape orientation becomes Landscape, everything else becomes Portrait.
            page.SupportedOrientations = (page.Orientation & PageOrientation.Landscape) == PageOrientation.Landscape ? SupportedPageOrientation.Landscape : SupportedPageOrientation.Portrait;
        }

        /// <summary>
        /// Restores the saved orientations if the page is still alive; otherwise there is nothing
        /// to restore.
        /// </summary>
        private void UnfreezeCurrentPageOrientation()
        {
            PhoneApplicationPage page;
            if (currentLiveSightPage == null || !currentLiveSightPage.TryGetTarget(out page) || page == null)
            {
                return;
            }

            page.SupportedOrientations = currentLiveSightPageSupportedOrientation;
            currentLiveSightPage = null;
        }

        /// <summary>
        /// Falls back to Portrait when no phone page is loaded in the root frame.
        /// </summary>
        private SupportedPageOrientation GetCurrentPageSupportedOrientations()
        {
            var rootVisual = Application.Current.RootVisual as PhoneApplicationFrame;
            var page = rootVisual?.Content as PhoneApplicationPage;
            if (page != null)
            {
                return page.SupportedOrientations;
            }

            return SupportedPageOrientation.Portrait;
        }

        private void UpdateArControlSizeAndOrientation()
        {
            // The visible size uses the map's rendered size minus its control margins.
            arControl.ArContext.VisibleSize = GetVisibleSize(Map.RenderSize, Map.ControlsMargin);
            arControl.Orientation = ScreenHelper.ScreenOrientation;
        }

        private void OnArControlMapTapped(object sender, GestureEventArgs e)
        {
            // A tap on the map area inside the AR view hides LiveSight with reason MapTapped.
            InternalSetIsLiveSightIsVisible(false, LiveSightChangeReason.MapTapped);
        }

        private void OnArControlItemTapped(object sender, MapObjectTappedEventArgs args)
        {
            // Item taps are reported through the map's regular tap event, tagged with the
            // LiveSight origin.
            Map.FireObjectTapped(args.MapObject, MapObjectTapOrigin.LiveSight, args.OriginalEvent as GestureEventArgs, args.Position);
        }

        private void OnArControlRadarTapped(object sender, EventArgs e)
        {
            // Calibration is not started during playback or when the compass is anything other
            // than NotCalibrated; without a compass service it is always started.
            if (Map.CompassService != null && (arControl.CurrentState == LiveSightStatus.Playback || Map.CompassService.CalibrationState != CompassService.CompassCalibrationState.NotCalibrated))
            {
                return;
            }

            Map.CompassCalibrationMonitor.Start(); // after invalidity penalty time it will start calibration
        }

        /// <summary>
        /// Size or margin changes are ignored while hidden or suspended; InternalResumeAr refreshes
        /// them on resume.
        /// </summary>
        private void OnVisibleSizeChanged(object sender, EventArgs e)
        {
            if (!IsVisible || IsSuspended)
            {
                return;
            }

            UpdateArControlSizeAndOrientation();
        }

        private void OnCompassOverlayBackPress(object sender, EventArgs eventArgs)
        {
            // One-shot handler; leaving the compass overlay without a calibrated compass ends
            // LiveSight with reason Error.
            CompassOverlay.BackPress -= OnCompassOverlayBackPress;
            if (Map.CompassService.CalibrationState != CompassService.CompassCalibrationState.Calibrated)
            {
                ExitArModeOnError();
            }
        }

        /// <summary>
        /// On app activation a suspended instance stays as it is; otherwise the AR control is
        /// activated and either the flow is restarted or monitoring resumes.
        /// </summary>
        private void OnApplicationActivated(object sender, ActivatedEventArgs activatedEventArgs)
        {
            //// NOTE: creation of page can cause activation event too because app is launched (hidden) behind of the page - as in InkPaint app.
            if (IsSuspended)
            {
                return;
            }

            arControl.Activate();
            if (!arControl.IsStarted)
            {
                ResumeArFlow();
            }
            else
            {
                LiveSightStatus status = arControl.CurrentState;
                // Monitoring resumes except during playback or while stopping.
                if (status != LiveSightStatus.Playback && status != LiveSightStatus.PlaybackStarting && status != LiveSightStatus.Stopping)
                {
                    SetConditionMonitor(true);
                }
            }
        }

        private void OnApplicationDeactivated(object sender, DeactivatedEventArgs deactivatedEventArgs)
        {
            // Monitoring is stopped only if it may be running; the AR control is deactivated in
            // both cases.
            if (!IsSuspended)
            {
                SetConditionMonitor(false);
            }

            arControl.Deactivate();
        }

        private void OnApplicationOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            var currentPageOrientation = arControl.Orientation;
            // Only turns within the same family are applied, for example one landscape side to the
            // other; portrait-to-landscape changes and a suspended instance are ignored here.
            if (IsSuspended || e.Orientation == currentPageOrientation || (e.Orientation & PageOrientation.Portrait) != (currentPageOrientation & PageOrientation.Portrait))
            {
                return;
            }

            arControl.Orientation = e.Orientation;
        }

        /// <summary>
        /// Removing before adding keeps one subscription per layer, then every marker already in
        /// the layer is offered to the AR context.
        /// </summary>
        private void StartLayerMarkersMonitoring(ILayer layer)
        {
            layer.MarkersChanged -= OnLayerMarkersChanged;
            layer.MarkersChanged += OnLayerMarkersChanged;

            layer.MapObjects.InternalMapObjectIsVisibleChanged -= OnMarkerIsVisibleChanged;
            layer.MapObjects.InternalMapObjectIsVisibleChanged += OnMarkerIsVisibleChanged;

            HandleMarkerCollectionChanged(layer.MapObjects, layer.MapObjects, true);
        }

        /// <summary>
        /// Unsubscribes and removes every marker of the layer from the AR context.
        /// </summary>
        private void StopLayerMarkersMonitoring(ILayer layer)
        {
            layer.MarkersChanged -= OnLayerMarkersChanged;
            layer.MapObjects.InternalMapObjectIsVisibleChanged -= OnMarkerIsVisibleChanged;
            HandleMarkerCollectionChanged(layer.MapObjects, layer.MapObjects, false);
        }

        private void OnLayerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset notification carries no item lists, so both calls then return without doing
            // anything.
            HandleLayersChanged(e.NewItems, true);
            HandleLayersChanged(e.OldItems, false);
        }

        private void OnLayerMarkersChanged(object sender, MapObjectCollectionChangedEventArgs args)
        {
            var layer = sender as ILayer;
            if (layer == null)
            {
                return;
            }

            // Additions are handled before removals in the same change.
            HandleMarkerCollectionChanged(layer.MapObjects, args.AddedMarkers, true);
            HandleMarkerCollectionChanged(layer.MapObjects, args.RemovedMarkers, false);
        }

        /// <summary>
        /// Toggling IsLiveSightEnabled starts or stops watching the layer's visibility, and its
        /// markers if the layer is visible.
        /// </summary>
        private void OnLayerIsLiveSightEnabledChanged(object sender, EventArgs e)
        {
            var layer = sender as ILayer;
            if (layer == null)
            {
                return;
            }

            if (layer.IsLiveSightEnabled)
            {
                layer.IsVisibleChanged += OnLayerIsVisibleChanged;
                if (layer.IsVisible)
                {
                    StartLayerMarkersMonitoring(layer);
                }
            }
            else
            {
                layer.IsVisibleChanged -= OnLayerIsVisibleChanged;
                if (layer.IsVisible)
                {
                    StopLayerMarkersMonitoring(layer);
                }
            }
        }

        /// <summary>
        /// Layer visibility switches its markers into or out of the AR context.
        /// </summary>
        private void OnLayerIsVisibleChanged(object sender, EventArgs e)
        {
            var layer = sender as ILayer;
            if (layer == null)
            {
                return;
            }

            if (layer.IsVisible)
            {
                StartLayerMarkersMonitoring(layer);
            }
            else
            {
                StopLayerMarkersMonitoring(layer);
            }
        }

        /// <summary>
        /// Keeps a single marker in step with its IsVisible flag: hidden markers are removed, newly
        /// visible ones are added if they pass Filter and there is room.
        /// </summary>
        private void OnMarkerIsVisibleChanged(object sender, MapObjectIsVisibleChangedEventArgs e)
        {
            var marker = e.MapObject as IMarker;
            // Non-markers and visible markers already in the AR context need no work.
            if (marker == null || (e.MapObject.IsVisible && arControl.ArContext.Items.ContainsKey(marker)))
            {
                return;
            }

            if (!e.MapObject.IsVisible)
            {
                // Removal ignores Filter and Maximum.
                arControl.ArContext.Items.Remove(marker);
            }
            else if (arControl.ArContext.Items.Count + 1 < Maximum)
            {
                // check whether the marker passes the filter
                markersToBeFiltered.Add(marker);
                // Filter works on sequences, so the marker is wrapped in the one-element buffer;
                // any non-empty result counts as a pass.
                var filteredMarkers = Filter(markersToBeFiltered);
                if (filteredMarkers != null && filteredMarkers.Any())
                {
                    arControl.ArContext.Items.Add(marker, e.NmaaObject);
                }

                markersToBeFiltered.Clear();
            }
        }

        /// <summary>
        /// Applies HandleLayerChanged to each ILayer in an untyped collection; null input or input
        /// without layers does nothing.
        /// </summary>
        private void HandleLayersChanged(System.Collections.IEnumerable collection, bool added)
        {
            if (collection == null || !collection.OfType<ILayer>().Any())
            {
                return;
            }

            // Copied to an array so the collection is not enumerated again while handlers change
            // subscriptions.
            var mapLayers = collection.OfType<ILayer>().ToArray();
            foreach (var layer in mapLayers)
            {
                HandleLayerChanged(layer, added);
            }
        }

        /// <summary>
        /// Subscription follows a hierarchy: IsLiveSightEnabledChanged always, IsVisibleChanged
        /// only for enabled layers, and marker monitoring only for enabled and visible layers;
        /// removal undoes the same levels.
        /// </summary>
        private void HandleLayerChanged(ILayer layer, bool isAdded)
        {
            if (layer == null)
            {
                return;
            }

            if (isAdded)
            {
                layer.IsLiveSightEnabledChanged += OnLayerIsLiveSightEnabledChanged;
                if (layer.IsLiveSightEnabled)
                {
                    layer.IsVisibleChanged += OnLayerIsVisibleChanged;
                    if (layer.IsVisible)
                    {
                        StartLayerMarkersMonitoring(layer);
                    }
                }
            }
            else
            {
                layer.IsLiveSightEnabledChanged -= OnLayerIsLiveSightEnabledChanged;
                if (layer.IsLiveSightEnabled)
                {
                    layer.IsVisibleChanged -= OnLayerIsVisibleChanged;
                    if (layer.IsVisible)
                    {
                        StopLayerMarkersMonitoring(layer);
                    }
                }
            }
        }

        /// <summary>
        /// Adds or removes a batch of markers in the AR context; non-marker items are dropped first
        /// and an empty batch does nothing.
        /// </summary>
        private void HandleMarkerCollectionChanged(MapObjectCollection mapObjectCollection, System.Collections.IEnumerable markers, bool add)
        {
            var arrayOfMarkers = markers == null ? null : markers.OfType<IMarker>().ToArray();
            if (arrayOfMarkers == null || !arrayOfMarkers.Any())
            {
                return;
            }

            if (add)
            {
                // Room left under the cap: with 95 items and 10 new markers only 5 may be added.
                int support = Math.Min(Maximum - arControl.ArContext.Items.Count, arrayOfMarkers.Length);

                // Markers already in the context are excluded before filtering, and the filtered
                // result is cut to the room left.
                var filteredMarkers = Filter(arrayOfMarkers.Except(arControl.ArContext.Items.Keys)).Take(support);
                var markersToBeAdded = new Dictionary<IMarker, Nokia.CALTATO.IMapUserObject>();
                foreach (var item in filteredMarkers)
                {
                    // Markers without a map icon in their collection are skipped, so fewer than
                    // the room left may be added.
                    var mapObject = mapObjectCollection.GetMapIcon(item);
                    if (mapObject != null)
                    {
                        markersToBeAdded[item] = mapObject;
                    }
                }

                if (markersToBeAdded.Any())
                {
                    arControl.ArContext.Items.AddRange(markersToBeAdded);
                }
            }
            else
            {
                // Removal applies to the whole batch with no filtering.
                arControl.ArContext.Items.RemoveRange(arrayOfMarkers);
            }
        }

        /// <summary>
        /// Flow state used only by this class, separate from the AR control's LiveSightStatus.
        /// </summary>
        private enum InternalLiveSightFlowStatus
        {
            Stopped = 0,
            Started = 1,
        }
    }
}
