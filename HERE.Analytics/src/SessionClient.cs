/*
 * Turns AnalyticsEvent objects into tracked events. Each event is enriched with screen history,
 * orientation, per-event integration options and a resolved user location. Tracking, flushing and
 * queue refresh all run under one AsyncLock, so the screen fields, the per-session tracker and the
 * client calls never interleave. A session start turns on the location resolver and the client's
 * Running flag. Stopping events turn both off and then wait a bounded time for the persistent send
 * queue to refresh. Opt-out comes from settings, with a temporary override while SetOptOut sends
 * its own notice, and NPS answers are sent as two events that share one parameter dictionary.
 */
using HERE.Common;
using HERE.Analytics.LoggerConfiguration;
using HERE.Analytics.Model;
using HERE.Analytics.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static HERE.Analytics.AnalyticsEvent;

namespace HERE.Analytics
{
    public class SessionClient : IDisposable
    {
        // no user location calculation if timeout is exceeded
        private static readonly TimeSpan LocationCalculationTimeout = TimeSpan.FromSeconds(15);
        // no way for shutdown if send queue upload and timeout is exceeded
        private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(7);
        // max length for feedback text
        private const int MaxFeedbackTextLength = 1000;

        /// <summary>
        /// Event ids for the two NPS events: the first copy goes out as an AppUsage event, and the
        /// second uses NpsEventIdBackend as both its id and its HereKind.
        /// </summary>
        private const string NpsEventIdBackend = "NPS";
        private const string NpsEventIdAmplitude = "NPSAmplitude";
        /// <summary>
        /// Parameter keys of the NPS events; allowContact and email are added only to the second
        /// event.
        /// </summary>
        private const string NpsProjectIdKey = "projectId";
        private const string NpsSourceIdKey = "sourceId";
        private const string NpsRatingKey = "score";
        private const string NpsFeedbackKey = "feedback";
        private const string NpsAllowContactKey = "allowContact";
        private const string NpsEmailKey = "email";

        /// <summary>
        /// Client for sending events to the HERE Analytics backend
        /// </summary>
        private readonly IClient _client;

        /// <summary>
        /// Current session settings from the backend or defaults
        /// </summary>
        private readonly ISettings _settings;

        /// <summary>
        /// Information about platform
        /// </summary>
        internal readonly IPlatformInformationService _platformService;

        /// <summary>
        /// Set running on StartSession and stopped on stopping events and Dispose; it is asked for
        /// a location only for events that do not stop a session.
        /// </summary>
        private readonly IUserLocationResolver _userLocationResolver;
        /// <summary>
        /// Per-session chain state for the "Amplitude" integration; null means the next AppUsage
        /// event starts a new chain, and it is only read or written inside the lock.
        /// </summary>
        private AmplitudeTracker _amplitudeTracker = null;
        /// <summary>
        /// When true, Track drops every event, including forced ones, though locations are still
        /// resolved and the send queue is still refreshed.
        /// </summary>
        private readonly bool _isChinaVariant;

        // Lock to sync the iniatialization of the new session
        private readonly AsyncLock _lock = new AsyncLock();

        // Temporary override for the OptOut filter ("SendEvenIfOptOut")
        private bool? _optOutValueTransition = null;
        /// <summary>
        /// While SetOptOut runs, the override wins: during an opt-out this reports true although
        /// settings still hold false until the notice is tracked. Track reads _settings.OptOut
        /// directly, so the override does not block that notice.
        /// </summary>
        public bool OptOut => _optOutValueTransition ?? _settings.OptOut;

        /// <summary>
        /// Updated only when the incoming screen differs from _currentScreenName, so it holds the
        /// last distinct screen.
        /// </summary>
        private string _previousScreenName;

        private string _currentScreenName;

        /// <summary>
        /// Gets a value indicating whether device is online and events can be sent
        /// </summary>
        public bool IsOnline
        {
            // Delegates to the client, which decides whether sending is attempted.
            get => _client.IsOnline;
            set => _client.IsOnline = value;
        }

        /// <summary>
        /// Builds a real Client from the write key and hands it to the main constructor.
        /// </summary>
        internal SessionClient(Config configuration, IPlatformInformationService platformService, IUserLocationResolver userLocationResolver, string writeKey)
            : this(configuration, platformService, userLocationResolver, new Client(writeKey, configuration, platformService))
        {
        }

