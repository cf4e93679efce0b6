/*
 * Merges map-matched and raw sensor fixes into one current position and one positioning status,
 * and raises change events for both on the UI thread. Start subscribes handlers for map-matcher
 * Location changes and sensor position changes, and Stop removes them. Each of these handlers
 * stores its fix, and each handler except the sensor one recomputes the status through
 * UpdateStatus, as does the sensor status handler. In Position, a known map-matched fix takes
 * precedence over the raw one. The last good position is saved to settings storage on Stop and
 * Suspend and read back as the raw position at construction, and the app's location setting starts
 * or stops the service.
 */
namespace Drive.Services
{
    using Drive.FrameworkExtensions;
    using Drive.Services.Interfaces;
    using Drive.Utils;
    using Nokia.CALTATO;
    using System;
    using System.Collections.Generic;
    using System.Device.Location;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// A wrapper around NMAA's location positioning.
    /// </summary>
    public partial class PositioningService : IPositioningService, ISimplePositioningService
    {
        /// <summary>
        /// Returned by SpeedLimit when there is no current road, or when its limit is zero or at
        /// least MAX_SPEED_LIMIT.
        /// </summary>
        public const double INVALID_SPEED_LIMIT = -1;
        private const double MAX_SPEED_LIMIT = 70.2; //252.7 km/h --> m/s
        private const string LastKnownPositionKey = "LastKnownPosition";
        private readonly IMapMatcherObserver mapMatcherObserver;
        private readonly IServiceFactory serviceFactory;
        /// <summary>
        /// rawPosition starts as the stored last known position, or null if none was saved;
        /// mapMatchedPosition stays null until the map matcher first reports a location.
        /// </summary>
        private GeoCoordinate rawPosition, mapMatchedPosition;
        private PositioningStatus status = PositioningStatus.Initializing;
        private bool isRunning;
        /// <summary>
        /// Set by UpdateStatus once the map-matched road is a tunnel, and cleared only on the next
        /// sensor position, so the tunnel state lasts past the tunnel until the sensors deliver a
        /// position again.
        /// </summary>
        private bool isTunnelExtrapolation = false;

        #region Events

        public event EventHandler<Drive.FrameworkExtensions.EventArgs<PositioningStatus>> StatusChanged;
        public event EventHandler<Drive.FrameworkExtensions.EventArgs<GeoCoordinate>> PositionChanged;

        #endregion Events

        #region Public Properties

        public System.Device.Location.GeoCoordinate Position
        {
            // Falls back to the raw sensor fix whenever the map-matched fix is null or unknown, so
            // this may still be the stored last position from a previous run.
            get { return !HasValidMapMatchedPosition() ? rawPosition : mapMatchedPosition; }
        }

        public bool IsPositionMapMatched
        {
            // True even when the map-matched fix is unknown, unlike the validity check that
            // Position uses.
            get { return mapMatchedPosition != null; }
        }

        public System.DateTime GpsLostTime { get; private set; }

        public bool IsOnMotorway { get; private set; }

        public bool PositionWithinTunnel
        {
            get { return isTunnelExtrapolation || PositionWithinTunnelWithoutExtrapolation; }
        }

        private bool PositionWithinTunnelWithoutExtrapolation 
        {
            get
            {
                var currentRoad = this.RoadElement;
                return currentRoad != null && currentRoad.GetAttribute(RoadElementAttribute.Tunnel);
            }
        }

        public string RouteName
        {
            get
            {
                var currentRoad = this.RoadElement;
                return currentRoad == null ? string.Empty : currentRoad.RouteName;
            }
        }

        public string RoadName
        {
            get
            {
                var currentRoad = this.RoadElement;
                return currentRoad == null ? string.Empty : currentRoad.RoadName;
            }
        }

        public double SpeedLimit
        {
            get
            {
                double speedLimit = INVALID_SPEED_LIMIT;

                var currentRoad = RoadElement;
                // Values are in metres per second; for example a road limit of 0 or 80 gives
                // INVALID_SPEED_LIMIT, while 13.9 is returned as is.
                if (currentRoad != null && currentRoad.SpeedLimit < MAX_SPEED_LIMIT && currentRoad.SpeedLimit != 0)
                    speedLimit = currentRoad.SpeedLimit;

                return speedLimit;
            }
        }

        /// <summary>
        /// Needs both the device permission (status not Denied) and the in-app location setting.
        /// </summary>
        public bool Enabled { get { return DeviceLocationSettingEnabled && AppSettings.LocationEnabled; } }

