// Stand-in for the vendor map engine: its map data, a small place file (places.json) shipped as a resource.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Nokia.CALTATO
{
    /// <summary>One entry of the place file.</summary>
    public class PlaceRecord
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("category")] public string Category { get; set; }
        [JsonProperty("street")] public string Street { get; set; }
        [JsonProperty("house")] public string House { get; set; }
        [JsonProperty("postalCode")] public string PostalCode { get; set; }
        [JsonProperty("city")] public string City { get; set; }
        [JsonProperty("district")] public string District { get; set; }
        [JsonProperty("state")] public string State { get; set; }
        [JsonProperty("stateCode")] public string StateCode { get; set; }
        [JsonProperty("country")] public string Country { get; set; }
        [JsonProperty("countryCode")] public string CountryCode { get; set; }
        [JsonProperty("lat")] public double Latitude { get; set; }
        [JsonProperty("lon")] public double Longitude { get; set; }
        /// <summary>The speed limit of the place's street in km/h, where it is not the streets' own.</summary>
        [JsonProperty("speedLimit")] public double SpeedLimit { get; set; }

        public GeoCoordinates Coordinates { get { return new GeoCoordinates(Latitude, Longitude); } }
    }

    /// <summary>
    /// The engine's map data: the places of the place file. The road network is taken to cover the
    /// land within RoadReach of a place; a point farther from every place is off every road.
    /// </summary>
    public static class World
    {
        /// <summary>Distance in metres from a place up to which the map has roads.</summary>
        public const double RoadReach = 100000;
        /// <summary>Distance in metres within which reverse geocoding answers with a place's address.</summary>
        public const double AddressReach = 2000;
        private static IList<PlaceRecord> places;

        public static IList<PlaceRecord> Places
        {
            get
            {
                if (places == null)
                {
                    using (var s = typeof(World).Assembly.GetManifestResourceStream("Nokia.CALTATO.places.json"))
                    using (var r = new StreamReader(s))
                        places = JsonConvert.DeserializeObject<List<PlaceRecord>>(r.ReadToEnd());
                }
                return places;
            }
        }

        public static PlaceRecord NearestPlace(IGeoCoordinates point)
        {
            return Places.OrderBy(p => GeoCoordinates.Distance(p.Latitude, p.Longitude, point.Latitude, point.Longitude)).First();
        }

        public static double DistanceToNearest(IGeoCoordinates point)
        {
            var p = NearestPlace(point);
            return GeoCoordinates.Distance(p.Latitude, p.Longitude, point.Latitude, point.Longitude);
        }

        public static bool OnRoads(IGeoCoordinates point)
        {
            return DistanceToNearest(point) <= RoadReach;
        }

        /// <summary>Places whose name, street, city or category contain every word of the query, nearest first.</summary>
        public static IList<PlaceRecord> Search(string query, IGeoCoordinates near, string category)
        {
            var words = (query ?? string.Empty).ToLowerInvariant().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            var found = Places.Where(p =>
            {
                var text = (p.Name + " " + p.Street + " " + p.House + " " + p.City + " " + p.PostalCode + " " + p.Country + " " + p.Category).ToLowerInvariant();
                return words.All(w => text.Contains(w)) && (string.IsNullOrEmpty(category) || p.Category == category);
            });
            if (near != null) found = found.OrderBy(p => GeoCoordinates.Distance(p.Latitude, p.Longitude, near.Latitude, near.Longitude));
            return found.ToList();
        }
    }
}
