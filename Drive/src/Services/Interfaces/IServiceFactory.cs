using HERE.Account;
using HERE.Account.Implementation;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// Way to retrieve service singleton instances
    /// </summary>
    public interface IServiceFactory
    {
        /// <summary>
        /// User's positioning and motion detection.
        /// </summary>
        IPositioningService Positioning { get; }

        /// <summary>
        /// Separate the Position Feed from Mapping to provide the best position all the time.
        /// </summary>
        ISimplePositioningService GeoWatcherPositionService { get; }

        /// <summary>
        /// Works only for Speed and not all the devices supports it.
        /// </summary>
        ISimplePositioningService SensorsPositionService { get; }

        /// <summary>
        /// Debug position logger.
        /// </summary>
        IPositioningLoggingService PositioningLogger { get; }

        /// <summary>
        /// Handles guidance flow
        /// </summary>
        IGuidanceService Guidance { get; }

        /// <summary>
        /// Loads and saves config settings. Keeps an in-memory storage.
        /// </summary>
        ISettingsStorageService Storage { get; }

        /// <summary>
        /// Manages application's settings which are related 
        /// to the formatting of the range and distance measures.
        /// </summary>
        IAppSettingsService AppSettings { get; }

        /// <summary>
        /// Service for map scheme based on time of the day and moon position
        /// </summary>
        IDaylightInfoService DaylightInfo { get; }

        /// <summary>
        /// Provides account service
        /// </summary>
        IAccountService HereAccount { get; }

        /// <summary>
        /// Provides ftu service
        /// </summary>
        IFtuService Ftu { get; }

        /// <summary>
        /// Text is a concrete class, not an interface.
        /// </summary>
        TextService Text { get; }

        /// <summary>
        /// Manages application's settings regarding display and behavior
        /// </summary>
        IMapSettingsService MapSettings { get; }

        IAnalyticsService Analytics { get; }

        ISearchService Search { get; }
        IVoiceService Voice { get; }

        /// <summary>
        /// Manages isolated settings regarding navigation
        /// </summary>
        IGuidanceSettingsService GuidanceSettings { get; }

        ISpeedLevelService SpeedLevelObserver { get; }

        IRecentDestinationsDB RecentsStorage { get; }

        IFavoritesService FavoritesService { get; }

        INetworkInfoService NetworkInfo { get; }

        IRouteSettingsService RouteSettings { get; }

        IMapSensorsService MapSensors { get; }

        ICountryCodeService CountryCode { get; }

        IBatteryStatusService BatteryStatus { get; }

        ILicenseService LicenseService { get; }

        IMccStorage MccStorage { get; }

        IMyRouteService MyRoute { get; }

        IMyRouteStorageService MyRouteStorage { get; }

        IMyRouteAvailabilityService MyRouteAvailability { get; }

        IDateTimeService DateTimeService { get; }

        IGpsSimulationService GpsSimulation { get; }

        IInAppPurchaseService InAppPurchaser { get; }

        ICarLocationAutoSaverService CarLocationAutoSaver { get; }

        ITrafficSettingsService TrafficSettings { get; }

        ITrafficService Traffic { get; }

        /// <summary>
        /// Factory method that creates and returns a new IReverseGeoCoder instance that can be
        /// used in other class methods.
        /// </summary>
        /// <returns>new IReverseGeoCoder instance</returns>
        IReverseGeoCoder CreateReverseGeoCoder();

        /// <summary>
        /// Returns a new simulator on each call.
        /// </summary>
        IRoutePositioningSimulator CreateRouteSimulator();

        /// <summary>
        /// Factory method that creates and returns a new IRouting instance that can be
        /// used in other class methods.
        /// </summary>
        /// <returns>new IRouting instance</returns>
        IRoutingService CreateRouting();

        /// <summary>
        /// Reports whether a singleton has already been created for the given name.
        /// </summary>
        bool HasSingletonInstanceOf(string dependencyProperty);
    }
}
