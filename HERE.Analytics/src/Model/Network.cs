/*
 * Holds the network carrier name, serialized to JSON as "carrier".
 */
using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    internal class Network
    {
        [JsonProperty(PropertyName = "carrier")]
        public string Carrier { get; set; }
    }
}
