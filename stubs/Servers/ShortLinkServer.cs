// Stand-in for the short-link service (https://short.example/shorten) that the maps app's ShortenUrlService asks:
// a POST with clientId, clientSecret and longUrl in the query gets a short link on the same host, the same one for
// the same long link; a GET of the short link redirects to the long one.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class ShortLinkServer : ReplacementServer
    {
        private const string Host = "short.example";
        private readonly Dictionary<string, string> links = ServerState.Load("links.json", new Dictionary<string, string>());

        public override IEnumerable<string> Hosts { get { return new[] { Host }; } }

        public override ServerResponse Handle(ServerRequest request)
        {
            var query = request.Query;
            if (request.Method == "POST" && request.Path == "/shorten")
            {
                if (string.IsNullOrEmpty(query["clientId"]) || string.IsNullOrEmpty(query["clientSecret"]))
                    return ServerResponse.Text(401, "{\"error\":\"client id and secret required\"}");
                var longUrl = query["longUrl"];
                Uri parsed;
                if (!Uri.TryCreate(longUrl, UriKind.Absolute, out parsed))
                    return ServerResponse.Text(400, "{\"error\":\"longUrl is not an absolute link\"}");
                var id = Id(longUrl);
                lock (links)
                {
                    links[id] = longUrl;
                    ServerState.Save("links.json", links);
                }
                return ServerResponse.Text(200, new JsonObject
                {
                    ["url"] = new JsonObject { ["id"] = id, ["clientid"] = query["clientId"], ["shortUrl"] = "https://" + Host + "/" + id, ["longUrl"] = longUrl }
                }.ToJsonString());
            }
            string target;
            lock (links)
                links.TryGetValue(request.Path.TrimStart('/'), out target);
            if (request.Method == "GET" && target != null)
            {
                var response = ServerResponse.Text(301, "", "text/plain");
                response.Headers["Location"] = target;
                return response;
            }
            return ServerResponse.Text(404, "{\"error\":\"no such link\"}");
        }

        /// <summary>The link's id: the first 8 characters of its hash (base 36), so a long link keeps its short one.</summary>
        private static string Id(string longUrl)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(longUrl));
            ulong n = BitConverter.ToUInt64(hash, 0);
            var id = new StringBuilder();
            for (int i = 0; i < 8; i++, n /= 36)
                id.Append("0123456789abcdefghijklmnopqrstuvwxyz"[(int)(n % 36)]);
            return id.ToString();
        }
    }
}
