using System;
using System.IO;
using Newtonsoft.Json;

using HERE.Analytics.Util;

namespace HERE.Analytics.Model
{
	/// <summary>
	/// Serializable class for Analytics track event.
	/// </summary>
	internal class Track : BaseAnalyticsEvent
	{
		/// <summary>
		/// Constructor needed for de-serialization.
		/// </summary>
		internal Track()
		{
		}

		/// <summary>
		/// Creates a new instance of the Analytics Track event.
		/// </summary>
		internal Track (string userId, string hereSessionId, string eventName, SerializeableDictionary properties, Options options)
			: base ("track", options)
		{
			UserId = userId;
			HereSessionId = hereSessionId;
			EventName = eventName;
			// Properties default to an empty dictionary so Serialize can always write them.
			Properties = properties ?? new SerializeableDictionary ();
		}

		/// <summary>
		/// Gets the user identifier.
		/// </summary>
		/// <value>The user identifier.</value>
		[JsonProperty (PropertyName = "userId")]
		public string UserId { get; private set; }

		/// <summary>
		/// Gets or sets the here session id.
		/// </summary>
		/// <value>The here session identifier.</value>
		[JsonProperty (PropertyName = "hereSessionId")]
		public string HereSessionId { get; internal set; }

		/// <summary>
		/// Gets the anonymous identifier.
		/// </summary>
		/// <value>The anonymous identifier.</value>
		[JsonProperty (PropertyName = "anonymousId")]
		public string AnonymousId => UserId;

		/// <summary>
		/// Gets or sets the name of the event.
		/// </summary>
		/// <value>The name of the event.</value>
		[JsonProperty (PropertyName = "event")]
		public string EventName { get; set; }

		/// <summary>
		/// Gets or sets the properties.
		/// </summary>
		/// <value>The properties.</value>
		[JsonProperty (PropertyName = "properties")]
		public SerializeableDictionary Properties { get; set; }

		/// <summary>
		/// Serialize this instance.
		/// </summary>
		public override void Serialize (BinaryWriter writer)
		{
			base.Serialize (writer);

			// The binary layout is base fields, UserId, HereSessionId, EventName, then properties.
			// Deserialize must read them in this same order. Null strings become "".
			writer.Write (UserId ?? "");
			writer.Write (HereSessionId ?? "");
			writer.Write (EventName ?? "");
			Properties.Serialize (writer);
		}

		/// <summary>
		/// Deserialize from the reader to this instance.
		/// </summary>
		public override void Deserialize (BinaryReader reader)
		{
			// Fields are read in the order Serialize writes them. Changing one method without the
			// other breaks events already queued.
			base.Deserialize (reader);

			UserId = reader.ReadString ();
			HereSessionId = reader.ReadString ();
			EventName = reader.ReadString ();
			Properties = new SerializeableDictionary ();
			Properties.Deserialize (reader);
		}
	}
}
