namespace CydeNo.OneWorld
{
    using System.Device.Location;
    using System.Linq;
    using System.Windows;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// Utility class that provides access to various OneWorld solution parameters
    /// and aggregates standard routines for storing and retrieving user preferences.
    /// </summary>
    internal class EnablerSettings : BasicMapSettings
    {
        internal const bool AreVenuesEnabledDefaultValue = true;
        
        internal const bool AreLandmarksVisibleDefaultValue = true;

        internal const SupportedPageOrientation DefaultOrientation = SupportedPageOrientation.Portrait;

        private const string MapThemeKey = "CydeNo.OneWorld.SelectedMapTileId";

        private const string SupportedOrientationsKey = "CydeNo.OneWorld.SupportedOrientations";

        private const string AreVenuesEnabledKey = "CydeNo.OneWorld.AreVenuesEnabled";

        private const string AreLandmarksVisibleKey = "CydeNo.OneWorld.AreLandmarksVisible";

        private const string IsTrackingKey = "CydeNo.OneWorld.IsTracking";

        private const string ZoomLevelKey = "CydeNo.OneWorld.ZoomLevel";

        private const string MapCenterKey = "CydeNo.OneWorld.MapCenter";

        private const string LastUsedSatelliteThemeTypeKey = "CydeNo.OneWorld.LastUsedSatelliteThemeType";

        private const string IsTiltMessageEnabledKey = "CydeNo.OneWorld.AugmentedReality.IsTiltMessageEnabled";

        private const string IsDragMessageEnabledKey = "CydeNo.OneWorld.AugmentedReality.IsDragMessageEnabled";

        private const string IsPauseSceneMessageEnabledKey = "CydeNo.OneWorld.AugmentedReality.IsPauseSceneMessageEnabled";

        private static bool customOrientationFound;

        private static SupportedPageOrientation customOrientation = DefaultOrientation;

        /// <summary>
        /// Occurs when the map theme is changed.
        /// </summary>
        internal event System.EventHandler MapThemeChanged = (sender, args) => { };

        /// <summary>
        /// Occurs when IsTracking setting is changed.
        /// </summary>
        internal event System.EventHandler IsTrackingChanged = (sender, args) => { };

        /// <summary>
        /// Occurs when ZoomLevel setting is changed.
        /// </summary>
        internal event System.EventHandler ZoomLevelChanged = (sender, args) => { };

        /// <summary>
        /// Occurs when Center setting is changed.
        /// </summary>
        internal event System.EventHandler CenterChanged = (sender, args) => { };

        /// <summary>
        /// Occurs when AreVenuesEnabled setting is changed.
        /// </summary>
        internal event System.EventHandler AreVenuesEnabledChanged = (sender, args) => { };

        /// <summary>
        /// Occurs when AreLandmarksVisible setting is changed.
        /// </summary>
        internal event System.EventHandler AreLandmarksVisibleChanged = (sender, args) => { };

