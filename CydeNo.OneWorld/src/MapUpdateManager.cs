using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using CydeNo.OneWorld.I18n;
using Microsoft.Phone.Tasks;
using NokiaRegistryUtils;
using WindowsNmaa = Nokia.CALTATO; // workaround for naming conflict SDK Map vs NMAP map

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Maps data update user interaction statuses.
    /// </summary>
    public enum MapUpdateManagerStatus
    {
        /// <summary>
        /// Starting the map update check.
        /// </summary>
        Checking,

        /// <summary>
        /// No check for updates start due to recently displayed notification popup.
        /// </summary>
        NoCheck,

        /// <summary>
        /// Local maps are up to date with online maps service.
        /// </summary>
        UpToDate,

        /// <summary>
        /// Online maps service has updeted maps available, user is notified about updateing the local maps.
        /// </summary>
        UpdateAvailable,

        /// <summary>
        /// Error retrieving update information.
        /// </summary>
        UpdateCheckFailed,

        /// <summary>
        /// Connectivity error retrieving update information.
        /// </summary>
        NoConnectionError,
    }

    /// <summary>
    /// Provides methods and properties for managing the map data update.
    /// </summary>
    public class MapUpdateManager
    {
        /// <summary>
        /// The object used for locking in the methods checking for updates.
        /// </summary>
        private readonly object checkerLock = new object();
        
        /// <summary>
        /// Delegate for update process member's status change.
        /// </summary>
        private EventHandler<MapUpdateManagerStatus> statusChanged = new EventHandler<MapUpdateManagerStatus>((param0, param1) => { return; });
        
        /// <summary>
        /// Minimum time span between two displays of the update notification.
        /// </summary>
        private readonly TimeSpan popupDisplayPeriod = TimeSpan.FromDays(30.0);

        /// <summary>
        /// Instance of the NMAA map loader used for update checking.
        /// </summary>
        private WindowsNmaa.MapLoader mapLoader;

        /// <summary>
        /// Initializes a new instance of the MapUpdateManager class.
        /// </summary>
        private MapUpdateManager()
        {
            // Ensure the NMAA runtime is initialized
            var runtime = NmaaRuntime.Current.Runtime;
        }

        /// <summary>
        /// Event raised when the status of local maps update has changed.<br />
        /// Provides status <see cref="MapUpdateManagerStatus"/> of the local maps update.
        /// </summary>
        public event EventHandler<MapUpdateManagerStatus> StatusChanged
        {
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // value it was built from. Otherwise the loop rebuilds it from the newer value, so
            // concurrent subscriptions are not lost.
            add
            {
                EventHandler<MapUpdateManagerStatus> eventHandler = this.statusChanged;
                EventHandler<MapUpdateManagerStatus> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<MapUpdateManagerStatus> value2 = (EventHandler<MapUpdateManagerStatus>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.statusChanged, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            // Same compare-and-retry pattern, applied to removal.
            remove
            {
                EventHandler<MapUpdateManagerStatus> eventHandler = this.statusChanged;
                EventHandler<MapUpdateManagerStatus> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<MapUpdateManagerStatus> value2 = (EventHandler<MapUpdateManagerStatus>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.statusChanged, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Gets the instance of the MapUpdateManager.
        /// </summary>
        public static MapUpdateManager Current
        {
            // Lazy uses its default thread-safe mode, so only one MapUpdateManager is ever built,
            // and the runtime is initialised on first access.
            get { return Instance.Value; }
        }

        /// <summary>
        /// Starts the check for map data update.
        /// </summary>
        /// <returns>Initial manager status. The result of the check is available through the call of <see cref="StatusChanged"/> event.</returns>
        public MapUpdateManagerStatus CheckForUpdates()
        {
            // The lock keeps at most one MapLoader subscribed. A new check drops the previous
            // loader before creating the next one.
            lock (this.checkerLock)
            {
                // Returns NoCheck while less than 30 days have passed since the stored timestamp.
                // StatusChanged is not raised for this return or for the NoConnectionError return.
                if (!this.AllowCheckForUpdates())
                {
                    return MapUpdateManagerStatus.NoCheck;
                }

                // reset the prevoius check
                this.UnsubscribeFromEvents();

                // Being offline, or having no connection object, ends the check here before any
                // MapLoader is created.
                if (!this.CheckUpdateNmaaOnlineMode())
                {
                    return MapUpdateManagerStatus.NoConnectionError;
                }

                // Handlers are attached before CheckForUpdates so an immediate result is not
                // missed.
                this.mapLoader = new WindowsNmaa.MapLoader();
                this.mapLoader.MapVersionUpToDate += this.OnMapLoaderMapVersionUpToDate;
                this.mapLoader.MapVersionUpdateAvailable += this.OnMapLoaderMapVersionUpdateAvailable;
                this.mapLoader.MapVersionUpdateCheckFailed += this.OnMapLoaderMapVersionUpdateCheckFailed;

                this.mapLoader.CheckForUpdates();

                // Only the start is reported here. The outcome comes later through StatusChanged.
                return MapUpdateManagerStatus.Checking;
            }
        }

        /// <summary>
        /// Determines whether enough time has elapsed since the update notification was last displayed.
        /// </summary>
        /// <returns><c>true</c>if update check may be started, <c>false</c> otherwise.</returns>
        private bool AllowCheckForUpdates()
        {
            DateTime lastTime = DateTime.MinValue;
            long timestamp = Registry.GetMapUpdatePopupTimestamp();

            try
            {
                // FromBinary throws ArgumentException for a value outside the DateTime range.
                // lastTime then stays MinValue and the check is allowed.
                lastTime = DateTime.FromBinary(timestamp);
            }
            catch (ArgumentException)
            {
                // invalid stored timestamp - treat as never displayed
            }

            // The bound is inclusive, so exactly 30 days allows a check. For example, a timestamp
            // stored 12 days ago gives 12 < 30, so there is no check.
            return popupDisplayPeriod <= DateTime.Now.Subtract(lastTime);
        }

        /// <summary>
        /// Unregisters all the internally used event handlers.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            // Monitor locks are re-entrant, so this also works when called from inside the lock in
            // CheckForUpdates.
            lock (this.checkerLock)
            {
                if (this.mapLoader == null)
                {
                    return;
                }

                this.mapLoader.MapVersionUpToDate -= this.OnMapLoaderMapVersionUpToDate;
                this.mapLoader.MapVersionUpdateAvailable -= this.OnMapLoaderMapVersionUpdateAvailable;
                this.mapLoader.MapVersionUpdateCheckFailed -= this.OnMapLoaderMapVersionUpdateCheckFailed;

                this.mapLoader = null;
            }
        }

        /// <summary>
        /// Updates the NmaaRuntime's connection online property with the current network status.
        /// </summary>
        /// <returns><c>true</c> if NmaaRuntime is online, <c>false</c> otherwise.</returns>
        private bool CheckUpdateNmaaOnlineMode()
        {
            // Without a connection object the runtime counts as offline.
            if (NmaaRuntime.Current.Runtime.Connection == null)
            {
                return false;
            }

            var isOnline = NetworkConnectivityService.Current.CurrentNetworkMode
                           == NetworkConnectivityService.NetworkMode.Online;
            // The runtime flag is set from the device network mode, then read back as the result.
            NmaaRuntime.Current.Runtime.Connection.Online = isOnline;

            return NmaaRuntime.Current.Runtime.Connection.Online;
        }

        /// <summary>
        /// Handles the MapLoader MapVersionUpToDate event.
        /// </summary>
        private void OnMapLoaderMapVersionUpToDate()
        {
            // unregister this local method to prevent memory leaks
            this.UnsubscribeFromEvents();

            Deployment.Current.Dispatcher.EnsureSync(() =>
            {
                // An up-to-date result also stores the timestamp, so checks are skipped for the
                // next 30 days even though no prompt was shown.
                this.statusChanged(this, MapUpdateManagerStatus.UpToDate);

                // store the last notification timestamp in the registry
                Registry.SetMapUpdatePopupTimestamp(DateTime.Now.ToBinary());
            });
        }

        /// <summary>
        /// Handles the MapLoader MapVersionUpdateAvailable event.
        /// </summary>
        private void OnMapLoaderMapVersionUpdateAvailable()
        {
            // unregister this local method to prevent memory leaks
            this.UnsubscribeFromEvents();

            Deployment.Current.Dispatcher.EnsureSync(() =>
            {
                this.statusChanged(this, MapUpdateManagerStatus.UpdateAvailable);

                // store the last notification timestamp in the registry
                Registry.SetMapUpdatePopupTimestamp(DateTime.Now.ToBinary());
                // The timestamp is already stored before the prompt, so Cancel still suppresses
                // checks for 30 days.
                MessageBoxResult result = MessageBox.Show(
                                            SdkResources.wplegal_update_mapdata_message,
                                            SdkResources.wplegal_update_mapdata_title,
                                            MessageBoxButton.OKCancel);

                // Cancel leaves the updater unstarted. OK opens the map updater task.
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }

                try
                {
                    // If the task cannot be shown, the failure is swallowed and no further status
                    // is raised.
                    new MapUpdaterTask().Show();
                }
                catch (InvalidOperationException)
                {
                    // the map updater task could not be shown
                }
            });
        }

        /// <summary>
        /// Handles the MapLoader MapVersionUpdateCheckFailed event.
        /// </summary>
        private void OnMapLoaderMapVersionUpdateCheckFailed()
        {
            // unregister this local method to prevent memory leaks
            this.UnsubscribeFromEvents();

            Deployment.Current.Dispatcher.EnsureSync(() =>
            {
                // A failed check stores no timestamp, so the next CheckForUpdates may start a
                // check at once.
                this.statusChanged(this, MapUpdateManagerStatus.UpdateCheckFailed);
            });
        }

        /// <summary>
        /// Provides lazy construction for the MapUpdateManager's singleton object.
        /// </summary>
        private static readonly Lazy<MapUpdateManager> Instance = new Lazy<MapUpdateManager>(() =>
        {
            return new MapUpdateManager();
        });
    }
}
