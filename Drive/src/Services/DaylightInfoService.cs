using System;
using System.Device.Location;
using System.Windows.Threading;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;

namespace Drive.Services
{
    /// <summary>
    /// Decides day or night map look from a sun-position formula and the tunnel flag. The decision
    /// is re-checked every 5 minutes, or on a move of more than 0.5 degrees, or on a tunnel state
    /// change.
    /// </summary>
    public class DaylightInfoService : IDaylightInfoService
    {
        private const int REEVALUATION_INTERVAL_MINUTES = 5;
        public const double POSITION_CHANGED_DELTA_THRESHOLD_DEGREES = 0.5;
        private const double TO_RADIANS = Math.PI / 180;
        private const double TO_DEGREES = 180 / Math.PI;
        private const int SUNRISE = 0;
        private const int SUNSET = 1;

        // Horizontal solar disc height with upper edge at horizontal line and refraction.
        private const double HORIZONTAL_HEIGHT = -0.0393;

        // Service to get position updates from.
        private readonly IPositioningService positioning;

        // Event that is raised when the decision if the map should be in day or night mode changes.
        public event EventHandler<EventArgs> HasDaylightChanged;

        // Timer that ticks periodically to check if the position has changed since the last reevaluation.
        private DispatcherTimer reevaluationTimer;

        // Current time. Injected for testing purposes.
        private readonly Func<DateTime> currentTime;

        // Position on the last reevaluation done - reevaluation should only be done each 5 minutes or after 0.5 grad movement.
        private GeoCoordinate lastCheckPosition = null;

        // Value indicating if daylight or nightlight should be used right now.
        public bool? UsingDaylight { get; private set;}

        // Value indicating if the phone was in a tunnel last time position was updated
        private bool lastPositionWithinTunnel = false;

        /// <summary>
        /// The default constructor uses UTC, because HasDaylight compares against sunrise and
        /// sunset in UTC hours.
        /// </summary>
        public DaylightInfoService() : this(ApplicationContext.Services.Positioning, () => {return DateTime.UtcNow;}) { }

        public DaylightInfoService(IPositioningService positioning, Func<DateTime> currentTime)
        {
            this.positioning = positioning;
            this.currentTime = currentTime;
        }

        // Start periodic daylight checks.
        public void StartPeriodicDaylightCheck()
        {
            this.positioning.PositionChanged += this.OnPositionChanged;

            this.UsingDaylight = HasDaylight();

            if (this.reevaluationTimer == null)
            {
                this.reevaluationTimer = new DispatcherTimer();
                this.reevaluationTimer.Interval = TimeSpan.FromMinutes(REEVALUATION_INTERVAL_MINUTES);
            }

            // Tick is added on every start and removed in Stop, so a second Start without a Stop
            // makes each tick reevaluate twice.
            this.reevaluationTimer.Tick += this.OnReevaluationTimerTicked;
            this.reevaluationTimer.Start();
        }

        // Stop periodic daylight checks.
        public void StopPeriodicDaylightCheck()
        {
            if (this.reevaluationTimer != null)
            {
                this.reevaluationTimer.Stop();
                this.reevaluationTimer.Tick -= this.OnReevaluationTimerTicked;
            }

            this.positioning.PositionChanged -= this.OnPositionChanged;
            this.lastCheckPosition = null;
        }

        /// <summary>
        /// Returns an array where first item is sunrise and second is sunset in decimal UTC.
        /// </summary>
        /// <param name="nday">The day of year [1-366]</param>
        /// <returns>double[] {sunrise, sunset} in UTC decimal time.</returns>
        private static double[] GetSunlightBounds(int nday, GeoCoordinate currentPosition)
		{
            // Difference in local time caused by the earth's position on its orbit.
            double localSunTimeDiff = GetLocalSunTimeDiff(nday);

            // Earth's axis tilt towards the sun.
            double declination = GetDeclination(nday);

            // Angular velocity of earth's rotation in given position object.
            double angularV = GetAngularVelocity(declination, currentPosition);

            // Calculate sunrise and sunset
            double W = 12.0d - (currentPosition.Longitude / 15.0d + localSunTimeDiff); // The time between w and w+1
            // W is solar noon in UTC hours, and angularV is half the day length in hours. For
            // example, at longitude 15, W is about 11; with angularV 6, sunrise is 5 and sunset is
            // 17.
            double sunrise = W - angularV;
            double sunset = W + angularV;

            return new double[] { sunrise, sunset };
        }

        /// <summary>
        /// Returns local time difference from UTC, accumulated to earth's position on the orbit.
        /// </summary>
        /// <param name="nday">nday</param>
        /// <returns>Local time difference from UTC, accumulated to earth's position on the orbit.</returns>
        private static double GetLocalSunTimeDiff(int nday)
        {
            double timediff =
                    -0.171 * Math.Sin(0.0337 * nday + 0.465) -
                    0.1299 * Math.Sin(0.01787 * nday - 0.168);
            return timediff;
        }

        /// <summary>
        /// Declination of earth axis towards Sun.
        /// </summary>
        /// <param name="nday">Day</param>
        /// <returns>Earth's axis angle towards the sun.</returns>
        private static double GetDeclination(int nday)
        {
            double declination =
                0.4095 * Math.Sin(0.016906 * (nday - 80.086));
            return declination;
        }

