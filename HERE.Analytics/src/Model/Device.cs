/*
 * Device model and manufacturer, under lowercase JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    internal class Device
    {
        [JsonProperty(PropertyName="model")]
        public String Model { get; set; }

        [JsonProperty(PropertyName="manufacturer")]
        public String Manufacturer { get; set; }
    }
}
