/*
 * Saves the car's location while the user drives, for later lookup. After StartSession it listens
 * to position updates and counts consecutive updates above 15 km/h; once more than three in a row
 * exceed it, every later update writes the coordinate and a timestamp to settings storage.
 * StopSession detaches the handler and clears the trigger, so each session has to earn the trigger
 * again.
 */
using System;
using System.Device.Location;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;

namespace Drive.Services
{
    public class CarLocationAutoSaverService : ICarLocationAutoSaverService
    {
        private const string CAR_LOCATION_STORAGE_KEY = "CarLocationGeoCoordinate";
        private const string CAR_LOCATION_UPDATED_STORAGE_KEY = "CarLocationLastSaved";
        private const int SPEED_TRIGGER_THRESHOLD_KMPH = 15;
        private const int MIN_TRIGGER_CONSECUTIVE_SECONDS = 3;
        private readonly ISimplePositioningService _positioning;
        private readonly ISettingsStorageService _storage;


        /// <summary>
        /// Counts position updates, not elapsed time; any update at or below the speed limit resets
        /// it to zero.
        /// </summary>
        private int _consecutiveSecondsOverSpeedThreshold;
        private bool _speedTriggered;
        private bool _sessionStarted;
        private object _session;


        /// <summary>
        /// Read from and written to settings storage under a fixed key, so the value survives
        /// restarts.
        /// </summary>
        public GeoCoordinate CarLocation
        {
            get { return _storage.GetValueOrDefault<GeoCoordinate>(CAR_LOCATION_STORAGE_KEY); }
            private set { _storage.AddOrUpdateValue(CAR_LOCATION_STORAGE_KEY, value); }
        }

        public DateTime? LastSaved
        {
            get { return _storage.GetValueOrDefault<DateTime?>(CAR_LOCATION_UPDATED_STORAGE_KEY, null); }
            private set { _storage.AddOrUpdateValue(CAR_LOCATION_UPDATED_STORAGE_KEY, value); }
        }


        public CarLocationAutoSaverService()
        {
            _positioning = ApplicationContext.Services.SensorsPositionService;
            _storage = ApplicationContext.Services.Storage;

            _session = new object();
        }

        private void OnPositionChange(object sender, EventArgs<GeoCoordinate> e)
        {
            // The update that trips the trigger is not saved; saving starts with the following
            // update.
            if (_speedTriggered)
            {
                SavePosition(e.Value);
            }
            else
            {
                UpdateSpeedTrigger();
                if (_speedTriggered)
                {
                    Log("speed TRIGGERED (saving location every second)");
                }
            }
        }

        private void UpdateSpeedTrigger()
        {
            // Speed is read from the service's current position, not from the event, and converted
            // from m/s to km/h.
            double speed = _positioning.Position.Speed * 3.6; // m/s to km/h
            _consecutiveSecondsOverSpeedThreshold = speed > SPEED_TRIGGER_THRESHOLD_KMPH ? _consecutiveSecondsOverSpeedThreshold + 1 : 0;
            // Needs more than three, so four consecutive fast updates. At 20 km/h the counter goes
            // 1, 2, 3, 4 and triggers on the fourth; an unknown speed (NaN) compares false and
            // resets the count.
            _speedTriggered = _consecutiveSecondsOverSpeedThreshold > MIN_TRIGGER_CONSECUTIVE_SECONDS;
        }

        private void SavePosition(GeoCoordinate position)
        {
            CarLocation = position;
            LastSaved = DateTime.Now;
        }

        public void StartSession()
        {
            // The lock and flag make repeated Start or Stop calls no-ops, so the handler is
            // attached at most once.
            lock (_session)
            {
                if (!_sessionStarted)
                {
                    _positioning.PositionChanged += OnPositionChange;
                    _sessionStarted = true;
                    Log("session STARTED");
                }
            }
        }
        public void StopSession()
        {
            lock (_session)
            {
                if (_sessionStarted)
                {
                    _positioning.PositionChanged -= OnPositionChange;
                    ResetSpeedTrigger();
                    _sessionStarted = false;
                    Log("Session STOPPED");
                }
            }
        }

        private void ResetSpeedTrigger()
        {
            _speedTriggered = false;
            _consecutiveSecondsOverSpeedThreshold = 0;
        }

        private void Log(string message)
        {
        }
    }
}
