/*
 * Exposes guidance preferences (speed warner switches and offsets, navigation voice, dashboard
 * measures, north-up tracking and voice-update flags) as properties that read through
 * ISettingsStorageService on every get, with no local cache. Most setters write through
 * AddOrUpdateValue and raise GuidanceSettingsChanged only when it returns true, so assigning an
 * equal value raises nothing. The two workaround-voice flags are written without raising the
 * event. The voice and dashboard setters also log an analytics event after the change event.
 * GetSpeedWarnerOffsetForSpeed combines the enabled flag with the two stored offsets to pick a
 * tolerance for a given speed.
 */
namespace Drive.Services.Settings
{
    using System;
    using static Drive.ApplicationContext;
    using Drive.Presenters.Controls.Interfaces;
    using Drive.Services.Interfaces;
    using Drive.Utils;


    public class GuidanceSettingsService : IGuidanceSettingsService
    {
        #region Fields
        private const double SPEED_LIMIT_THRESHOLD = 1.95;
        /// <summary>
        /// Speeds at or below this value use the low-speed offset and speeds above it use the
        /// high-speed offset; see GetSpeedWarnerOffsetForSpeed.
        /// </summary>
        private const double DEFAULT_SPEED_WARNER_HIGH_SPEED_BOUNDARY_MPS = 22.2;
        /// <summary>
        /// This is the NavigationVoice value when nothing is stored, and it is the id the voice
        /// setter reports to analytics as "None" without looking it up.
        /// </summary>
        private const int NO_VOICE_ID = 1055;

        #region Services
        private readonly ISettingsStorageService settingsStorage;
        private readonly IVoiceService voice;
        private readonly IAnalyticsService analytics;
        #endregion
        #endregion
        #region Events

        public event EventHandler GuidanceSettingsChanged;
        #endregion

        #region Properties

        public bool SpeedWarnerEnabled
        {
            get
            {
                // When no value is stored, the default follows the SpeedLimitWarner feature
                // switch, so turning the feature on enables the warner for users who never set it
                // themselves.
                var isDrivingReportsEnabled = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.SpeedLimitWarner);
                return settingsStorage.GetValueOrDefault<bool>("speedWarnerEnabled", isDrivingReportsEnabled);
            }
            set
            {
                if (settingsStorage.AddOrUpdateValue("speedWarnerEnabled", value))
                {
                    FireSettingsChangedEvent();
                }
            }
        }


