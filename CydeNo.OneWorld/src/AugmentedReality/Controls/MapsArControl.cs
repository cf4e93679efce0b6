using System;
using System.Windows;
using System.Windows.Input;
using CydeNo.OneWorld.AugmentedReality.Entities;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps.Controls;
using System.Device.Location;
using CydeNo.OneWorld.AugmentedReality.Events;
using CydeNo.OneWorld.AugmentedReality.Services;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    /// <summary>
    /// Implements the real Ar control that interacts with a given Map.
    /// </summary>
    /// <inheritdoc />
    internal class MapsArControl : ArControl
    {
        /// <summary>
        /// Context to work with.
        /// </summary>
        public static readonly DependencyProperty ArContextProperty = DependencyProperty.Register(
            "ArContext", typeof(ArContext), typeof(MapsArControl), new PropertyMetadata(OnArContextChanged));

        /// <summary>
        /// Depenpendency property holding the visibility of the control content.
        /// </summary>
        public static readonly DependencyProperty ContentVisibilityProperty = DependencyProperty.Register(
            "ContentVisibility", typeof(Visibility), typeof(MapsArControl), new PropertyMetadata(Visibility.Visible, OnContentVisibilityChanged));

        /// <summary>
        /// Dependency property holding the current orientation of the control.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(PageOrientation), typeof(MapsArControl), new PropertyMetadata(OnOrientationChanged));

        /// <summary>
        /// Dependency property holding the supported orientations of the control.
        /// </summary>
        public static readonly DependencyProperty SupportedOrientationsProperty = DependencyProperty.Register(
            "SupportedOrientations", typeof(SupportedPageOrientation), typeof(MapsArControl),
            new PropertyMetadata(SupportedPageOrientation.PortraitOrLandscape, OnSupportedOrientationsChanged));

        /// <summary>
        /// Whether bullet time has failed to start.
        /// </summary>
        private bool bulletTimeFailed;

        /// <summary>
        /// Current LiveSight status.
        /// </summary>
        private LiveSightStatus lastLiveSightStatus;

        /// <summary>
        /// Triggered when the state or status of the AR experience has been changed.
        /// </summary>
        /// <seealso cref="State"/>
        /// <seealso cref="Status"/>
        public event EventHandler<LiveSightStatusEventArgs> StateChanged;

        /// <summary>
        /// Triggered when the map has been tapped.
        /// </summary>
        public event EventHandler<GestureEventArgs> MapTapped;

        /// <summary>
        /// Invoked when the radar has been tapped.
        /// </summary>
        public event EventHandler RadarTapped;

        /// <summary>
        /// Invoked when a map object has been tapped/pressed.
        /// </summary>
        /// <remarks>The object which triggered the event is available in <see cref="MapObjectTappedEventArgs.TargetObject" />.</remarks>
        public new event EventHandler<MapObjectTappedEventArgs> ItemTapped;

        /// <summary>
        /// Invoked when a scene has become either visible or invisible.
        /// </summary>
        /// <remarks><seealso cref="InSightMarkersEventArgs"/></remarks>
        public event EventHandler<InSightMarkersEventArgs> ItemsSceneVisibilityChanged;

        /// <summary>
        /// Invoked when the underlying Phone camera has been changed.
        /// </summary>
        /// <seealso cref="CameraStatus"/>
        /// <seealso cref="Camera.Status"/>
        public event EventHandler<CameraStatusEventArgs> CameraStatusChanged;

        /// <summary>
        /// Occurs when the target zoom level of the map has changed.
        /// </summary>
        public event EventHandler<MapZoomLevelChangedEventArgs> MapTargetZoomLevelChanged;

        /// <summary>
        /// Instantiates a new AR control.
        /// </summary>
        public MapsArControl()
        {
        }

        /// <summary>
        /// Finalizes the instance.
        /// </summary>
        ~MapsArControl()
        {
        }

        /// <inheritdoc />
        public ArContext ArContext
        {
            get { return (ArContext)GetValue(ArContextProperty); }
            set { SetValue(ArContextProperty, value); }
        }

        /// <inheritdoc />
        public Visibility ContentVisibility
        {
            get
            {
                return ObjectToVisibility(GetValue(ContentVisibilityProperty));
            }
            set { SetValue(ContentVisibilityProperty, value); }
        }

        /// <inheritdoc />
        public PageOrientation Orientation
        {
            get { return (PageOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <inheritdoc />
        public SupportedPageOrientation SupportedOrientations
        {
            get { return (SupportedPageOrientation)GetValue(SupportedOrientationsProperty); }
            set { SetValue(SupportedOrientationsProperty, value); }
        }

        /// <summary>
        /// Gets the state of AR experience.
        /// </summary>
        public LiveSightStatus CurrentState
        {
            get { return lastLiveSightStatus; }
        }

        /// <summary>
        /// Gets if the AR experience has been started.
        /// </summary>
        public bool IsStarted
        {
            // Stopping still counts as started.
            get { return (ControlStatus != Status.Stopped); }
        }

        /// <summary>
        /// Gets if the AR experience is started and in live mode.
        /// </summary>
        public bool IsInLiveMode
        {
            // True for every started status except Playback, including PlaybackStarting and
            // Stopping.
            get { return (IsStarted && CurrentState != LiveSightStatus.Playback); }
        }

        /// <summary>
        /// Gets if the AR experience is in playback mode.
        /// </summary>
        public bool IsInPlaybackMode
        {
            get { return (CurrentState == LiveSightStatus.Playback); }
        }

        /// <summary>
        /// Gets if the AR experience has started to start the playback mode.
        /// </summary>
        public bool IsPlaybackModeStarting
        {
            get { return (CurrentState == LiveSightStatus.PlaybackStarting); }
        }

        /// <summary>
        /// Gets the geographic location when the playback has been started.
        /// </summary>
        public GeoCoordinate PlaybackLocation
        {
            get { return BulletTimeLocation; }
        }

        /// <summary>
        /// Gets the bullet time measure value when the playback has been started.
        /// </summary>
        public double PlaybackMeasure
        {
            get { return BulletTimeMeasure; }
        }

        /// <inheritdoc />
        public Camera.Status CameraStatus
        {
            get
            {
                if (CoreControl != null)
                {
                    return CoreControl.CameraStatus;
                }

                // Without a core control, the camera is reported as closed.
                return Camera.Status.Closed;
            }
        }

        /// <inheritdoc />
        public void Initialize()
        {
            ArContext arContext = ArContext;

            // Initialize requires both the context and its map, and throws when either is missing.
            if (arContext == null ||
                arContext.Map == null)
            {
                throw new NullReferenceException("NullReferenceException: ArContext or ArContext.Map is null.");
            }

            // Removing before adding keeps exactly one subscription when Initialize runs more than
            // once.
            arContext.VisibleSizeChanged -= OnVisibleSizeChanged;
            arContext.VisibleSizeChanged += OnVisibleSizeChanged;

            BindEvents();

            Init(arContext, Utils.ToArOrientation(Orientation));

            // The roll opacity hint is on only when both portrait and landscape are supported.
            // UpdateSupportedOrientations keeps it in step later.
            LayoutControl.IsRollOpacityHintEnabled = (SupportedOrientations == SupportedPageOrientation.PortraitOrLandscape);
        }

        /// <inheritdoc />
        public void Uninitialize()
        {
            var arContext = ArContext;
            // A null context is tolerated here, and the remaining teardown still runs.
            if (arContext != null)
            {
                arContext.VisibleSizeChanged -= OnVisibleSizeChanged;
            }

            UnbindEvents();

            Uninit();
        }

        /// <inheritdoc />
        public void BeginEnterAr()
        {
            // A call while already started, including during Stopping or playback, only resumes
            // sensors and the AR layout. No handlers are added again.
            if (IsStarted)
            {
                // Continue previous AR experience or activate it.
                if (IsInLiveMode)
                {
                    CoreControl.ResumeSensors(Sensors.Sensor.All, true);
                }
                if (ControlStatus == Status.MapAr || ControlStatus == Status.DirectAr ||
                    ControlStatus == Status.BulletTimeAr)
                {
                    if (IsInLiveMode)
                    {
                        RestoreArLayout();
                    }
                }

                return;
            }

            // Start a new AR experience.
            var arContext = ArContext;
            if (arContext == null ||
                arContext.Map == null)
            {
                throw new NullReferenceException("Invalid ar arcontext. Control not initialized?");
            }

            var activationAnimation = arContext.ActivationAnimation;
            var animateActivation = (activationAnimation == ActivationAnimation.Cropping);

            var map = arContext.Map;
            SetupMapForAr();

            // Bind events directly from here for Mapsar related events.
            ArMapTapped += OnArMapTapped;
            // Each handler added here is removed later: ArMapTapped in BeginExitAr, the touch
            // handler in RestoreMapState, the rest in OnStopped. None is removed before being
            // added, so this block relies on the IsStarted check above to run only from a stopped
            // control.
            map.TouchFrameEventReported += OnTouchFrameEventReported;
            StatusChanging += OnArControlStatusChanging;
            StatusChanged += OnArControlStatusChanged;
            ArMapTargetZoomLevelChanged += FireMapTargetZoomLevelChanged;
            LayoutControl.ItemTapped += FireItemTappedEvent;
            LayoutControl.RadarTapped += FireRadarTappedEvent;
            LayoutControl.ItemsSceneVisibilityChanged += FireItemsSceneVisibilityChangedEvent;

            // Saved before the starting status change switches heading-up off, so exit can restore
            // it. OnStopped clears it again.
            KeepHeadingOnExit = arContext.Map.IsHeadsUp;
            IsMapOwned = true;
            if (animateActivation)
            {
                // Lock first, then force visible. UnlockContentVisibility reverses the toggle once
                // the animation has finished.
                IsContentVisibilityLocked = true;
                if (ContentVisibility == Visibility.Collapsed)
                {
                    ToggleContentVisibility(true);
                }
            }
            Start(animateActivation);
        }

        /// <inheritdoc />
        public void BeginExitAr()
        {
            var arContext = ArContext;
            if (arContext == null ||
                arContext.Map == null)
            {
                throw new NullReferenceException("Invalid ar arcontext. Control not initialized?");
            }

            var animateDeactivation = (arContext.ActivationAnimation == ActivationAnimation.Cropping);

            // A control that was never started has nothing to stop, so only the context and camera
            // handlers are detached. The context check above still throws first when the context
            // or map is missing.
            if (!IsStarted)
            {
                Uninitialize();
                return;
            }

            // Stop receiving Map related events.
            ArMapTapped -= OnArMapTapped;

            // With the cropping animation, stopping is begun only from a running status. A repeat
            // call while Stopping or Stopped does nothing here.
            if (animateDeactivation)
            {
                if (ControlStatus != Status.Stopped &&
                    ControlStatus != Status.Stopping)
                {
                    // Content visibility is locked and forced visible so the animation can play.
                    // UnlockContentVisibility reverts it when the animation ends.
                    IsContentVisibilityLocked = true;
                    if (ContentVisibility == Visibility.Collapsed)
                    {
                        ToggleContentVisibility(true);
                    }
                    BeginStop();
                }
            }
            else
            {
                Stop();
            }

            // Either stop path can leave the control Stopped by the time it returns. Completion
            // then runs here: Uninitialize, then OnStopped, which detaches the handlers and
            // restores the map.
            if (ControlStatus == Status.Stopped)
            {   // Always do this if all layouts end up closed.
                OnStopCompleted();
            }
        }

        /// <inheritdoc />
        public void ExitPlaybackMode()
        {
            // Does nothing unless playback is fully running. PlaybackStarting is not covered.
            if (!IsInPlaybackMode)
            {
                return;
            }

            ExitBulletTime();
        }

        /// <inheritdoc />
        public void ToBackground()
        {
            // When not started, sensors are stopped outright. When started, texture updates and
            // map ownership are released, and sensors are suspended only outside playback.
            if (!IsStarted)
            {
                CoreControl.StopSensors(Sensors.Sensor.All);
                return;
            }

            IsTexturesUpdateSuspended = true;

            IsMapOwned = false;

            if (IsInPlaybackMode)
            {
                // Resume sensors when the bullet time mode is stopped.
                return;
            }

            CoreControl.SuspendSensors(Sensors.Sensor.All, true);
        }

        /// <inheritdoc />
        public void ToForeground()
        {
            if (!IsStarted)
            {
                CoreControl.StartSensors(Sensors.Sensor.All, true);
                return;
            }

            IsTexturesUpdateSuspended = false;

            IsMapOwned = true;

            // This also covers PlaybackStarting, which IsInPlaybackMode alone does not.
            if (IsPlaybackModeStarting ||
                IsInPlaybackMode)
            {
                // Sensors will be activated once those status changes.
                return;
            }

            // Sensors are started before they are resumed.
            CoreControl.StartSensors(Sensors.Sensor.All, true);
            CoreControl.ResumeSensors(Sensors.Sensor.All, true);
        }

        /// <inheritdoc />
        public void Activate()
        {
            // In playback, sensors stay off until bullet time ends, so nothing is started here.
            if (IsInPlaybackMode)
            {
                // Sensors won't be activated while in playback mode.
                return;
            }

            CoreControl.StartSensors(Sensors.Sensor.All, true);

            // Resume runs only in live mode. IsInLiveMode is false whenever the control is
            // stopped.
            if (IsInLiveMode)
            {
                CoreControl.ResumeSensors(Sensors.Sensor.All, true);
            }
        }

        /// <inheritdoc />
        public void Deactivate()
        {
            if (IsInLiveMode)
            {
                CoreControl.SuspendSensors(Sensors.Sensor.None, true);
            }

            // Sensors are stopped in every mode, after the live-mode suspend.
            CoreControl.StopSensors(Sensors.Sensor.All);
        }

        /// <inheritdoc />
        public double ArMapMaskXRadius(double width, double height, PageOrientation targetOrientation)
        {
            return FlatMapMaskXRadius(width, height, Utils.ToArOrientation(targetOrientation));
        }

        /// <inheritdoc />
        public double ArMapMaskYRadius(double width, double height, PageOrientation targetOrientation)
        {
            return FlatMapMaskYRadius(width, height, Utils.ToArOrientation(targetOrientation));
        }

        /// <inheritdoc />
        protected override void OnBulletTimeStarted()
        {
            // Reset on success. The flag is consumed when OnArControlStatusChanged sees
            // LiveSight→Playback.
            bulletTimeFailed = false;
            base.OnBulletTimeStarted();
        }

        /// <inheritdoc />
        protected override void OnBulletTimeFailed()
        {
            // Set so that OnArControlStatusChanged drops the LiveSight→Playback state event.
            bulletTimeFailed = true;
            base.OnBulletTimeFailed();
        }

        /// <inheritdoc />
        protected override void UnlockContentVisibility()
        {
            if (!IsContentVisibilityLocked)
            {
                return;
            }

            // Zoom animation has been finished. As visibility has previously been reversed,
            // reverse it again here.
            ToggleContentVisibility(ContentVisibility == Visibility.Visible);

            base.UnlockContentVisibility();
        }

        /// <summary>
        /// Maps a given <see cref="ArControl.Status"/> into a <see cref="LiveSightStatus"/> counterpart.
        /// </summary>
        /// <param name="arStatus">Value to map.</param>
        /// <returns>Mapped status in pre-0.9 scheme.</returns>
        private static LiveSightStatus ArControlStatusToLiveSightStatus(Status arStatus)
        {
            // Stopped, and any status not listed below, map to Stopped.
            LiveSightStatus result = LiveSightStatus.Stopped;

            switch (arStatus)
            {
                case Status.Stopping:
                    result = LiveSightStatus.Stopping;
                    break;

                case Status.DirectAr:
                    result = LiveSightStatus.LiveSight;
                    break;

                case Status.StartingNoAnimation:
                case Status.StartingWithAnimation:
                    result = LiveSightStatus.Starting;
                    break;

                // ClippingMap already counts as Started, one step ahead of LiveSight.
                case Status.ClippingMap:
                    result = LiveSightStatus.Started;
                    break;

                case Status.MapAr:
                    result = LiveSightStatus.Map;
                    break;

                case Status.BulletTimeAr:
                    result = LiveSightStatus.Playback;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Converts a given object into a <see cref="Visibility"/> value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>Converted value.</returns>
        private static Visibility ObjectToVisibility(object value)
        {
            Visibility visibility = Visibility.Collapsed;

            // Strings must match the enum name exactly, e.g. "Visible" gives Visible, while
            // "visible" or "Collapsed" gives Collapsed. Null or any other type also gives
            // Collapsed.
            if (value is string)
            {
                if (value as string == Visibility.Visible.ToString())
                {
                    visibility = Visibility.Visible;
                }
            }
            else if (value is Visibility)
            {
                visibility = (Visibility)value;
            }

            return visibility;
        }

        /// <summary>
        /// Called when the <see cref="ArContext"/> of an <see cref="MapsArControl"/> has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Event parameter.</param>
        private static void OnArContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var instance = sender as MapsArControl;
            if (instance != null)
            {
                instance.ContextChanged(args.OldValue as ArContext, args.NewValue as ArContext);
            }
        }

        /// <summary>
        /// Called when the visibility of the content of an <see cref="MapsArControl"/> has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Event parameter.</param>
        private static void OnContentVisibilityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var instance = sender as MapsArControl;
            // While visibility is locked, changes are not applied. UnlockContentVisibility applies
            // the value current at that point.
            if (instance == null || instance.IsContentVisibilityLocked)
            {
                return;
            }

            Visibility newVisibility = ObjectToVisibility(args.NewValue);
            Visibility oldVisibility = ObjectToVisibility(args.OldValue);

            // The content is toggled only on an actual change of visibility.
            if (newVisibility != oldVisibility)
            {
                instance.ToggleContentVisibility(newVisibility == Visibility.Visible);
            }
        }

        /// <summary>
        /// Called when the orientation of an <see cref="MapsArControl"/> has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Event parameter.</param>
        private static void OnOrientationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var instance = sender as MapsArControl;
            if (instance == null)
            {
                return;
            }

            instance.UpdateOrientation((PageOrientation)args.NewValue);
        }

        /// <summary>
        /// Called when the supported orientations of an <see cref="MapsArControl"/> has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Event parameter.</param>
        private static void OnSupportedOrientationsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var instance = sender as MapsArControl;
            if (instance == null)
            {
                return;
            }

            instance.UpdateSupportedOrientations((SupportedPageOrientation)args.NewValue);
        }

        /// <summary>
        /// Binds the events relevant to the control.
        /// </summary>
        private void BindEvents()
        {
            // Unbinding first keeps a single camera subscription across repeated calls.
            UnbindEvents();

            if (CoreControl == null)
            {
                return;
            }

            CoreControl.CameraStatusChanged += OnCameraStatusChanged;
        }

        /// <summary>
        /// Unbinds the events of the control.
        /// </summary>
        private void UnbindEvents()
        {
            if (CoreControl == null)
            {
                return;
            }

            CoreControl.CameraStatusChanged -= OnCameraStatusChanged;
        }

        /// <summary>
        /// Setups the map environment for the AR.
        /// </summary>
        private void SetupMapForAr()
        {
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Restores the probably modified states of a given map.
        /// </summary>
        /// <param name="map">The map to restore.</param>
        private void RestoreMapState(MapControl map)
        {
            if (map == null)
                return;

            map.TouchFrameEventReported -= OnTouchFrameEventReported;
        }

        /// <summary>
        /// Fires the <see cref="StateChanged"/> event.
        /// </summary>
        /// <param name="from">Old status.</param>
        /// <param name="to">New status.</param>
        private void FireStatusChanged(LiveSightStatus from, LiveSightStatus to)
        {
            // Stored before handlers run, so CurrentState already returns the new status inside
            // them.
            lastLiveSightStatus = to;

            EventHandler<LiveSightStatusEventArgs> handler = StateChanged;

            if (handler != null)
            {
                handler(this, new LiveSightStatusEventArgs(from, to));
            }
        }

        /// <summary>
        /// Gets called when the data context of this experience has been changed.
        /// </summary>
        /// <param name="oldArContext">Old context.</param>
        /// <param name="newArContext">New context.</param>
        private void ContextChanged(ArContext oldArContext, ArContext newArContext)
        {
            if (oldArContext != null)
            {
                oldArContext.VisibleSizeChanged -= OnVisibleSizeChanged;
                if (IsStarted)
                {
                    RestoreMapState(oldArContext.Map);
                }
            }

            if (newArContext == null)
            {
                return;
            }

            // Remove-then-add keeps a single subscription even if the same context is assigned
            // again.
            newArContext.VisibleSizeChanged -= OnVisibleSizeChanged;
            newArContext.VisibleSizeChanged += OnVisibleSizeChanged;
        }

        /// <summary>
        /// Updates orientation.
        /// </summary>
        /// <param name="orientation">Orientation.</param>
        private void UpdateOrientation(PageOrientation orientation)
        {
            base.Orientation = Utils.ToArOrientation(orientation);
        }

        /// <summary>
        /// Updates supported orientations.
        /// </summary>
        /// <param name="supportedOrientations">Supported orientations.</param>
        private void UpdateSupportedOrientations(SupportedPageOrientation supportedOrientations)
        {
            LayoutControl.IsRollOpacityHintEnabled = (supportedOrientations == SupportedPageOrientation.PortraitOrLandscape);
        }

        private void FireMapTargetZoomLevelChanged(object sender, MapZoomLevelChangedEventArgs args)
        {
            EventHandler<MapZoomLevelChangedEventArgs> handler = MapTargetZoomLevelChanged;
            if (handler == null)
                return;

            handler(this, args);
        }

        private void FireMapTappedEvent(GestureEventArgs e)
        {
            EventHandler<GestureEventArgs> handler = MapTapped;
            if (handler == null)
                return;

            handler(this, e);
        }

        private void FireRadarTappedEvent(object sender, EventArgs e)
        {
            EventHandler handler = RadarTapped;
            if (handler == null)
                return;

            handler(this, e);
        }

        private void FireItemTappedEvent(IMarker item)
        {
            EventHandler<MapObjectTappedEventArgs> handler = ItemTapped;
            if (handler == null)
                return;

            handler(this, new MapObjectTappedEventArgs(item));
        }

        private void FireItemsSceneVisibilityChangedEvent(object sender, InSightMarkersEventArgs args)
        {
            EventHandler<InSightMarkersEventArgs> handler = ItemsSceneVisibilityChanged;
            if (handler == null)
                return;

            handler(this, args);
        }

        /// <summary>
        /// Called when the whole AR experience has been stopped, e.g. if the radar layout has been hidden.
        /// Most of the time that's when user has left AR view.
        /// </summary>
        /// <remarks>This calls always <see cref="OnStopped"/> too.</remarks>
        private void OnStopCompleted()
        {
            Uninitialize();
            OnStopped();
        }

        /// <summary>
        /// Called when the control has been fully stopped.
        /// </summary>
        private void OnStopped()
        {
            StatusChanging -= OnArControlStatusChanging;
            StatusChanged -= OnArControlStatusChanged;
            ArMapTargetZoomLevelChanged -= FireMapTargetZoomLevelChanged;
            LayoutControl.ItemTapped -= FireItemTappedEvent;
            LayoutControl.RadarTapped -= FireRadarTappedEvent;
            LayoutControl.ItemsSceneVisibilityChanged -= FireItemsSceneVisibilityChangedEvent;

            var arContext = ArContext;
            if (arContext != null)
            {
                var map = arContext.Map;
                RestoreMapState(map);
                // The control is collapsed only when a context is still set.
                Visibility = Visibility.Collapsed;
            }

            // There is a bug in map API which resets heading mode when ArControl stops.
            KeepHeadingOnExit = false;
        }

        /// <summary>
        /// Called when the AR map has been tapped.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameter.</param>
        private void OnArMapTapped(object sender, GestureEventArgs e)
        {
            FireMapTappedEvent(e);
        }

        /// <summary>
        /// Called when the touch frame event of the attached map has been reported
        /// to realize the underlying map gestures.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event parameter.</param>
        private void OnTouchFrameEventReported(object sender, MapGestureEventArgs args)
        {
            if (args != null)
            {
                // While the control is started, the gesture is marked handled so the map does not
                // act on it itself. Once stopped, gestures pass through to the map.
                args.Handled = IsStarted;
            }
        }

        /// <summary>
        /// Called when the AR control is in status change.
        /// </summary>
        /// <param name="from">Old status.</param>
        /// <param name="to">New status.</param>
        private void OnArControlStatusChanging(Status from, Status to)
        {
            if (from == Status.StartingWithAnimation ||
                from == Status.StartingNoAnimation)
            {
                if (to == Status.MapAr || to == Status.DirectAr || to == Status.ClippingMap)
                {
                    // Reaching DirectAr straight from a starting status means the animation was
                    // cut short. Started is raised here so listeners see Starting→Started before
                    // the changed handler reports Started→LiveSight.
                    if (to == Status.DirectAr)
                    {   // Animation has been skipped (invoked before animation has been finished).
                        FireStatusChanged(LiveSightStatus.Starting, LiveSightStatus.Started);

                        // ControlStatus is read again after raising the event, because a
                        // StateChanged handler may have moved the control on. The map setup below
                        // runs only if DirectAr still holds.
                        if (ControlStatus != Status.DirectAr)
                        {
                            return;
                        }
                    }

                    // Entering AR turns off tracking and heading-up and shows the cone. The
                    // heading-up state was saved in KeepHeadingOnExit by BeginEnterAr before this,
                    // so exit can put it back.
                    var arContext = ArContext;
                    if (arContext != null && arContext.Map != null)
                    {
                        arContext.Map.IsTracking = false;
                        arContext.Map.IsHeadsUp = false;
                        arContext.Map.IsConeVisible = true;
                    }
                }
            }
            else if (from == Status.DirectAr && to == Status.BulletTimeAr)
            {
                // Cleared at the start of each bullet time attempt so a failure from an earlier
                // attempt is not counted against this one.
                bulletTimeFailed = false;
                // Support the old behaviour on 0.9
                FireStatusChanged(LiveSightStatus.LiveSight, LiveSightStatus.PlaybackStarting);
            }
            else if (from == Status.BulletTimeAr && to == Status.DirectAr &&
                     lastLiveSightStatus != LiveSightStatus.PlaybackStarting)
            {
                FireStatusChanged(LiveSightStatus.Playback, LiveSightStatus.LiveSightResuming);
            }
        }

        /// <summary>
        /// Called when the AR control has changed its status.
        /// </summary>
        /// <param name="from">Old status.</param>
        /// <param name="to">New status.</param>
        private void OnArControlStatusChanged(Status from, Status to)
        {
            if (to == Status.Stopped)
            {
                var arContext = ArContext;
                if (arContext != null &&
                    arContext.Map != null)
                {
                    // Cone and heading-up return to the state saved on entry, and tracking is
                    // always turned back on. SetView with the map's own center, zoom and heading
                    // reapplies the current view.
                    arContext.Map.IsConeVisible = KeepHeadingOnExit;
                    arContext.Map.IsTracking = true;
                    arContext.Map.IsHeadsUp = KeepHeadingOnExit;
                    arContext.Map.SetView(MapAnimationKind.Linear, arContext.Map.Center, arContext.Map.ZoomLevel,
                                          arContext.Map.Heading);
                }

                // BeginExitAr also calls this completion when it finds the control already Stopped
                // on return.
                OnStopCompleted();
            }
            else if (from == Status.DirectAr && to == Status.MapAr)
            {   // Show radar.
                StopArLayout(true);
            }
            else if ((from == Status.MapAr || from == Status.StartingNoAnimation || from == Status.ClippingMap) &&
                     to == Status.DirectAr)
            {   // Continue.
                StartArLayout(true);
            }

            LiveSightStatus lastStatus = ArControlStatusToLiveSightStatus(from);
            LiveSightStatus currentStatus = ArControlStatusToLiveSightStatus(to);

            // Steps between internal statuses with the same LiveSight value raise nothing, e.g.
            // StartingNoAnimation→StartingWithAnimation (both Starting). The layout switches above
            // still run before this check.
            if (lastStatus == currentStatus)
            {
                return;
            }

            bool suppress = false;
            // Playback→LiveSight is reported with a finer source status. If playback never got
            // past PlaybackStarting, listeners get PlaybackStarting→LiveSight. Otherwise
            // OnArControlStatusChanging has already raised Playback→LiveSightResuming, so this
            // raises LiveSightResuming→LiveSight.
            if (lastStatus == LiveSightStatus.Playback && currentStatus == LiveSightStatus.LiveSight)
            {
                if (lastLiveSightStatus == LiveSightStatus.PlaybackStarting)
                {
                    lastStatus = LiveSightStatus.PlaybackStarting;
                }
                else
                {
                    lastStatus = LiveSightStatus.LiveSightResuming;
                }
            }
            else if (lastStatus == LiveSightStatus.LiveSight && currentStatus == LiveSightStatus.Playback)
            {
                if (!bulletTimeFailed)
                {
                    lastStatus = LiveSightStatus.PlaybackStarting;
                }
                else
                {
                    suppress = true;
                }

                bulletTimeFailed = false;
            }
            else if (lastStatus == LiveSightStatus.Starting && currentStatus == LiveSightStatus.LiveSight)
            {
                lastStatus = LiveSightStatus.Started;
            }

            if (!suppress)
            {
                FireStatusChanged(lastStatus, currentStatus);
            }
        }

        /// <summary>
        /// Called when the visible size of the context has changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameter.</param>
        private void OnVisibleSizeChanged(object sender, EventArgs e)
        {
            var context = sender as ArContext;
            if (context == null)
            {
                return;
            }

            ResizeControl(context.VisibleSize);
        }

        /// <summary>
        /// Called when the <see cref="CoreControl"/> has changed its <see cref="CoreControl.CameraStatus"/>.
        /// </summary>
        /// <param name="status">New status.</param>
        private void OnCameraStatusChanged(Camera.Status status)
        {
            EventHandler<CameraStatusEventArgs> handler = CameraStatusChanged;

            if (handler != null)
                handler(this, new CameraStatusEventArgs(status));
        }
    }
}
