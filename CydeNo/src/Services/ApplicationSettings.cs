/*
 * Keeps the app's settings in one SerializableSettings store and exposes them as typed properties.
 * Each getter asks the store for its key and supplies a default that is returned when nothing was
 * set; each setter writes the value back under the same key. The byte-array constructor builds the
 * store from given bytes, the parameterless one starts with an empty store, and Serialize returns
 * the store's bytes so they can be kept and later passed back in. Only MapThemeColor,
 * FavoritesOnMapEnabled and AutoSyncFavoritesEnabled raise PropertyChanged; the other setters
 * change the value without notifying. DeviceUniqueIndentifier is not stored but read from the
 * phone's device properties on each access.
 */
#region using directives

using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Media;
using Microsoft.Phone.Info;
using CydeNo.OneWorld;

#endregion

namespace CydeNo.Services
{
    /// <summary>
    ///     Provides access to the different setting values of the application
    ///     Since settings of type bool, int, .... cannot notify a PropertyChanged event, the class has been extended by
    ///     additional properties
    ///     which can fire the event.
    /// </summary>
    public class ApplicationSettings : INotifyPropertyChanged
    {
        #region Event handled by the class

        /// <summary>
        ///     Event, fired when a value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region private methods

        /// <summary>
        ///     Informs all subscribers that the data in the View-Model have been changed.
        /// </summary>
        /// <param name="propertyName">Name of changed property</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot turn the invocation into a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Constant definitions

        /// <summary>
        /// Public so subscribers can compare PropertyChangedEventArgs.PropertyName against them;
        /// the setters of the two favorites properties pass these constants.
        /// </summary>
        public const string FavoritesOnMapEnabledProperty = "FavoritesOnMapEnabled";
        public const string AutoSyncFavoritesEnabledProperty = "AutoSyncFavoritesEnabled";
        public const string SimulateGpsProperty = "SimulateGps";

        private const string SettingsKey = "AppSettings.";
        /// <summary>
        /// These strings are the keys in the store, and the stored key is the string, not the
        /// constant's name: for example DisableSCBEEnablerKey stores under
        /// "AppSettings.DisableSCBEenabler". Changing a string means values saved under the old key
        /// are no longer found and the getter falls back to its default.
        /// </summary>
        private const string DebugFpsCounterKey = "AppSettings.DebugFpsCounter";
        private const string DebugRedrawRegionsKey = "AppSettings.DebugRedrawRegions";
        private const string DebugCacheVisualisationKey = "AppSettings.DebugCacheVisualisation";
        private const string DebugMemoryCounterKey = "AppSettings.DebugMemoryCounter";
        private const string DebugNumberARFavoritesKey = "AppSettings.DebugNumberARFavorites";
        private const string DebugAroundResultsCountKey = "AppSettings.DebugAroundResultsCount";
        private const string SimulateGuidanceKey = "AppSettings.SimulateGuidance";
        private const string GuidanceMapMatcherKey = "AppSettings.GuidanceMapMatcher";
        private const string IgnoreNPSDateKey = "AppSettings.IgnoreNPSDate";
        private const string NPSBackendTypeKey = "AppSettings.NPSBackendType";
        private const string UsageAcceptedKey = "AppSettings.UsageAccepted";
        private const string LastAbroadNotificationKey = "AppSettings.LastAbroadNotification";
        private const string FavoritesOnMapEnabledKey = "AppSettings.FavoritesOnMapEnabled";
        private const string AutoSyncFavoritesEnabledKey = "AppSettings.AutoSyncFavoritesEnabled";
        private const string MapThemeColorKey = "AppSettings.MapThemeColor";
        private const string DebugDeleteStorageKey = "AppSettings.DebugDeleteStorage";
        private const string DebugDeleteStorageSettingsKey = "AppSettings.DebugDeleteStorageSettings";
        private const string DisableSCBEEnablerKey = "AppSettings.DisableSCBEenabler";
        private const string LastFTUVersionKey = "AppSettings.LastFTUVersion";
        private const string LastPlacesAssetsVersionKey = "AppSettings.LastPlacesAssetsVersion";
        private const string OfflineDataTravelTipShownKey = "AppSettings.OfflineDataTravelTipShown";
        private const string ShowARInfobubbleAtStartupKey = "AppSettings.ShowArInfobubbleAtStartup";
        private const string ShowCollectionsFTUKey = "AppSettings.ShowCollectionsFTU";
        private const string SortCollectionsByKey = "AppSettings.SortCollectionsBy";
        private const string UserPositioningEnabledKey = "AppSettings.UserPositioningEnabled";

