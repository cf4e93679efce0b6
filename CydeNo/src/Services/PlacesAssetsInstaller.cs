using System;
using CydeNo.Extensions;
using CydeNo.OneWorld;

namespace CydeNo.Services
{
    /// <summary>
    /// This handles tasks associated with places assets updates.
    /// </summary>
    public partial class PlacesAssetsInstaller
    {
        #region Constructor

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="manager">The <see cref="ManagedUpdateManager"/> to associate with the <see cref="PlacesAssetsInstaller"/></param>
        public PlacesAssetsInstaller(ManagedUpdateManager manager)
        {
            UpdateManager = manager;
        }

        #endregion Constructor

        #region Instance variables

        /// <summary>
        /// The number of retries when trying to install places asset
        /// </summary>
        private const int MaximumRetries = 3;

        /// <summary>
        /// Counts attempts for the current stage, checking or downloading; reset whenever a stage
        /// succeeds.
        /// </summary>
        private int downloadRetryCounter;
        /// <summary>
        /// Counts install failures for the whole CheckForUpdates cycle; reset only when a new cycle
        /// starts.
        /// </summary>
        private int installRetryCounter;

        private readonly Object counterSyncRoot = new object();
        /// <summary>
        /// Serialises starting a cycle against aborting one.
        /// </summary>
        private readonly Object syncRoot = new object();
        #endregion Instance variables

        #region Private properties

        /// <summary>
        /// Indicates if the network may be used: a connection exists and it is not a cellular connection while roaming.
        /// </summary>
        private static bool CanUseNetwork
        {
            get
            {
                // True for any connection except a cellular one while roaming, and false when
                // offline.
                return NetworkConnectivityService.Current.CurrentNetworkMode != NetworkConnectivityService.NetworkMode.Offline
                    && (NetworkConnectivityService.Current.CurrentNetworkMode != NetworkConnectivityService.NetworkMode.Cellular
                        || !NetworkConnectivityService.Current.IsInRoaming);
            }
        }

        private ManagedUpdateManager UpdateManager { get; set; }

        #endregion Private properties

        #region Public methods

        /// <summary>
        /// This event raised when after installation of a package assets completed.
        /// </summary>
        public event EventHandler PackageAssetsInstallationCompleted;

        /// <summary>
        /// This event raised when checking for, downloading and installing updates has finished.
        /// </summary>
        public event EventHandler CheckForUpdatesCompleted;

        /// <summary>
        /// Indicates if a installation of places assets is necessary.
        /// </summary>
        public bool IsNewerAssetsPackageReady
        {
            // The bundled package is needed whenever the stored version differs from
            // CurrentVersion, including before anything has been stored.
            get { return SettingsService.Current.ApplicationSettings.LastPlacesAssetInstalled != CurrentVersion; }
        }

        public bool AreUpdatesReadyToInstall
        {
            get { return UpdateManager.Status == ManagedUpdateStatus.UpdatesReadyToInstall; }
        }

        /// <summary>
        /// This method installs the places assets package shipped with the application.
        /// </summary>
        public void InstallPackageAssetsAsync()
        {
            if (IsNewerAssetsPackageReady)
            {
                Setup();
                UpdateManager.StatusChanged += OnPackageAssetsInstallStatusChanged;
                // The outcome is reported through OnPackageAssetsInstallStatusChanged and
                // PackageAssetsInstallationCompleted, not by this call.
                UpdateManager.InstallFtu();
            }
            else
                RaisePackageAssetsInstallationCompleted(ManagedUpdateStatus.NotAvailable);
        }

        /// <summary>
        /// This method installs the downloaded updates.
        /// </summary>
        public void InstallUpdates()
        {
            // Called from the download handler and by callers; with nothing ready it ends the
            // cycle instead of installing.
            if (AreUpdatesReadyToInstall)
            {
                UpdateManager.StatusChanged += OnInstallationStatusChanged;
                UpdateManager.InstallUpdates();
            }
            else
                RaiseCheckForUpdatesCompleted(ManagedUpdateStatus.NotAvailable);
        }

        /// <summary>
        /// Checks for updates, then downloads and installs them.
        /// </summary>
        public void CheckForUpdates()
        {
            // Without a usable network the cycle ends at once and no connectivity listener is
            // attached.
            if (!CanUseNetwork)
            {
                RaiseCheckForUpdatesCompleted(ManagedUpdateStatus.UpdateError);
                return;
            }

            lock (syncRoot)
            {
                lock (counterSyncRoot)
                {
                    // A new cycle starts both retry budgets from zero.
                    downloadRetryCounter = 0;
                    installRetryCounter = 0;
                }
                // Subscribed before the first attempt so that a lost connection during the cycle
                // can resume it; detached when the cycle completes.
                NetworkConnectivityService.Current.NetworkConnectivityChanged += OnNetworkConnectivityChanged;
                TryCheckForUpdates();
            }
        }

        /// <summary>
        /// Aborts the operation which initiated by CheckForUpdates 
        /// or InstallPackageAssetsAsync.
        /// </summary>
        public void AbortOperation()
        {
            lock (syncRoot)
                UpdateManager.AbortOperation();
        }
        #endregion Public methods
    }//class end
}//namespace end
