/*
 * Keeps traffic display and polling settings in a key-value storage service, using each property's
 * own name as the storage key. Getters return a built-in default when nothing is stored. Setters
 * check ranges where the property defines them, write only when the value differs from the current
 * one, and then raise PropertyChanged with that name.
 */
namespace Drive.Services.Settings
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using Drive.Services.Interfaces;

    public class TrafficSettingsService : ITrafficSettingsService, INotifyPropertyChanged
    {
        private readonly ISettingsStorageService settingsStorage;
        private const uint MaxZoomLevel = 20;
        private const uint DefaultMinZoomLevelRasterTraffic = 7;
        private const uint DefaultMinZoomLevelVectorTraffic = 14;
        private const uint DefaultRasterCacheTimeout = 300;
        /// <summary>
        /// Polling values are in 100-nanosecond ticks: 5 min = 300 s × 10,000,000 = 3,000,000,000.
        /// </summary>
        private const long PollingIntervalDefault = 3000000000; //  5 min
        private const long PollingIntervalMin = 600000000;      //  1 min
        private const long PollingIntervalMax = 18000000000;    // 30 min

        public event PropertyChangedEventHandler PropertyChanged;

        public const uint PollingRadiusDefault = 5;
        public const uint PollingRadiusMin = 1;
        public const uint PollingRadiusMax = 100;

        public TrafficSettingsService()
        {
            // The storage service is read from the application context once, so it must exist
            // before this service is constructed.
            this.settingsStorage = Drive.ApplicationContext.Services.Storage;
        }

        public uint MinZoomLevelRasterTraffic
        {
            get { return this.GetValueOrDefault(DefaultMinZoomLevelRasterTraffic); }
            set
            {
                // Only the upper bound is checked, so 0 to 20 is accepted.
                if (value > MaxZoomLevel)
                    throw new ArgumentOutOfRangeException();
                // The getter supplies the current or default value, so SetValue can skip unchanged
                // writes.
                SetValue(MinZoomLevelRasterTraffic, value);
            }
        }

        public uint MinZoomLevelVectorTraffic
        {
            get { return GetValueOrDefault(DefaultMinZoomLevelVectorTraffic); }
            set
            {
                if (value > MaxZoomLevel)
                    throw new ArgumentOutOfRangeException();
                SetValue(MinZoomLevelVectorTraffic, value);
            }
        }

        public uint RasterCacheTimeout
        {
            get { return GetValueOrDefault(DefaultRasterCacheTimeout); }
            set
            {
                // No range check here; any uint is stored.
                SetValue(RasterCacheTimeout, value);
            }
        }

        public uint PollingRadius
        {
            get { return GetValueOrDefault(PollingRadiusDefault); }
            set
            {
                // The bounds are inclusive: 1 and 100 pass, while 0 or 101 throws.
                if (value > PollingRadiusMax || value < PollingRadiusMin)
                    throw new ArgumentOutOfRangeException();
                SetValue(PollingRadius, value);
            }
        }

        public long PollingInterval
        {
            get { return GetValueOrDefault(PollingIntervalDefault); }
            set
            {
                // This accepts 1 to 30 minutes in ticks, inclusive.
                if (value > PollingIntervalMax || value < PollingIntervalMin)
                    throw new ArgumentOutOfRangeException();
                SetValue(PollingInterval, value);
            }
        }

        public bool TrafficEnabled
        {
            get { return GetValueOrDefault(true); }
            set
            {
                SetValue(TrafficEnabled, value);
            }
        }

        public bool HideTrafficOutsideRoute
        {
            get { return GetValueOrDefault(false); }
            set
            {
                SetValue(HideTrafficOutsideRoute, value);
            }
        }

        private T GetValueOrDefault<T>(T defaultValue, [CallerMemberName] string propertyName = "")
        {
            // Renaming a property changes its key, so values saved under the old name are no
            // longer found.
            return this.settingsStorage.GetValueOrDefault(propertyName, defaultValue);
        }

        private void SetValue<T>(T currentValue, T newValue, bool notify = true, [CallerMemberName] string propertyName = "")
        {
            // If nothing is stored and the new value equals the default, nothing is written and no
            // event is raised.
            if (!currentValue.Equals(newValue))
            {
                this.settingsStorage.AddOrUpdateValue(propertyName, newValue);
                // Every shown caller leaves notify at true.
                if (notify && this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
