using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    /// <summary>
    /// Whether the device is on a wireless network, sent in the event context.
    /// </summary>
    internal class Wifi
    {
        [JsonProperty(PropertyName = "connected")]
        public bool Connected { get; set; }
    }
}
