/*
 * Keeps a location bar control in step with the positioning, daylight and map settings services.
 * Start refreshes the bar and then subscribes to their events, Stop unsubscribes, and Terminate
 * also detaches and stops the one-second timer. Position and status changes both go through
 * UpdateUI, which derives whether a fix is present, latches hadGps, sets the text and picks one of
 * four bar states. After a fix has been seen and then lost, the timer rewrites the text every
 * second with the time elapsed since positioning.GpsLostTime. Day or night mode always follows
 * mapSettings.DayMode.
 */
using System;
using System.Windows.Threading;
using Drive.Common.Assets.i18n;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;
using EventArgs = System.EventArgs;

namespace Drive.Presenters.Controls
{
    public class LocationBarPresenter : ILocationBarPresenter
    {
        private readonly ILocationBar locationBar;
        private readonly IPositioningService positioning;
        private readonly IDaylightInfoService dayNightInfo;
        private readonly IMapSettingsService mapSettings;        

        /// <summary>
        /// Runs only while a fix was had earlier and is now missing; it is stopped when a fix
        /// returns or positioning is disabled.
        /// </summary>
        private readonly DispatcherTimer noGPSTimer;

        /// <summary>
        /// Set to true the first time a fix appears and never reset here, so it separates the
        /// Initial state (no fix yet) from GpsLost.
        /// </summary>
        private bool hadGps;

        /// <summary>
        /// hadGps is still false here, so SetNoGpsText can only show the disabled or the
        /// looking-for-GPS text; it cannot start the timer at this point.
        /// </summary>
        public LocationBarPresenter(ILocationBar control)
        {
            locationBar = control;

            positioning = ApplicationContext.Services.Positioning;
            dayNightInfo = ApplicationContext.Services.DaylightInfo;
            mapSettings = ApplicationContext.Services.MapSettings;

            noGPSTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            noGPSTimer.Tick += OnNoGPSTimerTicked;
            // Default text set on load.
            SetNoGpsText();
        }

        ///<Summary>
        ///Group of events has to be handled.
        ///</Summary>
        public void Start()
        {            
            // Refreshing before subscribing makes the bar show the current state even if no
            // service event ever fires.
            UpdateUI();
            UpdateDayNight();

            positioning.PositionChanged += OnPositionChanged;
            positioning.StatusChanged += OnGPSStatusChanged;

            dayNightInfo.HasDaylightChanged += OnHasDaylightChanged;
            mapSettings.MapSettingsChanged += OnMapSettingsChanged;
        }

        /// <summary>
        /// Only the service handlers are detached; the timer is left as it is, and Terminate is the
        /// method that stops it.
        /// </summary>
        public void Stop()
        {
            positioning.PositionChanged -= OnPositionChanged;
            positioning.StatusChanged -= OnGPSStatusChanged;

            dayNightInfo.HasDaylightChanged -= OnHasDaylightChanged;
            mapSettings.MapSettingsChanged -= OnMapSettingsChanged;
        }

        public void Terminate()
        {
            // The tick handler is removed first so that no further tick can write to the bar after
            // termination.
            noGPSTimer.Tick -= OnNoGPSTimerTicked;
            StopNoGPSTimer();
            Stop();
        }

        public void SetVisibility (bool visible)
        {
            // Collapsed takes the bar out of layout instead of only hiding it.
            locationBar.Visibility = visible ? System.Windows.Visibility.Visible 
                : System.Windows.Visibility.Collapsed;
        }

        ///<Summary>
        ///UI UPDATE
        ///</Summary>

        #region UI update

