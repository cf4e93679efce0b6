/*
 * Drives a pop-up dashboard control where the user picks how speed limit warnings, distance, time
 * and map orientation are shown, and can reset trip counters. Show records a mode, pushes the
 * current values and selected measure into the control, then subscribes to control, position and
 * speed level events. Close and Terminate remove those subscriptions and stop the speed observer.
 * A selected item is written to guidance or map settings and read back. On success a 500 ms timer
 * is restarted, and each tap restarts it too, so the dashboard closes half a second after the last
 * interaction; a speed level change closes it at once.
 */
using System;
using System.Windows.Threading;
using Drive.Controls;
using Drive.Services;
using System.Windows;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using System.Device.Location;
using Drive.Utils;
using GeoCoordinate = System.Device.Location.GeoCoordinate;
using DashboardMeasureTypes = Drive.Presenters.Controls.Interfaces.DashboardMeasureTypes;
using EventArgs= System.EventArgs;

namespace Drive.Presenters.Controls
{
    public class AdvancedDashboardPresenter : IAdvancedDashboardPresenter
    {
        #region Fields

        /// <summary>
        /// Starts with an empty handler so raising it with no subscribers does not throw a
        /// NullReferenceException.
        /// </summary>
        public event EventHandler ValuesReset = delegate { };
        /// <summary>
        /// Delay between the last user interaction and the automatic close.
        /// </summary>
        private const int QUICK_CLOSE_TIMEOUT_MILLISECONDS = 500;
        private readonly IAdvancedDashboard advancedDashboard;
        private readonly IGuidanceService guidance;
        private readonly IPositioningService positioning;
        private readonly IGuidanceSettingsService guidanceSettings;
        private readonly IAppSettingsService appSettings;
        private readonly IMapSettingsService mapSettings;
        private readonly ISpeedLevelService speedLevelObserver;
        /// <summary>
        /// One-shot close countdown: RestartCloseTimer arms it, and OnCloseTimerTick stops it
        /// before closing.
        /// </summary>
        private readonly DispatcherTimer closeTimer;
        /// <summary>
        /// Decides which setting SaveValue writes and which values RefreshValues and
        /// ResetViewValues show; it is set only in Show.
        /// </summary>
        private AdvanceDashboardModes currentMode;

        #endregion
        #region API methods

        public AdvancedDashboardPresenter(IAdvancedDashboard control)
        {
            advancedDashboard = control;
            guidance = ApplicationContext.Services.Guidance;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
            appSettings = ApplicationContext.Services.AppSettings;
            mapSettings = ApplicationContext.Services.MapSettings;
            speedLevelObserver = ApplicationContext.Services.SpeedLevelObserver;
            positioning = ApplicationContext.Services.Positioning;

            closeTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(QUICK_CLOSE_TIMEOUT_MILLISECONDS)
            };
            closeTimer.Tick += OnCloseTimerTick;
        }

        public void Show(AdvanceDashboardModes mode = AdvanceDashboardModes.Reset)
        {
            // A second Show while open is ignored, so the mode passed then is dropped and handlers
            // are not added twice.
            if (IsOpen())
            {
                return;
            }
            currentMode = mode;
            // Values are pushed before the control is shown, so it opens with the current settings
            // already selected.
            ResetViewValues();
            
            advancedDashboard.Show();
            SubscribeToEvents();
            speedLevelObserver.Start();
        }

        public void Close()
        {
            // Closing an already closed dashboard does nothing, so a timer tick that arrives after
            // a manual close has no effect.
            if (!IsOpen()) return;
            advancedDashboard.Close();
            speedLevelObserver.Stop();
            UnsubscribeFromEvents();
        }

        public bool IsOpen()
        {
            return advancedDashboard.IsOpen();
        }

        /// <summary>
        /// Unlike Close, this runs whether or not the dashboard is open and leaves the control
        /// itself as it is; it only releases the observer and the event handlers.
        /// </summary>
        public void Terminate()
        {
            speedLevelObserver.Stop();
            UnsubscribeFromEvents();
        }

        #endregion

        #region Private methods

        private bool IsSpeedLimit()
        {
            return currentMode == AdvanceDashboardModes.SpeedLimit;
        }

        private bool IsDistance() {
            return currentMode == AdvanceDashboardModes.Distance;
        }

        private bool IsTime() {
            return currentMode == AdvanceDashboardModes.Time;
        }

        private bool IsReset() {
            return currentMode == AdvanceDashboardModes.Reset;
        }

        private bool IsMapOrientation() {
            return currentMode == AdvanceDashboardModes.MapOrientation;
        }

        private void SubscribeToEvents()
        {
            // Removing first keeps each handler registered once even if this runs twice; with
            // standard events, removing a handler that was never added does nothing.
            UnsubscribeFromEvents();
            advancedDashboard.OnCounterResetButtonClick += OnCounterResetButtonClick;
            advancedDashboard.ItemSelected += OnItemSelected;
            advancedDashboard.OnBackgroundTap += OnBackgroundTapped;
            positioning.PositionChanged += OnPositionChanged;
            speedLevelObserver.SpeedLevelChanged += OnSpeedLevelChanged;
        }

