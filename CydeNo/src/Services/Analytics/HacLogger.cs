/*
 * Wraps an analytics client so the app can record screen, usage and shutdown events. The client is
 * built lazily: TryInitialize runs InitializeClient once, which picks a write key by environment,
 * adds location and reverse-geocoding helpers backed by the map service, creates the client and
 * records a session-start event for StartupScreenName. LogEvent and ShutdownWithEvent check
 * Enabled, which itself triggers initialization, and drop events when the client is missing or
 * opted out. Shutdown disposes the client and clears the started flag so a later call builds a new
 * one and starts a new session.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using CydeNo.OneWorld;
using AnalyticsEvent = HERE.Analytics.AnalyticsEvent;
using AppEnvironment = HERE.Common.AppEnvironment;
using Client = HERE.Analytics.Phone.Client;
using Config = HERE.Analytics.Config;
using EnvironmentType = HERE.Common.EnvironmentType;
using FeedbackConfig = HERE.Analytics.Phone.FeedbackConfig;
using Logger = HERE.Analytics.Logger;
using Model = HERE.Analytics.Model;
using SessionClient = HERE.Analytics.SessionClient;
using UserLocationResolver = HERE.Analytics.UserLocationResolver<System.Device.Location.GeoCoordinate>;
using IUserLocationService = HERE.Analytics.IUserLocationService<System.Device.Location.GeoCoordinate>;
using IReverseGeocodingService = HERE.Analytics.IReverseGeocodingService<System.Device.Location.GeoCoordinate>;
using IAnalyticsNavigator = HERE.Analytics.Phone.IAnalyticsNavigator;

namespace CydeNo.Services.Analytics
{
    public class HacLogger
    {
        string _startupScreenName;

        /// <summary>
        /// Screen reported in the session-start event; it only takes effect if set before the
        /// client is first initialized.
        /// </summary>
        public string StartupScreenName
        {
            get { return _startupScreenName; }
            set { _startupScreenName = value; }
        }

        Client client;
        /// <summary>
        /// Set true before InitializeClient runs and left true on failure, so a failed
        /// initialization is not retried until Shutdown clears it.
        /// </summary>
        volatile bool clientInitStarted;

        /// <summary>
        /// Reading this property can create the client and emit the session-start event as a side
        /// effect.
        /// </summary>
        public bool Enabled
        {
            get
            {
                TryInitialize();
                return client != null &&
                       !client.OptOut;
            }
        }

        /// <summary>
        /// Has no effect before the client exists, because it does not call TryInitialize.
        /// </summary>
        public void SetEnabled(bool enabled, string screenName)
        {
            if (client != null)
            {
                client.SetOptOut(!enabled, screenName);
            }
        }

        public HacLogger()
        {
            StartupScreenName = "MainPage";
        }

        public void LogEvent(string screenName, string activity,
             Dictionary<string, string> properties, string hereKind, AnalyticsEvent.EventType eventType = AnalyticsEvent.EventType.NAVIGATION, bool isShutdownEvent = false)
        {
            // The client takes object values, so each string value is boxed under the same key;
            // for example {"a":"1"} becomes {"a":(object)"1"}, while null properties stay null.
            var paramsDict = properties != null ? properties.Select((pair) => new KeyValuePair<string, object>(pair.Key, pair.Value)).ToDictionary((pair) => pair.Key, (pair) => pair.Value) : null;
            AnalyticsEvent ev = new AnalyticsEvent()
            {
                CurrentScreen = screenName,
                EventId = activity,
                Parameters = paramsDict,
                HereKind = hereKind,
                Type = eventType
            };

            LogEvent(ev, isShutdownEvent);

        }

        public void LogEvent(AnalyticsEvent ev, bool isShutdownEvent)
        {
            TryInitialize();
            // Enabled calls TryInitialize again, but after the first call that is a no-op.
            if (!Enabled)
            {
                return;
            }

            // Null is turned into an empty string so the client never receives a null screen name.
            if (string.IsNullOrEmpty(ev.CurrentScreen))
            {
                ev.CurrentScreen = "";
            }

            // Tracking exceptions are swallowed so an analytics failure cannot break the calling
            // UI code.
            try
            {
                if (isShutdownEvent)
                {
                    client.TrackShutdownEvent(ev);
                }
                else
                {
                    client.TrackAsync(ev);
                }
            }
            catch (Exception)
            {
            }
        }

        void SetAnalyticsActive(String screenName)
        {
            // A null or empty screen falls back to "appActivatedScreen"; the event has no activity
            // id or parameters.
            LogEvent(!string.IsNullOrEmpty(screenName) ? screenName : "appActivatedScreen", null, null, "AppUsage",
                     AnalyticsEvent.EventType.StartSession);
        }

        public void ShutdownWithEvent(String screenName, AnalyticsEvent.EventType eventType)
        {
            // The closing event is recorded only when analytics is on, but the client is torn down
            // either way.
            if (Enabled)
            {
                AnalyticsEvent ev = new AnalyticsEvent()
                {
                    CurrentScreen = screenName ?? String.Empty,
                    Parameters = null,
                    HereKind = "AppUsage",
                    Type = eventType
                };
                client.TrackShutdownEvent(ev);
            }

            this.Shutdown();
        }

        public void Shutdown()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
            // Clearing the flag lets the next TryInitialize build a fresh client.
            clientInitStarted = false;

        }


        public void StopAnalyticsOnApplicationClose(String screenName)
        {
            ShutdownWithEvent(screenName, AnalyticsEvent.EventType.APP_CLOSE);
        }

        public void LaunchFeedbackPage(NavigationService navigator, FeedbackConfig config)
        {
            TryInitialize();
            if (client != null)
            {
                client.LaunchFeedback(new NavigatorWrapper(navigator), config);
            }
        }

        /// <summary>
        /// Adapts the page NavigationService to the navigator interface the client uses to open its
        /// feedback page.
        /// </summary>
        private class NavigatorWrapper : IAnalyticsNavigator
        {
            private NavigationService _service;

            public NavigatorWrapper(NavigationService navigationService)
            {
                _service = navigationService;
            }

            public void Navigate(Uri uri)
            {
                _service.Navigate(uri);
            }
        }

        public void TryInitialize()
        {
            if (!clientInitStarted)
            {
                // Set before the call because InitializeClient logs the session-start event
                // through LogEvent, which calls TryInitialize again; the flag makes that inner
                // call return at once instead of recursing.
                clientInitStarted = true;
                try
                {
                    this.InitializeClient();
                }
                catch (Exception)
                {
                    // Any exception during setup, such as a bad resource cast, leaves analytics
                    // off.
                    client = null;
                }
            }
        }

        private void InitializeClient()
        {
            Logger.Handlers += LoggingHandler;

            SettingsService settings = SettingsService.Current;

            HERE.Analytics.Config analyticsConfig;

            string host = (string)Application.Current.Resources["HACSegmentIOSendAddress"];

            string writekey;

            // Only the WindowsPhone environment uses the production write key; any other
            // environment uses the staging key.
            bool requestReleasingManagerMode = AppEnvironment.Type == EnvironmentType.WindowsPhone;

            if (requestReleasingManagerMode)
            {
                writekey = (string)Application.Current.Resources["HACSegmentIOWriteKey"];
            }
            else
            {
                writekey = (string)Application.Current.Resources["HACSegmentIOWriteKeyStaging"];
            }

            analyticsConfig = new HERE.Analytics.Config()
            {
                Host = host,
                IsChinaVariant = ChinaConfiguration.IsChinaVariant,
            };

            IReverseGeocodingService reverseGeocoder = new ReverseGeocodingService();

            IUserLocationService userLocService = new UserLocationService();

            // The resolver pairs the current map position with reverse geocoding to produce the
            // user's location.
            var locationResolver =
                new UserLocationResolver(userLocService, reverseGeocoder);

            // The client is assigned before SetAnalyticsActive so the Enabled check inside
            // LogEvent sees it and the session-start event is sent.
            client = new Client(
                    writekey,
                    analyticsConfig,
                    locationResolver);

            SetAnalyticsActive(StartupScreenName);
        }

        /// <summary>
        /// Appends each argument as " key: value," to the message; for example message "x" with
        /// args {a:1} becomes "x a: 1,", and a null key prints as empty.
        /// </summary>
        private static void LoggingHandler(Logger.Level level, string message, Model.SerializeableDictionary args)
        {
            if (args != null)
            {
                message = args.Keys.Aggregate(message, (current, key) =>
                {
                    return current + String.Format(" {0}: {1},",
                        key ?? "", 
                        args[key] 
                        );

                });
            }
        }

        /// <summary>
        /// Parses the executing assembly's full name to read its version number and returns it as
        /// text.
        /// </summary>
        static string GetApplicationVersion()
        {
            return new AssemblyName(
                System.Reflection.Assembly.GetExecutingAssembly().FullName)
                .Version.ToString();
        }

        static void PrintDictionary(Dictionary<string, object> dict)
        {
            if (dict == null)
            {
                return;
            }

            foreach (KeyValuePair<string, object> entry in dict)
            {
            }
        }

        /// <summary>
        /// Reports the position the map control already holds, so the lookup completes
        /// synchronously and the cancellation token is not consulted.
        /// </summary>
        class UserLocationService : IUserLocationService
        {
            public Task<GeoCoordinate> GetCurrentLocationAsync(CancellationToken cancellationToken)
            {
                return Task.FromResult(CurrentLocation);
            }

            public double CalculateDistanceMeters(GeoCoordinate startPoint, GeoCoordinate endPoint)
            {
                // GetDistanceTo returns the distance in meters.
                return startPoint.GetDistanceTo(endPoint);
            }

            /// <summary>
            /// Returns null when there is no map control, no location source, or an unknown fix, so
            /// the resolver never gets an unusable coordinate.
            /// </summary>
            static GeoCoordinate CurrentLocation
            {
                get
                {
                    if (MapService.Current.MapControl == null) { return null; }

                    ILocationSource locationSource = MapService.Current.MapControl.LocationSource;

                    if (locationSource == null) { return null; }

                    GeoCoordinate currLocation = locationSource.Location;
                    if (currLocation == null || currLocation.IsUnknown)
                        return null;

                    return currLocation;
                }
            }
        }

        class ReverseGeocodingService : IReverseGeocodingService
        {
            public async Task<Model.Location> ReverseGeocodeLocationAsync(GeoCoordinate coordinate, CancellationToken cancellationToken)
            {
                // With no reverse geocoder available, the location stays unresolved rather than
                // failing.
                if (MapService.Current.RevGeoCoderService == null)
                {
                    return null;
                }

                var result =
                    await
                        MapService.Current.RevGeoCoderService.GetReverseLookupAsync(coordinate, cancellationToken);

                if (result != null && result.Address != null)
                {
                    var address = result.Address;
                    // Region uses State and falls back to County when State is empty; for example
                    // State "" with County "X" yields "X".
                    var admin = !string.IsNullOrEmpty(address.State) ? address.State : address.County;

                    return new Model.Location()
                    {
                        ThreeLetterCountryCode = address.CountryCode,
                        City = address.City,
                        Region = admin
                    };
                }

                return null;
            }
        }
    }
}