        private void UpdateUI()
        {
            LocationBarState newState;

            // A fix needs both a ready GPS and a non-null position.
            bool hasGps = positioning.GpsReady && positioning.Position != null;
            if (!hadGps)
            {
                if (hasGps)
                {
                    hadGps = true;
                }
            }

            // The text is updated before the state, and UpdateText also starts or stops the
            // lost-GPS timer.
            UpdateText(hasGps);
            // Order sets precedence: Disabled beats everything, then Initial, then HasGps. For
            // example, enabled with hadGps true and hasGps false gives GpsLost.
            if (!positioning.Enabled)
            {
                newState = LocationBarState.Disabled;
            }
            else if (!hadGps)
            {
                newState = LocationBarState.Initial;
            }
            else if (hasGps)
            {
                newState = LocationBarState.HasGps;
            }
            else
            {
                newState = LocationBarState.GpsLost;
            }
            locationBar.SetState(newState);            
        }

        private void UpdateText(bool hasGps)
        {
            // With a fix, the road name replaces any lost-GPS text and the timer is stopped so a
            // later tick cannot overwrite it.
            if (hasGps)
            {
                SetHasGpsText();
                StopNoGPSTimer();
            }
            else
            {
                SetNoGpsText();
            }
        }
       
        private void UpdateDayNight()
        {
            locationBar.IsDayMode = mapSettings.DayMode;
        }

        private void SetHasGpsText()
        {
            // Route and road names are merged first and the merged string is then converted for
            // display.
            string rawRoadName = RoadNameHelper.GetCombinedRouteAndRoadName(positioning.RouteName, positioning.RoadName);
            string roadName = RoadNameHelper.ConvertRoadName(rawRoadName);
            locationBar.Text = roadName;
        }

        /// <summary>
        /// Picks between three texts: disabled, looking for GPS before any fix, or the elapsed lost
        /// time once a fix was had.
        /// </summary>
        private void SetNoGpsText()
        {
            // If GPS not available :            
            if (!positioning.Enabled)
            {
                // The timer is stopped so its ticks cannot replace the disabled text.
                StopNoGPSTimer();
                locationBar.Text = StringResources.wp7_drive_gps_disabled_not;
            }
            else if (!hadGps)
            {
                locationBar.Text = StringResources.wp7_drive_looking_gps_not;
            }
            else
            {
                // Here the text comes from the timer handler rather than a fixed string.
                StartNoGPSTimer();
            }
        }

        private void StartNoGPSTimer()
        {
            // The guard keeps an already running timer from being restarted. Calling the handler
            // directly shows the text at once instead of a second later; the null arguments are
            // unused by the handler.
            if (!noGPSTimer.IsEnabled)
            {
                OnNoGPSTimerTicked(null, null);  // Display asap
                noGPSTimer.Start();
            }
        }

        private void StopNoGPSTimer()
        {
            if (noGPSTimer.IsEnabled)
            {
                noGPSTimer.Stop();
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Position and status changes share one path, so the text and state are always recomputed
        /// together.
        /// </summary>
        private void OnPositionChanged(object sender, EventArgs<System.Device.Location.GeoCoordinate> e)
        {
            UpdateUI();
        }

        private void OnGPSStatusChanged(object sender, EventArgs<PositioningStatus> e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Both this handler and the daylight one re-read mapSettings.DayMode; the daylight
        /// service's own value is not read here.
        /// </summary>
        private void OnMapSettingsChanged(object sender, EventArgs e)
        {
            UpdateDayNight();
        }

        private void OnHasDaylightChanged(object sender, EventArgs e)
        {
            UpdateDayNight();
        }

        private void OnNoGPSTimerTicked(object sender, EventArgs e)
        {
            // The elapsed time is truncated to whole seconds, so 90.7 seconds becomes 90.
            int seconds = (int)DateTime.Now.Subtract(positioning.GpsLostTime).TotalSeconds;                   
            string readableTimeString = TimeHelper.GetReadableTimeString(seconds, false);
            // The readable time string is inserted into the localized lost-GPS format string.
            locationBar.Text = String.Format(StringResources.wp7_drive_gps_lost_not, readableTimeString);            
        }
        #endregion
    }
}