        public bool SpeedWarnerAudioEnabled
        {
            get
            {
                // Uses the same feature-switch default as SpeedWarnerEnabled but is stored under
                // its own key, so the two can differ once either is set.
                var isDrivingReportsEnabled = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.SpeedLimitWarner);
                return settingsStorage.GetValueOrDefault<bool>("speedWarnerAudioEnabled", isDrivingReportsEnabled);
            }
            set
            {
                if (settingsStorage.AddOrUpdateValue("speedWarnerAudioEnabled", value))
                {
                    FireSettingsChangedEvent();
                }
            }
        }

        public double SpeedWarnerLowSpeedOffset
        {
            get
            {
                // No explicit default is given, so an unset offset reads as 0.0 through
                // default(T).
                return settingsStorage.GetValueOrDefault<double>("speedWarnerLowSpeedOffset");
            }
            set
            {
                if (settingsStorage.AddOrUpdateValue("speedWarnerLowSpeedOffset", value))
                {
                    FireSettingsChangedEvent();
                }
            }
        }

        public double SpeedWarnerHighSpeedOffset
        {
            get
            {
                return settingsStorage.GetValueOrDefault<double>("speedWarnerHighSpeedOffset");
            }
            set
            {
                if (settingsStorage.AddOrUpdateValue("speedWarnerHighSpeedOffset", value))
                {
                    FireSettingsChangedEvent();
                }
            }
        }

        public int NavigationVoice
        {
            get
            {
                return settingsStorage.GetValueOrDefault<int>("navigationVoice", NO_VOICE_ID);
            }
            set
            {
                if (settingsStorage.AddOrUpdateValue("navigationVoice", value))
                {
                    FireSettingsChangedEvent();

                    // Reads the value back through the getter. The NO_VOICE_ID check runs before
                    // the lookup, so GetVoiceById is never called with that id.
                    string voiceName = NavigationVoice == NO_VOICE_ID ? "None" : voice.GetVoiceById(NavigationVoice).ToReadableString();
                    analytics.LogEvent("selected_Nav_voice", 0, "package name", voiceName);
                }
            }
        }

        public DashboardMeasureTypes DistanceDashboardMeasure
        {
            get
            {
                // Defaults to distance-to-destination; the time measure below defaults to
                // time-of-arrival.
                return settingsStorage.GetValueOrDefault<DashboardMeasureTypes>("DistanceDashboardMeasure", DashboardMeasureTypes.DistanceToDestination);
            }
            set
            {
                if (settingsStorage.AddOrUpdateValue("DistanceDashboardMeasure", value))
                {
                    FireSettingsChangedEvent();

                    // value.ToString() logs the enum member name under the "Distance" key, and the
                    // time setter uses the same event name with "Time".
                    analytics.LogEvent("Changed_to_dashboard_value", 0, "Distance", value.ToString());
                }
            }
        }

        public DashboardMeasureTypes TimeDashboardMeasure
        {
            get
            {
                return settingsStorage.GetValueOrDefault<DashboardMeasureTypes>("TimeDashboardMeasure", DashboardMeasureTypes.TimeOfArrival);
            }
            set
            {
                if (settingsStorage.AddOrUpdateValue("TimeDashboardMeasure", value))
                {
                    FireSettingsChangedEvent();

                    analytics.LogEvent("Changed_to_dashboard_value", 0, "Time", value.ToString());
                }
            }
        }

        public bool NorthUpTracking
        {
            get
            {
                return settingsStorage.GetValueOrDefault<bool>("NorthUpTracking", false);
            }
            set
            {
                if (settingsStorage.AddOrUpdateValue("NorthUpTracking", value))
                {
                    FireSettingsChangedEvent();
                }
            }
        }

        public bool NeedsWorkaroundVoiceUpdate
        {
            get
            {
                // Defaults to true, so a fresh install reports that the workaround voice update is
                // still needed.
                return settingsStorage.GetValueOrDefault<bool>("needsWorkaroundVoiceUpdate", true);
            }
            set
            {
                // The result of AddOrUpdateValue is ignored and GuidanceSettingsChanged is not
                // raised, so listeners are not told about changes to either workaround flag.
                settingsStorage.AddOrUpdateValue("needsWorkaroundVoiceUpdate", value);
            }
        }

        public bool WorkaroundVoiceUpdateInProgress
        {
            get
            {
                return settingsStorage.GetValueOrDefault<bool>("WorkaroundVoiceUpdateInProgress", false);
            }
            set
            {
                settingsStorage.AddOrUpdateValue("WorkaroundVoiceUpdateInProgress", value);
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Resolves the three dependencies from ApplicationContext.Services and passes them to the
        /// injecting constructor.
        /// </summary>
        public GuidanceSettingsService()
            : this(ApplicationContext.Services.Storage, ApplicationContext.Services.Voice, ApplicationContext.Services.Analytics)
        {
        }

        /// <summary>
        /// Arguments are stored without null checks. Every property uses the storage service, but
        /// only the voice and dashboard setters use the voice and analytics services.
        /// </summary>
        public GuidanceSettingsService(ISettingsStorageService settingsStorage, IVoiceService voice, IAnalyticsService analytics)
        {
            this.settingsStorage = settingsStorage;
            this.voice = voice;
            this.analytics = analytics;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns 0 when the warner is disabled; otherwise returns one of the two stored offsets,
        /// chosen by comparing the speed with the boundary constant.
        /// </summary>
        public double GetSpeedWarnerOffsetForSpeed(double currentSpeed)
        {
            double speedWarnerOffset;

            if (SpeedWarnerEnabled)
            {
                // The negated comparison puts the boundary itself on the low side: 22.2 gives the
                // low offset and 22.3 gives the high offset. NaN also compares false, so it
                // selects the low offset.
                bool isLowSpeedLimit = !(currentSpeed > DEFAULT_SPEED_WARNER_HIGH_SPEED_BOUNDARY_MPS);
                speedWarnerOffset = isLowSpeedLimit ? SpeedWarnerLowSpeedOffset : SpeedWarnerHighSpeedOffset;
            }
            else
            {
                speedWarnerOffset = 0;
            }

            return speedWarnerOffset;
        }

        /// <summary>
        /// Subscribers run synchronously on the setter's thread, so they finish before the setter
        /// returns, and in the voice and dashboard setters they finish before the analytics call.
        /// </summary>
        private void FireSettingsChangedEvent()
        {
            if (this.GuidanceSettingsChanged != null)
            {
                this.GuidanceSettingsChanged(this, new EventArgs());
            }
        }
        #endregion
    }
}
