/*
 * Decides whether the MyRoute feature can run, and keeps its enabled flag in step with the user
 * setting, the network, positioning and the route catalog. The constructor subscribes to setting
 * and catalog events, then Initialize computes State and pushes the enabled flag to IMyRoute. When
 * online, Initialize also requests a catalog download if the catalog is missing or older than
 * seven days. It then subscribes to online and network changes unless the country is unsupported.
 * Each such change re-runs ExecuteAvailabilityCheck, which raises AvailabilityStateChanged only
 * when State actually differs.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using static Drive.ApplicationContext;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Net.NetworkInformation;
using Nokia.CALTATO;

namespace Drive.Services
{
    public class MyRouteAvailabilityService : IMyRouteAvailabilityService
    {
        private const int CATALOG_EXPIRATION_FRAME_DAYS = 7;

        /// <summary>
        /// Converts the catalog's Unix seconds into DateTime ticks: ten million ticks per second,
        /// plus the tick count at the Unix epoch.
        /// </summary>
        private const long UNIXTIME_TICKS_IN_SECOND = 10000000;
        private const long UNIXTIME_TICKS_FROM_1970 = 621355968000000000;

        private readonly IPositioningService positioning;
        private readonly IAppSettingsService appSettings;
        private readonly INetworkInfoService network;
        private readonly IMyRoute myRoute;

        public event EventHandler<EventArgs<MyRouteAvailabilityState>> AvailabilityStateChanged;

        public MyRouteAvailabilityState State { get; private set; }

        public bool IsSupported
        {
            get { return State != MyRouteAvailabilityState.Unavailable; }
        }

        private bool userEnabled;
        public bool IsEnabled
        {
            // Requires both the user's choice and a supported country. The user's choice is the
            // value cached by SetupMyRouteEnabledState.
            get { return userEnabled && IsSupported; }
        }

        public bool IsReady
        {
            get { return IsCatalogAvailable(); }
        }

        /// <summary>
        /// Unlike IsEnabled, this reads the live user setting and checks GPS, connection and online
        /// mode directly instead of relying on State.
        /// </summary>
        public bool CanStartCommuting
        {
            get
            {
                return IsSupported
                    && positioning.Enabled
                    && network.IsConnectionEnabled()
                    && appSettings.Online
                    && appSettings.MyRouteUserEnabled;
            }
        }

        public MyRouteAvailabilityService()
            : this(Drive.ApplicationContext.Services.Positioning, Drive.ApplicationContext.Services.AppSettings, Drive.ApplicationContext.Services.NetworkInfo, Nmaa.GetMyRoute())
        {
        }

        public MyRouteAvailabilityService(
            IPositioningService positioning, IAppSettingsService appSettings, INetworkInfoService network, IMyRoute myRoute)
        {
            this.appSettings = appSettings;
            this.positioning = positioning;
            this.network = network;
            this.myRoute = myRoute;

            appSettings.MyRouteUserEnabledChanged += OnMyRouteUserEnabledChanged;
            myRoute.CatalogDownloadFinished += OnCatalogDownloadFinished;

            Initialize();
        }

        private void Initialize()
        {
            // The availability check must run first, because SetupMyRouteEnabledState reads
            // IsSupported from the State that the check sets.
            ExecuteAvailabilityCheck();
            SetupMyRouteEnabledState();

            if (appSettings.Online)
            {
                if (CatalogNeedsUpdate() || !IsCatalogAvailable())
                {
                    DownloadOrUpdateCatalog();
                }
            }

            // When the country is unsupported, online and network changes are never subscribed, so
            // only a finished catalog download re-runs the check.
            if (State != MyRouteAvailabilityState.Unavailable)
            {
                StartAvailabilityDetection();
            }
        }

        public void ExecuteAvailabilityCheck()
        {
            var oldState = State;

            // Checks are ordered so that an unsupported country wins over being offline, and being
            // offline wins over disabled GPS. For example, a supported country, online, with GPS
            // off gives Available_GPSDisabled.
            State = MyRouteAvailabilityState.StateCheckPending;

            if (!IsHomeCountrySupported())
            {
                State = MyRouteAvailabilityState.Unavailable;
            }
            else if (!appSettings.Online || !network.IsConnectionEnabled())
            {
                State = MyRouteAvailabilityState.Available_Offline;
            }
            else if (!positioning.Enabled)
            {
                State = MyRouteAvailabilityState.Available_GPSDisabled;
            }
            else
            {
                State = MyRouteAvailabilityState.FullyAvailable;
            }

            // The new State is compared with the state from before this call, so the transient
            // StateCheckPending never triggers the event.
            if (AvailabilityStateChanged != null && oldState != State)
            {
                AvailabilityStateChanged(this, new EventArgs<MyRouteAvailabilityState>(State));
            }
        }

        private void OnMyRouteUserEnabledChanged(object sender, EventArgs e)
        {
            SetupMyRouteEnabledState();
            BackgroundAgentHelper.SetupBackgroundAgent();
        }

        /// <summary>
        /// A new catalog can change which countries are supported, so State and the enabled flag
        /// are recomputed. The error argument is not inspected.
        /// </summary>
        private void OnCatalogDownloadFinished(object sender, MyRouteError e)
        {
            ExecuteAvailabilityCheck();
            SetupMyRouteEnabledState();
        }

        private void OnAppSettingsOnlineChanged(object sender, EventArgs e)
        {
            ExecuteAvailabilityCheck();
        }

        private void OnConnectionAvailabilityChanged(object sender, NetworkNotificationEventArgs e)
        {
            var characteristicUpdate = e.NotificationType == NetworkNotificationType.CharacteristicUpdate;
            // Characteristic updates are ignored, and every other network notification re-runs the
            // check.
            if (!characteristicUpdate)
            {
                ExecuteAvailabilityCheck();
            }
        }

        private void SetupMyRouteEnabledState()
        {
            userEnabled = appSettings.MyRouteUserEnabled;
            myRoute.Enabled = userEnabled && IsSupported;
        }

        private bool IsHomeCountrySupported()
        {
            var isSupported = false;
            var mccId = Device.Mcc.ToString(CultureInfo.InvariantCulture);

            // Prefers the downloaded catalog. Without it, any mcc element in the backup catalog
            // XML whose text equals the device code counts as support.
            if (string.IsNullOrEmpty(mccId) == false)
            {
                if (IsCatalogAvailable())
                {
                    isSupported = myRoute.GetMccAvailability(mccId);
                }
                else
                {
                    var backUp = GetBackupCatalog();
                    var mcc = backUp.Descendants("mcc").Where(items => items.Value == mccId);
                    isSupported = mcc.Any();
                }
            }

            return isSupported;
        }

        private void DownloadOrUpdateCatalog()
        {
            myRoute.RequestCatalogDownload();
        }

        private bool IsCatalogAvailable()
        {
            var available = myRoute.IsCatalogAvailable();
            return available;
        }

        private void StartAvailabilityDetection()
        {
            // Removing the handlers before adding them keeps a single subscription if detection is
            // started more than once.
            appSettings.OnlineChanged -= OnAppSettingsOnlineChanged;
            network.NetworkAvailabilityChanged -= OnConnectionAvailabilityChanged;

            appSettings.OnlineChanged += OnAppSettingsOnlineChanged;
            network.NetworkAvailabilityChanged += OnConnectionAvailabilityChanged;
        }

        private bool CatalogNeedsUpdate()
        {
            //myRoute.GetCatalogLastUpdateUtcDateTime returns time in Unix Time
            //so we need to calculate the DateTime based on that. 
            long catalogDate = myRoute.GetCatalogLastUpdateUtcDateTime();
            // For example, a value of 86400 adds 864,000,000,000 ticks to the epoch offset, giving
            // exactly one day after the Unix epoch in UTC.
            DateTime catalogLastUpdateUtcDateTime = new DateTime(
                (catalogDate * UNIXTIME_TICKS_IN_SECOND) + UNIXTIME_TICKS_FROM_1970, DateTimeKind.Utc);

            TimeSpan catalogExpirationFrame = TimeSpan.FromDays(CATALOG_EXPIRATION_FRAME_DAYS);
            DateTime needsUpdatedIfOlderThan = DateTime.UtcNow.Subtract(catalogExpirationFrame);

            // Only a catalog strictly older than seven days before now needs an update.
            return (catalogLastUpdateUtcDateTime < needsUpdatedIfOlderThan);
        }

        private XDocument GetBackupCatalog()
        {
            const string backupCatalogFilePath = "Assets/Extras/MyRoute/BackupCatalog.xml";
            return XDocument.Load(backupCatalogFilePath);
        }
    }
}
