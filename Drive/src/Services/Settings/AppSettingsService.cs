/*
 * Holds the app's user settings on top of the shared settings storage. Four settings (unit,
 * online, location, My Route) are read from storage once in the constructor and cached in fields.
 * Their setters write back to storage and raise a change event only when the value actually
 * changes. Most other settings read and write storage on every access, using a fixed default when
 * nothing is stored. The running-in-background flag lives only in memory. The constructor takes
 * the storage service from the application context, so that service must be resolvable before this
 * class is built.
 */
using System;
using System.Device.Location;
using Drive.Entities;
using Drive.Services.Interfaces;
using System.Globalization;
using System.ServiceModel.Web;

namespace Drive.Services.Settings
{
    /// <summary>
    /// Stores and provides the currently enabled settings.
    /// </summary>
    public class AppSettingsService : IAppSettingsService
    {
        /// <summary>
        /// Never written to storage, so it starts as false on every new instance, unlike the
        /// persisted settings below.
        /// </summary>
        private bool runningInBackground;

        /// <inheritdoc/>
        public event EventHandler<EventArgs> UnitsChanged = delegate { };

        /// <inheritdoc/>
        public event EventHandler<EventArgs> LocationEnabledChanged = delegate { };

        /// <inheritdoc/>
        public event EventHandler<EventArgs> OnlineChanged = delegate { };

        /// <inheritdoc/>
        public event EventHandler<EventArgs> MyRouteUserEnabledChanged = delegate { };

        /// <summary>
        /// Cache of the persisted unit setting, loaded in the constructor; IsMetric reads it
        /// through Unit.
        /// </summary>
        private UnitSystem unit;
        /// <inheritdoc/>
        public UnitSystem Unit
        {
            get
            {
                return unit;
            }
            set
            {
                // Comparing first means assigning the same value writes nothing and raises no
                // event. The field and event follow the storage write, so if AddOrUpdateValue
                // returns false the cached value stays unchanged and no listener is notified.
                if (unit != value &&
                    settingsStorage.AddOrUpdateValue("unit", value))
                {
                    unit = value;
                    UnitsChanged(this, new EventArgs());
                }
            }
        }

        private bool online;
        /// <inheritdoc/>
        public bool Online
        {
            get
            {
                return online;
            }
            set
            {
                if (online != value &&
                    settingsStorage.AddOrUpdateValue("online", value))
                {
                    online = value;

                    // Analytics is logged only on a switch to offline, and before OnlineChanged
                    // fires; switching back online logs nothing.
                    if (!value)
                    {
                        Drive.ApplicationContext.Services.Analytics.LogEvent("Offline mode enabled", Constants.ParamProperties.NAVIGATION);
                    }

                    OnlineChanged(this, new EventArgs());
                }
            }
        }

        /// <inheritdoc/>
        public bool IsMetric
        {
            get
            {
                // Only Metric yields true; both ImperialUK and ImperialUS yield false.
                return Unit == UnitSystem.Metric;
            }
        }

        private bool locationEnabled;
        /// <inheritdoc/>
        public bool LocationEnabled
        {
            get
            {
                return locationEnabled;
            }
            set
            {
                if (locationEnabled != value &&
                    settingsStorage.AddOrUpdateValue("locationEnabled", value))
                {
                    locationEnabled = value;
                    LocationEnabledChanged(this, new EventArgs());
                }
            }
        }

        /// <inheritdoc/>
        public bool GPSPowerSavingEnabled
        {
            get
            {
                // Uncached: each get goes to storage, and an unset value reads as true, so power
                // saving is on by default.
                return settingsStorage.GetValueOrDefault("gpsPowerSavingEnabled", true);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("gpsPowerSavingEnabled", value);
            }
        }

        /// <inheritdoc/>
        public bool FTUVoiceDownloadDone
        {
            get
            {
                return settingsStorage.GetValueOrDefault("ftuVoiceDownloadDone", false);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("ftuVoiceDownloadDone", value);
            }
        }

        /// <inheritdoc/>
        public bool FTUNavigationLicenseShown
        {
            get
            {
                return settingsStorage.GetValueOrDefault("FTUNavigationLicenseShown", false);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("FTUNavigationLicenseShown", value);
            }
        }

        /// <inheritdoc/>
        public bool MyCarLocationInfoShown
        {
            get
            {
                return settingsStorage.GetValueOrDefault("MyCarLocationInfoShown", false);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("MyCarLocationInfoShown", value);
            }
        }

        /// <inheritdoc/>
        public bool RunningInBackground {
            get
            {
                // Plain in-memory flag with no change check and no event.
                return runningInBackground;
            }
            set
            {
                runningInBackground = value;
            }
        }

