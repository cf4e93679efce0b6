/*
 * Adapts the app's analytics interface onto an analytics client. The constructor builds the client
 * with an environment-specific write key and a location resolver, then keeps the client's online
 * flag in step with app settings. Session calls (Start, Activate, Stop, Deactivate, LogError)
 * become start, shutdown, deactivate or crash events. LogEvent turns named events into "AppUsage"
 * events and, for a fixed set of names, also into "Search" events. Events built here carry the
 * current page name taken from the page URI, and two nested adapters let the client get the device
 * position and reverse geocode it into country, city and region.
 */
namespace Drive.Services
{
    using Drive.Model;
    using HERE.Analytics;
    using HERE.Analytics.Model;
    using HERE.Analytics.Phone;
    using Client = HERE.Analytics.Phone.Client;
    using HERE.Common;
    using CydeNo.OneWorld;
    using System;
    using System.Collections.Generic;
    using System.Device.Location;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Drive;
    using Drive.Services.Interfaces;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Posts analytics data
    /// </summary>
    public class AnalyticsService : Drive.Services.Interfaces.IAnalyticsService, HERE.Analytics.IAnalyticsService
    {
        /// <summary>
        /// Events with importance below 1 are dropped from the "AppUsage" stream; 0 is the level
        /// passed along when forwarding events that were already filtered.
        /// </summary>
        private const int MinImportanceLevel = 1;
        private const int DefaultImportanceLevel = 0;
        private const string UNKNOWN_PAGE_NAME = "unknown";

        private readonly Drive.Services.Interfaces.ILicenseService license;
        private Client _client;

        /// <summary>
        /// Maps an app usage event name to the name under which it is also sent as a "Search"
        /// event; names not in the map are sent only once.
        /// </summary>
        private readonly Dictionary<string, string> appUsageEventToSearchEvent;
        /// <summary>
        /// Takes the run of non-slash characters right before ".xaml", so
        /// "/Views/MainPage.xaml?id=3" yields "MainPage".
        /// </summary>
        private readonly Regex pageNameRegex = new Regex(@"([^/]+?)(?=\.xaml)");

        ///////////////////////////////////////////////////////////////////////
        // Properties

        public bool LoggingEnabled
        {
            // Reads false whenever the client has not been created, so callers see logging as off
            // rather than failing.
            get
            {
                return _client != null && !_client.OptOut;
            }
            set
            {
                // With no client the setter does nothing; otherwise the opt-out is recorded
                // together with the page the user is on.
                if (_client != null)
                {
                    _client.SetOptOut(!value, CurrentPage);
                }
            }
        }

        /// <summary>
        /// This is the inverse of LoggingEnabled and shares its null-client behaviour, so OptOut
        /// reads true before the client exists.
        /// </summary>
        public bool OptOut
        {
            get { return !LoggingEnabled; }
            set { LoggingEnabled = !value; }
        }

        /// <summary>
        /// The value is stored inverted in the app's LocationEnabled setting, so disabling the
        /// probe switches location off app-wide, and the reverse.
        /// </summary>
        public bool IsProbeDisabled
        {
            get { return !ApplicationContext.Services.AppSettings.LocationEnabled; }
            set { ApplicationContext.Services.AppSettings.LocationEnabled = !value; }
        }

        ///////////////////////////////////////////////////////////////////////
        // Constructor

        public AnalyticsService()
        {
            license = ApplicationContext.Services.LicenseService;
            // This must run before the next lines, which set properties on the client it creates.
            InitializeAnalytics();

            // set up session
            var appSettingsService = ApplicationContext.Services.AppSettings;
            _client.IsOnline = appSettingsService.Online;
            // After the current value is copied above, this keeps the client's online flag in step
            // with later changes of the setting.
            appSettingsService.OnlineChanged += OnIsOnlineChanged;

            appUsageEventToSearchEvent = new Dictionary<string, string>
        {
            { "SearchQuery", "Search_triggered" },
            { "DestinationSelected", "Destination_selected" },
            { "DestinationSet", "Destination_set" },
            { "NavigationStarted", "Navigation_started" },
            { "NavigationFinished", "Navigation_finished" },
            { "NavigationCancelled", "Navigation_cancelled" },
            { "Fav_added", "Fav_added" },
            { "Fav_deleted", "Fav_deleted" },
        };
        }


        ///////////////////////////////////////////////////////////////////////
        // Methods

        public void Start()
        {
            StartSession();
        }

        /// <summary>
        /// A null exception throws NullReferenceException while the arguments are built. The crash
        /// goes out as a session-ending event through the synchronous shutdown path, carrying the
        /// message, the stack trace and the full text.
        /// </summary>
        public void LogError(Exception exception)
        {
            var args = new Dictionary<string, object>
            {
                { "ExceptionMessage", exception.Message },
                { "ExceptionStackTrace", exception.StackTrace },
                { "Exception", exception.ToString() }
            };

            StopSession(AnalyticsEvent.EventType.Crash, args);
        }

