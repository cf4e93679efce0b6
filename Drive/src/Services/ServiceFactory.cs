using System.Collections.Generic;
using System.Device.Location;
using System.Runtime.CompilerServices;
using Drive.Entities;
using Drive.Services.Debug;
using Drive.Services.InAppPurchase;
using Drive.Services.Interfaces;
using Drive.Services.Settings;
using HERE.Account;
using HERE.Account.Implementation;
using HERE.Account.Phone;
using HERE.Common;

namespace Drive.Services
{
    /// <summary>
    /// An implementation of the <see cref="IServiceFactory"/> interface that creates various application services and interfaces exposed by them.
    /// <para/>
    /// Creates services that are application wide singletons and returns same instance for all parts of the program.
    /// </summary>
    public class ServiceFactory : Interfaces.IServiceFactory
    {
        /// <summary>
        /// Keyed by the calling property's name, not by type, so two properties returning the same
        /// class would still get separate instances. Not locked, so concurrent first access from
        /// two threads can create two instances.
        /// </summary>
        private IDictionary<string, object> singletons = new Dictionary<string, object>();

        /// <inheritdoc/>
        public IPositioningService Positioning { get { return GetOrCreateSingleton<PositioningService>(); } }

        /// <inheritdoc/>
        public ISimplePositioningService GeoWatcherPositionService { get { return GetOrCreateSingleton<GeoWatcherPositionService>(); } }
        /// <inheritdoc/>
        public ISimplePositioningService SensorsPositionService { get { return GetOrCreateSingleton<SensorsPositioningService>(); } }

        /// <inheritdoc/>
        public IPositioningLoggingService PositioningLogger { get { return GetOrCreateSingleton<PositioningLoggingService>(); } }

        /// <inheritdoc/>
        public IGuidanceService Guidance { get { return GetOrCreateSingleton<GuidanceService>(); } }

        /// <inheritdoc/>
        public ISettingsStorageService Storage { get { return GetOrCreateSingleton<SettingsStorageService>(); } }

        /// <inheritdoc/>
        public IAppSettingsService AppSettings { get { return this.GetOrCreateSingleton<AppSettingsService>(); } }

        /// <inheritdoc/>
        public IDaylightInfoService DaylightInfo { get { return GetOrCreateSingleton<DaylightInfoService>(); } }

        /// <inheritdoc/>
        public IMapSettingsService MapSettings { get { return GetOrCreateSingleton<MapSettingsService>(); } }

        /// <inheritdoc/>
        public IAnalyticsService Analytics { get { return GetOrCreateSingleton<AnalyticsService>(); } }

        /// <inheritdoc/>
        public ISearchService Search { get { return GetOrCreateSingleton<SearchService>(); } }

        /// <inheritdoc/>
        public IVoiceService Voice { get { return GetOrCreateSingleton<VoiceService>(); } }

        /// <inheritdoc/>
        public IGuidanceSettingsService GuidanceSettings { get { return GetOrCreateSingleton<GuidanceSettingsService>(); } }

        /// <inheritdoc/>
        public IRoutingService CreateRouting() { return new RoutingService(); }

        /// <inheritdoc/>
        public ISpeedLevelService SpeedLevelObserver { get { return GetOrCreateSingleton<SpeedLevelService>(); } }

        /// <inheritdoc/>
        public IRecentDestinationsDB RecentsStorage { get { return GetOrCreateSingleton<RecentDestinationsDB>(); } }

        /// <inheritdoc/>
        public IFavoritesService FavoritesService { get { return GetOrCreateSingleton<FavoritesService>(); } }

        /// <inheritdoc/>
        public INetworkInfoService NetworkInfo { get { return GetOrCreateSingleton<NetworkInfoService>(); } }

        /// <inheritdoc/>
        public IRouteSettingsService RouteSettings { get { return GetOrCreateSingleton<RouteSettingsService>(); } }

        /// <inheritdoc/>
        public IMapSensorsService MapSensors { get { return GetOrCreateSingleton<MapSensorsService>(); } }

