/*
 * Wraps a compass service, the accelerometer, the gyroscope and a location source behind one
 * object that gives each sensor a three-state lifecycle and relays their readings as its own
 * events. Start brings each selected sensor's hardware up and leaves it Suspended, so readings are
 * produced but not forwarded. Resume attaches the internal handlers, pushes the latest valid
 * reading at once and marks the sensor Started; Suspend detaches the handlers while the hardware
 * keeps running; Stop detaches them and shuts the hardware down. Start and Stop report their
 * outcome through SensorStatusChanged, while Resume and Suspend change state silently. The
 * expected order is Start, then Resume, with Suspend and Resume toggling as needed, and Stop at
 * the end.
 */
using System;
using System.Device.Location;
using System.Windows;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Info;
using Microsoft.Xna.Framework;
using AccelerometerReading = Microsoft.Devices.Sensors.AccelerometerReading;
using GyroscopeReading = Microsoft.Devices.Sensors.GyroscopeReading;

namespace CydeNo.OneWorld.AugmentedReality.Services
{
    /// <summary>
    /// Each sensor has its own InternalState field, and every private Start, Stop, Resume and
    /// Suspend method checks that field first, so repeated or out-of-order calls for a sensor are
    /// ignored or answered with a status instead of touching the hardware twice.
    /// </summary>
    internal class Sensors
    {
        #region private data members

        /// <summary>
        /// Injected source; when it is null the geolocator never starts and StartLocationWatcher
        /// reports GeolocatorStartError.
        /// </summary>
        private readonly ILocationSource locationSource = null;
        /// <summary>
        /// Supplies the update intervals in milliseconds for the compass, accelerometer and
        /// gyroscope; they are read only when a sensor is started.
        /// </summary>
        private readonly LiveSightSettings settings = null;
        /// <summary>
        /// One instance reused for every location update: OnLocationChanged overwrites its fields
        /// and hands the same object to each subscriber, so a subscriber that keeps the reference
        /// sees later updates in it.
        /// </summary>
        private readonly GeoPosition currentPosition = null;

        /// <summary>
        /// Injected compass service; when it is null StartCompass reports CompassStartError.
        /// </summary>
        private CompassService compass = null;
        /// <summary>
        /// Token returned by compass.Start and handed back to compass.Stop; it is assigned only on
        /// a successful start.
        /// </summary>
        private ICompassToken compassToken;
        /// <summary>
        /// Created on each successful StartAccelerometer and disposed and set to null on stop, so a
        /// later start builds a new instance.
        /// </summary>
        private Accelerometer accelerometer;
        private Gyroscope gyroscope;
        /// <summary>
        /// Stopped means no hardware running, Suspended means running without forwarding readings,
        /// Started means running and forwarding to the public events.
        /// </summary>
        private InternalState accelerometerState = InternalState.Stopped;
        private InternalState compassState = InternalState.Stopped;
        private InternalState gyroscopeState = InternalState.Stopped;
        private InternalState geoState = InternalState.Stopped;

        /// <summary>
        /// Source status captured when the geolocator starts; StopLocationWatcher calls
        /// locationSource.Stop only when this was NotAvailable, so a source in any other state at
        /// that moment is left running after Stop.
        /// </summary>
        private LocationStatus locationWatcherPrevState;

        #endregion

        #region constructor, destructor

        /// <summary>
        /// Only stores the dependencies; no sensor is touched until Start is called.
        /// </summary>
        public Sensors(LiveSightSettings arSettings, ILocationSource source, CompassService compassService)
        {
            this.compass = compassService;
            this.settings = arSettings;
            this.locationSource = source;
            // The gyroscope is opt-out: setting GyroscopeEnabled to false before Start makes
            // StartGyroscope return without starting it or raising any status.
            GyroscopeEnabled = true;
            currentPosition = new GeoPosition();
        }

        ~Sensors()
        {
        }

        #endregion

        #region public type definitions

        /// <summary>
        /// Public calibration view; the mapping method turns any CompassService state other than
        /// Calibrated or NotCalibrated into Unknown.
        /// </summary>
        public enum CompassCalibrationStatus
        {
            Unknown,
            NotCalibrated,
            Calibrated
        }

