using System.IO;
using Newtonsoft.Json;

using HERE.Analytics.Util;

namespace HERE.Analytics.Model
{
	/// <summary>
	/// Serializable class for Analytics identify event.
	/// </summary>
	internal class Identify : BaseAnalyticsEvent
	{
		/// <summary>
		/// Constructor needed for de-serialization.
		/// </summary>
		internal Identify ()
		{
		}

		/// <summary>
		/// Creates a new instance of the Analytics Identify event.
		/// </summary>
		internal Identify (string userId, Traits traits, Options options)
			: base ("identify", options)
		{
			UserId = userId;
			// Traits defaults to an empty set so Serialize can always call Traits.Serialize
			// without a null check.
			Traits = traits ?? new Traits ();
		}

		/// <summary>
		/// Gets the user identifier.
		/// </summary>
		/// <value>The user identifier.</value>
		[JsonProperty (PropertyName = "userId")]
		public string UserId { get; private set; }
		/// <summary>
		/// Gets the user traits.
		/// </summary>
		/// <value>The user traits.</value>
		[JsonProperty (PropertyName = "traits")]
		public Traits Traits { get; set; }

		/// <summary>
		/// Serialize this instance.
		/// </summary>
		public override void Serialize (BinaryWriter writer)
		{
			base.Serialize (writer);

			// BinaryWriter.Write(string) throws on null, so a missing id is written as an empty
			// string. After a round trip it reads back as "" rather than null.
			writer.Write (UserId ?? "");
			Traits.Serialize (writer);
		}

		/// <summary>
		/// Deserialize from the reader to this instance.
		/// </summary>
		public override void Deserialize (BinaryReader reader)
		{
			// Fields are read in exactly the order Serialize writes them: base fields, then
			// UserId, then traits. Reordering either method corrupts queued data.
			base.Deserialize (reader);

			UserId = reader.ReadString ();
			// The traits are rebuilt fresh before reading, so no entries left from an earlier
			// state are mixed in.
			Traits = new Traits ();
			Traits.Deserialize (reader);
		}
	}
}