        private const string UnsortedCollectionLastModificationDateKey =
            "AppSettings.UnsortedCollectionLastModificationDate";

        private const string AdsUserIdKey = "AppSettings.AdsUserId";

        #endregion

        #region member variables

        /// <summary>
        /// Readonly and assigned by either constructor, so every property reads and writes the same
        /// store for the object's whole life.
        /// </summary>
        private readonly SerializableSettings serializableSettings;

        #endregion

        #region constructor

        /// <summary>
        /// The bytes go unchanged to SerializableSettings; pairing this with Serialize lets
        /// settings be saved and rebuilt.
        /// </summary>
        public ApplicationSettings(byte[] bytes)
        {
            serializableSettings = new SerializableSettings(bytes);
        }

        /// <summary>
        /// With an empty store every getter returns its own default until the matching setter has
        /// run.
        /// </summary>
        public ApplicationSettings()
        {
            serializableSettings = new SerializableSettings();
        }

        #endregion constructor

        #region Properties

        public bool ShowArInfobubbleAtStartup
        {
            // Defaults to true, so the info bubble shows until this is set to false.
            get { return serializableSettings.GetValue(ShowARInfobubbleAtStartupKey, true); }
            set { serializableSettings.SetValue(ShowARInfobubbleAtStartupKey, value); }
        }

        public bool SimulateGuidance
        {
            get { return serializableSettings.GetValue(SimulateGuidanceKey, false); }
            set { serializableSettings.SetValue(SimulateGuidanceKey, value); }
        }

        public bool GuidanceMapMatcher
        {
            get { return serializableSettings.GetValue(GuidanceMapMatcherKey, true); }
            set { serializableSettings.SetValue(GuidanceMapMatcherKey, value); }
        }

        public Color MapThemeColor
        {
            // Defaults to Colors.Black when no color has been stored.
            get { return serializableSettings.GetValue(MapThemeColorKey, Colors.Black); }

            set
            {
                serializableSettings.SetValue(MapThemeColorKey, value);
                // Raised on every set, even when the new color equals the stored one.
                OnPropertyChanged("MapThemeColor");
            }
        }

        public int DebugAroundResultsCount
        {
            get
            {
                // The default is worked out on each read: 25 on a low-memory device, otherwise 40.
                // Once a value has been set, the stored number is returned whatever the device.
                int defaultValue = Helper.IsLowMemoryDevice() ? 25 : 40;

                return serializableSettings.GetValue(DebugAroundResultsCountKey, defaultValue);
            }

            set { serializableSettings.SetValue(DebugAroundResultsCountKey, value); }
        }

        public bool DebugCacheVisualisation
        {
            get { return serializableSettings.GetValue(DebugCacheVisualisationKey, false); }
            set { serializableSettings.SetValue(DebugCacheVisualisationKey, value); }
        }

        public bool DebugRedrawRegions
        {
            get { return serializableSettings.GetValue(DebugRedrawRegionsKey, false); }
            set { serializableSettings.SetValue(DebugRedrawRegionsKey, value); }
        }

        public bool DebugFpsCounter
        {
            // Unlike the other debug flags this one defaults to true.
            get { return serializableSettings.GetValue(DebugFpsCounterKey, true); }
            set { serializableSettings.SetValue(DebugFpsCounterKey, value); }
        }

        public bool DebugMemoryCounter
        {
            get { return serializableSettings.GetValue(DebugMemoryCounterKey, false); }
            set { serializableSettings.SetValue(DebugMemoryCounterKey, value); }
        }

        public bool DebugDeleteStorage
        {
            get { return serializableSettings.GetValue(DebugDeleteStorageKey, false); }
            set { serializableSettings.SetValue(DebugDeleteStorageKey, value); }
        }

        public bool DebugDeleteStorageSettings
        {
            get { return serializableSettings.GetValue(DebugDeleteStorageSettingsKey, false); }
            set { serializableSettings.SetValue(DebugDeleteStorageSettingsKey, value); }
        }

        public int DebugNumberARFavorites
        {
            get { return serializableSettings.GetValue(DebugNumberARFavoritesKey, 25); }
            set { serializableSettings.SetValue(DebugNumberARFavoritesKey, value); }
        }

        public DateTime LastAbroadNotification
        {
            // DateTime.MinValue is returned when no notification time has been stored, so any real
            // time compares later than the default.
            get { return serializableSettings.GetValue(LastAbroadNotificationKey, DateTime.MinValue); }
            set { serializableSettings.SetValue(LastAbroadNotificationKey, value); }
        }

