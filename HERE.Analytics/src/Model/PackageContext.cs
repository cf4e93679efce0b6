/*
 * Groups network, library, device, screen, app, OS, wifi and locale details into one object that
 * Newtonsoft.Json writes under the lowercase keys given by each JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    internal class PackageContext
    {
        [JsonProperty(PropertyName = "network")]
        public Network Network { get; set; }

        [JsonProperty(PropertyName = "library")]
        public Library Library { get; set; }

        [JsonProperty(PropertyName = "device")]
        public Device Device { get; set; }

        [JsonProperty(PropertyName = "screen")]
        public Display Screen { get; set; }

        [JsonProperty(PropertyName = "app")]
        public ApplicationInfo ApplicationInfo { get; set; }

        [JsonProperty(PropertyName = "os")]
        public OperatingSystem OperatingSystem { get; set; }

        [JsonProperty(PropertyName = "locale")]
        public string Locale { get; set; }

        [JsonProperty(PropertyName = "wifi")]
        public Wifi Wifi { get; set; }

        /// <summary>
        /// Always serializes as true: the getter returns a constant and there is no setter.
        /// </summary>
        [JsonProperty(PropertyName = "direct")]
        public bool Direct
        {
            get { return true; }
        }
    }
}