        /// <summary>
        /// Bit flags, so values combine: Compass | Gyroscope is 2 | 8 = 10 and selects both, while
        /// All is 255 and therefore includes all four sensor bits.
        /// </summary>
        [Flags]
        public enum Sensor
        {
            None = 0,
            Accelerometer = 1,
            Compass = 2,
            Geolocator = 4,
            Gyroscope = 8,
            All = 255
        }

        /// <summary>
        /// Reported through SensorStatusChanged. StartOk and StartError come from the Start calls
        /// and, for the geolocator, also from later source status changes; the Stopped values come
        /// from Stop.
        /// </summary>
        public enum Status
        {
            AccelerometerStartOk,
            AccelerometerStartError,
            AccelerometerStopped,

            CompassStartOk,
            CompassStartError,
            CompassStopped,

            GeolocatorStartOk,
            GeolocatorStartError,
            GeolocatorStopped,

            GyroscopeStartOk,
            GyroscopeStartError,
            GyroscopeStopped
        }

        /// <summary>
        /// The timestamp is the local time when the update was forwarded, taken from
        /// DateTimeOffset.Now, not a time supplied by the source.
        /// </summary>
        public class GeoPosition
        {
            public GeoCoordinate Coordinate { set; get; }
            public DateTimeOffset Timestamp { set; get; }
        }

        private enum InternalState
        {
            Stopped,
            Started,
            Suspended
        }

        #endregion

        #region public delegates

        public delegate void SensorsStatusHandler(Status sensorStatus);

        /// <summary>
        /// Raised synchronously from Start and Stop, and from the location source's status event
        /// while the geolocator is Started.
        /// </summary>
        public event SensorsStatusHandler SensorStatusChanged;

        public delegate void AccelerometerValueHandler(AccelerometerReading reading);

        /// <summary>
        /// Raised only while the accelerometer is Started; exceptions thrown by subscribers are
        /// caught and discarded in OnAccelerometerReadingChanged.
        /// </summary>
        public event AccelerometerValueHandler AccelerometerValueChanged;

        public delegate void CompassValueHandler(ICompassReading reading);

        public event CompassValueHandler CompassValueChanged;

        public delegate void CompassCalibrationStatusHandler(
            CompassCalibrationStatus prevStatus,
            CompassCalibrationStatus newStatus);

        /// <summary>
        /// Raised on each calibration change while the compass is Started, and once on every
        /// successful Resume with prevStatus Unknown and the current calibration as newStatus.
        /// </summary>
        public event CompassCalibrationStatusHandler CompassCalibrationStatusChanged;

        public delegate void GyroscopeValueHandler(GyroscopeReading reading);

        /// <summary>
        /// Raised only while the gyroscope is Started; subscriber exceptions are caught and
        /// discarded in OnGyroscopeReadingChanged.
        /// </summary>
        public event GyroscopeValueHandler GyroscopeValueChanged;

        public delegate void GeopositionValueHandler(GeoPosition geoposition);

        /// <summary>
        /// Every call passes the same shared GeoPosition instance.
        /// </summary>
        public event GeopositionValueHandler GeopositionValueChanged;

        #endregion

        #region public members

        /// <summary>
        /// Checked only by StartGyroscope; turning it off later does not affect a gyroscope already
        /// running.
        /// </summary>
        public bool GyroscopeEnabled { set; get; }

        /// <summary>
        /// Reports Unknown whenever the compass is Stopped or Suspended, whatever calibration state
        /// the service itself holds.
        /// </summary>
        public CompassCalibrationStatus CompassCalibrationState
        {
            get
            {
                if (compassState == InternalState.Started && compass != null)
                {
                    return CompassServiceCalibrationStatusToSensorsCalibrationStatus(compass.CalibrationState);
                }
                return CompassCalibrationStatus.Unknown;
            }
        }

