// Stand-in for the ad server (https://ads.example/teasers/v1/) that the maps app's AdService asks for teasers: a
// plain stand-in that answers getTeaser (publisher and app given) with a session and no offers or listings, so the
// app shows no ad; other requests answer 404.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class AdsServer : ReplacementServer
    {
        public override IEnumerable<string> Hosts { get { return new[] { "ads.example" }; } }

        public override ServerResponse Handle(ServerRequest request)
        {
            if (request.Path != "/teasers/v1/getTeaser")
                return ServerResponse.Text(404, "{}");
            var query = request.Query;
            if (string.IsNullOrEmpty(query["pub"]) || string.IsNullOrEmpty(query["app"]))
                return ServerResponse.Text(400, "{\"error\":\"pub and app required\"}");
            return ServerResponse.Text(200, new JsonObject
            {
                ["nlcapi"] = new JsonObject { ["ver"] = query["sver"] ?? "2.1", ["call"] = "getTeaser" },
                ["ads"] = new JsonObject
                {
                    ["tid"] = Guid.NewGuid().ToString("N"),
                    ["id"] = string.IsNullOrEmpty(query["id"]) ? Guid.NewGuid().ToString("N") : query["id"],
                    ["offer"] = new JsonArray(),
                    ["listing"] = new JsonArray()
                }
            }.ToJsonString());
        }
    }
}
