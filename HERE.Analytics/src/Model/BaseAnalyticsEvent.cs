using System;
using Newtonsoft.Json;
using System.IO;
using System.Globalization;
using HERE.Analytics.Util;

namespace HERE.Analytics.Model
{
    //A base class for writing various events e.g. screen , track calls etc.
    internal abstract class BaseAnalyticsEvent : IBinarySerializable
    {
        // The version of the action that will be cached. To be updated whenever the object is updated.
        const int Version = 5;
        // The format of date when parsing the string from cache.
        const string DateFormat = "yyyy-MM-ddTHH:mm:ss.fffffffzzz";

        internal BaseAnalyticsEvent()
        {
        }

        internal BaseAnalyticsEvent(string type, Options options)
        {
            options = options ?? new Options();

            Type = type;
            MessageId = Guid.NewGuid().ToString();
            // The invariant culture keeps digits and separators the same on every device. The zzz
            // part records the local offset.
            Timestamp = (options.Timestamp ?? DateTime.Now).ToString(DateFormat, CultureInfo.InvariantCulture);
            EventContext = options.EventContext;
            Integrations = options.Integrations;
        }

        //The type of analytics event
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        //The unique identifier for the message
        [JsonProperty(PropertyName = "messageId")]
        public string MessageId { get; private set; }

        //Date The message was sent
        [JsonProperty(PropertyName = "timestamp")]
        public string Timestamp { get; private set; }

        // A hash of dictionaries with extra information about the request, containing information such as os version, manufacturer, etc
        [JsonProperty(PropertyName = "context")]
        public EventContext EventContext { get; set; }

        // A hash of all the Destinations you'd like to send this payload to and any options associated with this call
        [JsonProperty(PropertyName = "integrations")]
        public SerializeableDictionary Integrations { get; set; }
    
        /// <summary>
        /// This field order is the cache layout, and Deserialize reads it back in the same order.
        /// Type is the exception: DeserializeFrom reads it first to pick the subclass. Subclasses
        /// append their fields after these. EventContext and Integrations must be non-null here.
        /// </summary>
        public virtual void Serialize(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(Type);
            writer.Write(MessageId);
            writer.Write(Timestamp);
            EventContext.Serialize(writer);
            Integrations.Serialize(writer);
        }

        public static BaseAnalyticsEvent DeserializeFrom(BinaryReader reader)
        {
            // Data written in another layout version yields null instead of being misread, so
            // callers must allow for null.
            int rdVersion = reader.ReadInt32();
            if (rdVersion != Version)
            {
                return null;
            }

            string type = reader.ReadString();
            // The type string chooses which concrete event class to build.
            BaseAnalyticsEvent analyticsEvent = ActionTypes.CreateForType(type);
            analyticsEvent.Type = type;
            analyticsEvent.Deserialize(reader);
            return analyticsEvent;
        }

        /// <summary>
        /// Reading starts after Type, which DeserializeFrom has already consumed.
        /// </summary>
        public virtual void Deserialize(BinaryReader reader)
        {
            MessageId = reader.ReadString();
            Timestamp = reader.ReadString();
            EventContext = new EventContext();
            Integrations = new SerializeableDictionary();
            EventContext.Deserialize(reader);
            Integrations.Deserialize(reader);
        }
    }
}
