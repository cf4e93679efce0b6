using System;
using System.ComponentModel;
using System.Device.Location;
using Windows.Foundation;
using System.Windows;
using System.Windows.Threading;
using Nokia.CALTATO;
using Microsoft.Phone.Info;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Location source implementation for Windows Phone 8.
    /// </summary>
    internal class NmaaLocationSource : ILocationSource, IDisposable
    {
        /// <summary>
        /// Minimum value for Location.HorizontalAccuracy indicating low accuracy of location
        /// </summary>
        public const double MinHorizontalAccuracy = 50;

        /// <summary>
        /// Maximum value for Location.HorizontalAccuracy indicating high accuracy of location
        /// </summary>
        public const double MaxHorizontalAccuracy = 3000;

        /// <summary>
        /// This is deliberately above MaxHorizontalAccuracy (3000), so the restored last known
        /// position sets Status to NoFix rather than Ready.
        /// </summary>
        private const double GreaterThanMaxHorizontalAccuracy = 10000; // meters

        private readonly Nokia.CALTATO.ISensorsAccess sensors;
        private readonly WeakEventListener<NmaaLocationSource, object, string> sensorsChangedEventListener;
        private readonly WeakEventListener<NmaaLocationSource, object, string> matcherChangedEventListener;
        private readonly WeakEventListener<NmaaLocationSource, SensorsAccess, PositionArgs> sensorsPositionChangedEventListener;
        private MapMatcherObserver mapMatcherObserver;
        private object lockAccuracy = new object();
        private GeoCoordinate location = GeoCoordinate.Unknown;
        private LocationStatus status;
        private EnablerSettings settingsProvider;
        private TimeSpan updateTimeInterval = TimeSpan.FromMilliseconds(0);
        private double updateDistanceThreshold;
        private DateTime locationUpdateTimeStamp;
        private double horizontalAccuracyFromSensors = double.NaN;
        private bool isStarted;

        /// <summary>
        /// Initializes a new instance of the NmaaLocationSource class.
        /// </summary>
        public NmaaLocationSource(EnablerSettings settings)
        {
            // The timestamp starts at construction. With a non-zero UpdateTimeInterval, the first
            // location is held back until that interval has passed.
            locationUpdateTimeStamp = DateTime.Now;
            if ( !DesignerProperties.IsInDesignTool )
            {
                // Initialize sensors and added WeakEvent delegate to the property changed events
                this.SettingsProvider = settings;
                // The saved position is taken only if positioning is enabled. The SettingsProvider
                // setter sets status to Disabled otherwise, and the Location setter ignores input
                // while disabled.
                if (this.SettingsProvider != null && this.SettingsProvider.LastKnownPosition != null)
                {
                    // HorizonalAccuracy > 9999 shows the location at the lastKnowPosition as different Quality too.
                    this.SettingsProvider.LastKnownPosition.HorizontalAccuracy = GreaterThanMaxHorizontalAccuracy;
                    this.Location = this.SettingsProvider.LastKnownPosition;
                }
            }

            // The sensors are read outside the design-tool check, so this line runs in the
            // designer too.
            sensors = NmaaRuntime.Current.Runtime.Sensors;

            this.sensorsChangedEventListener = new WeakEventListener<NmaaLocationSource, object, string>(this)
            {
                OnEventAction = ( instance, source, eventArgs ) => instance.OnSensorsPropertyChanged(eventArgs),
            };

            this.matcherChangedEventListener = new WeakEventListener<NmaaLocationSource, object, string>(this)
            {
                OnEventAction = ( instance, source, eventArgs ) => instance.OnMapMatcherPropertyChanged(eventArgs),
            };

            this.sensorsPositionChangedEventListener = new WeakEventListener<NmaaLocationSource, SensorsAccess, PositionArgs>(this)
            {
                OnEventAction = (instance, source, eventArgs) => instance.OnSensorsPositionChanged(eventArgs),
            };
           
        }
        /// <summary>
        /// Finalizes an instance of NmaaLocationSource.
        /// </summary>
        ~NmaaLocationSource()
        {

        }

        /// <summary>
        /// Event fired when the location changed.
        /// </summary>
        public event EventHandler<GeoCoordinate> LocationChanged = delegate { };

        /// <summary>
        /// Event fired when the status of the location source changed.
        /// </summary>
        public event EventHandler<LocationStatus> StatusChanged = delegate { };

        /// <summary>
        /// Gets or sets a value indicating whether to use map matcher values for LocationChange.
        /// </summary>
        public bool IsMapMatchingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the settings provider of the location source.
        /// </summary>
        public EnablerSettings SettingsProvider
        {
            get
            {
                return this.settingsProvider;
            }

            set
            {
                // Null and repeat assignments are ignored, so a provider once set cannot be
                // cleared. Status is changed only to Disabled here, and without raising
                // StatusChanged.
                if (this.settingsProvider == value || value == null)
                {
                    return;
                }

                this.settingsProvider = value;
                if (!this.SettingsProvider.IsPositioningEnabled)
                {
                    this.status = LocationStatus.Disabled;
                }
            }
        }

        /// <summary>
        /// Gets the location reported by the location source.
        /// </summary>
        public GeoCoordinate Location
        {
            get
            {
                return this.location;
            }

            protected set
            {
                // Null is treated as Unknown, and unknown coordinates are dropped. The current
                // location is therefore never replaced by Unknown through this setter.
                var newLocation = value ?? GeoCoordinate.Unknown;

                if (newLocation.IsUnknown || this.status == LocationStatus.Disabled)
                {
                    return;
                }

                if (!this.AllowLocationUpdate(newLocation))
                {
                    return;
                }

                if (this.SettingsProvider != null)
                {
                    // The position is persisted before the event fires. Subscribers can read
                    // LastKnownPosition and see the value being reported.
                    this.SettingsProvider.LastKnownPosition = newLocation;
                }

                this.location = newLocation;
                this.locationUpdateTimeStamp = DateTime.Now;

                if (this.Status != LocationStatus.Disabled)
                {
                    // A NaN accuracy counts as Ready. For example, 2999 m gives Ready and 3000 m
                    // gives NoFix.
                    Status = !Double.IsNaN(newLocation.HorizontalAccuracy) && newLocation.HorizontalAccuracy >= MaxHorizontalAccuracy ? LocationStatus.NoFix : LocationStatus.Ready;
                }

                this.LocationChanged(this, this.location);
            }
        }

        /// <summary>
        /// Gets the status of the location source.
        /// </summary>
        public LocationStatus Status
        {
            get
            {
                return this.status;
            }

            protected set
            {
                if(value == status)
                {
                    return;
                }

                this.status = value;
                EventHandler<GeoCoordinate> readyHandler = null;
                // StatusChanged for Ready is delayed until the next LocationChanged. The handler
                // removes itself first, so it runs once, then passes the location back through the
                // setter.
                readyHandler = (sender, loc) => 
                {
                    this.LocationChanged -= readyHandler;
                    // Setting the same location again usually fails the time or distance checks in
                    // AllowLocationUpdate. If it passes, this nests one more LocationChanged.
                    Location = loc;
                    this.StatusChanged(this, this.status);
                };
                switch (status)
                {
                    case LocationStatus.Ready:
                        this.LocationChanged += readyHandler;
                        break;
                    default:
                        this.StatusChanged(this, this.status);
                        if (this.status == LocationStatus.Disabled && this.SettingsProvider != null && !this.SettingsProvider.IsPositioningEnabled)
                        {
                            // When the user has turned positioning off, the saved position is
                            // cleared. The in-memory Location is kept and re-announced.
                            this.SettingsProvider.LastKnownPosition = GeoCoordinate.Unknown;
                            if (!this.Location.IsUnknown)
                            {
                                this.LocationChanged(this, this.Location);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum time between position (location) updates in milliseconds.
        /// The default value is 0 (MinTime = 0 ms) which means no time limitation between location updates.
        /// </summary>
        public TimeSpan UpdateTimeInterval
        {
            get
            {
                return this.updateTimeInterval;
            }

            set
            {
                this.updateTimeInterval = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum the distance between position (location) updates in meters
        /// </summary>
        public double UpdateDistanceThreshold
        {
            get
            {
                return this.updateDistanceThreshold;
            }

            set
            {
                this.updateDistanceThreshold = value;
            }
        }

        /// <summary>
        /// Gets or sets whether positioning simulation from sensors is used.
        /// </summary>
        internal bool SensorsPositioningSimulation
        {
            get
            {
                return this.sensors.PositioningSimulation;
            }

            set
            {
                this.sensors.PositioningSimulation = value;
            }
        }

        /// <summary>
        /// Set sensor horizontal accuracy.
        /// </summary>
        private double HorizontalAccuracyFromSensors
        {
            set
            {
                lock (lockAccuracy)
                {
                    horizontalAccuracyFromSensors = value;
                }
            }
        }


        /// <summary>
        /// Method for starting the location service.
        /// </summary>
        public virtual void Start()
        {
            // Start is idempotent. A second call would subscribe the sensor handlers twice.
            if(isStarted)
            {
                return;
            }

            this.isStarted = true;
            // NoFix is set before sensor events are attached, so a status read by the sensor query
            // below starts from a known state.
            Status = LocationStatus.NoFix;

            if (this.sensors != null)
            {
                sensors.PropertyChanged += this.sensorsChangedEventListener.OnEvent;
                sensors.PositionChanged += this.sensorsPositionChangedEventListener.OnEvent;

                // location can never be set by customer - so always disable
                sensors.NokiaPositioningEnabled = false;

                // IsPositioningEnabled = true - enables sensors positioning also for app-only
                NmaaRuntime.Current.EnableSensorsPositioning(true, this);

                // The current sensor status is pulled once, since PropertyChanged only reports
                // later changes.
                this.OnSensorsPropertyChanged("Status");
            }

            this.CreateMatcherObserver();
        }
       
        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            if (this.sensors != null)
            {
                this.sensors.PropertyChanged -= this.sensorsChangedEventListener.OnEvent;
                this.sensors.PositionChanged -= this.sensorsPositionChangedEventListener.OnEvent;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Used to feed in a simulated location from a tweaked, GNSS-less device
        /// (e.g. nokia lumia 1520 without built-in GPS chip).
        /// </summary>
        /// <param name="coordinate">The simulated location.</param>
        internal void SensorsFeedSimulatedPosition(GeoCoordinate coordinate)
        {
            if (coordinate != null && !coordinate.IsUnknown)
            {
                sensors.FeedSimulatedPosition(coordinate.ToNmaaGeoCoordinate());
            }
        }

        /// <summary>
        /// Creates the matcher observer.
        /// </summary>
        private void CreateMatcherObserver()
        {
            // The observer is created and subscribed on the UI dispatcher. The ?? reuses an
            // existing observer, but each call still adds another PropertyChanged handler.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Initialize watcher for map matcher property events
                this.mapMatcherObserver = this.mapMatcherObserver ?? new MapMatcherObserver();
                this.mapMatcherObserver.Mode = MapMatcherMode.LineMatcher_20Hz;
                this.mapMatcherObserver.PropertyChanged += this.matcherChangedEventListener.OnEvent;
            });
        }

        /// <summary>
        /// Feed into the Location property from the map matcher observer properties
        /// </summary>
        /// <param name="propertyName">The name of the property that was changed.</param>
        private void OnMapMatcherPropertyChanged(string propertyName)
        {
            // Map-matched positions feed Location only while map matching is enabled. Sensor
            // positions are used in the other case, so one source drives Location at a time.
            if( this.IsMapMatchingEnabled && propertyName == "Location" )
            {
                // Filter invalid locations
                if( this.mapMatcherObserver.Location != null &&
                    this.mapMatcherObserver.Location.Latitude >= -90 && this.mapMatcherObserver.Location.Latitude <= 90 &&
                    this.mapMatcherObserver.Location.Longitude >= -180 && this.mapMatcherObserver.Location.Longitude <= 180)
                {
                    Location = this.GetMapMatcherLocation();
                }
            }
        }

        /// <summary>
        /// Feed into the Status property from sensors properties
        /// </summary>
        /// <param name="propertyName">The name of the property that was changed.</param>
        private void OnSensorsPropertyChanged(string propertyName)
        {
            if (propertyName == "Status" )
            {
                var newStatus = sensors.Status;
                switch (newStatus)
                {
                    case PositioningStatus.Ready:
                        Status = LocationStatus.Ready;
                        break;
                    case PositioningStatus.Disabled:
                        Status = LocationStatus.Disabled;
                        break;
                    case PositioningStatus.Initializing:
                        Status = LocationStatus.Initializing;
                        break;
                    default:
                        Status = LocationStatus.NoFix;
                        break;
                }

                // The cached sensor accuracy is cleared whenever sensors are not Ready.
                // Map-matched locations without their own accuracy then carry NaN, which the
                // Location setter treats as Ready.
                if(newStatus != PositioningStatus.Ready)
                {
                    HorizontalAccuracyFromSensors = double.NaN;
                }
            }
        }

        /// <summary>
        /// Feed location with sensors position's properties
        /// </summary>
        /// <param name="args">The arguments for this event.</param>
        private void OnSensorsPositionChanged(PositionArgs args)
        {
            if(args.Position != null)
            {
                // The accuracy is saved even when map matching is on, so GetMapMatcherLocation can
                // fall back to it.
                HorizontalAccuracyFromSensors = args.Position.HorizontalAccuracy;
            }
            // Use sensors.Position if not currently using map matcher (i.e. not on road)
            if ( !this.IsMapMatchingEnabled )
            {
                // Location is set on the UI thread because sensor events may arrive on another
                // thread, and LocationChanged handlers may touch UI.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    Location = this.GetSensorsLocation(args.Position);
                });
            }
        }

        /// <summary>
        /// Builds a System.Device.Location.GeoCoordinate from a Nokia.NMAA.IGeoCoordinates
        /// </summary>
        /// <param name="inLocation">Input location from sensors</param>
        /// <returns>Returns an equivalent System.Device.Location.GeoCoordinate</returns>
        private GeoCoordinate GetSensorsLocation(IGeoCoordinates inLocation)
        {
            // A null position or out-of-range coordinates return the current Location. The setter
            // then usually rejects it through AllowLocationUpdate, unless the time and distance
            // limits let it through again.
            if(inLocation == null)
            {
                return this.Location;
            }

            if( inLocation.Latitude >= -90 && inLocation.Latitude <= 90 && inLocation.Longitude >= -180 && inLocation.Longitude <= 180 )
            {
                return new GeoCoordinate(inLocation.Latitude, inLocation.Longitude)
                {
                    Altitude = inLocation.Altitude,
                    HorizontalAccuracy = inLocation.HorizontalAccuracy,
                    VerticalAccuracy = inLocation.VerticalAccuracy,
                    Course = inLocation.Course > 360 ? 0 : inLocation.Course,
                    Speed = inLocation.Speed > double.MaxValue ? 0 : inLocation.Speed
                };
            }

            return this.Location;
        }

        /// <summary>
        /// Builds a System.Device.Location.GeoCoordinate from a Nokia.NMAA.IMapMatchedLocation
        /// </summary>
        /// <returns>Returns an equivalent System.Device.Location.GeoCoordinate</returns>
        private GeoCoordinate GetMapMatcherLocation()
        {
            var inLocation = mapMatcherObserver.Location;
            if (inLocation == null)
            {
                return Location;
            }

            return new GeoCoordinate(inLocation.Latitude, inLocation.Longitude)
            {
                Course = inLocation.Course,
                Speed = inLocation.Speed,
                HorizontalAccuracy = double.IsNaN(inLocation.HorizontalAccuracy) ? horizontalAccuracyFromSensors : inLocation.HorizontalAccuracy,
                VerticalAccuracy = inLocation.VerticalAccuracy
            };
        }

        private bool AllowLocationUpdate(GeoCoordinate newLocation)
        {
            // Whether if the the new location should be updated if...
            // the time interval condition is met
            if (DateTime.Now.Subtract(locationUpdateTimeStamp) < this.updateTimeInterval)
            {
                return false;
            }

            // the new location is unknown or
            // the distance between the old one and the new one is greater than the distance threshold or
            // the accuracy has changed
            if (this.location.IsUnknown || newLocation.GetDistanceTo(this.location) >= this.updateDistanceThreshold
                || !newLocation.HorizontalAccuracy.Equals(this.location.HorizontalAccuracy))
            {
                return true;
            }

            return false;
        }
    }
}
