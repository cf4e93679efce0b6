/*
 * Tracks whether five conditions needed for the live AR view (positioning, zoom/center, compass,
 * camera and map size) are met, keeps them as combined flags in ReadyComponents, and reports each
 * condition's state through the Progress event. Start subscribes to location, camera, compass and
 * size events, recomputes the flags from current status, replays Ready reports, raises
 * ReadyComponentsChanged, and then runs a check per condition unless all are already set. A check
 * either reports a final state at once, or reports Waiting and arms a one-shot DispatcherTimer
 * whose tick reports Error (or Disabled) if the flag is still unset. The matching status event
 * later sets or clears the flag and stops that timer. The zoom/center check only proceeds once
 * positioning is set, so it normally completes from the location Ready handler, and Stop unhooks
 * every handler and timer.
 */
using System;
using System.Device.Location;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld.AugmentedReality.Controls;
using CydeNo.OneWorld.AugmentedReality.Events;
using CydeNo.OneWorld.AugmentedReality.Services;

namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    /// <summary>
    /// Monitor the AR conditions of the <see cref="MapControl"/> and <see cref="MapsArContext"/>
    /// </summary>
    internal class ArConditionMonitor
    {
        /// <summary>
        /// positioning initialize timeout default 15
        /// </summary>
        private const int PositioningTimeout = 15;

        /// <summary>
        /// zoom and center timeout default 5
        /// </summary>
        private const int ZoomAndCenterTimeout = 5;

        /// <summary>
        /// Timer for checking if the camera needs to be restarted
        /// </summary>
        private const double CameraTimeout = 10;

        /// <summary>
        /// Timer for checking if more compass calibration is needed
        /// </summary>
        private const double CompassTimeout = 5;

        /// <summary>
        /// Timer for checking if LiveSight size is valid
        /// </summary>
        private const double SizeTimeout = 3;

        private readonly MapControl mapControl;
        private readonly MapsArControl arControl;
        private readonly DispatcherTimer cameraTimer;
        private readonly DispatcherTimer positioningTimer;
        private readonly DispatcherTimer zoomAndCenterTimer;
        private readonly DispatcherTimer compassTimer;
        private readonly DispatcherTimer sizeTimer;
        /// <summary>
        /// Used only by the ReadyComponents setter, so the store and the change notification happen
        /// under one lock.
        /// </summary>
        private readonly object readyComponentsLock = new object();

        /// <summary>
        /// Starts as a no-op delegate that stays in the chain because no outside code can remove
        /// it, so invoking the field directly never meets null even after every subscriber has
        /// left.
        /// </summary>
        private EventHandler<LiveSightMonitoredComponents> readyComponentsChanged = (param0, param1) => { };
        private ArConditionProgressEventHandler progress = (param0, param1) => { };
        /// <summary>
        /// Combined flags read through IsSet and replaced through Set/Clear; the setter must be
        /// used so that changes raise readyComponentsChanged.
        /// </summary>
        private LiveSightMonitoredComponents readyComponents;

        /// <summary>
        /// Initializes a new instance of the ArConditionMonitor class.
        /// </summary>
        /// <param name="mapControl">The map control</param>
        /// <param name="arControl">AR control</param>
        public ArConditionMonitor(MapControl mapControl, MapsArControl arControl)
        {
            this.mapControl = mapControl;
            this.arControl = arControl;

            // Runs before the timers exist; IgnoreZoomLevel is still false here, so ZoomLevel is
            // never set by this first pass, and only the no-op handler sees the change
            // notifications.
            this.UpdateReadyComponents();

            // Each timer is a timeout in seconds: camera 10, positioning 15, zoom/center 5,
            // compass 5, size 3; handlers are attached to Tick only while a check is waiting.
            this.cameraTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(CameraTimeout) };
            this.positioningTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(PositioningTimeout) };
            this.zoomAndCenterTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ZoomAndCenterTimeout) };
            this.compassTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(CompassTimeout) };
            this.sizeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(SizeTimeout) };
        }

        /// <summary>
        /// Event fired when the ready components is changed
        /// </summary>
        public event EventHandler<LiveSightMonitoredComponents> ReadyComponentsChanged
        {
            add
            {
                EventHandler<LiveSightMonitoredComponents> handler;
                EventHandler<LiveSightMonitoredComponents> newHandler;

                // Lock-free add: read the current chain, build the combined chain, and swap it in
                // only if the field still holds what was read; otherwise another add or remove ran
                // in between, so retry to avoid losing a handler.
                do
                {
                    handler = this.readyComponentsChanged;
                    newHandler = (EventHandler<LiveSightMonitoredComponents>)Delegate.Combine(handler, value);
                }
                while (Interlocked.CompareExchange(ref this.readyComponentsChanged, newHandler, handler) != handler);
            }

            remove
            {
                EventHandler<LiveSightMonitoredComponents> handler;
                EventHandler<LiveSightMonitoredComponents> newHandler;

                // Same compare-and-swap loop as add, using Delegate.Remove so concurrent removals
                // cannot overwrite each other.
                do
                {
                    handler = this.readyComponentsChanged;
                    newHandler = (EventHandler<LiveSightMonitoredComponents>)Delegate.Remove(handler, value);
                }
                while (Interlocked.CompareExchange(ref this.readyComponentsChanged, newHandler, handler) != handler);
            }
        }

        /// <summary>
        /// Event fired when the progress of a condition changes
        /// </summary>
        public event ArConditionProgressEventHandler Progress
        {
            add
            {
                ArConditionProgressEventHandler handler;
                ArConditionProgressEventHandler newHandler;

                // Same lock-free pattern as ReadyComponentsChanged, applied to the progress chain.
                do
                {
                    handler = this.progress;
                    newHandler = (ArConditionProgressEventHandler)Delegate.Combine(handler, value);
                }
                while (Interlocked.CompareExchange(ref this.progress, newHandler, handler) != handler);
            }

            remove
            {
                ArConditionProgressEventHandler handler;
                ArConditionProgressEventHandler newHandler;

                do
                {
                    handler = this.progress;
                    newHandler = (ArConditionProgressEventHandler)Delegate.Remove(handler, value);
                }
                while (Interlocked.CompareExchange(ref this.progress, newHandler, handler) != handler);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is monitoring
        /// </summary>
        public bool IsMonitoring { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether to ignore if the zoom level is enough
        /// </summary>
        public bool IgnoreZoomLevel { get; set; }

        /// <summary>
        /// Gets the conditions that have been synced
        /// </summary>
        public LiveSightMonitoredComponents ReadyComponents
        {
            get
            {
                return this.readyComponents;
            }

            private set
            {
                // Unchanged values raise no event; this comparison runs before the lock is taken.
                if (this.readyComponents == value)
                {
                    return;
                }

                var taken = false;
                try
                {
                    // The ref-flag overload sets taken only once the lock is held, so finally
                    // releases it only when it was acquired; subscribers run while the lock is
                    // held.
                    Monitor.Enter(this.readyComponentsLock, ref taken);
                    this.readyComponents = value;
                    this.readyComponentsChanged(this, value);
                }
                finally
                {
                    if (taken)
                    {
                        Monitor.Exit(this.readyComponentsLock);
                    }
                }
            }
        }

        /// <summary>
        /// Start Monitoring
        /// </summary>
        public void Start()
        {
            // Repeated calls are ignored until Stop clears the flag.
            if (this.IsMonitoring)
            {
                return;
            }

            this.IsMonitoring = true;
            this.mapControl.LocationSource.StatusChanged += this.OnLocationSourceStatusChanged;
            this.arControl.CameraStatusChanged += this.OnCameraStatusChanged;
            this.mapControl.CompassService.CompassCalibrationStateChanged += this.OnCompassCalibrationStateChanged;
            this.mapControl.SizeChanged += this.OnMapControlSizeChanged;

            // Recomputed because status or IgnoreZoomLevel may have changed since construction or
            // since the last Stop.
            this.UpdateReadyComponents();
            this.TriggerComponentProgressEvents();
            // Raised explicitly so subscribers get a current snapshot even when the setter above
            // fired nothing because the flags did not change.
            this.readyComponentsChanged(this, this.ReadyComponents);

            // Everything already met: no checks run and no timer is armed.
            if (this.ReadyComponents == LiveSightMonitoredComponents.All)
            {
                return;
            }

            // CheckZoomAndCenter returns early unless Positioning is set, so on a cold start it
            // does nothing here and runs later from OnLocationSourceStatusChanged.
            this.CheckPositioning();
            this.CheckZoomAndCenter();
            this.CheckCompass();
            this.CheckCamera();
            this.CheckSize();
        }

        /// <summary>
        /// Stop Monitoring
        /// </summary>
        public void Stop()
        {
            // IsMonitoring is not checked first, so Stop can be called at any time.
            this.IsMonitoring = false;
            this.StopTimers();
            this.mapControl.LocationSource.StatusChanged -= this.OnLocationSourceStatusChanged;
            this.arControl.CameraStatusChanged -= this.OnCameraStatusChanged;
            this.mapControl.SizeChanged -= this.OnMapControlSizeChanged;
            this.mapControl.CompassService.CompassCalibrationStateChanged -= this.OnCompassCalibrationStateChanged;
            // ViewChanged is subscribed only by CheckZoomAndCenter, so it is detached here in case
            // the view change never arrived.
            this.mapControl.ViewChanged -= this.OnZoomAndCenterStatusChanged;
        }

        /// <summary>
        /// Check positioning condition and report progress
        /// </summary>
        private void CheckPositioning()
        {
            if (this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Positioning))
            {
                return;
            }

            // A disabled source is reported at once and no timer is armed.
            if (this.mapControl.LocationSource.Status == LocationStatus.Disabled)
            {
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Positioning, MonitoredComponentState.Disabled));
                return;
            }

            this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Positioning, MonitoredComponentState.Waiting));
            // Detach before attach so repeated checks keep exactly one Tick handler; the stop and
            // start re-arm the 15-second wait from this call.
            this.positioningTimer.Tick -= this.OnPositioningTimerTick;
            this.positioningTimer.SafeStop();
            this.positioningTimer.Tick += this.OnPositioningTimerTick;
            this.positioningTimer.SafeStart();
        }

        /// <summary>
        /// Check zoom and center condition and report progress
        /// </summary>
        private void CheckZoomAndCenter()
        {
            // Centering needs a known location, so this waits for Positioning; an already set
            // ZoomLevel needs no further work.
            if (!this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Positioning) || this.ReadyComponents.IsSet(LiveSightMonitoredComponents.ZoomLevel))
            {
                return;
            }

            // Sets the flag without a Ready progress report.
            if (this.IgnoreZoomLevel)
            {
                this.ReadyComponents = this.ReadyComponents.Set(LiveSightMonitoredComponents.ZoomLevel);
                return;
            }

            this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.ZoomLevel, MonitoredComponentState.Waiting));

            // The zoom is never lowered: current 12 with default 16 gives 16, while current 17
            // with default 16 keeps 17.
            var zoomLevel = Math.Max(this.mapControl.ZoomLevel, this.mapControl.LiveSight.Settings.LiveSightMapDefaultZoomLevel);
            var sourceLocation = this.mapControl.LocationSource.Location;
            // Visible pixel bounds shrunk by the controls margin, so a location hidden under
            // overlaid controls does not count as on screen.
            var viewportPixelBounds = MapMathHelper.GetAdjustedViewPixelBounds(this.mapControl.GetViewPixelBounds(), this.mapControl.ControlsMargin);

            // Ready at once only when the control has a non-zero size, the location is known, and
            // its viewport point lies inside the adjusted bounds; otherwise the next ViewChanged
            // or a 5-second timeout decides.
            if (this.mapControl.ActualHeight > 0 && this.mapControl.ActualWidth > 0 && sourceLocation != null && !sourceLocation.IsUnknown && viewportPixelBounds.Contains(this.mapControl.ConvertGeoCoordinateToViewportPoint(sourceLocation)))
            {
                this.ReadyComponents = this.ReadyComponents.Set(LiveSightMonitoredComponents.ZoomLevel);
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.ZoomLevel, MonitoredComponentState.Ready));
            }
            else
            {
                // Subscribed before SetView below so the view change it triggers is caught; the
                // handler detaches itself after one call.
                this.mapControl.ViewChanged += this.OnZoomAndCenterStatusChanged;
                this.zoomAndCenterTimer.Tick -= this.OnZoomAndCenterTimerTick;
                this.zoomAndCenterTimer.SafeStop();
                this.zoomAndCenterTimer.Tick += this.OnZoomAndCenterTimerTick;
                this.zoomAndCenterTimer.SafeStart();
            }

            // Runs on both branches, so the map animates to the location and zoom even when the
            // condition was already met.
            this.mapControl.SetView(MapAnimationKind.Parabolic, sourceLocation, zoomLevel);
        }

        /// <summary>
        /// Check compass condition and report progress
        /// </summary>
        private void CheckCompass()
        {
            if (this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Compass))
            {
                return;
            }

            // Calibrating means Waiting with a 5-second timeout; NotCalibrated is an immediate
            // Error; any other uncalibrated state reports nothing here.
            if (this.mapControl.CompassService.CalibrationState == CompassService.CompassCalibrationState.Calibrating)
            {
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Compass, MonitoredComponentState.Waiting));
                // Same detach, re-attach and re-arm sequence as the positioning check.
                this.compassTimer.Tick -= this.OnCompassTimerTick;
                this.compassTimer.SafeStop();
                this.compassTimer.Tick += this.OnCompassTimerTick;
                this.compassTimer.SafeStart();
            }
            else if (this.mapControl.CompassService.CalibrationState == CompassService.CompassCalibrationState.NotCalibrated)
            {
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Compass, MonitoredComponentState.Error));
            }
        }

        /// <summary>
        /// Check size condition and report progress
        /// </summary>
        private void CheckSize()
        {
            // Without either control or the AR context the size cannot be measured, and the code
            // falls through to the Error branch below.
            var isReady = this.arControl != null && this.arControl.ArContext != null && this.mapControl != null;

            if (isReady)
            {
                // Unlike the other checks, this one has no early return when Size is already set,
                // so a resize below the minimum clears the flag again.
                isReady = this.IsMapSizeReadyForLiveSight();

                if (!isReady)
                {
                    // While the timer runs, further failing checks (for example a series of
                    // SizeChanged events) neither re-report Waiting nor attach a second handler;
                    // the 3 seconds count from the first failing check.
                    if (!this.sizeTimer.IsEnabled)
                    {
                        this.ReadyComponents = this.ReadyComponents.Clear(LiveSightMonitoredComponents.Size);
                        this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Size, MonitoredComponentState.Waiting));

                        this.sizeTimer.Tick += this.OnSizeTimerTick;
                        this.sizeTimer.SafeStart();
                    }

                    return;
                }

                // The size now fits, so the pending wait is cancelled before the flag is set.
                this.sizeTimer.Tick -= this.OnSizeTimerTick;
                this.sizeTimer.SafeStop();
            }

            if (isReady)
            {
                this.ReadyComponents = this.ReadyComponents.Set(LiveSightMonitoredComponents.Size);
            }
            else
            {
                this.ReadyComponents = this.ReadyComponents.Clear(LiveSightMonitoredComponents.Size);
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Size, MonitoredComponentState.Error));
            }
        }

        /// <summary>
        /// Test if the map control is ready to activate live sight
        /// </summary>
        /// <returns>true if the map control is ready</returns>
        private bool IsMapSizeReadyForLiveSight()
        {
            if (this.arControl != null && this.arControl.ArContext != null && this.mapControl != null)
            {
                // The render size minus the controls margin is compared with the minimum from the
                // AR context settings.
                var visibleSize = LiveSight.GetVisibleSize(this.mapControl.RenderSize, this.mapControl.ControlsMargin);
                var minRequiredSize = this.arControl.ArContext.Settings.MinimumLiveSightSize;

                // Both dimensions must meet the minimum: visible 480x300 against a 400x400 minimum
                // fails on height.
                return visibleSize.Width >= minRequiredSize.Width && visibleSize.Height >= minRequiredSize.Height;
            }

            return false;
        }

        /// <summary>
        /// Event handler fired when the map control is resized
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">SizeChangedEventArgs</param>
        private void OnMapControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each resize re-evaluates Size, which can set or clear the flag while monitoring
            // runs.
            this.CheckSize();
        }

        /// <summary>
        /// Check camera condition and report progress
        /// </summary>
        private void CheckCamera()
        {
            if (this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Camera))
            {
                return;
            }

            // Waiting is reported and a 10-second timeout is armed; OnCameraStatusChanged stops it
            // once the camera opens.
            this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Camera, MonitoredComponentState.Waiting));
            this.cameraTimer.Tick -= this.OnCameraTimerTick;
            this.cameraTimer.SafeStop();
            this.cameraTimer.Tick += this.OnCameraTimerTick;
            this.cameraTimer.SafeStart();
        }

        /// <summary>
        /// Update <see cref="ReadyComponents"/> via condition status
        /// </summary>
        private void UpdateReadyComponents()
        {
            // Each assignment goes through the setter, so one call can raise
            // ReadyComponentsChanged up to five times, once per flag that actually changes.
            this.ReadyComponents = this.mapControl.LocationSource.Status == LocationStatus.Ready ? this.ReadyComponents.Set(LiveSightMonitoredComponents.Positioning) : this.ReadyComponents.Clear(LiveSightMonitoredComponents.Positioning);
            this.ReadyComponents = this.mapControl.CompassService.CalibrationState == CompassService.CompassCalibrationState.Calibrated ? this.ReadyComponents.Set(LiveSightMonitoredComponents.Compass) : this.ReadyComponents.Clear(LiveSightMonitoredComponents.Compass);
            this.ReadyComponents = this.IsMapSizeReadyForLiveSight() ? this.ReadyComponents.Set(LiveSightMonitoredComponents.Size) : this.ReadyComponents.Clear(LiveSightMonitoredComponents.Size);
            this.ReadyComponents = this.arControl.CameraStatus == Camera.Status.Opened ? this.ReadyComponents.Set(LiveSightMonitoredComponents.Camera) : this.ReadyComponents.Clear(LiveSightMonitoredComponents.Camera);

            // ZoomLevel is never cleared here; once set it stays set until something else clears
            // it.
            if (this.IgnoreZoomLevel)
            {
                this.ReadyComponents = this.ReadyComponents.Set(LiveSightMonitoredComponents.ZoomLevel);
            }
        }

        /// <summary>
        /// Cleanup and reset all timers
        /// </summary>
        private void StopTimers()
        {
            // Tick handlers are detached as well as stopped, so a later check that re-attaches
            // them ends up with a single handler.
            this.positioningTimer.Tick -= this.OnPositioningTimerTick;
            this.positioningTimer.SafeStop();

            this.zoomAndCenterTimer.Tick -= this.OnZoomAndCenterTimerTick;
            this.zoomAndCenterTimer.SafeStop();

            this.cameraTimer.Tick -= this.OnCameraTimerTick;
            this.cameraTimer.SafeStop();

            this.compassTimer.Tick -= this.OnCompassTimerTick;
            this.compassTimer.SafeStop();

            this.sizeTimer.Tick -= this.OnSizeTimerTick;
            this.sizeTimer.SafeStop();
        }

        /// <summary>
        /// Trigger component progress events
        /// </summary>
        private void TriggerComponentProgressEvents()
        {
            // Replays Ready only for flags already set; unset conditions get their Waiting,
            // Disabled or Error report from the checks Start runs next. Size is not among the
            // replayed conditions.
            Deployment.Current.Dispatcher.EnsureSync(() =>
            {
                if (this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Positioning))
                {
                    this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Positioning, MonitoredComponentState.Ready));
                }

                if (this.ReadyComponents.IsSet(LiveSightMonitoredComponents.ZoomLevel))
                {
                    this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.ZoomLevel, MonitoredComponentState.Ready));
                }

                if (this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Compass))
                {
                    this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Compass, MonitoredComponentState.Ready));
                }

                if (this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Camera))
                {
                    this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Camera, MonitoredComponentState.Ready));
                }
            });
        }

        /// <summary>
        /// Event handler fired when the camera status is changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">CameraStatusArgs</param>
        private void OnCameraStatusChanged(object sender, CameraStatusEventArgs e)
        {
            // Opened cancels the camera timeout before the flag is set and Ready is reported.
            if (e.Status == Camera.Status.Opened)
            {
                this.cameraTimer.Tick -= this.OnCameraTimerTick;
                this.cameraTimer.SafeStop();
                this.ReadyComponents = this.ReadyComponents.Set(LiveSightMonitoredComponents.Camera);
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Camera, MonitoredComponentState.Ready));
            }
            else
            {
                // Any other status clears the flag, and CheckCamera reports Waiting and starts a
                // fresh 10-second timeout.
                this.ReadyComponents = this.ReadyComponents.Clear(LiveSightMonitoredComponents.Camera);
                this.CheckCamera();
            }
        }

        /// <summary>
        /// Event handler fired when the location source status is changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">LocationSourceStatusArgs</param>
        private void OnLocationSourceStatusChanged(object sender, LocationStatus e)
        {
            if (e == LocationStatus.Ready)
            {
                // The positioning timeout is cancelled first so its tick cannot report Error after
                // success.
                this.positioningTimer.Tick -= this.OnPositioningTimerTick;
                this.positioningTimer.SafeStop();
                this.ReadyComponents = this.ReadyComponents.Set(LiveSightMonitoredComponents.Positioning);
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Positioning, MonitoredComponentState.Ready));
                // With Positioning now set, the zoom/center check can run; this is its usual path
                // when positioning was not ready at Start.
                this.CheckZoomAndCenter();
            }
            else if (e == LocationStatus.Disabled)
            {
                // Any running positioning timer is left in place; if it fires, its tick sees the
                // Disabled status and reports Disabled rather than Error.
                this.ReadyComponents = this.ReadyComponents.Clear(LiveSightMonitoredComponents.Positioning);
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Positioning, MonitoredComponentState.Disabled));
            }
            else
            {
                // Other statuses clear the flag and re-arm the 15-second wait through
                // CheckPositioning.
                this.ReadyComponents = this.ReadyComponents.Clear(LiveSightMonitoredComponents.Positioning);
                this.CheckPositioning();
            }
        }

        /// <summary>
        /// Event handler fired when the map view is changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="eventArgs">MapViewChangedEventArgs</param>
        private void OnZoomAndCenterStatusChanged(object sender, MapViewChangedEventArgs eventArgs)
        {
            // Detached first, so only the first view change after a CheckZoomAndCenter call is
            // considered.
            this.mapControl.ViewChanged -= this.OnZoomAndCenterStatusChanged;

            // Positioning may have been lost, or the zoom already met, between SetView and this
            // callback.
            if (!this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Positioning) || this.ReadyComponents.IsSet(LiveSightMonitoredComponents.ZoomLevel))
            {
                return;
            }

            var locationRetriever = this.mapControl.LocationSource;

            // When the animation was cancelled, the map is centered directly on the known location
            // instead.
            if (eventArgs != null && eventArgs.Canceled && locationRetriever.Location != null && !locationRetriever.Location.IsUnknown)
            {
                this.mapControl.Center = this.mapControl.LocationSource.Location;
            }

            this.zoomAndCenterTimer.Tick -= this.OnZoomAndCenterTimerTick;
            this.zoomAndCenterTimer.SafeStop();
            // Any view change that gets this far sets ZoomLevel, without checking that the
            // location is inside the viewport.
            this.ReadyComponents = this.ReadyComponents.Set(LiveSightMonitoredComponents.ZoomLevel);
            this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.ZoomLevel, MonitoredComponentState.Ready));
        }

        /// <summary>
        /// Event handler fired when the compass calibration status is changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">CompassCalibrationArgs</param>
        private void OnCompassCalibrationStateChanged(object sender, CompassService.CompassCalibrationStateChangedEventArgs args)
        {
            // Error is reported here only while a compass wait is running; with no timer running,
            // the else branch below still reports NotCalibrated as Error through CheckCompass.
            if (this.compassTimer.IsEnabled && args.NewState == CompassService.CompassCalibrationState.NotCalibrated)
            {
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Compass, MonitoredComponentState.Error));
            }

            // Any state other than Calibrating ends the wait; while still Calibrating the timer
            // keeps running and the else branch re-arms it.
            if (this.compassTimer.IsEnabled && args.NewState != CompassService.CompassCalibrationState.Calibrating)
            {
                this.compassTimer.Tick -= this.OnCompassTimerTick;
                this.compassTimer.SafeStop();
            }

            if (args.NewState == CompassService.CompassCalibrationState.Calibrated)
            {
                // Calibrated sets the flag and reports Ready whether or not a wait was running.
                this.ReadyComponents = this.ReadyComponents.Set(LiveSightMonitoredComponents.Compass);
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Compass, MonitoredComponentState.Ready));
            }
            else
            {
                this.ReadyComponents = this.ReadyComponents.Clear(LiveSightMonitoredComponents.Compass);
                this.CheckCompass();
            }
        }

        /// <summary>
        /// Positioning timer tick handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void OnPositioningTimerTick(object sender, EventArgs e)
        {
            // StopTimers halts all five timers, not only this one, so a positioning timeout also
            // ends any other pending wait without an Error report for that condition.
            this.StopTimers();

            if (!this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Positioning))
            {
                // The status is read again at tick time, so a source that became disabled during
                // the wait reports Disabled instead of Error.
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Positioning, this.mapControl.LocationSource.Status == LocationStatus.Disabled ? MonitoredComponentState.Disabled : MonitoredComponentState.Error));
            }
        }

        /// <summary>
        /// Zoom and center timer tick handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void OnZoomAndCenterTimerTick(object sender, EventArgs e)
        {
            // A zoom/center timeout also stops the other timers; ZoomLevel can still become set
            // later if a ViewChanged arrives, since that handler may still be attached.
            this.StopTimers();

            if (!this.ReadyComponents.IsSet(LiveSightMonitoredComponents.ZoomLevel))
            {
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.ZoomLevel, MonitoredComponentState.Error));
            }
        }

        /// <summary>
        /// Camera timer tick handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void OnCameraTimerTick(object sender, EventArgs e)
        {
            // Error is reported only if the camera did not open during the 10 seconds; all timers
            // stop either way.
            this.StopTimers();

            if (!this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Camera))
            {
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Camera, MonitoredComponentState.Error));
            }
        }

        /// <summary>
        /// Compass timer tick handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void OnCompassTimerTick(object sender, EventArgs e)
        {
            // Reached only while calibration stayed in Calibrating for the full 5 seconds, since
            // other states stop this timer.
            this.StopTimers();

            if (!this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Compass))
            {
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Compass, MonitoredComponentState.Error));
            }
        }

        /// <summary>
        /// Size timer tick handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void OnSizeTimerTick(object sender, EventArgs e)
        {
            // The 3 seconds count from the first failing size check; a resize that fits in time
            // stops this timer before it fires.
            this.StopTimers();

            if (!this.ReadyComponents.IsSet(LiveSightMonitoredComponents.Size))
            {
                this.progress(this, new ArConditionProgressArgs(LiveSightMonitoredComponents.Size, MonitoredComponentState.Error));
            }
        }
    }
}