        /// <summary>
        /// Angular velocity of earth's rotation.
        /// </summary>
        /// <param name="declination">earth's current tilt towards the sun.</param>
        /// <param name="currentPosition">location to calculate angularv.</param>
        private static double GetAngularVelocity(double declination, GeoCoordinate currentPosition)
        {
            // Hour-angle formula: 12/pi converts radians to hours. At polar latitudes the Acos
            // argument leaves [-1, 1], so the result is NaN and the later comparisons are false,
            // which means night.
            double angularV = 12.0d * (Math.Acos((HORIZONTAL_HEIGHT - (Math.Sin(currentPosition.Latitude * TO_RADIANS) * Math.Sin(declination))) /
                                          (Math.Cos(currentPosition.Latitude * TO_RADIANS) * Math.Cos(declination)))) /
                        Math.PI;
            return angularV;
        }

        /// <summary>
        /// Checks if it's daytime. Returns true between the sunlights.
        /// </summary>
        /// <param name="utcDateTime">Current date and time in UTC.</param>
        /// <param name="currentPosition">Current position</param>
        /// <returns>true if daytime</returns>
        public static bool HasDaylight(DateTime utcDateTime, GeoCoordinate currentPosition)
        {
            DateTime yesterdayDate;
            int offset = 0;
            double[] sunlightInLocalTimeToday = GetSunlightBounds(utcDateTime.DayOfYear, currentPosition);
            // The sun interval can cross UTC midnight. The neighbouring day's bounds are shifted
            // by 24 hours so that currentHour in 0..24 can match them. West of Greenwich the
            // previous day is used, and east of it the next day.
            if (currentPosition.Longitude < 0)
            {
                yesterdayDate = utcDateTime.AddDays(-1);
                offset = -24;
            }
            else
            {
                yesterdayDate = utcDateTime.AddDays(1);
                offset = 24;
            }
            
            double[] sunlightInLocalTimeYesterday = GetSunlightBounds(yesterdayDate.DayOfYear, currentPosition);
            sunlightInLocalTimeYesterday[SUNRISE] += offset;
            sunlightInLocalTimeYesterday[SUNSET] += offset;
            // The casts to float lose a little precision, well under a second, which is negligible
            // for this check.
            double currentHour = (float) utcDateTime.Hour + ((float) utcDateTime.Minute/60.0d) +
                                 ((float) utcDateTime.Second/3600.0d);

            return (currentHour >= sunlightInLocalTimeYesterday[SUNRISE] &&
                    currentHour <= sunlightInLocalTimeYesterday[SUNSET]) ||
                   (currentHour >= sunlightInLocalTimeToday[SUNRISE] &&
                    currentHour <= sunlightInLocalTimeToday[SUNSET]);
        }

        // Return a bool indicating if day or night mode should be used.
        private bool? HasDaylight()
        {
            GeoCoordinate position = this.positioning.Position;
            if (position == null)
            {
                // With no position known, the result is null, meaning undecided.
                return null;
            }

            // Inside a tunnel the map is always in night mode, whatever the sun does.
            return HasDaylight(this.currentTime(), position) && !IsWithinTunnel();
        }

        // Reevaluate daylight state: Check if daylight changed since last check and fire event if necessary.
        private void ReevaluateDaylightState()
        {
            // Restarting the timer delays the next periodic check by a full interval after any
            // reevaluation, including one triggered by position.
            this.reevaluationTimer.Stop();
            this.reevaluationTimer.Start();

            bool? oldValue = this.UsingDaylight;
            bool? newValue = this.HasDaylight();

            // Nullable comparison: a change from null to a value also raises the event.
            if(oldValue != newValue)
            {
                this.UsingDaylight = this.HasDaylight();

                if (this.HasDaylightChanged != null)
                {
                    this.HasDaylightChanged(this, new EventArgs());
                }
            }

            // Tunnel state and position are recorded on every reevaluation, so OnPositionChanged
            // measures movement from the last check rather than from the last event.
            this.lastPositionWithinTunnel = IsWithinTunnel();
            this.lastCheckPosition = this.positioning.Position;
        }

        // Event handler - called whenever the reevaluation timer ticks.
        private void OnReevaluationTimerTicked(object sender, EventArgs e)
        {
            this.ReevaluateDaylightState();
        }

        // Event handler - Called whenever a position update is available. 
        private void OnPositionChanged(object sender, FrameworkExtensions.EventArgs<GeoCoordinate> e)
        {
            GeoCoordinate newPosition = e.Value;
            if (newPosition == null)
            {
                return;
            }

            // The first non-null position after a start always triggers a reevaluation.
            if (this.lastCheckPosition == null)
            {
                this.lastCheckPosition = newPosition;
                ReevaluateDaylightState();
                return;
            }

            double deltaLongitude = Math.Abs(newPosition.Longitude - this.lastCheckPosition.Longitude);
            double deltaLatitude = Math.Abs(newPosition.Latitude - this.lastCheckPosition.Latitude);

            if (deltaLongitude > POSITION_CHANGED_DELTA_THRESHOLD_DEGREES ||
                deltaLatitude > POSITION_CHANGED_DELTA_THRESHOLD_DEGREES ||
                this.lastPositionWithinTunnel != IsWithinTunnel())
            {
                ReevaluateDaylightState();
            }
        }

        private bool IsWithinTunnel()
        {
            return positioning.PositionWithinTunnel;
        }
    }
}