        /// <inheritdoc/>
        public ICountryCodeService CountryCode { get { return GetOrCreateSingleton<CountryCodeService>(); } }

        /// <inheritdoc/>
        public ILicenseService LicenseService { get { return GetOrCreateSingleton<LicenseService>(); } }

        /// <inheritdoc/>
        public IMccStorage MccStorage { get { return GetOrCreateSingleton<MccStorage>(); } }

        /// <inheritdoc/>
        public IMyRouteService MyRoute { get { return GetOrCreateSingleton<MyRouteService>(); } }

        /// <inheritdoc/>
        public IMyRouteAvailabilityService MyRouteAvailability { get { return GetOrCreateSingleton<MyRouteAvailabilityService>(); } }

        /// <inheritdoc/>
        public IMyRouteStorageService MyRouteStorage { get { return GetOrCreateSingleton<MyRouteStorageService>(); } }

        /// <inheritdoc/>
        public ITrafficSettingsService TrafficSettings { get { return GetOrCreateSingleton<TrafficSettingsService>(); } }

        /// <inheritdoc/>
        public ITrafficService Traffic { get { return GetOrCreateSingleton<TrafficService>(); } }

        /// <inheritdoc/>
        public IReverseGeoCoder CreateReverseGeoCoder() { return new ReverseGeoCoder(); }

        /// <inheritdoc/>
        public IBatteryStatusService BatteryStatus { get { return GetOrCreateSingleton<BatteryStatusService>(); } }

        /// <inheritdoc/>
        public IDateTimeService DateTimeService { get { return GetOrCreateSingleton<DateTimeService>(); } }

        /// <inheritdoc/>
        public IGpsSimulationService GpsSimulation { get { return GetOrCreateSingleton<StubGpsSimulationService>(); } }

        /// <inheritdoc/>
        public IInAppPurchaseService InAppPurchaser { get { return GetOrCreateSingleton<InAppPurchaseService>(); } }

        /// <inheritdoc/>
        public IRoutePositioningSimulator CreateRouteSimulator() { return new RoutePositionSimulator(); }

        /// <inheritdoc/>
        public ICarLocationAutoSaverService CarLocationAutoSaver { get { return GetOrCreateSingleton<CarLocationAutoSaverService>(); } }

        /// <inheritdoc/>
        public IAccountService HereAccount { get { return AccountManager.AccountService; } }

        /// <inheritdoc/>
        public IFtuService Ftu { get { return AccountManager.FtuService; } }

        /// <inheritdoc/>
        public TextService Text { get { return AccountManager.TextService; } }

        /// <summary>
        /// Returns true if the specified singleton instance has already been created and stored in dictionary
        /// </summary>
        public bool HasSingletonInstanceOf([CallerMemberName] string propertyName = null)
        {
            return singletons.ContainsKey(propertyName);
        }

        /// <summary>
        /// Stores a singleton instance in the internal singleton dictionary
        /// </summary>
        private void SaveSingletonInstance<T>(T value, [CallerMemberName] string propertyName = null)
        {
            singletons[propertyName] = value;
        }

        /// <summary>
        /// Returns the specified T type singleton from the internal dictionary, creating it if it does not already exist in it
        /// </summary>
        private T GetOrCreateSingleton<T>([CallerMemberName] string propertyName = null) where T : new()
        {
            if (!HasSingletonInstanceOf(propertyName))
            {
                // Stored under the name passed in, not the caller of SaveSingletonInstance, so the
                // key stays the property name.
                SaveSingletonInstance(new T(), propertyName);
            }

            return GetExistingSingleton<T>(propertyName);
        }

        /// <summary>
        /// Returns the specified T type singleton from the internal dictionary
        /// </summary>
        private T GetExistingSingleton<T>([CallerMemberName] string propertyName = null)
        {
            // Throws KeyNotFoundException if nothing is stored under the name, and
            // InvalidCastException if it holds a different type.
            return (T)singletons[propertyName];
        }
    }
}
