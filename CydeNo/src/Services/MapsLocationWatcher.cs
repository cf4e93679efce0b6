using System;
using System.Device.Location;
using System.Threading.Tasks;

using Microsoft.Phone.Shell;
using CydeNo.OneWorld;
using CydeNo.Services.Entities.Place;
using CydeNo.i18n;

namespace CydeNo.Services
{
    /// <summary>
    /// Provides convenience methods for accessing device location and raising location change events. 
    /// </summary>
    public class MapsLocationWatcher
    {
        /// <summary>
        /// The default timeout to wait for GPS location fix.
        /// </summary>
        public const int DefaultGpsTimeout = 15;

        /// <summary>
        /// The interval in which the <see cref="PeriodicLocationUpdated"/> event is raised.
        /// <para>
        /// This interval is guaranteed for both in foreground and in background.
        /// </para>
        /// </summary>
        private const int LocationUpdateInterval = 15000;

        /// <summary>
        /// Shared by all callers and updated in place, so every holder of the result sees the
        /// latest position.
        /// </summary>
        private static SearchResult myPositionResult;
        /// <summary>
        /// Static, so concurrent WaitForGpsFix calls share one pending wait.
        /// </summary>
        private static TaskCompletionSource<bool> waitAsync;

        private LocationDataSource dataSource;
        private LocationChangedEventHandler periodicLocationUpdated;
        private int lastLocationUpdateTime;

        /// <summary>
        /// Prevents a default instance of the <see cref="MapsLocationWatcher"/> class from being created.
        /// </summary>
        private MapsLocationWatcher()
        {
            // Assigning through the property also calls Start, so location watching begins as soon
            // as the singleton is created.
            this.DataSource = LocationDataSource.PreserveExisting;
        }

        /// <summary>
        /// Raised when the position has changed.
        /// </summary>
        public event LocationChangedEventHandler PeriodicLocationUpdated
        {
            add
            {
                // Subscribing also starts watching, but removing the last subscriber does not stop
                // it.
                periodicLocationUpdated += value;
                Start();
            }

            remove
            {
                periodicLocationUpdated -= value;
            }
        }

        /// <summary>
        /// Gets the MapsLocationWatcher instance.
        /// </summary>
        public static MapsLocationWatcher Current
        {
            get
            {
                return PrivateInstance.Value;
            }
        }