        /// <summary>
        /// Indicates whether the device complete initialization.
        /// </summary>
        public bool GpsReady { get { return Status == PositioningStatus.Ok; } }
        /// <summary>
        /// Indicates whether the device has location enabled.
        /// </summary>
        public bool DeviceLocationSettingEnabled { get { return this.Status != PositioningStatus.Denied; } }

        public PositioningStatus Status
        {
            // Inside a tunnel, including the extrapolated period after it, the status reads Ok
            // whatever the sensors report, so GpsReady stays true there.
            get { return PositionWithinTunnel ? PositioningStatus.Ok : status; }
            private set
            {
                // Compares against the stored field rather than the tunnel-adjusted getter, and
                // the event carries the field's value as it is when the UI thread runs the
                // callback.
                if (value != status)
                {
                    status = value;
                    FwUtils.RunInUiThread(() =>
                    {
                        if (StatusChanged != null)
                        {
                            StatusChanged(this,
                                new Drive.FrameworkExtensions.EventArgs<PositioningStatus>(status));
                        }
                    });
                }
            }
        }
        private ISettingsStorageService SettingsStorage
        {
            get { return serviceFactory.Storage; }
        }

        private IAppSettingsService AppSettings
        {
            get { return serviceFactory.AppSettings; }
        }

        private IPositioningLoggingService PositioningLogger
        {
            get { return this.serviceFactory.PositioningLogger; }
        }

        private ISimplePositioningService SensorsPositioning
        {
            get { return serviceFactory.SensorsPositionService; }
        }

        private Nokia.CALTATO.IRoadElement RoadElement
        {
            get
            {
                IMapMatchedLocation mapMatchedLocation = null;
                if (this.mapMatcherObserver != null)
                    mapMatchedLocation = this.mapMatcherObserver.Location;

                // Null when no observer was created or it has no location yet, which makes the
                // road-derived properties fall back to empty strings, false or
                // INVALID_SPEED_LIMIT.
                return mapMatchedLocation == null ? null : mapMatchedLocation.Road;
            }
        }

        #endregion Public Properties

        #region Constructors

        public PositioningService()
            : this(ApplicationContext.Nmaa, ApplicationContext.Services) { }

        public PositioningService(Drive.Factories.Interfaces.INmaaProvider nmaaFactory, IServiceFactory serviceFactory)
        {
            this.serviceFactory = serviceFactory;
            mapMatcherObserver = nmaaFactory.CreateMapMatcherObserver();
            // Seeds Position with the fix saved by SavePosition, so callers have a position before
            // the first sensor fix arrives.
            rawPosition = SettingsStorage.GetValueOrDefault<GeoCoordinate>(LastKnownPositionKey, null);
            GpsLostTime = DateTime.Now;
            // These two subscriptions last for the whole object, while Start and Stop only add and
            // remove the position handlers.
            SensorsPositioning.StatusChanged += OnSensorsStatusChanged;
            AppSettings.LocationEnabledChanged += OnLocationEnabledChanged;
            if (AppSettings.LocationEnabled)
            {
                Start();
            }
        }
        #endregion Constructors

        #region Public Methods

        public void Start()
        {
            this.isRunning = true;

            mapMatcherObserver.PropertyChanged += OnMapMatcherPropertyChanged;
            SensorsPositioning.PositionChanged += OnSensorsPositionChanged;

            // UpdateStatus runs after the sensors are started, so the status reflects their state
            // right away rather than waiting for their next StatusChanged.
            SensorsPositioning.Start();

            UpdateStatus();
        }

        /// <summary>
        /// Undoes Start and saves the last fix; the status is worked out again.
        /// </summary>
        public void Stop()
        {
            this.isRunning = false;

            mapMatcherObserver.PropertyChanged -= OnMapMatcherPropertyChanged;
            SensorsPositioning.PositionChanged -= OnSensorsPositionChanged;

            SensorsPositioning.Stop();
            // Saves before the status is recomputed; Position still holds the latest fix at this
            // point.
            SavePosition();

            UpdateStatus();
        }

        public void Suspend(IDictionary<string, object> state)
        {
            SavePosition();
        }

        public void Resume(IDictionary<string, object> state, bool comingFromTombstoning)
        {
            // The isRunning check keeps Resume from subscribing the handlers a second time when
            // the service never stopped.
            if(AppSettings.LocationEnabled && !this.isRunning)
            {
                Start();
            }
        }