        private void UnsubscribeFromEvents()
        {
            advancedDashboard.OnCounterResetButtonClick -= OnCounterResetButtonClick;
            advancedDashboard.ItemSelected -= OnItemSelected;
            advancedDashboard.OnBackgroundTap -= OnBackgroundTapped;
            positioning.PositionChanged -= OnPositionChanged;
            speedLevelObserver.SpeedLevelChanged -= OnSpeedLevelChanged;
        }

        private void RestartCloseTimer()
        {
            // Stopping before starting resets the countdown, so each call moves the close a full
            // 500 ms past the latest interaction.
            closeTimer.Stop();
            closeTimer.Start();
        }

        /// <summary>
        /// Writes the chosen measure to the setting that matches the current mode and returns
        /// whether the stored value now equals it. Each branch writes only when the value differs
        /// and confirms the write by reading it back, so choosing the current value counts as
        /// saved. In Reset mode nothing is written and the result is true.
        /// </summary>
        private bool SaveValue(DashboardMeasureTypes measureType)
        {
            bool saved = true;
            if (IsSpeedLimit())
            {
                saved = SetSpeedLimitValue(measureType);
            }
            else if (IsDistance())
            {
                bool needsUpdate = (guidanceSettings.DistanceDashboardMeasure != measureType);

                if (needsUpdate)
                {
                   guidanceSettings.DistanceDashboardMeasure = measureType;
                   saved = (guidanceSettings.DistanceDashboardMeasure == measureType);
                }
            }
            else if (IsTime())
            {
                bool needsUpdate = (guidanceSettings.TimeDashboardMeasure != measureType);

                if (needsUpdate)
                {
                    guidanceSettings.TimeDashboardMeasure = measureType;
                    saved = (guidanceSettings.TimeDashboardMeasure == measureType);
                }
            }
            else if (IsMapOrientation())
            {
                saved = SetMapOrientationValue(measureType);
            }
            return saved;
        }

        /// <summary>
        /// Maps a speed limit choice onto two flags. SpeedLimitEnabled turns warnings and audio on,
        /// SpeedLimitEnabledNoAudio turns warnings on and audio off, and any other value turns
        /// warnings off but keeps the stored audio flag. Example: starting from enabled with audio,
        /// choosing NoAudio leaves SpeedWarnerEnabled untouched and writes only
        /// SpeedWarnerAudioEnabled = false.
        /// </summary>
        private bool SetSpeedLimitValue(DashboardMeasureTypes measureType)
        {
            bool on = false, audioOn = false, saved = true;

            switch (measureType)
            {
                case DashboardMeasureTypes.SpeedLimitEnabled:
                    on = true; audioOn = true;
                    break;
                case DashboardMeasureTypes.SpeedLimitEnabledNoAudio:
                    on = true;
                    break;
                case DashboardMeasureTypes.SpeedLimitDisabled:
                default:
                    audioOn = guidanceSettings.SpeedWarnerAudioEnabled;
                    break;
            }           

            if (saved && on != guidanceSettings.SpeedWarnerEnabled)
            {
                guidanceSettings.SpeedWarnerEnabled = on;
                saved = (guidanceSettings.SpeedWarnerEnabled == on);
            }

            // Skipped if the first write did not hold, so a failed change never leaves only the
            // audio flag altered.
            if (saved && audioOn != guidanceSettings.SpeedWarnerAudioEnabled)
            {
                guidanceSettings.SpeedWarnerAudioEnabled = audioOn;
                saved = (guidanceSettings.SpeedWarnerAudioEnabled == audioOn);
            }
            return saved;
        }

        private bool SetMapOrientationValue(DashboardMeasureTypes measureType)
        {
            // These defaults make any value other than the three handled cases behave like
            // NorthUp2D: north up, with no 3D perspective.
            bool northUp = true;
            bool perspective3D = false;
            bool saved = true;
            
            switch (measureType)
            {
                case DashboardMeasureTypes.NorthUp2D:
                    northUp = true; 
                    break;
                case DashboardMeasureTypes.TrackUp2D:
                    northUp = false; 
                    break;
                case DashboardMeasureTypes.TrackUp3D:
                    northUp = false;
                    perspective3D = true;
                    break;
            }

            if (saved && guidanceSettings.NorthUpTracking != northUp)
            {
                guidanceSettings.NorthUpTracking = northUp;
                saved = (guidanceSettings.NorthUpTracking == northUp);
            }

            // Orientation and perspective are stored in different settings services, and the
            // perspective write only happens after the orientation write has held.
            if (saved && mapSettings.Perspective3D != perspective3D)
            {
                mapSettings.Perspective3D = perspective3D;
                saved = (mapSettings.Perspective3D == perspective3D);
            }
            return saved;
        }

