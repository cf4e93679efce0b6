// Stand-in for the ad server (https://ads.example/teasers/v1/) that the maps app's AdService asks for teasers: a
// plain stand-in. getTeaser (publisher and app given) answers a session and one teaser made from the request: a
// business named after the searched words (qs), else the category hint or the chosen category, at the middle of
// the asked box (bbox), else at the asked point, shown on the map, whose action gives directions to it; without a
// place to put it the answer has no offers. The teaser's details address (getDetails) answers the same teaser with
// its place and campaign; its tracking addresses (track) answer an empty object; other requests answer 404.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class AdsServer : ReplacementServer
    {
        private const string Base = "https://ads.example/teasers/v1/";

        public override IEnumerable<string> Hosts { get { return new[] { "ads.example" }; } }

        public override ServerResponse Handle(ServerRequest request)
        {
            var query = request.Query;
            if (request.Path == "/teasers/v1/track")
                return ServerResponse.Text(200, "{}");
            if (request.Path == "/teasers/v1/getDetails")
                return Details(query);
            if (request.Path != "/teasers/v1/getTeaser")
                return ServerResponse.Text(404, "{}");
            if (string.IsNullOrEmpty(query["pub"]) || string.IsNullOrEmpty(query["app"]))
                return ServerResponse.Text(400, "{\"error\":\"pub and app required\"}");
            var offers = new JsonArray();
            var name = new[] { query["qs"], query["hint"], query["cats"] }.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
            var position = Middle(query["bbox"]) ?? Point(query["lat"], query["lon"]);
            if (name != null && position != null)
                offers.Add(Teaser(name.Trim(), query["hint"], position[0], position[1]));
            return ServerResponse.Text(200, new JsonObject
            {
                ["nlcapi"] = new JsonObject { ["ver"] = query["sver"] ?? "2.1", ["call"] = "getTeaser" },
                ["ads"] = new JsonObject
                {
                    ["tid"] = Guid.NewGuid().ToString("N"),
                    ["id"] = string.IsNullOrEmpty(query["id"]) ? Guid.NewGuid().ToString("N") : query["id"],
                    ["offer"] = offers,
                    ["listing"] = new JsonArray()
                }
            }.ToJsonString());
        }

        /// <summary>The details of a teaser, from the teaser's own values in the details address.</summary>
        private static ServerResponse Details(NameValueCollection query)
        {
            var position = Point(query["lat"], query["lon"]);
            if (string.IsNullOrEmpty(query["name"]) || position == null)
                return ServerResponse.Text(404, "{}");
            var teaser = Teaser(query["name"], query["cat"], position[0], position[1]);
            return ServerResponse.Text(200, new JsonObject
            {
                ["lcapi"] = new JsonObject { ["ver"] = "2.1", ["call"] = "getDetails" },
                ["campaign"] = new JsonObject
                {
                    ["maintext"] = (string)teaser["header"]["mainmessagetext"],
                    ["detailtext"] = "Ask for the offer at " + query["name"] + ".",
                    ["terms"] = new JsonObject { ["redeemtext"] = "Show this page", ["description"] = new JsonArray() }
                },
                ["place"] = new JsonObject
                {
                    ["placeId"] = (string)teaser["header"]["placeid"],
                    ["name"] = query["name"],
                    ["location"] = new JsonObject { ["position"] = new JsonArray(position[0], position[1]) },
                    ["categories"] = new JsonArray()
                },
                ["teaser"] = teaser
            }.ToJsonString());
        }

        private static JsonObject Teaser(string name, string category, double lat, double lon)
        {
            var at = string.Format(CultureInfo.InvariantCulture, "{0:0.######},{1:0.######}", lat, lon);
            var id = "ad-" + Uri.EscapeDataString(name.ToLowerInvariant()) + "-" + at;
            var values = "name=" + Uri.EscapeDataString(name) + "&cat=" + Uri.EscapeDataString(category ?? "")
                + string.Format(CultureInfo.InvariantCulture, "&lat={0}&lon={1}", lat, lon);
            return new JsonObject
            {
                ["ctas"] = new JsonArray(new JsonObject
                {
                    ["default"] = "true",
                    ["event"] = "drive",
                    ["data"] = at,
                    ["label"] = "Directions",
                    ["trackurl"] = Base + "track?event=action&" + values
                }),
                ["placement"] = new JsonObject { ["spot"] = "map" },
                ["category"] = new JsonObject
                {
                    ["id"] = string.IsNullOrEmpty(category) ? "ad" : category,
                    ["name"] = string.IsNullOrEmpty(category) ? "Ad" : category,
                    ["icon"] = "https://ads.example/icons/" + (string.IsNullOrEmpty(category) ? "ad" : Uri.EscapeDataString(category)) + ".png"
                },
                ["details"] = Base + "getDetails?" + values,
                ["track"] = new JsonObject
                {
                    ["impression"] = Base + "track?event=impression&" + values,
                    ["click"] = Base + "track?event=click&" + values
                },
                ["provider"] = new JsonObject { ["name"] = "ads.example", ["attribution"] = "Ad" },
                ["header"] = new JsonObject
                {
                    ["introtext"] = "Sponsored",
                    ["businessname"] = name,
                    ["placeid"] = id,
                    ["mainmessagetext"] = "An offer for " + name + " nearby",
                    ["location"] = new JsonObject { ["position"] = new JsonObject { ["lat"] = lat, ["lon"] = lon } }
                }
            };
        }

        /// <summary>The middle of a box given as north, west, south, east; null if it is not such a box.</summary>
        private static double[] Middle(string box)
        {
            var parts = (box ?? "").Split(',');
            double north, west, south, east;
            if (parts.Length != 4 || !Number(parts[0], out north) || !Number(parts[1], out west) || !Number(parts[2], out south) || !Number(parts[3], out east))
                return null;
            return new[] { (north + south) / 2, (west + east) / 2 };
        }

        private static double[] Point(string lat, string lon)
        {
            double latitude, longitude;
            return Number(lat, out latitude) && Number(lon, out longitude) ? new[] { latitude, longitude } : null;
        }

        private static bool Number(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
