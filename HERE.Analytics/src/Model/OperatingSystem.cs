/*
 * Operating system name and version, under lowercase JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    internal class OperatingSystem
    {
        [JsonProperty(PropertyName="name")]
        public String Name { get; set; }

        [JsonProperty(PropertyName="version")]
        public String Version { get; set; }
    }
}
