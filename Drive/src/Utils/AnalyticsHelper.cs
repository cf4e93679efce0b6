/*
 * Builds string-keyed analytics events from the app's settings services and the application model.
 * The static constructor resolves every service once from ApplicationContext.
 * LogStartupSettingsEvent reads a snapshot of map, app, guidance, voice, route, commute and
 * traffic settings, plus how the app was opened, and sends it as one event.
 * LogNavigationDoneSearchEvent reports the current search request ID, rank and place ID, then
 * clears the ID and rank on the model. The power-source pair attaches or detaches a handler that
 * logs charger changes.
 */
namespace Drive.Utils
{
	using Drive.ProtocolHandlers;
	using HERE.Account;
	using HERE.Analytics;
	using Microsoft.Phone.Info;
    using Nokia.CALTATO;
    using System;
	using System.Collections.Generic;
	using System.Windows.Navigation;
	using Drive.Services.Interfaces;
	using System.Linq;
	using Drive.Managers.Interfaces;
	using Drive.Model;

	public static class AnalyticsHelper
    {
        /// <summary>
        /// Importance level shared by the startup settings event and the charger change event, and
        /// checked before the startup event is built.
        /// </summary>
        private const int StartupSettingsEventImportance = 0;
        /// <summary>
        /// When the navigation voice setting equals this ID, no voice lookup is made and "None" is
        /// logged.
        /// </summary>
        private const int AnyVoiceId = 1055;

        private static readonly IAppSettingsService appSettings;
        private static readonly IRouteSettingsService routeSettings;
        private static readonly IGuidanceSettingsService guidanceSettings;
        private static readonly IMapSettingsService mapSettings;
        private static readonly IVoiceService voiceService;
        private static readonly IAccountService accountService;
        private static readonly Services.Interfaces.IAnalyticsService analytics;
        private static readonly IMyRouteAvailabilityService myRouteAvailability;
        private static readonly ITrafficSettingsService trafficSettings;

        /// <summary>
        /// Runs once before the class is first used, so ApplicationContext.Services must already
        /// hold these services by then.
        /// </summary>
        static AnalyticsHelper()
        {
			appSettings = ApplicationContext.Services.AppSettings;
			routeSettings = ApplicationContext.Services.RouteSettings;
			guidanceSettings = ApplicationContext.Services.GuidanceSettings;
			mapSettings = ApplicationContext.Services.MapSettings;
			voiceService = ApplicationContext.Services.Voice;
			accountService = ApplicationContext.Services.HereAccount;
			analytics = ApplicationContext.Services.Analytics;
			myRouteAvailability = ApplicationContext.Services.MyRouteAvailability;
			trafficSettings = ApplicationContext.Services.TrafficSettings;;
        }

        public static void LogStartupSettingsEvent(NavigationMode navigatioMode, Uri navigationUri)
        {
            // Returns before reading any setting when the analytics service reports this
            // importance level as not logged.
            if (!analytics.IsEventLogged(StartupSettingsEventImportance))
            {
                return;
            }

            var eventParams = new Dictionary<string, string>();

            // Checks run in order: a Back navigation is Tombstoning, then a URI containing
            // "ms-drive-to" is ParentApplication, then an App2App match, then a pinned tile, else
            // HomeScreen. For example, a New navigation whose URI contains "ms-drive-to" is
            // ParentApplication even if it would also match App2App.
            var navigationSource = navigatioMode == NavigationMode.Back
                ? "Tombstoning"
                : (navigationUri.OriginalString.Contains("ms-drive-to")
                    ? "ParentApplication"
                    : (App2AppProtocolHandler.Match(navigationUri.OriginalString)
                        ? "App2App" :                        
                        (IsPinToStart(navigationUri)
                        ? "PinToStartTile"
                        : "HomeScreen")));
            eventParams.Add("NavigationSource", navigationSource);            

            eventParams.Add("PowerCharger", DeviceStatus.PowerSource == PowerSource.External ? "PluggedIn" : "NotPluggedIn");

            eventParams.Add("NOA", "NotLoggedIn");

            eventParams.Add("ViewMode", mapSettings.Perspective3D ? "3D" : "2D");
            eventParams.Add("MapColors", mapSettings.DayNightMode.ToString());
            eventParams.Add("Landmarks", ToEventString(mapSettings.Landmarks));
            eventParams.Add("Units", appSettings.Unit.ToString());
            eventParams.Add("PowersafeMode", ToEventString(appSettings.GPSPowerSavingEnabled));
            eventParams.Add("UseConnection", ToEventString(appSettings.Online));
            eventParams.Add("UseLocation", ToEventString(appSettings.LocationEnabled));

			// Three states: Off when the warner is disabled, On with audio, and On_WithoutAudio
			// when only the audio is off.
			var speedLimitVal = !guidanceSettings.SpeedWarnerEnabled ? "Off" : (guidanceSettings.SpeedWarnerAudioEnabled ? "On" : "On_WithoutAudio");
            eventParams.Add("Speed limit", speedLimitVal);
            // The two offsets are joined as "low, high", for example "5, 10".
            var speedLimiOffset = guidanceSettings.SpeedWarnerLowSpeedOffset + ", " + guidanceSettings.SpeedWarnerHighSpeedOffset;
            eventParams.Add("Speed limit_Offsets", speedLimiOffset);

            var selectedVoice = "None";
            // The voice stays "None" when no voices are installed, when the setting equals
            // AnyVoiceId, or when no voice has that ID.
            if (voiceService.HasInstalledVoices && guidanceSettings.NavigationVoice != AnyVoiceId)
            {
                var voice = voiceService.GetVoiceById(guidanceSettings.NavigationVoice);
                if (voice != null)
                {
                    selectedVoice = voice.ToReadableString();
                }
            }

            eventParams.Add("NavigationVoice", selectedVoice);

            eventParams.Add("DistanceShowInDash", guidanceSettings.DistanceDashboardMeasure.ToString());
            eventParams.Add("TimeShowInDash", guidanceSettings.TimeDashboardMeasure.ToString());

            // Drops the first five characters of the route type's enum name, so a name shorter
            // than five characters makes Substring throw.
            eventParams.Add("RouteSettings", routeSettings.RouteType.ToString().Substring(5));
            eventParams.Add("RouteBlocker_Highways", ToEventString(routeSettings.AllowMotorways));
            eventParams.Add("RouteBlocker_TollRoads", ToEventString(routeSettings.AllowTollRoads));
            eventParams.Add("RouteBlocker_Ferries", ToEventString(routeSettings.AllowFerries));
            eventParams.Add("RouteBlocker_Tunnels", ToEventString(routeSettings.AllowTunnels));
            eventParams.Add("RouteBlocker_UnpavedRoad", ToEventString(routeSettings.AllowUnpavedRoads));
            eventParams.Add("RouteBlocker_MotorailTrain", ToEventString(routeSettings.AllowRailFerries));

            eventParams.Add("MyCommute", ToEventString(myRouteAvailability.IsEnabled));

            eventParams.Add("Traffic_flows", ToEventString(trafficSettings.TrafficEnabled));
            // PollingInterval is read as ticks, and only the Minutes component is sent, not the
            // total: an interval of 90 minutes is logged as "30".
            eventParams.Add("Traffic_Update_Interval", TimeSpan.FromTicks(trafficSettings.PollingInterval).Minutes.ToString());
            eventParams.Add("Traffic_Hide_Flows_In_Navigation", ToEventString(trafficSettings.HideTrafficOutsideRoute));
            analytics.LogEvent("StartupSettings", StartupSettingsEventImportance, eventParams);
        }