        public void Stop()
        {
            StopSession(AnalyticsEvent.EventType.Shutdown);
        }

        /// <summary>
        /// Opens a session with the license id and map version. Start and Activate both land here,
        /// so each activation records a fresh start event.
        /// </summary>
        private void StartSession()
        {
            var parameters = new Dictionary<string, object>
            {
                { "LicenseID", license.LicenseId },
                { "mapVersion", MapsHelper.MapVersion }
            };

            RecordEvent(new AnalyticsEvent
                {
                    CurrentScreen = CurrentPage,
                    HereKind = "AppUsage",
                    Type = AnalyticsEvent.EventType.Start,
                    Parameters = parameters
                },
                                      1);
        }

        /// <summary>
        /// Ends a session through the client's shutdown tracking rather than TrackAsync; parameters
        /// stay null for a plain shutdown or deactivate.
        /// </summary>
        private void StopSession(AnalyticsEvent.EventType eventType, Dictionary<string, object> parameters = null)
        {
            RecordShutdownEvent(new AnalyticsEvent
                {
                    CurrentScreen = CurrentPage,
                    HereKind = "AppUsage",
                    Type = eventType,
                    Parameters = parameters
                });
        }


        public void Activate()
        {
            StartSession();
        }

        public void Deactivate()
        {
            StopSession(AnalyticsEvent.EventType.Deactivate);
        }

        public bool IsEventLogged(int importanceLevel)
        {
            return importanceLevel >= MinImportanceLevel;
        }

        public void LogEvent(string eventName, int importanceLevel)
        {
            LogEvent(eventName, importanceLevel, (Dictionary<string, string>)null);
        }

        public void LogEvent(string eventName, int importanceLevel, string parameterName, string parameterValue)
        {
            // Below the threshold this returns before building the dictionary, so such events
            // reach neither stream, unlike the dictionary overload below.
            if (importanceLevel < MinImportanceLevel)
            {
                // Log only importan events
                return;
            }

            var dictionary = new Dictionary<string, string>()
                        {
                            { parameterName, parameterValue },
                        };
            LogEvent(eventName, importanceLevel, dictionary);
        }

        /// <summary>
        /// Sends to "AppUsage" only at importance 1 or more, but the search mirror below runs at
        /// any level. For example, "NavigationStarted" at level 0 emits only "Navigation_started"
        /// as a Search event, while at level 1 it emits both.
        /// </summary>
        public void LogEvent(string eventName, int importanceLevel, Dictionary<string, string> parameters)
        {
            if (importanceLevel >= MinImportanceLevel)
            {
                LogEvent(eventName, parameters, "AppUsage");
            }

            string searchEventName;
            if (appUsageEventToSearchEvent.TryGetValue(eventName, out searchEventName))
            {
                LogEvent(searchEventName, parameters, "Search");
            }
        }

        /// <summary>
        /// Widens string values to object values for the event; a null dictionary becomes an empty
        /// one, so the event always has a parameter set.
        /// </summary>
        private void LogEvent(string eventName, Dictionary<string, string> parameters, string hereKind)
        {
            RecordEvent(new AnalyticsEvent
            {
                CurrentScreen = CurrentPage,
                HereKind = hereKind,
                EventId = eventName,
                Type = AnalyticsEvent.EventType.Other,
                Parameters = parameters != null ? parameters.Select(pair => new KeyValuePair<string, object>(pair.Key, pair.Value)).ToDictionary(pair => pair.Key, pair => pair.Value)
                : new Dictionary<string, object>(),
            },
            DefaultImportanceLevel
            );
        }

        ///////////////////////////////////////////////////////////////////////
        // Analytics support

        public async void RecordEvent(AnalyticsEvent ev, int importanceLevel)
        {
            // The importance level takes no part here, and because the method is async void,
            // callers continue before tracking completes.
            await _client.TrackAsync(ev);
        }

        public void RecordShutdownEvent(AnalyticsEvent ev)
        {
            _client.TrackShutdownEvent(ev);
        }

        public void LaunchFeedbackPage(FeedbackConfig config)
        {
            NavigatorWrapper navigatorWrapper = new NavigatorWrapper();
            _client.LaunchFeedback(navigatorWrapper, config);
        }

        /// <summary>
        /// Gives the client a navigator that opens whatever URI it asks for through the app's
        /// Navigate extension.
        /// </summary>
        private class NavigatorWrapper : IAnalyticsNavigator
        {
            public void Navigate(Uri uri)
            {
                uri.Navigate();
            }
        }

