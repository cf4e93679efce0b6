/*
 * Holds the map's user settings. Most values sit as key/value pairs in a SerializableSettings
 * store, which Store turns into bytes and the byte constructor reads back. The last known position
 * and the unit system live in the registry instead: they are read at construction and written only
 * by Store. Getters read the store on demand with a built-in default, and each setter writes the
 * store and raises its change event unless a source object is passed.
 */
namespace CydeNo.OneWorld
{
    using System;
    using System.Collections.Generic;
    using System.Device.Location;
    using System.Linq;
    using System.Windows;
    using NokiaRegistryUtils;

    internal class BasicMapSettings : IMapSettings
    {
        internal const bool DefaultIsZoomControlVisible = false;

        private const string AvailableMapThemesKey = "CydeNo.OneWorld.MapActiveTileModes";
        private const string ReverseGeoCoderModeKey = "CydeNo.OneWorld.ReverseGeocoder.Mode";
        private const string IsPositioningEnabledKey = "CydeNo.OneWorld.IsPositioningEnabled";
        private const string IsZoomControlVisibleKey = "CydeNo.OneWorld.IsZoomControlVisible";
        private const string IsMyPositionInfoBubbleOpenedKey = "CydeNo.OneWorld.IsMyPositionInfoBubbleOpened";

        private const ReverseGeoCoderMode DefaultReverseGeoCoderMode = ReverseGeoCoderMode.Hybrid;

        private readonly List<ThemeType> defaultMapThemes;

        private GeoCoordinate lastKnownPosition;
        private UnitSystem currentUnit;

        #region events

        /// <summary>
        /// Each event starts with an empty handler so the setters can raise it without a null
        /// check; it fires only when the setter's source argument is null.
        /// </summary>
        internal event EventHandler AvailableMapThemesChanged = delegate {};

        internal event EventHandler IsPositioningEnabledChanged = delegate {};

        internal event EventHandler IsMyPositionInfoBubbleOpenedChanged = delegate {};

        internal event EventHandler RegionUnitsChanged = delegate {};

        internal event EventHandler ReverseGeoCoderModeChanged = delegate {};

        internal event EventHandler IsZoomControlVisibleChanged = delegate {};

        #endregion events

        /// <summary>
        /// Nine theme combinations built from flag values; field initializers run before
        /// constructor bodies, so each constructor can copy this list into defaultMapThemes.
        /// </summary>
        internal readonly List<ThemeType> SupportedMapThemes = new List<ThemeType>
        {
            ThemeType.Map,
            ThemeType.Map | ThemeType.Transit,
            ThemeType.Map | ThemeType.Traffic,
            ThemeType.Satellite,
            ThemeType.Transit | ThemeType.Satellite,
            ThemeType.Satellite | ThemeType.Traffic,
            ThemeType.SatelliteDay,
            ThemeType.Transit | ThemeType.SatelliteDay,
            ThemeType.Traffic | ThemeType.SatelliteDay,
        };

        public bool IsPositioningEnabled
        {
            get
            {
                return this.SerializableSettings.GetValue(IsPositioningEnabledKey, true);
            }
        }

        public bool IsMyPositionInfoBubbleOpened
        {
            get
            {
                return this.SerializableSettings.GetValue(IsMyPositionInfoBubbleOpenedKey, false);
            }
        }

		public UnitSystem RegionUnits
        {
            get
            {
                // None in currentUnit defers to the current culture through GetSystemUnits; any
                // other value read from the registry or set through SetRegionUnits wins over the
                // culture.
                return this.currentUnit == UnitSystem.None ? GetSystemUnits : this.currentUnit;
            }
        }

        private static UnitSystem GetSystemUnits
        {
            get
            {
                // Metric regions give Metric except en-GB, which falls through to Imperial; among
                // non-metric regions only en-US gives USCustomary and the rest give Imperial, so
                // fr-FR yields Metric.
                var culture = System.Globalization.CultureInfo.CurrentCulture.Name;
                if (new System.Globalization.RegionInfo(culture).IsMetric)
                {
                    if (culture != "en-GB")
                    {
                        return UnitSystem.Metric;
                    }
                }
                else if (culture == "en-US")
                {
                    return UnitSystem.USCustomary;
                }
                return UnitSystem.Imperial;
            }
        }

