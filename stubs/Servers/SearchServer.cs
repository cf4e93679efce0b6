// Stand-in for the online place search (/NOSe/json) that the navigation program's search page asks: answers from
// the place file of the map engine stand-in (stubs/MapEngine/places.json), places whose name, street, city or
// category hold every word of the query, nearest to the given position first; with lh=1 their names as suggestions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class SearchServer : ReplacementServer
    {
        /// <summary>The category the program gives a place whose category has no number.</summary>
        private const int DefaultCategoryId = 9000284;

        private static readonly Lazy<List<JsonNode>> places = new Lazy<List<JsonNode>>(() =>
        {
            using (var stream = typeof(SearchServer).Assembly.GetManifestResourceStream("Servers.places.json"))
                return JsonNode.Parse(stream).AsArray().ToList();
        });

        public override IEnumerable<string> Hosts { get { return new[] { "search.example", "search-cn.example" }; } }

        public override ServerResponse Handle(ServerRequest request)
        {
            if (request.Path != "/NOSe/json")
                return ServerResponse.Text(404, "{}");
            var query = request.Query;
            var words = (query["q"] ?? "").ToLowerInvariant().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            double lat = Number(query["lat"]), lon = Number(query["lon"]);
            int count;
            if (!int.TryParse(query["to"], out count))
                count = 20;
            var found = places.Value
                .Where(p => words.Length > 0 && words.All(w => Searchable(p).Contains(w)))
                .OrderBy(p => Distance(lat, lon, (double)p["lat"], (double)p["lon"]))
                .Take(count).ToList();
            if (query["lh"] == "1")
                return ServerResponse.Text(200, new JsonArray(found.Select(p => (JsonNode)(string)p["name"]).Distinct().ToArray()).ToJsonString());
            var results = new JsonArray();
            foreach (var p in found)
                results.Add(new JsonObject
                {
                    ["categories"] = new JsonArray { new JsonObject { ["iconId"] = 0, ["id"] = DefaultCategoryId, ["name"] = (string)p["category"] } },
                    ["properties"] = new JsonObject
                    {
                        ["title"] = (string)p["name"], ["type"] = "POI",
                        ["geoLatitude"] = ((double)p["lat"]).ToString(CultureInfo.InvariantCulture), ["geoLongitude"] = ((double)p["lon"]).ToString(CultureInfo.InvariantCulture),
                        ["addrStreetName"] = OrNotAvailable((string)p["street"]), ["addrHouseNumber"] = OrNotAvailable((string)p["house"]),
                        ["addrPostalCode"] = (string)p["postalCode"], ["addrCityName"] = (string)p["city"], ["addrDistrictName"] = (string)p["district"],
                        ["addrStateCode"] = (string)p["stateCode"], ["addrCountryName"] = (string)p["country"], ["addrCountryCode"] = (string)p["countryCode"],
                        ["placesId"] = ((string)p["name"]).ToLowerInvariant().Replace(' ', '-')
                    }
                });
            var id = request.Header("X-NoSE-Client-RequestID") ?? Guid.NewGuid().ToString("N");
            return ServerResponse.Text(200, new JsonObject { ["id"] = id, ["results"] = results }.ToJsonString());
        }

        private static string Searchable(JsonNode p)
        {
            return string.Join(" ", new[] { "name", "street", "house", "city", "postalCode", "country", "category" }.Select(k => (string)p[k])).ToLowerInvariant();
        }

        private static string OrNotAvailable(string value)
        {
            return string.IsNullOrEmpty(value) ? "N/A" : value;
        }

        private static double Number(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>Great-circle distance in metres.</summary>
        private static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
