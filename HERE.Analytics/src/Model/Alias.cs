using System.IO;
using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    //Alias is how you associate one identity with another. This is an advanced method,
    //but it is required to manage user identities successfully in our Destinations
	//<see><cref>http://segment.io/docs/tracking-api/alias/</cref></see>
    internal class Alias : BaseAnalyticsEvent
    {
        internal Alias()
        {
        }

        internal Alias(string previousId,
                       string userId,
                       Options options) : base("alias", options)
        {
            PreviousId = previousId;
            UserId = userId;
        }

        //The ID to alias from
        [JsonProperty(PropertyName = "previousId")]
        public string PreviousId { get; set; }

        //The ID to alias to
        [JsonProperty(PropertyName ="userId")]
        public string UserId { get; set; }

        /// <summary>
        /// Null ids are written as empty strings, so after a cache round trip they come back as ""
        /// rather than null.
        /// </summary>
        public override void Serialize (System.IO.BinaryWriter writer)
        {
            base.Serialize (writer);
            writer.Write (PreviousId ?? "");
            writer.Write (UserId ?? "");
        }

        public override void Deserialize (BinaryReader reader)
        {
            base.Deserialize (reader);
            // Read after the base fields, in the order Serialize wrote them.
            PreviousId = reader.ReadString ();
            UserId = reader.ReadString ();
        }
    }
}
