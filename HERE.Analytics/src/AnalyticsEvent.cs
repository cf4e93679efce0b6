using System.Collections.Generic;

namespace HERE.Analytics
{
    /// <summary>
    /// An event as the app hands it to the session client: what happened, on which screen, with
    /// which parameters.
    /// </summary>
    public class AnalyticsEvent
    {
        /// <summary>
        /// Kind of event. The session client acts on the first six; the other names are the ones
        /// the apps use for the same kinds.
        /// </summary>
        public enum EventType
        {
            StartSession,
            UserActivity,
            StopSession,
            FatalException,
            AppClosed,
            AppDeactivated,

            Start = StartSession,
            ApplicationEvent = UserActivity,
            Other = UserActivity,
            NAVIGATION = UserActivity,
            INTERACTION = UserActivity,
            STEERED = UserActivity,
            TaskFailed = UserActivity,
            Crash = FatalException,
            Shutdown = AppClosed,
            APP_CLOSE = AppClosed,
            Deactivate = AppDeactivated,
            APP_LOST_FOCUS = AppDeactivated,
        }

        public EventType Type { get; set; }

        /// <summary>
        /// Event name sent to the backend; session events without one use the name of their type.
        /// </summary>
        public string EventId { get; set; }

        public string HereKind { get; set; }

        public string CurrentScreen { get; set; }

        public Dictionary<string, object> Parameters { get; set; }

        /// <summary>
        /// True for events that go out even when the user opted out (e.g. the opt-out event itself).
        /// </summary>
        public bool SendEvenIfOptOut { get; set; }
    }
}