        /// <summary>
        /// Starts the selected sensors in a fixed order: compass, accelerometer, gyroscope,
        /// geolocator. Each started sensor ends up Suspended, so Resume must follow before readings
        /// are delivered; Sensor.None does nothing.
        /// </summary>
        public void Start(Sensor sensors = Sensor.All)
        {
            if ((sensors & Sensor.Compass) == Sensor.Compass)
            {
                StartCompass();
            }
            if ((sensors & Sensor.Accelerometer) == Sensor.Accelerometer)
            {
                StartAccelerometer();
            }
            if ((sensors & Sensor.Gyroscope) == Sensor.Gyroscope)
            {
                StartGyroscope();
            }
            if ((sensors & Sensor.Geolocator) == Sensor.Geolocator)
            {
                StartLocationWatcher();
            }
        }

        /// <summary>
        /// Stops the selected sensors in the same order; a sensor already Stopped is skipped
        /// without raising a status.
        /// </summary>
        public void Stop(Sensor sensors = Sensor.All)
        {
            if ((sensors & Sensor.Compass) == Sensor.Compass)
            {
                StopCompass();
            }
            if ((sensors & Sensor.Accelerometer) == Sensor.Accelerometer)
            {
                StopAccelerometer();
            }
            if ((sensors & Sensor.Gyroscope) == Sensor.Gyroscope)
            {
                StopGyroscope();
            }
            if ((sensors & Sensor.Geolocator) == Sensor.Geolocator)
            {
                StopLocationWatcher();
            }
        }

        /// <summary>
        /// Only Suspended sensors move to Started; a Stopped sensor is not started by Resume, so
        /// calling Resume without Start delivers nothing.
        /// </summary>
        public void Resume(Sensor sensors = Sensor.All)
        {
            if ((sensors & Sensor.Compass) == Sensor.Compass)
            {
                ResumeCompass();
            }
            if ((sensors & Sensor.Accelerometer) == Sensor.Accelerometer)
            {
                ResumeAccelerometer();
            }
            if ((sensors & Sensor.Gyroscope) == Sensor.Gyroscope)
            {
                ResumeGyroscope();
            }
            if ((sensors & Sensor.Geolocator) == Sensor.Geolocator)
            {
                ResumeLocationWatcher();
            }
        }

        /// <summary>
        /// Only Started sensors are affected; their hardware and the location source keep running,
        /// so Resume can continue without a new Start.
        /// </summary>
        public void Suspend(Sensor sensors = Sensor.All)
        {
            if ((sensors & Sensor.Compass) == Sensor.Compass)
            {
                SuspendCompass();
            }
            if ((sensors & Sensor.Accelerometer) == Sensor.Accelerometer)
            {
                SuspendAccelerometer();
            }
            if ((sensors & Sensor.Gyroscope) == Sensor.Gyroscope)
            {
                SuspendGyroscope();
            }
            if ((sensors & Sensor.Geolocator) == Sensor.Geolocator)
            {
                SuspendLocationWatcher();
            }
        }

        /// <summary>
        /// Subtracts the magnetic heading from the true heading of the latest compass value, e.g.
        /// true 12.5 and magnetic 10.0 give 2.5. Returns 0 when there is no compass or no current
        /// value; compassState is not checked, so a value is returned while Suspended too.
        /// </summary>
        public float MagneticDeclination()
        {
            double decl = 0.0;
            if (compass != null)
            {
                if (compass.CurrentValue != null)
                {
                    decl = compass.CurrentValue.TrueHeading - compass.CurrentValue.MagneticHeading;
                }
            }
            return (float) decl;
        }

        #endregion

        #region static methods

        /// <summary>
        /// Maps the service's calibration enum to the public one; unmatched values fall through to
        /// Unknown.
        /// </summary>
        private static CompassCalibrationStatus CompassServiceCalibrationStatusToSensorsCalibrationStatus(
            CompassService.CompassCalibrationState calibrationState)
        {
            switch (calibrationState)
            {
                case CompassService.CompassCalibrationState.Calibrated:
                    return CompassCalibrationStatus.Calibrated;
                case CompassService.CompassCalibrationState.NotCalibrated:
                    return CompassCalibrationStatus.NotCalibrated;
            }
            return CompassCalibrationStatus.Unknown;
        }

        #endregion

        #region private methods

