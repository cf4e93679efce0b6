/*
 * Display density, width and height as whole numbers, under lowercase JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    internal class Display
    {
        [JsonProperty(PropertyName="density")]
        public Int32 Density { get; set; }
        
        [JsonProperty(PropertyName="width")]
        public Int32 Width { get; set; }

        [JsonProperty(PropertyName="height")]
        public Int32 Height { get; set; }
    }
}
