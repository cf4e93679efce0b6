using System.IO;

using Newtonsoft.Json;

using HERE.Analytics.Util;

namespace HERE.Analytics.Model
{
    /// <summary>
    /// User entered a page.
    /// </summary>
    internal class Page : BaseAnalyticsEvent
    {
        /// <summary>
        /// Constructor needed for de-serialization.
        /// </summary>
        internal Page()
        {
        }

        /// <summary>
        /// Creates a new instance of the Analytics Page event.
        /// </summary>
        internal Page(string userId, string name, string category, SerializeableDictionary properties, Options options)
            : base("page", options)
        {
            UserId = userId;
            Name = name;
            Category = category;
            // Properties default to an empty dictionary so Serialize can always write them.
            Properties = properties ?? new SerializeableDictionary();
        }

        /// <summary>
        /// Gets the user identifier.
        /// </summary>
        /// <value>The user identifier.</value>
        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; private set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }
        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>The properties.</value>
        [JsonProperty(PropertyName = "properties")]
        public SerializeableDictionary Properties { get; set; }

        /// <summary>
        /// Serialize this instance.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            // BinaryWriter rejects null strings, so a null id, name or category is written as "".
            // Each one reads back as "", not null.
            writer.Write(UserId ?? "");
            writer.Write(Name ?? "");
            writer.Write(Category ?? "");
            Properties.Serialize(writer);
        }

        /// <summary>
        /// Deserialize from the reader to this instance.
        /// </summary>
        public override void Deserialize(BinaryReader reader)
        {
            // The read order must mirror Serialize: base fields, UserId, Name, Category, then
            // properties. Page and Screen share this layout, so a change to one usually belongs in
            // both.
            base.Deserialize(reader);

            UserId = reader.ReadString();
            Name = reader.ReadString();
            Category = reader.ReadString();
            // A fresh dictionary is created so that Deserialize fills an empty set rather than
            // adding to older entries.
            Properties = new SerializeableDictionary();
            Properties.Deserialize(reader);
        }
    }
}