        /// <summary>
        /// Gets the map theme.
        /// </summary>
        internal ThemeType MapTheme
        {
            get
            {
                var defaultValue = TileType.DefaultView.ThemeType;
                // Themes are stored as lower-case names, so the converter must accept that form
                // when reading back.
                var defaultKey = defaultValue.ToString().ToLower();

                if (this.SerializableSettings.Contains(MapThemeKey))
                {
                    // read the key from the settings store
                    string keyValue = this.SerializableSettings.GetValue(MapThemeKey, defaultKey);

                    ThemeType result;
                    // check if the conversion from string to ThemeType is fine
                    if (!SettingsHelpers.StringToThemeTypeConverter(keyValue, out result))
                    {
                        // if not, set up a default value
                        this.SerializableSettings.SetValue(MapThemeKey, defaultKey);
                        // An unparsable stored value is overwritten with the default, so the next
                        // read parses. The default is returned without the AvailableMapThemes
                        // check below.
                        return defaultValue;
                    }

                    // A stored theme can be valid yet not offered by this map, for example one
                    // accepted by SetMapTheme from SupportedMapThemes. It is reported as the first
                    // available theme but not rewritten in the store.
                    if (!AvailableMapThemes.Contains(result))
                    {
                        result = AvailableMapThemes.First();
                    }

                    return result;
                }

                // The settings store wins over the application resources. The resources are only a
                // starting value for when nothing has been saved yet.
                if (Application.Current.Resources.Contains(MapThemeKey))
                {
                    // The explicit cast throws if the resource under this key is not a ThemeType.
                    ThemeType result = (ThemeType)Application.Current.Resources[MapThemeKey];
                    if (!AvailableMapThemes.Contains(result))
                    {
                        result = AvailableMapThemes.First();
                    }

                    return result;
                }

                return defaultValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether tracking is enabled.
        /// </summary>
        internal bool IsTracking
        {
            get
            {
                // Tracking is off until it has been stored as on.
                return this.SerializableSettings.GetValue(IsTrackingKey, false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tilt message prompt is shown on AR view.
        /// </summary>
        internal bool IsTiltMessageEnabled
        {
            get
            {
                // The AR prompts are shown until turned off, so each one defaults to true.
                return this.SerializableSettings.GetValue(IsTiltMessageEnabledKey, true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the drag message prompt is shown on AR view.
        /// </summary>
        internal bool IsDragMessageEnabled
        {
            get
            {
                return this.SerializableSettings.GetValue(IsDragMessageEnabledKey, true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the pause scene message prompt is shown on AR view.
        /// </summary>
        internal bool IsPauseSceneMessageEnabled
        {
            get
            {
                return this.SerializableSettings.GetValue(IsPauseSceneMessageEnabledKey, true);
            }
        }

        /// <summary>
        /// Gets the zoom level.
        /// </summary>
        internal double ZoomLevel
        {
            get
            {
                // With no stored zoom level, Map.DefaultZoom is used.
                return this.SerializableSettings.GetValue(ZoomLevelKey, Map.DefaultZoom);
            }
        }

        /// <summary>
        /// Gets a value indicating whether venues are enabled, read from the settings store
        /// first and from the application resources second.
        /// </summary>
        internal virtual bool AreVenuesEnabled
        {
            get
            {
                // Contains is checked first so an explicit false in the store is not replaced by
                // the resource value.
                if (this.SerializableSettings.Contains(AreVenuesEnabledKey))
                {
                    // read the key from the settings store
                    return this.SerializableSettings.GetValue(AreVenuesEnabledKey, AreVenuesEnabledDefaultValue);
                }

                if (Application.Current.Resources.Contains(AreVenuesEnabledKey))
                {
                    // The cast throws if the resource under this key is not a bool.
                    return (bool)Application.Current.Resources[AreVenuesEnabledKey];
                }

                return AreVenuesEnabledDefaultValue;
            }
        }

        /// <summary>
        /// Gets define if landmarks display mode will be enabled on start.
        /// </summary>
        internal virtual bool AreLandmarksVisible
        {
            get
            {
                // read the key from the settings store
                if (this.SerializableSettings.Contains(AreLandmarksVisibleKey))
                {
                    return this.SerializableSettings.GetValue(AreLandmarksVisibleKey, AreLandmarksVisibleDefaultValue);
                }

                return AreLandmarksVisibleDefaultValue;
            }
        }

        /// <summary>
        /// Gets or sets the last used satellite theme type (Day, Night).
        /// </summary>
        internal virtual string LastSatelliteThemeType
        {
            get
            {
                // An empty string means no satellite theme has been used yet.
                return this.SerializableSettings.GetValue(LastUsedSatelliteThemeTypeKey, string.Empty);
            }

            set
            {
                this.SerializableSettings.SetValue(LastUsedSatelliteThemeTypeKey, value);                
            }
        }

        /// <summary>
        /// Gets the center of the map.
        /// </summary>
        internal GeoCoordinate Center
        {
            get
            {
                // default center coordinates
                var defaultCenterValue = MapMathHelper.ConvertGeoCoordinateToString(Map.DefaultCenter);
                // The centre is stored as a string. An unset key is read through the same
                // conversion as a stored one, so the default and stored values take the same path.
                string serializedValue = this.SerializableSettings.GetValue(MapCenterKey, defaultCenterValue);
                return MapMathHelper.ConvertStringToGeoCoordinate(serializedValue);
            }
        }

        /// <summary>
        /// Creates empty settings.
        /// </summary>
        public static EnablerSettings Create()
        {
            return new EnablerSettings();
        }

        /// <summary>
        /// Creates settings from existing map settings.
        /// </summary>
        /// <param name="settings">The map settings to start from.</param>
        public static EnablerSettings Create(IMapSettings settings)
        {
            // A null source gives empty settings, so every getter falls back to its default.
            if (settings == null)
            {
                // return empty settings
                return new EnablerSettings();
            }

            return new EnablerSettings(settings);
        }

        /// <summary>
        /// Creates settings from serialized data.
        /// </summary>
        /// <param name="bytes">The serialized settings.</param>
        public static EnablerSettings Create(byte[] bytes)
        {
            // Null bytes are treated like no data at all, not as an error.
            if (bytes == null)
            {
                // return empty settings
                return new EnablerSettings();
            }

            return new EnablerSettings(bytes);
        }

        /// <summary>
        /// Restores an instance to a defined configuration.
        /// </summary>
        /// <param name="settings">The settings object.</param>
        internal virtual void Restore(EnablerSettings settings)
        {
            base.Restore(settings);

            // Each setter here raises its own Changed event in turn, because sender is null. A
            // handler that runs during Restore can see a mix of new and old values; for example,
            // the venues handler still sees the old theme, zoom and centre.
            this.SetAreVenuesEnabled(settings.AreVenuesEnabled, null);
            this.SetAreLandmarksVisible(settings.AreLandmarksVisible, null);
            // settings.MapTheme has already been checked against AvailableMapThemes by its getter.
            // The migration runs before SetMapTheme so an old theme id is never written back.
            this.SetMapTheme(SettingsHelpers.MigrateThemeType(settings.MapTheme), null);
            this.SetIsTracking(settings.IsTracking, null);
            this.SetIsTiltMessageEnabled(settings.IsTiltMessageEnabled, null);
            this.SetIsDragMessageEnabled(settings.IsDragMessageEnabled, null);
            this.SetIsPauseSceneMessageEnabled(settings.IsPauseSceneMessageEnabled, null);
            this.SetZoomLevel(settings.ZoomLevel, null);
            this.SetCenter(settings.Center, null);
            // This value has no Changed event, so restoring it notifies no one.
            this.LastSatelliteThemeType = settings.LastSatelliteThemeType;
        }

        internal void SetMapTheme(ThemeType type, object sender)
        {
            // A theme that is supported but not currently available is still stored as is; the
            // MapTheme getter then reports AvailableMapThemes.First() until that theme becomes
            // available. First() throws if AvailableMapThemes is empty.
            if (!AvailableMapThemes.Contains(type) && !SupportedMapThemes.Contains(type))
            {
                type = AvailableMapThemes.First();
            }

            // Lower-case form, the same as defaultKey in the getter and in MigrateSettings.
            var keyValue = type.ToString().ToLower();
            this.SerializableSettings.SetValue(MapThemeKey, keyValue);

            // Passing a non-null sender stores the value without notifying. Callers that react to
            // the event themselves use this to avoid re-entering their own handler.
            if (sender == null)
            {
                this.MapThemeChanged(this, System.EventArgs.Empty);
            }
        }

        internal void SetIsTracking(bool value, object sender)
        {
            this.SerializableSettings.SetValue(IsTrackingKey, value);

            if (sender == null)
            {
                this.IsTrackingChanged(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// The AR prompt setters raise no event, and sender is not used in them.
        /// </summary>
        internal void SetIsTiltMessageEnabled(bool value, object sender)
        {
            this.SerializableSettings.SetValue(IsTiltMessageEnabledKey, value);
        }

        internal void SetIsDragMessageEnabled(bool value, object sender)
        {
            this.SerializableSettings.SetValue(IsDragMessageEnabledKey, value);
        }

        internal void SetIsPauseSceneMessageEnabled(bool value, object sender)
        {
            this.SerializableSettings.SetValue(IsPauseSceneMessageEnabledKey, value);
        }

        internal void SetZoomLevel(double value, object sender)
        {
            this.SerializableSettings.SetValue(ZoomLevelKey, value);

            if (sender == null)
            {
                this.ZoomLevelChanged(this, System.EventArgs.Empty);
            }
        }

        internal void SetCenter(GeoCoordinate value, object sender)
        {
            // This must stay the same format that ConvertStringToGeoCoordinate reads in the Center
            // getter.
            string serializedValue = MapMathHelper.ConvertGeoCoordinateToString(value);
            this.SerializableSettings.SetValue(MapCenterKey, serializedValue);

            if (sender == null)
            {
                this.CenterChanged(this, System.EventArgs.Empty);
            }
        }

        internal void SetAreVenuesEnabled(bool value, object source)
        {
            this.SerializableSettings.SetValue(AreVenuesEnabledKey, value);

            if (source == null)
            {
                this.AreVenuesEnabledChanged(this, System.EventArgs.Empty);
            }
        }

        internal void SetAreLandmarksVisible(bool value, object source)
        {
            this.SerializableSettings.SetValue(AreLandmarksVisibleKey, value);

            if (source == null)
            {
                this.AreLandmarksVisibleChanged(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Settings built from other settings or from bytes may carry an older theme id, so they
        /// are migrated at construction. Settings created empty hold no theme and skip this.
        /// </summary>
        private EnablerSettings(IMapSettings settings)
        : base(settings)
        {
            this.MigrateSettings();
        }

        private EnablerSettings()
        {
        }

        private EnablerSettings(byte[] bytes)
        : base(bytes)
        {
            this.MigrateSettings();
        }

        /// <summary>
        /// Private method that is supposed to do all settings migrations.
        /// </summary>
        private void MigrateSettings()
        {
            // Nothing is stored yet, so the getter falls back to the resources or the default and
            // there is nothing to migrate.
            if(!this.SerializableSettings.Contains(MapThemeKey))
            {
                return;
            }

            var defaultValue = TileType.DefaultView.ThemeType;
            var defaultKey = defaultValue.ToString().ToLower();

            string keyValue = this.SerializableSettings.GetValue(MapThemeKey, defaultKey);

            ThemeType result;

            // check if the conversion from string to theme type is transparent
            if (!SettingsHelpers.StringToThemeTypeConverter(keyValue, out result))   
            {
                // if not set up a default value
                this.SerializableSettings.SetValue(MapThemeKey, defaultKey);
                // After a reset to the default there is nothing left to migrate.
                return;
            }

            // migrate the theme type, if needed
            if (SettingsHelpers.MigrateThemeType(ref result))
            {
                this.SerializableSettings.SetValue(MapThemeKey, result.ToString().ToLower());
            }
        }
    }
}
