using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    /// <summary>
    /// Name and version of the analytics library, sent in the event context.
    /// </summary>
    internal class Library
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
    }
}