        // start compass
        private void StartCompass()
        {
            // Stays an error unless the compass exists, is supported and starts; an exception is
            // swallowed and leaves the error status.
            Status status = Status.CompassStartError;

            // Already Suspended or Started: report success without restarting or applying a new
            // interval.
            if (compassState != InternalState.Stopped)
            {
                status = Status.CompassStartOk;
            }
            else
            {
                try
                {
                    if (compass != null && compass.IsSupported)
                    {
                        // The interval is applied before Start so the service runs at the
                        // configured rate from its first update.
                        compass.TimeBetweenUpdates = TimeSpan.FromMilliseconds(settings.CompassUpdateInterval);
                        compassToken = compass.Start();
                        status = Status.CompassStartOk;
                        // Suspended rather than Started because no handlers are attached yet;
                        // readings are forwarded only after ResumeCompass.
                        compassState = InternalState.Suspended;
                    }
                }
                catch (Exception)
                {
                }
            }
            // Raised on every path, success or error.
            RaiseSensorStatusChanged(status);
        }

        // stop compass
        private void StopCompass()
        {
            if (compassState == InternalState.Stopped)
            {
                return;
            }

            try
            {
                if (compass != null)
                {
                    // Stopping from Suspended also runs these removals, when no handlers are
                    // attached.
                    compass.CompassCalibrationStateChanged -=
                        OnCompassCalibrationStateChanged;
                    compass.CurrentValueChanged -=
                        OnCompassReadingChanged;
                    compass.Stop(compassToken);
                }
            }
            catch (Exception)
            {
            }
            // The state is reset even if stopping threw, so a later Start tries again from the
            // beginning.
            compassState = InternalState.Stopped;

            RaiseSensorStatusChanged(Status.CompassStopped);
        }

        // resume compass
        private void ResumeCompass()
        {
            if (compassState != InternalState.Suspended)
            {
                return;
            }

            try
            {
                if (compass != null)
                {
                    // Removing before adding ensures that resuming never leaves the handlers
                    // attached twice.
                    compass.CurrentValueChanged -=
                        OnCompassReadingChanged;
                    compass.CompassCalibrationStateChanged -=
                        OnCompassCalibrationStateChanged;

                    // Pushes the latest valid reading at once so subscribers need not wait for the
                    // next change.
                    if (compass.IsDataValid)
                    {
                        OnCompassReadingChanged(this, compass.CurrentValue);
                    }
                    compass.CurrentValueChanged +=
                        OnCompassReadingChanged;
                    compass.CompassCalibrationStateChanged +=
                        OnCompassCalibrationStateChanged;
                }
                else
                {
                    // Without a compass there is nothing to resume, so the sensor is moved to
                    // Stopped and CompassStopped is raised.
                    StopCompass();
                    return;
                }
            }
            catch (Exception)
            {
            }

            // Also reached after a swallowed exception, so the state becomes Started even if
            // attaching failed.
            compassState = InternalState.Started;

            if (compass != null)
            {
                // Synthesizes a calibration change from Unknown to the current state, so
                // subscribers learn the calibration on every resume.
                OnCompassCalibrationStateChanged(
                    this,
                    new CompassService.CompassCalibrationStateChangedEventArgs(
                        CompassService.CompassCalibrationState.Unknown,
                        compass.CalibrationState));
            }
        }

        // suspend compass
        private void SuspendCompass()
        {
            if (compassState != InternalState.Started)
            {
                return;
            }

            try
            {
                if (compass != null)
                {
                    compass.CurrentValueChanged -=
                        OnCompassReadingChanged;
                    compass.CompassCalibrationStateChanged -=
                        OnCompassCalibrationStateChanged;
                }
                else
                {
                    StopCompass();
                    return;
                }
            }
            catch (Exception)
            {
            }
            // The token and the running service are kept, so ResumeCompass only has to re-attach
            // handlers.
            compassState = InternalState.Suspended;
        }

