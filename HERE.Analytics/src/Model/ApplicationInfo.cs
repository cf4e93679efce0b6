using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    /// <summary>
    /// Application details for the event context; only the version is sent.
    /// </summary>
    internal class ApplicationInfo
    {
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
    }
}
