using System.IO;
using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    //Associate an identified user with a group	
	//<see><cref>http://segment.io/docs/tracking-api/group/</cref></see>
    internal class Group : BaseAnalyticsEvent
    {
        internal Group()
        {
        }

        /// <summary>
        /// Null traits become an empty Traits, because Serialize writes them without a null check.
        /// </summary>
        internal Group(string userId, string groupId, Traits traits, Options options)
            : base("group", options)
        {
            UserId = userId;
            GroupId = groupId;
            Traits = traits ?? new Traits();
        }

        //optional	The identified user ID
        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; private set; }

        //required	ID of the group to associate the user with.
        [JsonProperty(PropertyName = "groupId")]
        public string GroupId { get; set; }

        //optional	A dictionary of traits you know about a group. For example, a group's name, number of employees, etc..
        [JsonProperty(PropertyName = "traits")]
        public Traits Traits { get; set; }

        /// <summary>
        /// Null ids are stored as empty strings. Traits goes last and must be non-null.
        /// </summary>
        public override void Serialize (BinaryWriter writer)
        {
            base.Serialize (writer);
            writer.Write (UserId ?? "");
            writer.Write (GroupId ?? "");
            Traits.Serialize (writer);
        }

        public override void Deserialize (BinaryReader reader)
        {
            base.Deserialize (reader);
            UserId = reader.ReadString ();
            GroupId = reader.ReadString ();
            // Matches the Serialize order: base fields, UserId, GroupId, then Traits.
            Traits = new Traits ();
            Traits.Deserialize (reader);
        }
    }
}
