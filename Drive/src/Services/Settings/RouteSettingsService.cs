/*
 * Holds the user's route preferences, which are a route type plus six allow flags, backed by a
 * settings storage service. The constructor reads every value from storage into fields. Each
 * property setter goes through UpdateValue, which raises HasChanges only on a real change. Nothing
 * is written back until SaveAsDefaults, and RestoreDefaults rereads storage, discarding unsaved
 * edits.
 */
using Drive.Services.Settings;
using Drive.Services.Interfaces;
using Drive;
using Nokia.CALTATO;

namespace Drive.Services.Settings
{
    public class RouteSettingsService : IRouteSettingsService
    {
        #region Constants
        /// <summary>
        /// SaveAsDefaults and LoadSettings share these keys, so renaming one, including the Tunnell
        /// spelling, leaves previously saved values unread and falls back to the built-in defaults.
        /// </summary>
        private const string ROUTE_TYPE_KEY = "RouteSettings.RouteType";
        private const string FERRY_KEY = "RouteSettings.Ferry";
        private const string MOTORWAY_KEY = "RouteSettings.Motorway";
        private const string RAIL_FERRY_KEY = "RouteSettings.RailFerry";
        private const string TOLL_ROAD_KEY = "RouteSettings.TollRoad";
        private const string TUNNELL_KEY = "RouteSettings.Tunnell";
        private const string UNPAVED_ROAD_KEY = "RouteSettings.UnpavedRoad";
        #endregion
        #region Fields
        private TRouteType routeType;
        private bool allowFerries;
        private bool allowMotorways;
        private bool allowRailFerries;
        private bool allowTollRoads;
        private bool allowTunnels;
        private bool allowUnpavedRoads;
        private ISettingsStorageService settingsStorage;
        #endregion
        #region Constructor
        /// <summary>
        /// The parameterless form takes storage from ApplicationContext.Services. The other
        /// overload accepts any ISettingsStorageService.
        /// </summary>
        public RouteSettingsService()
            : this(ApplicationContext.Services.Storage)
        {}
        public RouteSettingsService(ISettingsStorageService settingsStorage)
        {
            this.settingsStorage = settingsStorage;
            // Loading assigns fields, not properties, so a new instance starts with HasChanges
            // false.
            LoadSettings();
        }
        #endregion
        #region Properties
        public TRouteType RouteType
        {
            get
            {
                return routeType;
            }
            set
            {
                UpdateValue(ref routeType, value);
            }
        }

        public bool AllowFerries
        {
            get
            {
                return allowFerries;
            }
            set
            {
                UpdateValue(ref allowFerries, value);
            }
        }

        public bool AllowMotorways
        {
            get
            {
                return allowMotorways;
            }
            set
            {
                UpdateValue(ref allowMotorways, value);
            }
        }

        public bool AllowRailFerries
        {
            get
            {
                return allowRailFerries;
            }
            set
            {
                UpdateValue(ref allowRailFerries, value);
            }
        }

        public bool AllowTollRoads
        {
            get
            {
                return allowTollRoads;
            }
            set
            {
                UpdateValue(ref allowTollRoads, value);
            }
        }

        public bool AllowTunnels
        {
            get
            {
                return allowTunnels;
            }
            set
            {
                UpdateValue(ref allowTunnels, value);
            }
        }
        public bool AllowUnpavedRoads
        {
            get { return allowUnpavedRoads; }
            set
            {
                UpdateValue(ref allowUnpavedRoads, value);
            }
        }

        /// <summary>
        /// True only when all six allow flags are set, and RouteType is ignored. With the built-in
        /// defaults it is false, because toll roads and unpaved roads start disallowed.
        /// </summary>
        public bool AllSettingsOn
        {
            get
            {
                return AllowFerries && AllowMotorways && AllowRailFerries && AllowTollRoads && 
                    AllowTunnels && AllowUnpavedRoads;
            }
        }

        /// <summary>
        /// Any setter that changes a value sets this to true. Nothing in this class clears it, and
        /// RestoreDefaults leaves it as it was.
        /// </summary>
        public bool HasChanges
        { get; set; }

        #endregion
        #region Public
        /// <summary>
        /// Each flag is set through its property, so HasChanges becomes true if any flag was off.
        /// RouteType stays unchanged.
        /// </summary>
        public void EnableAll()
        {
            AllowFerries = AllowMotorways = AllowRailFerries = AllowTollRoads = AllowTunnels = AllowUnpavedRoads = true;
        }
        public void SaveAsDefaults()
        {
            settingsStorage.AddOrUpdateValue(ROUTE_TYPE_KEY, (int)RouteType);
            settingsStorage.AddOrUpdateValue(FERRY_KEY, AllowFerries);
            settingsStorage.AddOrUpdateValue(MOTORWAY_KEY, AllowMotorways);
            settingsStorage.AddOrUpdateValue(RAIL_FERRY_KEY, AllowRailFerries);
            settingsStorage.AddOrUpdateValue(TOLL_ROAD_KEY, AllowTollRoads);
            settingsStorage.AddOrUpdateValue(TUNNELL_KEY, AllowTunnels);
            settingsStorage.AddOrUpdateValue(UNPAVED_ROAD_KEY, AllowUnpavedRoads);
        }

        /// <summary>
        /// Rereads the stored values, or the defaults for keys never saved, and replaces unsaved
        /// property changes.
        /// </summary>
        public void RestoreDefaults()
        {
            LoadSettings();
        }
        #endregion
        #region Private
        private void LoadSettings()
        {
            // Defaults for unsaved keys are route type 0 and ferries, motorways, rail ferries and
            // tunnels allowed, with toll roads and unpaved roads disallowed. RouteType round-trips
            // as its integer value.
            routeType = (TRouteType)settingsStorage.GetValueOrDefault<int>(ROUTE_TYPE_KEY, 0);
            allowFerries = settingsStorage.GetValueOrDefault<bool>(FERRY_KEY, true);
            allowMotorways = settingsStorage.GetValueOrDefault<bool>(MOTORWAY_KEY, true);
            allowRailFerries = settingsStorage.GetValueOrDefault<bool>(RAIL_FERRY_KEY, true);
            allowTollRoads = settingsStorage.GetValueOrDefault<bool>(TOLL_ROAD_KEY, false);
            allowTunnels = settingsStorage.GetValueOrDefault<bool>(TUNNELL_KEY, true);
            allowUnpavedRoads = settingsStorage.GetValueOrDefault<bool>(UNPAVED_ROAD_KEY, false);
        }
        private void UpdateValue<T>(ref T property, T value)
        {
            // object.Equals lets one helper serve the enum and the bool fields. Setting
            // AllowFerries to true when it already is leaves HasChanges untouched.
            if (!Equals(property, value))
            {
                property = value;
                HasChanges = true;
            }
        }
        #endregion
    }
}