        // start accelerometer
        private void StartAccelerometer()
        {
            // Same scheme as StartCompass: error unless the hardware is supported and starts,
            // success if already running.
            Status status = Status.AccelerometerStartError;

            if (accelerometerState != InternalState.Stopped)
            {
                status = Status.AccelerometerStartOk;
            }
            else
            {
                try
                {
                    // Unsupported hardware leaves the field null and the state Stopped, and the
                    // error status is raised.
                    if (Accelerometer.IsSupported)
                    {
                        accelerometer =
                            new Accelerometer
                            {
                                TimeBetweenUpdates =
                                    TimeSpan.FromMilliseconds(
                                        settings.AccelerometerUpdateInterval)
                            };

                        accelerometer.Start();
                        status = Status.AccelerometerStartOk;
                        accelerometerState = InternalState.Suspended;
                    }
                }
                catch (Exception)
                {
                    // Drops a partly created instance; the state stays Stopped, so a later start
                    // creates a new one.
                    accelerometer = null;
                }
            }

            RaiseSensorStatusChanged(status);
        }

        // stop accelerometer
        private void StopAccelerometer()
        {
            if (accelerometerState == InternalState.Stopped)
            {
                return;
            }

            try
            {
                if (accelerometer != null)
                {
                    accelerometer.CurrentValueChanged -= OnAccelerometerReadingChanged;
                    accelerometer.Stop();
                    // Disposed after Stop and then set to null, so the next start builds a fresh
                    // object.
                    accelerometer.Dispose();
                    accelerometer = null;
                }
            }
            catch (Exception)
            {
                accelerometer = null;
            }

            // Reset even after a swallowed exception, so the sensor can be started again.
            accelerometerState = InternalState.Stopped;

            RaiseSensorStatusChanged(Status.AccelerometerStopped);
        }

        // resume accelerometer
        private void ResumeAccelerometer()
        {
            if (accelerometerState != InternalState.Suspended)
            {
                return;
            }

            try
            {
                if (accelerometer != null)
                {
                    accelerometer.CurrentValueChanged -= OnAccelerometerReadingChanged;
                    // Pushes the latest reading at once, wrapped in event args so it takes the
                    // same path as a live update.
                    if (accelerometer.IsDataValid)
                    {
                        OnAccelerometerReadingChanged(
                            this,
                            new SensorReadingEventArgs<AccelerometerReading>
                            {
                                SensorReading = accelerometer.CurrentValue
                            });
                    }
                    accelerometer.CurrentValueChanged += OnAccelerometerReadingChanged;
                }
                else
                {
                    // A Suspended state without an instance cannot be resumed, so the sensor is
                    // moved to Stopped, raising AccelerometerStopped.
                    StopAccelerometer();
                    return;
                }
            }
            catch (Exception)
            {
            }

            // Also reached after a swallowed exception in the block above.
            accelerometerState = InternalState.Started;
        }

        // suspend accelerometer
        private void SuspendAccelerometer()
        {
            if (accelerometerState != InternalState.Started)
            {
                return;
            }

            try
            {
                if (accelerometer != null)
                {
                    accelerometer.CurrentValueChanged -= OnAccelerometerReadingChanged;
                }
                else
                {
                    StopAccelerometer();
                    return;
                }
            }
            catch (Exception)
            {
            }
            // The accelerometer keeps running; only forwarding stops.
            accelerometerState = InternalState.Suspended;
        }

        // start gyroscope
        private void StartGyroscope()
        {
            // Returns before any status is raised, so subscribers get neither GyroscopeStartOk nor
            // GyroscopeStartError.
            if (!GyroscopeEnabled)
            {
                return;
            }

            Status status = Status.GyroscopeStartError;

            if (gyroscopeState != InternalState.Stopped)
            {
                status = Status.GyroscopeStartOk;
            }
            else
            {
                try
                {
                    // Unsupported hardware leaves the field null, the state Stopped and the error
                    // status to be raised.
                    if (Gyroscope.IsSupported)
                    {
                        gyroscope =
                            new Gyroscope
                            {
                                TimeBetweenUpdates =
                                    TimeSpan.FromMilliseconds(
                                        settings.GyroscopeUpdateInterval)
                            };
                        gyroscope.Start();

                        status = Status.GyroscopeStartOk;
                        // Suspended until ResumeGyroscope attaches the handler.
                        gyroscopeState = InternalState.Suspended;
                    }
                }
                catch (Exception)
                {
                    // Drops a partly created instance; the state stays Stopped.
                    gyroscope = null;
                }
            }

            RaiseSensorStatusChanged(status);
        }