        internal SessionClient(Config configuration, IPlatformInformationService platformService, IUserLocationResolver userLocationResolver, IClient client)
        {
            _platformService = platformService;
            _userLocationResolver = userLocationResolver;

            _isChinaVariant = configuration.IsChinaVariant;
            // Settings come from the injection container rather than the configuration; Track
            // initializes them before each read.
            _settings = Injection.Resolve<ISettings>();

            _client = client;
        }


        /// <summary>
        /// Dispose REST client
        /// </summary>
        public void Dispose()
        {
            // Stops location lookups before disposing the client; it does not take the lock, so it
            // can run while an event is being tracked.
            _userLocationResolver.Running = false;
            _client.Dispose();
        }

        /// <summary>
        /// Track AnalyticsEvent
        /// </summary>
        /// <param name="analyticsEvent">AnalyticsEvent</param>
        public Task TrackAsync(AnalyticsEvent analyticsEvent)
        {
            // Runs on the thread pool so the caller's synchronization context is not used; the
            // returned task completes only when tracking finishes.
            return Task.Run(async () =>
            {
                await TrackInCurrentContextAsync(analyticsEvent);
            });
        }

        /// <summary>
        /// Track event in HERE Analytics Backend.
        /// </summary>
        /// <param name="analyticsEvent">AnalyticsEvent to track.</param>
        public async Task TrackInCurrentContextAsync(AnalyticsEvent analyticsEvent)
        {
            var eventType = analyticsEvent.Type;
            // Classified before taking the lock, so the resolver is started or stopped at once
            // even while another event still holds the lock.
            var isSessionStoppingEvent = IsSessionStoppingEvent(eventType);

            if (eventType == EventType.StartSession)
            {
                _userLocationResolver.Running = true;
            }
            else if (isSessionStoppingEvent)
            {
                _userLocationResolver.Running = false;
            }

            // Serializes screen history, tracker state and client calls across concurrent
            // TrackAsync, FlushAsync and RefreshPersistentSendQueueAsync calls.
            using (await _lock.LockAsync())
            {
                bool sendEvenIfOptOut = analyticsEvent.SendEvenIfOptOut;
                var properties = new SerializeableDictionary
                {
                    { "hereKind", analyticsEvent.HereKind},
                    { "screenName", analyticsEvent.CurrentScreen ?? string.Empty },
                };

                // Example: events on screens A, A, B send no previous screen, none again, then A;
                // a following event on C sends B.
                if (_currentScreenName != analyticsEvent.CurrentScreen)
                {
                    _previousScreenName = _currentScreenName;
                }
                _currentScreenName = analyticsEvent.CurrentScreen;

                // The previous screen is read after the update above, so the first event on a new
                // screen already carries the screen seen before it.
                if (!string.IsNullOrEmpty(_previousScreenName))
                {
                    properties.Add("previousScreenName", _previousScreenName);
                }
                properties.Add("screenRotation", _platformService.ScreenOrientation.ToString());

                // Caller parameters are added after the built-in keys hereKind, screenName,
                // previousScreenName and screenRotation.
                if (analyticsEvent.Parameters != null)
                {
                    foreach (var kvp in analyticsEvent.Parameters)
                    {
                        properties.Add(kvp.Key, kvp.Value);
                    }
                }

                // Computed inside the lock, so waiting for a location (up to 15 seconds) delays
                // every queued event behind this one.
                Options options = await GetOptionsForNextEvent(analyticsEvent, isSessionStoppingEvent);

                switch (eventType)
                {
                    case EventType.StartSession:
                        // The start event is tracked before the client is marked running.
                        await Track(GetSessionEventName(analyticsEvent), properties, options, sendEvenIfOptOut);
                        _client.Running = true;
                        break;

                    case EventType.UserActivity:
                        await Track(analyticsEvent.EventId, properties, options, sendEvenIfOptOut);
                        break;

                    case EventType.StopSession:
                    case EventType.FatalException:
                    case EventType.AppClosed:
                    case EventType.AppDeactivated:
                        // The client is marked as not running before the stop event is queued and
                        // the queue is refreshed.
                        _client.Running = false;
                        await Track(GetSessionEventName(analyticsEvent), properties, options, sendEvenIfOptOut);

                        // Flush the send queue with a timeout. Otherwise, if the send queue is huge, the app could possibly be killed by the OS
                        var refreshTask = _client.RefreshPersistentSendQueueAsync();
                        // Only the wait is bounded; after seven seconds the refresh task keeps
                        // running while the lock is released.
                        var completed = await Task.WhenAny(refreshTask, Task.Delay(ShutdownTimeout));
                        if (completed != refreshTask)
                        {
                            // A timeout is logged and not rethrown, so the caller still sees the
                            // stop event as completed.
                            Logger.Error("timeout before analytics disk queue was refreshed");
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Must list the same event types as the stopping branch of the switch in
        /// TrackInCurrentContextAsync, because both decide resolver, tracker and location handling.
        /// </summary>
        private static bool IsSessionStoppingEvent(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.StopSession:
                case EventType.FatalException:
                case EventType.AppClosed:
                case EventType.AppDeactivated:
                    return true;
                case EventType.StartSession:
                case EventType.UserActivity:
                default:
                    return false;
            }
        }

        private static string GetSessionEventName(AnalyticsEvent analyticsEvent)
        {
            // Example: a StopSession event with a null or empty EventId is sent under the name
            // "StopSession"; a non-empty EventId wins.
            return string.IsNullOrEmpty(analyticsEvent.EventId) ? analyticsEvent.Type.ToString() : analyticsEvent.EventId;
        }
        /// <summary>
        /// Send flushing events
        /// </summary>
        public async Task FlushAsync()
        {
            // Taking the lock keeps a flush from interleaving with an event that is still being
            // enriched or tracked.
            using (await _lock.LockAsync())
            {
                await _client.FlushAsync();
            }
        }


        /// <summary>
        /// Try to send events in persistent queue and cleanup them if succeeded
        /// </summary>
        public async Task RefreshPersistentSendQueueAsync()
        {
            using (await _lock.LockAsync())
            {
                await _client.RefreshPersistentSendQueueAsync();
            }
        }

        /// <summary>
        /// Sends one NPS answer as two sequential events that bypass opt-out: first under
        /// NpsEventIdAmplitude, then under NpsEventIdBackend with contact details added.
        /// </summary>
        public async Task SendNpsAsync(
            string npsProjectId,
            string npsSourceId,
            double rating,
            string comments,
            bool allowContact,
            string emailAddress = null,
            Dictionary<string, object> additionalParameters = null)
        {
            var analyticsEvent = new AnalyticsEvent
            {
                CurrentScreen = "Nps",
                EventId = NpsEventIdAmplitude,
                HereKind = "AppUsage",
                Type = EventType.UserActivity,
                SendEvenIfOptOut = true,
                Parameters = new Dictionary<string, object>
                {
                    { NpsProjectIdKey, npsProjectId },
                    { NpsSourceIdKey, npsSourceId },
                    { NpsRatingKey, rating },
                    { NpsFeedbackKey, FormatFeedbackComment(comments) ?? string.Empty }
                },
            };

            if (additionalParameters != null)
            {
                // The extra parameters go into the shared dictionary, so both events carry them.
                analyticsEvent.Parameters.AddRange(additionalParameters);
            }

            await TrackAsync(analyticsEvent);

            // The same event object is reused. Mutating it is only done after the first TrackAsync
            // has completed. Because HereKind is now "NPS", GetOptionsForNextEvent sets the
            // integration to false for this copy.
            analyticsEvent.EventId = NpsEventIdBackend;
            analyticsEvent.HereKind = NpsEventIdBackend;
            analyticsEvent.Parameters.Add(NpsAllowContactKey, allowContact);

            // The email is sent only when contact is allowed and the address is non-empty.
            if (allowContact && !string.IsNullOrEmpty(emailAddress))
            {
                analyticsEvent.Parameters.Add(NpsEmailKey, emailAddress);
            }

            await TrackAsync(analyticsEvent);
        }

        /// <summary>
        /// check for feedback text length and formatting
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        private static string FormatFeedbackComment(string comment)
        {
            // Null passes through; the caller substitutes an empty string.
            if (comment == null)
            {
                return null;
            }

            // replace all whitespaces by spaces
            var builder = new System.Text.StringBuilder();
            foreach (char ch in comment)
            {
                // Each whitespace character becomes one space, so length is unchanged: "a\tb\nc"
                // becomes "a b c".
                builder.Append(char.IsWhiteSpace(ch) ? ' ' : ch);
            }

            comment = builder.ToString();

            if (comment.Length > MaxFeedbackTextLength)
            {
                // Keeps the first 1000 characters; a 1500-character comment loses its last 500.
                comment = comment.Remove(MaxFeedbackTextLength);
            }

            return comment;
        }

        /// <summary>
        /// Being async void, it returns to the caller at its first await, and its completion cannot
        /// be awaited.
        /// </summary>
        public async void SetOptOut(bool isOptOut, string screenName)
        {
            // Skips calls that change nothing, or that repeat a transition already in progress,
            // such as a second opt-out arriving while the first is still being tracked.
            if (_settings.OptOut == isOptOut ||
                ((_optOutValueTransition != null) && (_optOutValueTransition == isOptOut)))
            {
                return;
            }

            try
            {
                _optOutValueTransition = isOptOut;
                var analyticsEvent = new AnalyticsEvent
                {
                    HereKind = "AppUsage",
                    Type = EventType.UserActivity,
                    EventId = isOptOut ? "OptedOutAnalytics" : "OptedInAnalytics",
                    CurrentScreen = screenName,
                };

                if (isOptOut)
                {
                    // Track opt-out event BEFORE setting the opt-out value to true.
                    // Otherwise, this event that signals the opt-out would be swallowed by the opt-out itself.
                    // (see track() where OptOut would forbid the event to be tracked)
                    await TrackAsync(analyticsEvent);
                    _settings.OptOut = true;
                }
                else
                {
                    // Set opt-out FALSE BEFORE tracking the event to avoid that the opt-in event is filtered because of the opt-out.
                    _settings.OptOut = false;
                    await TrackAsync(analyticsEvent);
                }
            }
            finally
            {
                // The override is cleared even if tracking throws, so OptOut falls back to
                // settings.
                _optOutValueTransition = null;
            }

        }

        private async Task Track(string eventName, SerializeableDictionary properties, Options options, bool sendEvenIfOptOut)
        {
            // Settings are initialized before OptOut, UserId and HereSessionId are read.
            await _settings.InitializeAsync();

            if (!_settings.OptOut || sendEvenIfOptOut)
            {
                // no events in China variant
                if (!_isChinaVariant)
                {
                    var userId = _settings.UserId;
                    // Forced events with no stored user id get a freshly generated id, used only
                    // for this event.
                    if (userId == null && sendEvenIfOptOut)
                    {
                        userId = UserIdGenerator.GenerateUserId();
                    }

                    _client.Track(userId, _settings.HereSessionId, eventName, properties, options);
                }
            }
        }

        private async Task<Options> GetOptionsForNextEvent(AnalyticsEvent analyticsEvent, bool isSessionStoppingEvent)
        {
            var eventOption = new Options();

            // Only AppUsage events advance the integration tracker; all others mark that
            // integration as false.
            if (analyticsEvent.HereKind == "AppUsage")
            {
                if (analyticsEvent.Type == EventType.StartSession)
                {
                    // A session start drops any leftover chain, so GetNextAmplitudeEvent starts
                    // from null.
                    _amplitudeTracker = null;
                }

                _amplitudeTracker = AmplitudeTracker.GetNextAmplitudeEvent(_amplitudeTracker);
                eventOption.Integrations.Add("Amplitude", _amplitudeTracker);

                if (isSessionStoppingEvent)
                {
                    // After a stopping event, the next AppUsage event begins a new chain even
                    // without a StartSession.
                    _amplitudeTracker = null;
                }
            }
            else
            {
                eventOption.Integrations.Add("Amplitude", false);
            }

            // Location lookup is cancelled after 15 seconds.
            CancellationToken cancellationToken = new CancellationTokenSource(LocationCalculationTimeout).Token;

            Location location = null;
            // Stopping events skip the lookup and send a null address. Others replace a missing
            // location with one whose country code, region and city are empty strings.
            if (!isSessionStoppingEvent)
            {
                location = await _userLocationResolver.RetrieveUserLocationAsync(cancellationToken);
                if (location == null)
                {
                    location = new Location()
                    {
                        ThreeLetterCountryCode = string.Empty,
                        Region = string.Empty,
                        City = string.Empty,
                    };
                }
            }

            eventOption.EventContext.Traits.Address = location;

            return eventOption;
        }
    }
}