        public static void LogNavigationDoneSearchEvent(string eventName, int importanceLevel)
        {
            // SelectedDestination must not be null, because its PlaceId is read before any check.
            var requestId = ApplicationModel.Instance.CurrentRequestId;
            var destinationRank = ApplicationModel.Instance.CurrentDestinationRank;
            var destinationPlaceId = ApplicationModel.Instance.SelectedDestination.PlaceId;

            // Nothing is logged without a request ID; rank and place ID are added only when
            // present.
            if (requestId != null)
            {
                var eventParams = new Dictionary<string, string>();
                if (requestId != null)
                {
                    eventParams["X-NoSE-Client-RequestID"] = requestId;
                }
                if (destinationRank != null)
                {
                    eventParams["Rank"] = destinationRank;
                }
                if (destinationPlaceId != null)
                {
                    eventParams["PlaceId"] = destinationPlaceId;
                }
                analytics.LogEvent(eventName, importanceLevel, eventParams);
            }

            //reset
            ApplicationModel.Instance.CurrentDestinationRank = null;
            // Together with the rank reset above, this runs whether or not an event was sent, so
            // this method does not report the same request ID twice; SelectedDestination is left
            // as is.
            ApplicationModel.Instance.CurrentRequestId = null;
        }

        /// <summary>
        /// Each call adds another subscription, so calls must be paired with
        /// StopPowerSourceTracking to avoid duplicate change events.
        /// </summary>
        public static void StartPowerSourceTracking()
        {            
            DeviceStatus.PowerSourceChanged += OnPowerSourceChanged;
        }

        public static void StopPowerSourceTracking()
        {
            DeviceStatus.PowerSourceChanged -= OnPowerSourceChanged;
        }

        #region Private methods

        private static void OnPowerSourceChanged(object sender, EventArgs e)
        {
            // Uses PluggedOut for any non-External source, unlike the NotPluggedIn value in the
            // startup event.
            var source = DeviceStatus.PowerSource == PowerSource.External ? "PluggedIn" : "PluggedOut";
            analytics.LogEvent("PowerChargerChanged", StartupSettingsEventImportance, "NewSource", source);
        }

        public static string ToReadableString(this IVoice voice)
		{
			return string.Format("ID: {0}; LanguageCode: {1}; " +
									"Language: {2}; Gender: {3}; TTS: {4}",
				voice.ID,
				voice.LanguageCode,
				voice.LanguageName,
				voice.Gender,
				voice.TTS);
		}

        private static string ToEventString(this bool value)
        {
            return value ? "On" : "Off";
        }

        /// <summary>
        /// Returns true only when a protocol handler matches the URI and its parsed parameters
        /// contain a view other than navigation; a missing handler or a null parameter dictionary
        /// gives false. The dictionary returned by TryParseParameters is used, not the out
        /// parameter.
        /// </summary>
        private static bool IsPinToStart(Uri navigationUri)
        {
            var result = false;

            var handler = ProtocolManager.GetProtocolHandler(navigationUri.OriginalString);
            if (handler != null)
            {
                IDictionary<string, string> parameters;
                var parsedParameters = handler.TryParseParameters(out parameters);

                // Any view other than navigation counts as a pinned tile; no parsed view does not.
                string view;
                result = parsedParameters != null && parsedParameters.TryGetValue("view", out view) && view != "navigation";
            }

            return result;
        }
	    #endregion
    }
}