        // stop gyroscope
        private void StopGyroscope()
        {
            if (gyroscopeState == InternalState.Stopped)
            {
                return;
            }

            try
            {
                if (gyroscope != null)
                {
                    gyroscope.CurrentValueChanged -= OnGyroscopeReadingChanged;
                    gyroscope.Stop();
                    // Disposed after Stop and set to null, so the next start builds a fresh
                    // object.
                    gyroscope.Dispose();
                    gyroscope = null;
                }
            }
            catch (Exception)
            {
                gyroscope = null;
            }

            gyroscopeState = InternalState.Stopped;

            RaiseSensorStatusChanged(Status.GyroscopeStopped);
        }

        // resume gyroscope
        private void ResumeGyroscope()
        {
            if (gyroscopeState != InternalState.Suspended)
            {
                return;
            }

            try
            {
                if (gyroscope != null)
                {
                    gyroscope.CurrentValueChanged -= OnGyroscopeReadingChanged;
                    // Pushes the latest reading at once so subscribers need not wait for the next
                    // change.
                    if (gyroscope.IsDataValid)
                    {
                        OnGyroscopeReadingChanged(
                            this,
                            new SensorReadingEventArgs<GyroscopeReading>
                            {
                                SensorReading = gyroscope.CurrentValue
                            });
                    }
                    gyroscope.CurrentValueChanged += OnGyroscopeReadingChanged;
                }
                else
                {
                    // A Suspended state without an instance cannot be resumed, so the sensor is
                    // moved to Stopped.
                    StopGyroscope();
                    return;
                }
            }
            catch (Exception)
            {
            }

            // Also reached after a swallowed exception in the block above.
            gyroscopeState = InternalState.Started;
        }

        // suspend gyroscope
        private void SuspendGyroscope()
        {
            if (gyroscopeState != InternalState.Started)
            {
                return;
            }

            try
            {
                if (gyroscope != null)
                {
                    gyroscope.CurrentValueChanged -= OnGyroscopeReadingChanged;
                }
                else
                {
                    StopGyroscope();
                    return;
                }
            }
            catch (Exception)
            {
            }
            // The gyroscope keeps running; only forwarding stops.
            gyroscopeState = InternalState.Suspended;
        }

        // start watcher
        private void StartLocationWatcher()
        {
            // Stays an error when the source is null or Disabled; an already running geolocator
            // reports success without a new start.
            Status status = Status.GeolocatorStartError;

            if (geoState != InternalState.Stopped)
            {
                status = Status.GeolocatorStartOk;
            }
            else if (locationSource != null && locationSource.Status != LocationStatus.Disabled)
            {
                // Recorded before Start because StopLocationWatcher decides from it whether to
                // stop the source.
                locationWatcherPrevState = locationSource.Status;
                locationSource.Start();
                // Suspended: the source runs but no handlers are attached, so no positions or
                // status changes are forwarded until ResumeLocationWatcher.
                geoState = InternalState.Suspended;
                status = Status.GeolocatorStartOk;
            }

            RaiseSensorStatusChanged(status);
        }

        // stop watcher
        private void StopLocationWatcher()
        {
            if (geoState == InternalState.Stopped)
            {
                return;
            }

            if (locationSource != null)
            {
                locationSource.LocationChanged -= OnLocationChanged;
                locationSource.StatusChanged -= OnLocationWatcherStatusChanged;
                // Only a source that was NotAvailable when started is stopped here; otherwise it
                // is left running.
                if (locationWatcherPrevState == LocationStatus.NotAvailable)
                {
                    locationSource.Stop();
                }
            }

            geoState = InternalState.Stopped;
            RaiseSensorStatusChanged(Status.GeolocatorStopped);
        }