        public GeoCoordinate LastKnownPosition
        {
            get { return lastKnownPosition; }
            internal set { lastKnownPosition = value; }
        }

        public bool IsZoomControlVisible
        {
            get 
            {
                return this.SerializableSettings.GetValue(IsZoomControlVisibleKey, DefaultIsZoomControlVisible);
            }
        }

        public IReadOnlyCollection<ThemeType> AvailableMapThemes
        {
            // Returns the per-instance copy of SupportedMapThemes taken in the constructor.
            get { return defaultMapThemes; }
        }

        public ReverseGeoCoderMode ReverseGeoCoderMode
        {
            get
            {
                // Modes are stored as lowercase names, so the default is lowercased to match what
                // SetReverseGeoCoderMode writes.
                var defaultValue = DefaultReverseGeoCoderMode.ToString().ToLower();
                if (this.SerializableSettings.Contains(ReverseGeoCoderModeKey))
                {
                    var stringValue = this.SerializableSettings.GetValue(ReverseGeoCoderModeKey, defaultValue);
                    ReverseGeoCoderMode result;
                    // Parsing ignores case; an unparsable stored string is overwritten with the
                    // default so later reads succeed, and Hybrid is returned.
                    if (Enum.TryParse(stringValue, true, out result))
                    {
                        return result;
                    }
                    
                    this.SerializableSettings.SetValue(ReverseGeoCoderModeKey, defaultValue);
                    return DefaultReverseGeoCoderMode;
                }
                
                // Without a stored value, an application resource under the same key can supply
                // the mode before the Hybrid default applies; it is cast directly, so it must hold
                // a ReverseGeoCoderMode.
                if (Application.Current.Resources.Contains(ReverseGeoCoderModeKey))
                {
                    return (ReverseGeoCoderMode)Application.Current.Resources[ReverseGeoCoderModeKey];
                }

                return DefaultReverseGeoCoderMode;
            }
        }

        internal SerializableSettings SerializableSettings { get; set; }

        /// <summary>
        /// Writing the default mode at the end puts the key in the store, so the getter reads it
        /// from there rather than from application resources.
        /// </summary>
        internal BasicMapSettings()
        {
            // SerializableSettings must exist before any setter runs, as setters write into it;
            // the registry read only fills lastKnownPosition and currentUnit.
            this.defaultMapThemes = this.SupportedMapThemes.ToList();
            // read settings
            ReadRegistryData();

            // use default values
            this.SerializableSettings = new SerializableSettings();

            // defaults
            SetReverseGeoCoderMode(DefaultReverseGeoCoderMode, null);
        }

        /// <summary>
        /// Copies values from another IMapSettings through the setters; the change events fire, but
        /// a new instance has only the empty handlers attached. Region units and last position come
        /// from the registry, not from the source.
        /// </summary>
        internal BasicMapSettings(IMapSettings settings)
        {
            this.defaultMapThemes = this.SupportedMapThemes.ToList();

            ReadRegistryData();

            this.SerializableSettings = new SerializableSettings();

            SetAvailableMapThemes(settings.AvailableMapThemes.MigrateThemeTypeList(), null);
            SetIsPositioningEnabled(settings.IsPositioningEnabled, null);
            SetIsMyPositionInfoBubbleOpened(settings.IsMyPositionInfoBubbleOpened, null);
            SetReverseGeoCoderMode(settings.ReverseGeoCoderMode, null);
            SetIsZoomControlVisible(settings.IsZoomControlVisible, null);
        }

        /// <summary>
        /// No setters run here, so no events fire; values come from the deserialized store, with
        /// each getter passing its own default to GetValue.
        /// </summary>
        internal BasicMapSettings(byte[] bytes)
        {
            this.defaultMapThemes = this.SupportedMapThemes.ToList();
            // read settings
            ReadRegistryData();

            // deserialize (will use default values)
            this.SerializableSettings = new SerializableSettings(bytes);

            MigrateSettings();
        }

        internal void SetAvailableMapThemes(IReadOnlyCollection<ThemeType> value, object source)
        {
            // Not used by WP
        }

        internal void SetIsPositioningEnabled(bool value, object source)
        {
            this.SerializableSettings.SetValue(IsPositioningEnabledKey, value);

            // A non-null source stores the value without raising the event; every setter below
            // follows the same pattern.
            if (source == null)
            {
                IsPositioningEnabledChanged(this, EventArgs.Empty);
            }
        }

