using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using HERE.Analytics.Settings;
using HERE.Analytics.Util;

namespace HERE.Analytics.Phone
{
    /// <summary>
    /// The phone's analytics client: one session over the analytics library with this device's
    /// platform information, plus the feedback page.
    /// </summary>
    public class Client : IDisposable
    {
        /// <summary>
        /// Longest wait for a shutdown event to be sent before the app goes away.
        /// </summary>
        private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(7);

        private readonly SessionClient session;

        /// <summary>
        /// Registers the platform information (with the app's version) and the stored settings that
        /// sessions read; call once before the first client is made.
        /// </summary>
        public static void Initialize(string appVersion)
        {
            Injection.RegisterSingletonInstance<IPlatformInformationService>(new PlatformInformationService(appVersion));
            Injection.RegisterSingletonInstance<ISettings>(new StoredSettings());
        }

        public Client(string writeKey, Config configuration, IUserLocationResolver userLocationResolver)
        {
            session = new SessionClient(configuration, Injection.Resolve<IPlatformInformationService>(), userLocationResolver, writeKey);
        }

        public bool OptOut
        {
            get { return session.OptOut; }
        }

        public bool IsOnline
        {
            get { return session.IsOnline; }
            set { session.IsOnline = value; }
        }

        public void SetOptOut(bool isOptOut, string screenName)
        {
            session.SetOptOut(isOptOut, screenName);
        }

        public Task TrackAsync(AnalyticsEvent analyticsEvent)
        {
            return session.TrackAsync(analyticsEvent);
        }

        /// <summary>
        /// Tracks the event and sends the queue before returning (at most ShutdownTimeout), for
        /// events at shutdown, deactivation or a crash.
        /// </summary>
        public void TrackShutdownEvent(AnalyticsEvent analyticsEvent)
        {
            Task.Run(async () =>
            {
                await session.TrackInCurrentContextAsync(analyticsEvent);
                await session.FlushAsync();
            }).Wait(ShutdownTimeout);
        }

        /// <summary>
        /// Opens the feedback page with the given configuration.
        /// </summary>
        public void LaunchFeedback(IAnalyticsNavigator navigator, FeedbackConfig config)
        {
            FeedbackSender = this;
            navigator.Navigate(new Uri(config.ToFeedbackNavigationUri(), UriKind.Relative));
        }

        /// <summary>
        /// The client that opened the feedback page last; the page sends its answers through it.
        /// </summary>
        internal static Client FeedbackSender { get; private set; }

        /// <summary>
        /// Sends the survey answers for the configuration's project and source, with its generic
        /// name and value pairs (e.g. the licence id) as further parameters.
        /// </summary>
        public Task SendFeedbackAsync(FeedbackConfig config, double rating, string comments, bool allowContact, string emailAddress)
        {
            var parameters = new Dictionary<string, object>();
            if (!string.IsNullOrWhiteSpace(config.GenericName1)) parameters[config.GenericName1] = config.GenericValue1;
            if (!string.IsNullOrWhiteSpace(config.GenericName2)) parameters[config.GenericName2] = config.GenericValue2;
            return session.SendNpsAsync(config.ProjectId, config.SourceId, rating, comments, allowContact, emailAddress, parameters);
        }

        public void Dispose()
        {
            session.Dispose();
        }
    }
}