        public async System.Threading.Tasks.Task<GeoCoordinate> GetPositionAsync()
        {
            // Returns at once when a known fix exists, raw or map-matched.
            if (Position != null && !Position.IsUnknown)
                return Position;

            // Otherwise hands AsyncHelper.ExecuteAsync an empty action together with lambdas that
            // subscribe and unsubscribe a handler on PositionChanged, and returns the Value of the
            // event arguments it produces.
            var eventArgs = await AsyncHelper.ExecuteAsync<Drive.FrameworkExtensions.EventArgs<GeoCoordinate>>(
                () => { },
                handler => PositionChanged += handler,
                handler => PositionChanged -= handler);

            return eventArgs.Value;
        }
        #endregion Public Methods

        #region Private Methods

        private void OnMapMatcherPropertyChanged(string propName)
        {
            if (propName == "Location")
            {
                // A null location leaves the previous map-matched fix and IsOnMotorway unchanged,
                // so the event below then repeats the old fix.
                if (mapMatcherObserver.Location != null)
                {
                    mapMatchedPosition = GeoHelper.NormalizeSpeed(GeoHelper.ToSystemCoordinates(mapMatcherObserver.Location));
                    IsOnMotorway = mapMatcherObserver.Location.Road == null ? false : mapMatcherObserver.Location.Road.Form == FormOfWay.MotorWay;
                }
                // Status is recomputed before firing, so PositionChanged listeners see a status
                // that matches the new fix.
                UpdateStatus();
                if (mapMatchedPosition != null)
                    FirePositionChangedEvent(mapMatchedPosition);
            }
        }

        /// <summary>
        /// Handles sensors position changes, and updates raw position if map matched position is not available.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSensorsPositionChanged(object sender, Drive.FrameworkExtensions.EventArgs<GeoCoordinate> e)
        {
            //Pass sensors position if no valid map matched position can be provided and sensor
            //position is valid.
            if (!HasValidMapMatchedPosition() && e.Value != null && !e.Value.IsUnknown)
            {
                // Sensor fixes are not stored while map matching gives a valid fix, so rawPosition
                // can lag behind until map matching is lost.
                this.rawPosition = e.Value;
                FirePositionChangedEvent(rawPosition);
            }

            // Any sensor position, even one ignored above, ends tunnel extrapolation.
            isTunnelExtrapolation = false;
        }

        /// <summary>
        /// Handles positioning status change, and updates positioning status.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSensorsStatusChanged(object sender, Drive.FrameworkExtensions.EventArgs<PositioningStatus> e)
        {
            UpdateStatus();
        }

        private void OnLocationEnabledChanged(object sender, EventArgs e)
        {
            if (AppSettings.LocationEnabled)
            {
                Start();
                return;
            }
            Stop();
        }

        private void FirePositionChangedEvent(GeoCoordinate position)
        {
            FwUtils.RunInUiThread(() =>
            {
                if (PositionChanged != null)
                    PositionChanged(this, new Drive.FrameworkExtensions.EventArgs<GeoCoordinate>(position));
            });
        }

        private bool HasValidMapMatchedPosition()
        {
            return mapMatchedPosition != null && !mapMatchedPosition.IsUnknown;
        }

        private void UpdateStatus()
        {
            // Read through the tunnel-aware getter, so inside a tunnel prevStatus is Ok.
            var prevStatus = this.Status;

            // Sensors Ready with a valid map-matched fix gives Ok, Ready without one gives
            // NotValid, and any other sensor status is passed through unchanged.
            if (SensorsPositioning.Status == PositioningStatus.Ready)
            {
                if (HasValidMapMatchedPosition())
                    Status = PositioningStatus.Ok;
                else
                    Status = PositioningStatus.NotValid;
            }
            else
            {
                Status = SensorsPositioning.Status;
            }

            // Status is read through the tunnel-aware getter here too, so losing the fix inside a
            // tunnel does not stamp GpsLostTime; only a real change from Ok to another status
            // does.
            if (Status != PositioningStatus.Ok && prevStatus == PositioningStatus.Ok)
                this.GpsLostTime = System.DateTime.Now;

            // Marks the tunnel once the current road is a tunnel; the flag stays set after leaving
            // it until OnSensorsPositionChanged clears it.
            if (!isTunnelExtrapolation && PositionWithinTunnelWithoutExtrapolation)
                isTunnelExtrapolation = true;
        }

        private void SavePosition()
        {
            // Missing or unknown fixes are not written, so the stored value keeps the last good
            // one.
            if (Position != null && !Position.IsUnknown)
                SettingsStorage.AddOrUpdateValue(LastKnownPositionKey, Position);
        }

        #endregion Private Methods
    }
}