        internal void SetIsMyPositionInfoBubbleOpened(bool value, object source = null)
        {
            this.SerializableSettings.SetValue(IsMyPositionInfoBubbleOpenedKey, value);
            
            if (source == null)
            {
                IsMyPositionInfoBubbleOpenedChanged(this, EventArgs.Empty);
            }
        }

        internal void SetRegionUnits(UnitSystem value, object source)
        {
            // Unlike the other setters this writes only the field; the value reaches storage
            // through SaveRegistryData when Store runs, not through the serialized bytes.
            this.currentUnit = value;
            
            if (source == null)
            {
                RegionUnitsChanged(this, EventArgs.Empty);
            }
        }
        internal void SetReverseGeoCoderMode(ReverseGeoCoderMode value, object source)
        {
            string stringValue = value.ToString().ToLower();
            this.SerializableSettings.SetValue(ReverseGeoCoderModeKey, stringValue);

            if (source == null)
            {
                ReverseGeoCoderModeChanged(this, EventArgs.Empty);
            }
        }

        internal void SetIsZoomControlVisible(bool value, object source)
        {
            this.SerializableSettings.SetValue(IsZoomControlVisibleKey, value);

            if (source == null)
            {
                IsZoomControlVisibleChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Writes the registry values first, then returns the serialized store, which is the form
        /// the byte constructor reads back.
        /// </summary>
        internal virtual byte[] Store()
        {
            SaveRegistryData();
            return Serialize();
        }

        /// <summary>
        /// Copies the same five values as the IMapSettings constructor and raises each change
        /// event; region units and last known position are left unchanged.
        /// </summary>
        internal virtual void Restore(BasicMapSettings settings)
        {
            SetAvailableMapThemes(settings.AvailableMapThemes.MigrateThemeTypeList(), null);
            SetIsPositioningEnabled(settings.IsPositioningEnabled, null);
            SetIsMyPositionInfoBubbleOpened(settings.IsMyPositionInfoBubbleOpened, null);
            SetReverseGeoCoderMode(settings.ReverseGeoCoderMode, null);
            SetIsZoomControlVisible(settings.IsZoomControlVisible, null);
        }

        private byte[] Serialize()
        {
            return this.SerializableSettings.Serialize();
        }

        private void SaveRegistryData()
        {
            // The position is kept as a string via MapMathHelper and turned back by
            // ReadRegistryData with the matching conversion.
            var o = MapMathHelper.ConvertGeoCoordinateToString(this.lastKnownPosition);
            NokiaRegistryUtils.Registry.SetLastKnownPosition(o);
            NokiaRegistryUtils.Registry.SetUnitSystem(this.currentUnit);
        }

        private void ReadRegistryData()
        {
            string o = NokiaRegistryUtils.Registry.GetLastKnownPosition();
            this.lastKnownPosition = MapMathHelper.ConvertStringToGeoCoordinate(o);
            this.currentUnit = NokiaRegistryUtils.Registry.GetUnitSystem();
        }

        private void MigrateSettings()
        {
            // A store without a theme list is left as it is.
            if (!this.SerializableSettings.Contains(AvailableMapThemesKey))
            {
                return;
            }

            List<string> defaultStringList = this.defaultMapThemes.ToStringList();
            List<string> stringList = this.SerializableSettings.GetValue(AvailableMapThemesKey, defaultStringList);

            List<ThemeType> availableMapThemes;
            // If an entry fails to convert, or the result is null or empty, the stored list is
            // reset to the string form of all supported themes.
            if (!stringList.ToTypedList(out availableMapThemes, SettingsHelpers.StringToThemeTypeConverter) || availableMapThemes == null || !availableMapThemes.Any())
            {
                this.SerializableSettings.SetValue(AvailableMapThemesKey, defaultStringList);
                return;
            }

            IReadOnlyCollection<ThemeType> migratedThemeTypes = availableMapThemes.MigrateThemeTypeList();
            // A different instance back from MigrateThemeTypeList is taken as a changed list and
            // written back; the same instance leaves the store untouched.
            if (!ReferenceEquals(migratedThemeTypes, availableMapThemes))
            {
                this.SerializableSettings.SetValue(AvailableMapThemesKey, migratedThemeTypes.ToStringList());
            }
        }
    }
}