        // resume watcher
        private void ResumeLocationWatcher()
        {
            if (geoState != InternalState.Suspended)
            {
                return;
            }

            try
            {
                if (locationSource != null)
                {
                    // Detaching before attaching leaves exactly one subscription of each handler
                    // after repeated resumes.
                    locationSource.LocationChanged -= OnLocationChanged;
                    locationSource.StatusChanged -= OnLocationWatcherStatusChanged;
                    locationSource.LocationChanged += OnLocationChanged;
                    locationSource.StatusChanged += OnLocationWatcherStatusChanged;

                    // Unlike the other sensors, handlers are attached before the push, and the
                    // push happens only when the source is Ready; with NotAvailable, for example,
                    // the first position arrives through LocationChanged.
                    if (locationSource.Status == LocationStatus.Ready)
                    {
                        // Goes through OnLocationChanged so the shared position is updated and
                        // timestamped like a live update.
                        OnLocationChanged(this, locationSource.Location);
                    }
                }
                else
                {
                    // Without a source there is nothing to resume, so the geolocator is moved to
                    // Stopped.
                    StopLocationWatcher();
                    return;
                }
            }
            catch (Exception)
            {
            }
            // Also reached after a swallowed exception in the block above.
            geoState = InternalState.Started;
        }

        // suspend watcher
        private void SuspendLocationWatcher()
        {
            if (geoState != InternalState.Started)
            {
                return;
            }

            try
            {
                if (locationSource != null)
                {
                    locationSource.LocationChanged -= OnLocationChanged;
                    // The status handler is detached too, so Ready and Disabled changes are not
                    // reported while Suspended.
                    locationSource.StatusChanged -= OnLocationWatcherStatusChanged;
                }
                else
                {
                    StopLocationWatcher();
                    return;
                }
            }
            catch (Exception)
            {
            }
            geoState = InternalState.Suspended;
        }

        // raise sensor status changed event
        private void RaiseSensorStatusChanged(Status status)
        {
            // Does nothing when no subscriber is attached.
            if (SensorStatusChanged != null)
            {
                SensorStatusChanged(status);
            }
        }

        /// <summary>
        /// Forwards the reading unchanged; the sender is ignored.
        /// </summary>
        private void OnCompassReadingChanged(object sender, ICompassReading compassReading)
        {
            var handler = CompassValueChanged;
            if (handler != null)
            {
                handler(compassReading);
            }
        }

        /// <summary>
        /// Both the old and the new states are mapped to the public enum before the event is
        /// raised.
        /// </summary>
        private void OnCompassCalibrationStateChanged(
            object sender,
            CompassService.CompassCalibrationStateChangedEventArgs e)
        {
            var handler = CompassCalibrationStatusChanged;
            if (handler != null)
            {
                handler(
                    CompassServiceCalibrationStatusToSensorsCalibrationStatus(e.OldState),
                    CompassServiceCalibrationStatusToSensorsCalibrationStatus(e.NewState));
            }
        }

        private void OnAccelerometerReadingChanged(
            object sender,
            SensorReadingEventArgs<AccelerometerReading> sensorReadingEventArgs)
        {
            // Subscriber exceptions are caught here and discarded, so they do not reach the code
            // that delivered the reading.
            try
            {
                var handler = AccelerometerValueChanged;
                if (handler != null)
                {
                    handler(sensorReadingEventArgs.SensorReading);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnGyroscopeReadingChanged(
            object sender,
            SensorReadingEventArgs<GyroscopeReading> sensorReadingEventArgs)
        {
            // Subscriber exceptions are caught and discarded, as for the accelerometer.
            try
            {
                var handler = GyroscopeValueChanged;
                if (handler != null)
                {
                    handler(sensorReadingEventArgs.SensorReading);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnLocationChanged(object sender, GeoCoordinate coord)
        {
            // The shared position is updated only when a subscriber exists; with none, the
            // coordinate is not stored.
            var handler = GeopositionValueChanged;
            if (handler != null)
            {
                currentPosition.Timestamp = DateTimeOffset.Now;
                currentPosition.Coordinate = coord;

                handler(currentPosition);
            }
        }

        private void OnLocationWatcherStatusChanged(object sender, LocationStatus status)
        {
            // Only Disabled and Ready are mapped, to GeolocatorStartError and GeolocatorStartOk;
            // other statuses raise nothing. These arrive only while the geolocator is Started, so
            // subscribers can follow the source's availability after start.
            switch (status)
            {
                case LocationStatus.Disabled:
                    RaiseSensorStatusChanged(Status.GeolocatorStartError);
                    break;
                case LocationStatus.Ready:
                    RaiseSensorStatusChanged(Status.GeolocatorStartOk);
                    break;
            }
        }

        #endregion
    }
}