        /// <summary>
        /// Gets or set the LocationDataSource to GPS or Network.
        /// If set to Network, the answer will be faster, but location will instead be relative to the assistedGPS antenna.
        /// If set to GPS, the answer will not be as fast, but the location will be more acurrate
        /// </summary>
        public LocationDataSource DataSource
        {
            get
            {
                return this.dataSource;
            }

            set
            {
                // Watching is stopped only when the source really changes; Start runs either way.
                if (value != this.dataSource)
                {
                    Stop();
                    this.dataSource = value;
                }

                Start();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether map matching is enabled.
        /// </summary>
        public bool EnableMapMatching
        {
            get
            {
                var locationSource = LocationSource as NmaaLocationSource;
                return locationSource != null && locationSource.IsMapMatchingEnabled;
            }

            set
            {
                var locationSource = LocationSource as NmaaLocationSource;
                if (locationSource != null)
                {
                    locationSource.IsMapMatchingEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets current location source.
        /// </summary>
        private static ILocationSource LocationSource
        {
            get
            {
                return MapService.Current.MapControl.LocationSource;
            }
        }

        /// <summary>
        /// Starts watching the position and updates the position (if available) until GPS returns a location result or times out
        /// </summary>
        /// <returns>True if user could be positioned successfully</returns>
        public static async Task<bool> WaitForGpsFix()
        {
            return await WaitForGpsFix(DefaultGpsTimeout);
        }

        /// <summary>
        /// Starts watching the position and updates the position (if available) until GPS returns a location result or times out
        /// </summary>
        /// <param name="timeout">GPS timeout in seconds</param>
        /// <returns>True if user could be positioned successfully</returns>
        public static async Task<bool> WaitForGpsFix(int timeout)
        {
            // A wait already pending is joined instead of replaced, so its completion source is
            // not overwritten.
            if (waitAsync != null && !waitAsync.Task.IsCompleted)
            {
                // another wait is pending, so await its result.
                return await waitAsync.Task;
            }

            EventHandler<GeoCoordinate> handler = null;
            handler = (s, e) =>
            {
                // Location events are ignored until the status is Available; the handler then
                // completes the wait and removes itself.
                if (LocationSource.Status != LocationStatus.Available)
                {
                    return;
                }

                waitAsync.SetResult(true);
                LocationSource.LocationChanged -= handler;
            };

            waitAsync = new TaskCompletionSource<bool>();
            
            // A status already known to be final completes at once without subscribing.
            if (LocationSource.Status == LocationStatus.Unavailable)
            {
                waitAsync.SetResult(false);
            }
            else if (LocationSource.Status == LocationStatus.Available)
            {
                waitAsync.SetResult(true);
            }
            else
            {
                LocationSource.LocationChanged += handler;
            }

            try
            {
                return await waitAsync.Task.WithTimeout(TimeSpan.FromSeconds(timeout));
            }
            catch (TimeoutException)
            {
                // On timeout the wait completes false, so joined waiters also get false.
                waitAsync.SetResult(false);
            }
            finally
            {
                // Any wait still incomplete here is completed so later callers do not join a task
                // that never finishes.
                if (waitAsync != null && !waitAsync.Task.IsCompleted)
                {
                    waitAsync.SetResult(true);
                }

                LocationSource.LocationChanged -= handler;
            }

            // Result here is the false set on timeout.
            return waitAsync.Task.Result;
        }

        /// <summary>
        /// Gets a SearchResult with the user's current location
        /// </summary>
        /// <returns>SearchResult with the user's current location.</returns>
        public static SearchResult GetMyPositionResult()
        {
            // On first use, handlers are attached once to keep the shared result current as status
            // and location change.
            if (myPositionResult == null)
            {
                myPositionResult = new SearchResult
                {
                    Title = LocalizedResourceStrings.DIRECTIONS_MYPOSITION, 
                    IsMyPosition = true,
                    Location = GeoCoordinate.Unknown
                };
                
                LocationSource.StatusChanged += OnStatusChanged;
                LocationSource.LocationChanged += OnLocationChanged;
            }

            // While unavailable, a clone with no title and the source's current location is
            // returned with IsPreserved set, leaving the shared result unchanged.
            if (LocationSource.Status == LocationStatus.Unavailable)
            {
                // When not available, don't try to update the SearchResult yet
                SearchResult clone = myPositionResult.Clone();
                clone.Title = null;
                clone.Location = LocationSource.Location;
                clone.IsPreserved = true;
                return clone;
            }

            return UpdatePositionResult();
        }

        /// <summary>
        /// Starts watching the position and raises the relevant position changed, status changed and location unknown events.  
        /// </summary>
        public void Start()
        {
            if (!SettingsService.Current.ApplicationSettings.IsUserPositioningEnabled)
            {
                return;
            }

            // Removing before adding keeps repeated Start calls from subscribing twice.
            LocationSource.LocationChanged -= this.OnPeriodicLocationChanged;
            LocationSource.LocationChanged += this.OnPeriodicLocationChanged;
            LocationSource.Start();
            PhoneApplicationService.Current.Closing -= this.ApplicationClosing;
            PhoneApplicationService.Current.Closing += this.ApplicationClosing;
        }

        /// <summary>
        /// Stops watching the position and stops raising the relevant position changed, status changed and location unknown events.
        /// </summary>
        public void Stop()
        {
            LocationSource.LocationChanged -= this.OnPeriodicLocationChanged;
            LocationSource.Stop();
        }

        private static void OnStatusChanged(object sender, LocationStatus loc)
        {
            UpdatePositionResult();
        }

        private static void OnLocationChanged(object sender, GeoCoordinate coord)
        {
            UpdatePositionResult();
        }

        /// <summary>
        /// Event raised when the geo position in background has changed
        /// </summary>
        /// <param name="sender">The sender for geo coordinate changed.</param>
        /// <param name="coord">The geo coordinate change event arguments.</param>
        private void OnPeriodicLocationChanged(object sender, GeoCoordinate coord)
        {
            // TickCount is in milliseconds; with LocationUpdateInterval of 15000, subscribers get
            // at most one update every 15 seconds. The int subtraction stays correct when
            // TickCount wraps.
            var diff = Environment.TickCount - this.lastLocationUpdateTime;

            if (diff > LocationUpdateInterval)
            {
                this.lastLocationUpdateTime = Environment.TickCount;

                if (!(periodicLocationUpdated == null))
                {
                    periodicLocationUpdated(this, new LocationChangedEventArgs(coord));
                }
            }
        }

        /// <summary>
        /// Updates position result.
        /// </summary>
        /// <returns>Position result item.</returns>
        private static SearchResult UpdatePositionResult()
        {
            SearchResult mp = myPositionResult;
            
            // Title and location change only when available; IsPreserved is always cleared.
            if (LocationSource.Status == LocationStatus.Available)
            {
                mp.Title = LocalizedResourceStrings.DIRECTIONS_MYPOSITION;
                mp.Location = LocationSource.Location;
            }

            mp.IsPreserved = false;

            return mp;
        }

        /// <summary>
        /// Event raised when application is closing
        /// </summary>
        /// <param name="sender">The sender for application closing.</param>
        /// <param name="e">The closing event arguments.</param>
        private void ApplicationClosing(object sender, ClosingEventArgs e)
        {
            // Stops watching when the app closes; the handler unsubscribes itself first.
            PhoneApplicationService.Current.Closing -= this.ApplicationClosing;
            this.Stop();
        }

        private static readonly Lazy<MapsLocationWatcher> PrivateInstance = new Lazy<MapsLocationWatcher>(() => new MapsLocationWatcher());
    }
}