        public bool IgnoreNPSDate
        {
            get { return serializableSettings.GetValue(IgnoreNPSDateKey, false); }
            set { serializableSettings.SetValue(IgnoreNPSDateKey, value); }
        }

        public int NPSBackendType
        {
            // Defaults to 1 rather than 0.
            get { return serializableSettings.GetValue(NPSBackendTypeKey, 1); }
            set { serializableSettings.SetValue(NPSBackendTypeKey, value); }
        }

        public bool DisableSCBEenabler
        {
            get { return serializableSettings.GetValue(DisableSCBEEnablerKey, false); }
            set { serializableSettings.SetValue(DisableSCBEEnablerKey, value); }
        }

        public bool FavoritesOnMapEnabled
        {
            // Defaults to true; the setter below raises PropertyChanged with
            // FavoritesOnMapEnabledProperty after storing, so listeners reading the property get
            // the new value.
            get { return serializableSettings.GetValue(FavoritesOnMapEnabledKey, true); }

            set
            {
                serializableSettings.SetValue(FavoritesOnMapEnabledKey, value);
                OnPropertyChanged(FavoritesOnMapEnabledProperty);
            }
        }

        public bool AutoSyncFavoritesEnabled
        {
            // Defaults to true and, like FavoritesOnMapEnabled, notifies after the value has been
            // written.
            get { return serializableSettings.GetValue(AutoSyncFavoritesEnabledKey, true); }

            set
            {
                serializableSettings.SetValue(AutoSyncFavoritesEnabledKey, value);
                OnPropertyChanged(AutoSyncFavoritesEnabledProperty);
            }
        }

        public string LastPlacesAssetInstalled
        {
            // An empty string is returned when no assets version has been recorded.
            get { return serializableSettings.GetValue(LastPlacesAssetsVersionKey, string.Empty); }

            set { serializableSettings.SetValue(LastPlacesAssetsVersionKey, value); }
        }

        /// <summary>
        /// Read-only and computed on every access; nothing is written to the store.
        /// </summary>
        public string DeviceUniqueIndentifier
        {
            get
            {
                string deviceId = string.Empty;

                try
                {
                    // Each byte becomes two uppercase hex digits joined by hyphens, so bytes 0x0A
                    // and 0xFF give "0A-FF". Any exception from the lookup, the cast or the
                    // formatting is swallowed and the empty string from above is returned.
                    byte[] value = (byte[]) DeviceExtendedProperties.GetValue("DeviceUniqueId");
                    deviceId = string.Join("-", value.Select(x => x.ToString("X2")));
                }
                catch (Exception)
                {
                }
                return deviceId;
            }
        }

        public bool OfflineDataTravelTipShown
        {
            get { return serializableSettings.GetValue(OfflineDataTravelTipShownKey, false); }
            set { serializableSettings.SetValue(OfflineDataTravelTipShownKey, value); }
        }

        public bool ShowCollectionsFTU
        {
            get { return serializableSettings.GetValue(ShowCollectionsFTUKey, true); }
            set { serializableSettings.SetValue(ShowCollectionsFTUKey, value); }
        }

        public int SortCollectionsBy
        {
            // Defaults to 0 when no sort order has been stored.
            get { return serializableSettings.GetValue(SortCollectionsByKey, 0); }
            set { serializableSettings.SetValue(SortCollectionsByKey, value); }
        }

        public bool IsUserPositioningEnabled
        {
            get { return serializableSettings.GetValue(UserPositioningEnabledKey, true); }
            set { serializableSettings.SetValue(UserPositioningEnabledKey, value); }
        }

        public DateTime UnsortedCollectionLastModificationDate
        {
            get
            {
                // DateTime.MinValue is returned when the date has never been stored.
                return
                    serializableSettings.GetValue(UnsortedCollectionLastModificationDateKey, DateTime.MinValue);
            }
            set { serializableSettings.SetValue(UnsortedCollectionLastModificationDateKey, value); }
        }

        public string AdsUserId
        {
            // An empty string is returned until an id has been stored.
            get { return serializableSettings.GetValue(AdsUserIdKey, string.Empty); }
            set { serializableSettings.SetValue(AdsUserIdKey, value); }
        }

        #endregion

        /// <summary>
        /// Virtual so a subclass can change what is produced; here it simply returns the store's
        /// own serialized bytes.
        /// </summary>
        public virtual byte[] Serialize()
        {
            return serializableSettings.Serialize();
        }
    }
}