        /// <inheritdoc/>
        public bool AllowPartiallyNavigationAlways
        {
            get
            {
                return settingsStorage.GetValueOrDefault("AllowPartiallyNavigableRouting", false);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("AllowPartiallyNavigableRouting", value);
            }
        }

        /// <inheritdoc/>
        public string SavedAccountId
        {
            get
            {
                // When no id has been saved, this returns an empty string rather than null.
                return settingsStorage.GetValueOrDefault("noAAccountId", String.Empty);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("noAAccountId", value);
            }
        }

        /// <inheritdoc/>
        public string SavedSignedOutAccountId
        {
            get
            {
                return settingsStorage.GetValueOrDefault("signedOutHoaAccountId", String.Empty);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("signedOutHoaAccountId", value);
            }
        }

        private bool myRouteUserEnabled = false;
        /// <inheritdoc/>
        public bool MyRouteUserEnabled
        {
            get
            {
                return myRouteUserEnabled;
            }
            set
            {
                // Unlike Unit, Online and LocationEnabled, this setter updates the field and
                // raises the event whatever the storage write returns.
                if(myRouteUserEnabled != value)
                {
                    myRouteUserEnabled = value;
                    settingsStorage.AddOrUpdateValue("myRouteUserEnabled", value);
                    MyRouteUserEnabledChanged(this, new EventArgs());
                }
            }
        }

        /// <inheritdoc/>
        public bool MyRouteFTUIntroDone
        {
            get
            {
                return settingsStorage.GetValueOrDefault("myRouteFTUIntroDone", false);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("myRouteFTUIntroDone", value);
            }
        }

        /// <inheritdoc/>
        public bool MyRouteFTUSetupDone
        {
            get
            {
                return settingsStorage.GetValueOrDefault("myRouteFTUSetupDone", false);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("myRouteFTUSetupDone", value);
            }
        }

        /// <inheritdoc/>
        public bool MyRouteFTUPinToStartDone
        {
            get
            {
                return settingsStorage.GetValueOrDefault("myRouteFTUPinToStartDone", false);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("myRouteFTUPinToStartDone", value);
            }
        }

        /// <inheritdoc/>
        public DateTime? LastCommuteSync
        {
            get
            {
                // Null means no sync time has been stored.
                return settingsStorage.GetValueOrDefault<DateTime?>("LastCommuteSync", null);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("LastCommuteSync", value);
            }
        }

        /// <inheritdoc/>
        public bool IsAutoSyncEnabled
        {
            get
            {
                return settingsStorage.GetValueOrDefault("IsAutoSyncEnabled", true);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("IsAutoSyncEnabled", value);
            }
        }

        /// <inheritdoc/>
        public bool ReenableAutoSync
        {
            get
            {
                return settingsStorage.GetValueOrDefault("ReenableAutoSync", false);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("ReenableAutoSync", value);
            }
        }

        /// <summary>
        /// Assigned in the constructor; every persisted member goes through it.
        /// </summary>
        ISettingsStorageService settingsStorage;


        /// <inheritdoc/>
        public AppSettingsService()
        {
            // Must be assigned before the loads below, which all read from it.
            settingsStorage = Drive.ApplicationContext.Services.Storage;

            // The region-based default applies only when no unit has been stored yet.
            unit = settingsStorage.GetValueOrDefault<UnitSystem>("unit", GetDefaultUnit(RegionInfo.CurrentRegion));
            // Location and online default to true when nothing is stored.
            locationEnabled = settingsStorage.GetValueOrDefault<bool>("locationEnabled", true);
            online = settingsStorage.GetValueOrDefault<bool>("online", true);
            myRouteUserEnabled = settingsStorage.GetValueOrDefault<bool>("myRouteUserEnabled", true); // Enabled by default

            // Writes the unit back so a region-derived default is persisted on first run. Later
            // runs then read the stored unit even if the device region changes.
            settingsStorage.AddOrUpdateValue("unit", unit);
        }

        private UnitSystem GetDefaultUnit(RegionInfo regionInfo)
        {
            // Checked before IsMetric so that the GB region gets ImperialUK rather than falling
            // through to the metric or US branches.
            if (regionInfo.TwoLetterISORegionName == "GB")
            {
                return UnitSystem.ImperialUK;
            }

            // For example, a region whose IsMetric is true gets Metric, while one where it is
            // false, such as US, falls through to ImperialUS.
            if (regionInfo.IsMetric)
            {
                return UnitSystem.Metric;
            }

            return UnitSystem.ImperialUS;
        }
    }
}