        private void ResetViewValues()
        {
            RefreshValues();
            // Reset mode, and any mode not listed here, passes SpeedLimitEnabled as the measure.
            var measure = IsSpeedLimit() ? SpeedLimitMeasure() :
                IsDistance() ? guidanceSettings.DistanceDashboardMeasure :
                IsTime() ? guidanceSettings.TimeDashboardMeasure :
                IsMapOrientation() ? MapOrientationMeasure() : DashboardMeasureTypes.SpeedLimitEnabled;
            
            advancedDashboard.SetMode(currentMode, measure);
        }

        /// <summary>
        /// Reverses SetSpeedLimitValue: the audio flag chooses between the two enabled values and
        /// is ignored when warnings are off.
        /// </summary>
        private DashboardMeasureTypes SpeedLimitMeasure()
        {
            if (guidanceSettings.SpeedWarnerEnabled)
            {
                return guidanceSettings.SpeedWarnerAudioEnabled ?
                     DashboardMeasureTypes.SpeedLimitEnabled : DashboardMeasureTypes.SpeedLimitEnabledNoAudio;
            }
            return DashboardMeasureTypes.SpeedLimitDisabled;
        }

        private DashboardMeasureTypes MapOrientationMeasure()
        {
            bool northUp = guidanceSettings.NorthUpTracking;
            bool perspective3D = mapSettings.Perspective3D;
            // 3D takes precedence over the north-up flag, so NorthUpTracking true with
            // Perspective3D true still reads as TrackUp3D.
            if (perspective3D)
            {
                return DashboardMeasureTypes.TrackUp3D;
            }
            return northUp ? DashboardMeasureTypes.NorthUp2D : DashboardMeasureTypes.TrackUp2D;
        }

        /// <summary>
        /// Updates the text fields by polling the current values
        /// </summary>
        private void RefreshValues()
        {
            if (IsDistance()) {
                advancedDashboard.DistanceToDestination = MeasureHelper.GetReadableDistanceToDestination(
                    guidance.DestinationDistance, appSettings.Unit);
                advancedDashboard.ElapsedDistance = MeasureHelper.GetReadableElapsedDistance(
                    guidance.ElapsedDistance, appSettings.Unit);
            }
            else if (IsTime())
            {
                // Adds the remaining time and the delay, then truncates toward zero; for example,
                // 600.7 and 120 give 720. The same value feeds both the remaining-time text and
                // the arrival-time text.
                int eta = (int) (guidance.TimeToArrival + guidance.Delay);
                advancedDashboard.TimeToDestination = MeasureHelper.GetReadableTimeToDestination(eta);
                advancedDashboard.TimeOfArrival = MeasureHelper.GetReadableTimeOfArrival(eta, true);
            }
            else if (IsReset())
            {
                // Reset mode shows no measured values; it only re-enables the reset button.
                advancedDashboard.SetResetButtonEnabled(true);
            }
        }

        #endregion

        #region Event listeners
        
        private void OnCounterResetButtonClick(object sender, EventArgs e)
        {
            // Raised before RefreshValues, so any listener that clears counters does so before the
            // values are read again.
            ValuesReset(this, new EventArgs());
            RefreshValues();
            // Must come after RefreshValues, which re-enables the button in Reset mode; this order
            // leaves the button disabled after a reset.
            advancedDashboard.SetResetButtonEnabled(false);
            RestartCloseTimer();
        }

        private void OnItemSelected(object sender, EventArgs e)
        {
            // The sender is the selection list item that raised the event; any other sender type
            // throws InvalidCastException.
            var item = (DashbordSelectionListItem) sender;
            bool isSaved = SaveValue(item.MeasureType);

            if (isSaved)
            {
                RestartCloseTimer();
            }
            else
            {
                // If the setting did not take, the control is resynchronised from the stored
                // settings after 250 ms so it shows the real selection, and the close timer is not
                // restarted.
                const short TIMEOUT = 250;// [milliseconds]
                Deferred.Execute(ResetViewValues, TIMEOUT);              
            }
        }

        void OnBackgroundTapped(object sender, System.EventArgs e)
        {
            RestartCloseTimer();
        }
        
        private void OnPositionChanged(object sender, Drive.FrameworkExtensions.EventArgs<GeoCoordinate> e)
        {
            // Keeps the distance and time texts current on each position update while the
            // dashboard is subscribed.
            RefreshValues();
        }

        private void OnSpeedLevelChanged(object sender, System.EventArgs e)
        {
            // A change of speed level closes the dashboard immediately, without waiting for the
            // timer.
            Close();
        }

        void OnCloseTimerTick(object sender, System.EventArgs e)
        {
            // Stopping here makes the timer fire once per restart, and the IsEnabled check ignores
            // a tick that arrives after the timer was stopped.
            if (closeTimer.IsEnabled)
            {
                closeTimer.Stop();
                Close();
            }
        }
        #endregion
    }
}