        private void InitializeAnalytics()
        {
            Client.Initialize(Assembly.GetExecutingAssembly().GetName().Version.ToString(4));

            string hacKey;
            // Production builds read one resource key, and every other environment type reads the
            // staging key.
            if (AppEnvironment.Type == EnvironmentType.Production)
            {
                hacKey = AppResources.Get<string>("HAC.WriteKey");
            }
            else
            {
                hacKey = AppResources.Get<string>("HAC.WriteKeyStaging");
            }

            var config = new Config
                {
                    IsChinaVariant = ApplicationService.IsChinaVariant ? true : false,
                };

            var positioning = ApplicationContext.Services.Positioning;
            var geocoder = ApplicationContext.Services.CreateReverseGeoCoder();
            // Lets the client resolve the user's location by getting a position first and then
            // reverse geocoding it through the adapters below.
            UserLocationResolver<GeoCoordinate> userLocationResolver = new UserLocationResolver<GeoCoordinate>(
                new UserLocationService(positioning),
                new ReverseGeocodingService(geocoder));

            _client = new Client(hacKey, config, userLocationResolver);
        }

        private string CurrentPage
        {
            get
            {
                // With no page URI, or a URI without a ".xaml" segment, events report "unknown" as
                // the screen.
                if (ApplicationModel.Instance.CurrentPageUri == null)
                {
                    return UNKNOWN_PAGE_NAME;
                }

                string path = ApplicationModel.Instance.CurrentPageUri.ToString();
                var matchResult = pageNameRegex.Match(path);
                if (!matchResult.Success)
                {
                    return UNKNOWN_PAGE_NAME;
                }

                return matchResult.Value;
            }
        }

        private void LogAnalyticsMessage(Logger.Level level, string message, SerializeableDictionary args)
        {
            if (args != null)
            {
                message = args.Keys.Aggregate(message, (current, key) => current + string.Format(" {0}: {1},", key ?? "", args[key]));
            }
        }

        private void OnIsOnlineChanged(object sender, EventArgs e)
        {
            _client.IsOnline = ApplicationContext.Services.AppSettings.Online;
        }

        private class UserLocationService : IUserLocationService<GeoCoordinate>
        {
            private readonly IPositioningService positioningService;

            public UserLocationService(IPositioningService positioningService)
            {
                this.positioningService = positioningService;
            }

            /// <summary>
            /// Races the position request against a task that the token cancels. If cancellation
            /// wins, the method returns null and the position request is left running.
            /// </summary>
            public async Task<GeoCoordinate> GetCurrentLocationAsync(CancellationToken cancellationToken)
            {
                var positionTask = positioningService.GetPositionAsync();
                var cancellationListenerTcs = new TaskCompletionSource<GeoCoordinate>();
                // Disposing the registration after the race stops a later cancellation from
                // touching the completion source.
                using (cancellationToken.Register(() => cancellationListenerTcs.TrySetCanceled()))
                {
                    var tasks = new Task[] { positionTask, cancellationListenerTcs.Task };
                    var firstCompletedTask = await Task.WhenAny(tasks);
                    if (firstCompletedTask == positionTask)
                    {
                        var geoCoordinate = await positionTask;
                        return geoCoordinate;
                    }
                }
                
                return null;
            }

            /// <summary>
            /// Delegates to GeoCoordinate.GetDistanceTo, which measures in meters.
            /// </summary>
            public double CalculateDistanceMeters(GeoCoordinate startPoint, GeoCoordinate endPoint)
            {
                return startPoint.GetDistanceTo(endPoint);
            }

        }

        private class ReverseGeocodingService : IReverseGeocodingService<GeoCoordinate>
        {
            private readonly IReverseGeoCoder reverseGeocoder;

            public ReverseGeocodingService(IReverseGeoCoder reverseGeocoder)
            {
                this.reverseGeocoder = reverseGeocoder;
            }

            public async Task<Location> ReverseGeocodeLocationAsync(GeoCoordinate coordinate, CancellationToken cancellationToken)
            {
                // Throws at once if the token is already cancelled. A later cancellation calls
                // CancelAll on the geocoder, which affects every pending request on it, not just
                // this one.
                cancellationToken.ThrowIfCancellationRequested();
                using (cancellationToken.Register(reverseGeocoder.CancelAll))
                {
                    var result = await reverseGeocoder.ReverseGeoCode(coordinate, ReverseGeocodingMode.OfflineOnline, 10000);
                    // A missing result, destination or address gives null instead of a partial
                    // location.
                    if (result != null && result.Destination != null && result.Destination.Address != null)
                    {
                        // A non-empty state code wins, otherwise the county is used; for example,
                        // StateCode "" and County "Kent" gives Region "Kent".
                        var region = !string.IsNullOrEmpty(result.Destination.Address.StateCode) ? result.Destination.Address.StateCode : result.Destination.Address.County;
                        return new Location
                        {
                            ThreeLetterCountryCode = result.Destination.Address.CountryCode,
                            City = result.Destination.Address.City,
                            Region = region,
                        };
                    }

                    return null;
                }
            }
        }

    }
}
