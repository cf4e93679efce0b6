/*
 * Shows a calibration overlay while the compass service reports that it is not calibrated, and
 * hides it when calibration completes, the compass stops, the overlay unloads, or Stop is called.
 * Service events reach the private handlers through two weak event listeners, whose OnEventAction
 * forwards to this instance. Compass state changes are moved onto the deployment dispatcher before
 * they are handled, while calibration changes are handled on the raising thread. During a
 * NotCalibrated period a timer first requests high accuracy and lowers the request to medium after
 * 7.5 seconds. Start must be called after construction, because events only report later changes.
 */
namespace CydeNo.OneWorld.Entities
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Monitors the calibration state of the compass and reacts on change events.
    /// </summary>
    internal class CompassCalibrationMonitor
    {
        /// <summary>
        /// Time in seconds to signal that calibration did not succeed in high accuracy.
        /// </summary>
        private const double LowerAccuracyLevelTime = 7.5;

        /// <summary>
        /// One-shot per NotCalibrated period: its Tick handler is attached when the overlay is
        /// shown and detached on the first tick or on any calibration state change, so accuracy is
        /// lowered only if calibration has not finished within the interval.
        /// </summary>
        private readonly DispatcherTimer accuracyLevelTimer;

        private readonly OverlayPresenter overlayPresenter;
        /// <summary>
        /// The service is subscribed with the listeners' OnEvent methods rather than this
        /// instance's methods, and each listener forwards to a private handler.
        /// </summary>
        private readonly WeakEventListener<CompassCalibrationMonitor, object, CompassService.CompassCalibrationStateChangedEventArgs> calibrationWeakEvent;
        private readonly WeakEventListener<CompassCalibrationMonitor, object, CompassService.CompassState> compassStateWeakEvent;

        private readonly CompassService compassService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompassCalibrationMonitor"/> class.
        /// </summary>
        /// <param name="presenter">OverlayPresenter to show and hide the Compass control.</param>
        /// <param name="compassService">The compass service used for calibration</param>
        public CompassCalibrationMonitor(OverlayPresenter presenter, CompassService compassService)
        {
            this.overlayPresenter = presenter;

            this.CompassOverlay = new CompassOverlay();

            this.compassService = compassService;

            this.accuracyLevelTimer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromSeconds(LowerAccuracyLevelTime)
                };

            this.calibrationWeakEvent = new
                WeakEventListener<CompassCalibrationMonitor, object, CompassService.CompassCalibrationStateChangedEventArgs>(this)
                {
                    OnEventAction = (i, s, e) => i.OnCompassCalibrationStateChanged(e)
                };

            this.compassStateWeakEvent = new
                WeakEventListener<CompassCalibrationMonitor, object, CompassService.CompassState>(this)
                {
                    OnEventAction = (i, s, e) => i.OnCompassStateChanged(e)
                };

            if (this.compassService != null)
            {
                // The calibration subscription is dropped on Calibrated or Stopped and re-added
                // when the compass starts uncalibrated.
                this.compassService.CompassCalibrationStateChanged += this.calibrationWeakEvent.OnEvent;
                this.compassService.StateChanged += this.compassStateWeakEvent.OnEvent;
            }
        }

        /// <summary>
        /// Gets the overlay which is used to present the compass.
        /// </summary>
        public readonly CompassOverlay CompassOverlay;

        /// <summary>
        /// Starts monitoring.
        /// </summary>
        public void Start()
        {
            // Evaluates the current state at once. For example, a compass that is already Started
            // and uncalibrated shows the overlay now instead of waiting for the next event.
            this.HandleCompassStateChanged(this.compassService.State);
        }

        /// <summary>
        /// Stops monitoring.
        /// </summary>
        public void Stop()
        {
            // Reuses the Calibrated path, which stops the timer, drops the calibration
            // subscription, detaches the unload handler and hides the overlay, without changing
            // the state the service reports.
            this.HandleCalibrationStateChanged(CompassService.CompassCalibrationState.Calibrated);
        }

        private void HandleCompassStateChanged(CompassService.CompassState newState)
        {
            switch (newState)
            {
                case CompassService.CompassState.Started:
                    // A compass that starts already calibrated does nothing, so no overlay
                    // appears.
                    if (this.compassService.CalibrationState != CompassService.CompassCalibrationState.Calibrated)
                    {
                        // Removing before adding leaves exactly one subscription whether or not
                        // one already exists. A second += would otherwise deliver every
                        // calibration change twice.
                        this.compassService.CompassCalibrationStateChanged -= this.calibrationWeakEvent.OnEvent;
                        this.compassService.CompassCalibrationStateChanged += this.calibrationWeakEvent.OnEvent;
                        this.HandleCalibrationStateChanged(this.compassService.CalibrationState);
                    }

                    break;

                case CompassService.CompassState.Stopped:
                    // Only unsubscribes here; hiding the overlay for Stopped happens in
                    // OnCompassStopped.
                    this.compassService.CompassCalibrationStateChanged -= this.calibrationWeakEvent.OnEvent;
                    break;
            }
        }

        private void HandleCalibrationStateChanged(CompassService.CompassCalibrationState newState)
        {
            // Resetting on every transition stops a tick from an earlier NotCalibrated period from
            // lowering accuracy after the state has moved on, and keeps Tick handlers from
            // stacking. States other than the two below only get this reset.
            this.accuracyLevelTimer.Tick -= this.OnAccuracyLevelTimerTicked;
            this.accuracyLevelTimer.Stop();

            switch (newState)
            {
                case CompassService.CompassCalibrationState.NotCalibrated:
                    this.accuracyLevelTimer.Tick += this.OnAccuracyLevelTimerTicked;
                    // Requests high accuracy first; OnAccuracyLevelTimerTicked drops the request
                    // to Medium after 7.5 seconds if calibration has not completed.
                    this.compassService.CalibratedAccuracyLevel = CompassService.CompassAccuracyLevelType.High;
                    this.accuracyLevelTimer.Start();
                    
                    // Remove-then-add keeps a single Unloaded handler when NotCalibrated is
                    // reported repeatedly.
                    this.CompassOverlay.Unloaded -= this.OnCompassOverlayUnloaded;
                    this.CompassOverlay.Unloaded += this.OnCompassOverlayUnloaded;
                    this.overlayPresenter.Show(this.CompassOverlay);

                    break;

                case CompassService.CompassCalibrationState.Calibrated:
                    this.compassService.CompassCalibrationStateChanged -= this.calibrationWeakEvent.OnEvent;
                    // Unloaded is detached before Hide, so if hiding unloads the overlay,
                    // OnCompassOverlayUnloaded does not run.
                    this.CompassOverlay.Unloaded -= this.OnCompassOverlayUnloaded;
                    this.overlayPresenter.Hide(this.CompassOverlay);
                    break;
            }
        }

        /// <summary>
        /// If the overlay goes away before calibration completes, Stop tears the monitoring down as
        /// if calibration had finished.
        /// </summary>
        private void OnCompassOverlayUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.compassService.CalibrationState != CompassService.CompassCalibrationState.Calibrated)
            {
                this.Stop();
            }
        }

        private void OnCompassStateChanged(CompassService.CompassState e)
        {
            if (e == CompassService.CompassState.Started)
            {
                // Started restores the calibration subscription and overlay on the dispatcher thread.
                var startDispatcher = Deployment.Current.Dispatcher;

                if (startDispatcher.CheckAccess())
                {
                    this.HandleCompassStateChanged(e);
                }
                else
                {
                    startDispatcher.BeginInvoke(() => this.HandleCompassStateChanged(e));
                }
            }
            else if (e == CompassService.CompassState.Stopped)
            {
                // Hiding touches the overlay, so it runs on the dispatcher thread, and CheckAccess
                // skips queuing when the code is already there. Any other compass state is
                // ignored.
                var dispatcher = Deployment.Current.Dispatcher;

                if (dispatcher.CheckAccess())
                {
                    this.OnCompassStopped();
                }
                else
                {
                    dispatcher.BeginInvoke(this.OnCompassStopped);
                }
            }
        }

        private void OnCompassStopped()
        {
            this.CompassOverlay.Unloaded -= this.OnCompassOverlayUnloaded;
            this.overlayPresenter.Hide(this.CompassOverlay);
        }

        private void OnCompassCalibrationStateChanged(CompassService.CompassCalibrationStateChangedEventArgs e)
        {
            // Vibrates only for a transition into Calibrated from a state other than NotSupported
            // while the overlay is the presenter's current content. For example,
            // NotCalibrated→Calibrated with the overlay shown vibrates, but
            // NotSupported→Calibrated does not.
            if (e.OldState != CompassService.CompassCalibrationState.NotSupported && e.NewState == CompassService.CompassCalibrationState.Calibrated &&
                this.overlayPresenter.Current == this.CompassOverlay)
            {
                CompassService.Vibrate();
            }

            // Called directly on the thread that raised the event.
            this.HandleCalibrationStateChanged(e.NewState);
        }

        private void OnAccuracyLevelTimerTicked(object sender, EventArgs e)
        {
            // Detaching and stopping makes this fire once, so Medium is set a single time per
            // NotCalibrated period.
            this.accuracyLevelTimer.Tick -= this.OnAccuracyLevelTimerTicked;
            this.accuracyLevelTimer.Stop();

            this.compassService.CalibratedAccuracyLevel = CompassService.CompassAccuracyLevelType.Medium;
        }
    }
}
