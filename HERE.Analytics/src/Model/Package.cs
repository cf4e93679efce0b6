using System.Collections.Generic;
using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    /**
     * This is the data we're going to send along with actions for verification.
     * It is the list of Actions.
     */
    internal class Package
    {
        /// <summary>
        /// writeKey, sentAt and batch are the serialized names in the request body.
        /// RequestedTimestamp is not set here, so it stays null until assigned.
        /// </summary>
        [JsonProperty(PropertyName = "writeKey")]
        internal string WriteKey { get; set; }

        [JsonProperty(PropertyName = "sentAt")]
        internal string RequestedTimestamp { get; set; }

        [JsonProperty(PropertyName = "batch")]
        internal List<BaseAnalyticsEvent> AnalyticsEvents { get; set; }

        internal Package(string writeKey, List<BaseAnalyticsEvent> analyticsEvents)
        {
            WriteKey = writeKey;
            AnalyticsEvents = analyticsEvents;
        }
    }
}
