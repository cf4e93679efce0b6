/*
 * Stores an event's id and session id as dictionary entries, so they are written along with any
 * other entries. GetNextAmplitudeEvent links events in a chain: with no previous event it starts a
 * session from the current time, and otherwise it increments the id and keeps the session.
 */
using Newtonsoft.Json;
using System;

namespace HERE.Analytics.Model
{
    // http://amplitude.zendesk.com/forums/375950-Tracking-API/questions/65501-Bulk-import-request-with-JSON-input

    internal class AmplitudeTracker : SerializeableDictionary
    {
        [JsonProperty(PropertyName="event_id")]
        public Int32 EventId
        {
            // A missing key reads as 0.
            get { object val = null; TryGetValue("event_id", out val); return val == null ? 0 : (int)val; }
            set { this["event_id"] = value; }
        }

        [JsonProperty(PropertyName = "session_id")]
        public Int64 SessionId
        {
            get { object val = null; TryGetValue("session_id", out val); return val == null ? (long)0 : (long)val; }
            set { this["session_id"] = value; }
        }

        public static AmplitudeTracker GetNextAmplitudeEvent( AmplitudeTracker previous )
        {
            // No previous event gives id 0 and a new session; a previous event with id 4 gives id
            // 5 in the same session.
            return new AmplitudeTracker {EventId = previous == null ? 0 : previous.EventId + 1, SessionId = previous == null ? GenerateAmplitudeSessionId() : previous.SessionId};
        }

        private static long GenerateAmplitudeSessionId()
        {
            // The session id is the number of milliseconds since the Unix epoch, in UTC.
            return (long) ( DateTime.UtcNow - new DateTime( 1970, 1, 1 ) ).TotalMilliseconds;
        }
    }

}
