/*
 * Holds map display preferences in fields that the constructor loads once from
 * ISettingsStorageService, so getters return cached values without touching storage. Each setter
 * compares with the cached field and persists through AddOrUpdateValue. Only when that returns
 * true does it update the field and raise MapSettingsChanged. DayNightMode also controls
 * IDaylightInfoService, starting its periodic check in Auto mode and stopping it otherwise.
 * DayMode and Scheme derive the effective day, night or satellite look from that mode and the
 * daylight reading, and POIs expands the stored category bundles into individual categories.
 */
namespace Drive.Services.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using static Drive.ApplicationContext;
    using Drive.Model;
    using Drive.Model.Interfaces;
    using Drive.Services.Interfaces;
    using Drive.Utils;
    using Nokia.CALTATO;

    public class MapSettingsService : IMapSettingsService
    {
        #region Constants

        private const string dayNightModeKey = "dayNightMode";
        private const string landmarksKey = "landmarks";
        private const string showFavoritesOnMapKey = "showFavoritesOnMap";
        private const string perspective3dKey = "perspective3d";
        private const string sateliteKey = "satelite";
        private const string autoZoomKey = "autoZoom";
        private const string poisKey = "poiCategories";
        /// <summary>
        /// LoadSettings in the constructor replaces this initial value.
        /// </summary>
        private DayNightModes dayNightMode = DayNightModes.Auto;
        /// <summary>
        /// Holds the last answer DayMode gave. Auto mode reuses it while the daylight service has
        /// no reading, and it starts as day.
        /// </summary>
        private bool lastDayMode = true;

        #endregion

        #region Events

        public event EventHandler<EventArgs> MapSettingsChanged;

        #endregion

        #region Fields

        private bool landmarks;
        private bool showFavoritesOnMap;
        private bool perspective3d;
        private bool satelite;
        private bool autoZoom;
        private ISettingsStorageService settingsStorage;
        private IDaylightInfoService daylightInfo;
        private List<PoiCategoryBundle> poiCategories;

        #endregion

        #region Properties
        public List<PoiCategoryBundle> PoiCategories
        {
            get { return this.poiCategories; }
            set
                {
                    // Writes only when the lists differ in length or the current list holds a
                    // bundle missing from the new one. Example: current {Parking, RestArea} and
                    // new {RestArea, Parking} have equal counts and an empty Except, so nothing is
                    // stored and no event fires.
                    if (this.poiCategories.Count != value.Count || this.poiCategories.Except(value).Any())
                    {
                    if (this.settingsStorage.AddOrUpdateValue(MapSettingsService.poisKey, value))
                    {
                        // The field is replaced only after storage accepts the new list, which
                        // keeps memory and storage in step.
                        this.poiCategories = value;
                        this.FireSettingsChangedEvent();
                    }
                    }
                }
        }

        public List<PoiCategory> POIs
        {
            get
            {
                // Builds a new list on every get, adding the categories of each bundle in stored
                // order.
                var poiCategory = new List<PoiCategory>();

                foreach (var category in this.poiCategories)
                {
                    poiCategory.AddRange(PoiCategoryHelper.GetPoiCategoryList(category));
                }

                return poiCategory;
            }
        }

        public bool Landmarks
        {
            get { return this.landmarks; }
            set
            {
                // The cached comparison short-circuits the condition, so assigning the current
                // value skips the storage call entirely.
                if (this.landmarks != value && this.settingsStorage.AddOrUpdateValue(MapSettingsService.landmarksKey, value))
                {
                    this.landmarks = value;
                    this.FireSettingsChangedEvent();
                }
            }
        }

        public bool ShowFavoritesOnMap
        {
            get { return this.showFavoritesOnMap; }
            set
            {
                if (this.showFavoritesOnMap != value && this.settingsStorage.AddOrUpdateValue(MapSettingsService.showFavoritesOnMapKey, value))
                {
                    this.showFavoritesOnMap = value;
                    this.FireSettingsChangedEvent();
                }
            }
        }

        public bool DayMode
        {
            // In Auto mode this uses the daylight service's reading when it has one, otherwise
            // lastDayMode. Any fixed mode returns true only for Day.
            get
            {
                // sketchy but is used all the time
                var dayMode = this.DayNightMode == DayNightModes.Auto ?
                    (this.daylightInfo.UsingDaylight != null ? this.daylightInfo.UsingDaylight.Value : this.lastDayMode) :
                    (this.DayNightMode == DayNightModes.Day);
                // Every read records its result, so when Auto mode later lacks a daylight reading
                // the previous answer is kept instead of reverting to day.
                this.lastDayMode = dayMode;
                return dayMode;
            }
        }

        public DayNightModes DayNightMode
        {
            get
            {
                return this.dayNightMode;
            }
            set
            {
                // Storage is written first. The daylight check is switched before the event fires,
                // so handlers see the service already in the new state.
                if (this.dayNightMode != value && this.settingsStorage.AddOrUpdateValue(MapSettingsService.dayNightModeKey, value))
                {
                    this.dayNightMode = value;
                    if (this.dayNightMode == DayNightModes.Auto)
                    {
                        this.daylightInfo.StartPeriodicDaylightCheck();
                    }
                    else
                    {
                        this.daylightInfo.StopPeriodicDaylightCheck();
                    }
                    this.FireSettingsChangedEvent();
                }
            }
        }

        public bool Perspective3D
        {
            get
            {
                return this.perspective3d;
            }

            set
            {
                if (this.perspective3d != value && this.settingsStorage.AddOrUpdateValue(MapSettingsService.perspective3dKey, value))
                {
                    this.perspective3d = value;
                    this.FireSettingsChangedEvent();
                }
            }
        }

        public bool Satelite
        {
            get
            {
                return this.satelite;
            }

            set
            {
                if (this.satelite != value && this.settingsStorage.AddOrUpdateValue(MapSettingsService.sateliteKey, value))
                {
                    this.satelite = value;
                    this.FireSettingsChangedEvent();
                }
            }
        }

        public bool AutoZoom
        {
            get
            {
                return this.autoZoom;
            }

            set
            {
                if (this.autoZoom != value && this.settingsStorage.AddOrUpdateValue(MapSettingsService.autoZoomKey, value))
                {
                    this.autoZoom = value;
                    this.FireSettingsChangedEvent();
                }
            }
        }

        public MapScheme Scheme
        {
            get
            {
                MapScheme mapScheme;

                // Satellite takes precedence over day and night. Otherwise reading DayMode here
                // also updates lastDayMode.
                if (this.Satelite)
                {
                    mapScheme = MapScheme.Satellite;
                }
                else
                {
                    mapScheme = this.DayMode ? MapScheme.Day : MapScheme.EcoNight;
                }

                return mapScheme;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Services are resolved from ApplicationContext before LoadSettings runs, because
        /// LoadSettings needs the storage service.
        /// </summary>
        public MapSettingsService()
        {
            this.settingsStorage = ApplicationContext.Services.Storage;
            this.daylightInfo = ApplicationContext.Services.DaylightInfo;

            this.LoadSettings();

            // Loading fills the field directly, so the setter never runs. The periodic check is
            // therefore started here for a stored or default Auto mode.
            if (this.dayNightMode == DayNightModes.Auto)
            {
                this.daylightInfo.StartPeriodicDaylightCheck();
            }
        }

        private void LoadSettings()
        {
            // The landmarks default follows the Landmarks feature switch; the other defaults below
            // are fixed literals.
            this.landmarks = this.settingsStorage.GetValueOrDefault<bool>(
                MapSettingsService.landmarksKey,
                FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.Landmarks));

            this.showFavoritesOnMap = this.settingsStorage.GetValueOrDefault<bool>(
                MapSettingsService.showFavoritesOnMapKey,
                true);

            this.perspective3d = this.settingsStorage.GetValueOrDefault<bool>(
                MapSettingsService.perspective3dKey,
                true);

            this.dayNightMode = this.settingsStorage.GetValueOrDefault<DayNightModes>(
                MapSettingsService.dayNightModeKey,
                DayNightModes.Auto);

            this.satelite = this.settingsStorage.GetValueOrDefault<bool>(
                MapSettingsService.sateliteKey,
                false);

            this.autoZoom = this.settingsStorage.GetValueOrDefault<bool>(
                MapSettingsService.autoZoomKey,
                true);

            // These six bundles are used when no POI selection has been stored.
            var defaultPOIs = new List<PoiCategoryBundle>() { 
                PoiCategoryBundle.Police_Emergency, 
                PoiCategoryBundle.Parking,
                PoiCategoryBundle.RestArea, 
                PoiCategoryBundle.PetrolStation, 
                PoiCategoryBundle.CarRepair, 
                PoiCategoryBundle.CarRentals 
            };

            // GetValueOrDefault casts the stored object to List<PoiCategoryBundle>, so the stored
            // value must have exactly that type.
            this.poiCategories = this.settingsStorage.GetValueOrDefault<List<PoiCategoryBundle>>(
                MapSettingsService.poisKey,
                defaultPOIs);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Subscribers run synchronously on the setter's thread and receive empty EventArgs.
        /// </summary>
        private void FireSettingsChangedEvent()
        {
            if (this.MapSettingsChanged != null)
            {
                this.MapSettingsChanged(this, new EventArgs());
            }
        }

        #endregion
    }
}
