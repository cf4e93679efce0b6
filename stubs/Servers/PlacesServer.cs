// Stand-in for the places service's media uploads (places.example/places/v1/places/<id>/media/reviews|images, the
// create links that the engine stand-in's place details carry) that the maps app posts a review or photo to. A plain
// stand-in: a place is one of the place file (stubs/MapEngine/places.json) by its index; the Bearer token must be one
// the account replacement issued (else 401); a review is JSON with a description, a photo one multipart file part.
// Each is kept for the life of the process under its user and answered 201 with its new id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servers
{
    public sealed class PlacesServer : ReplacementServer
    {
        private static readonly Regex MediaPath = new Regex(@"^/places/v1/places/(\d+)/media/(reviews|images)$");

        private static readonly Lazy<int> placeCount = new Lazy<int>(() =>
        {
            using (var stream = typeof(PlacesServer).Assembly.GetManifestResourceStream("Servers.places.json"))
                return JsonNode.Parse(stream).AsArray().Count;
        });

        /// <summary>What each place got: (user, "reviews" or "images", id, the review JSON or the photo's bytes).</summary>
        private readonly Dictionary<int, List<Tuple<string, string, string, object>>> media = new Dictionary<int, List<Tuple<string, string, string, object>>>();

        public override IEnumerable<string> Hosts { get { return new[] { "places.example" }; } }

        public override ServerResponse Handle(ServerRequest request)
        {
            var match = MediaPath.Match(request.Path);
            int place;
            if (request.Method != "POST" || !match.Success || !int.TryParse(match.Groups[1].Value, out place) || place >= placeCount.Value)
                return ServerResponse.Text(404, "{\"message\":\"no such place or media\"}");
            var authorization = request.Header("Authorization") ?? "";
            var user = authorization.StartsWith("Bearer ", StringComparison.Ordinal) ? Tokens.UserOf(authorization.Substring(7).Trim()) : null;
            if (user == null)
                return ServerResponse.Text(401, "{\"message\":\"a signed-in user's token is required\"}");

            var kind = match.Groups[2].Value;
            object content = kind == "reviews" ? Review(request.BodyText) : (object)Photo(request);
            if (content == null)
                return ServerResponse.Text(400, "{\"message\":\"no " + (kind == "reviews" ? "review" : "photo") + " in the request\"}");
            var id = Guid.NewGuid().ToString("N");
            lock (media)
            {
                if (!media.ContainsKey(place))
                    media[place] = new List<Tuple<string, string, string, object>>();
                media[place].Add(Tuple.Create(user, kind, id, content));
            }
            return ServerResponse.Text(201, new JsonObject { [kind == "reviews" ? "reviewId" : "imageId"] = id }.ToJsonString());
        }

        /// <summary>The review posted (rating, title, description), or null when it has no description.</summary>
        private static JsonNode Review(string body)
        {
            try
            {
                var review = JsonNode.Parse(body);
                return review is JsonObject && !string.IsNullOrWhiteSpace((string)review["description"]) ? review : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>The bytes of the first part of a multipart body, or null when there are none.</summary>
        private static byte[] Photo(ServerRequest request)
        {
            var boundary = Regex.Match(request.Header("Content-Type") ?? "", "boundary=([^;]+)").Groups[1].Value.Trim();
            if (boundary.Length == 0)
                return null;
            var body = Encoding.Latin1.GetString(request.Body);
            int first = body.IndexOf("--" + boundary, StringComparison.Ordinal);
            int start = first < 0 ? -1 : body.IndexOf("\r\n\r\n", first, StringComparison.Ordinal);
            int end = start < 0 ? -1 : body.IndexOf("\r\n--" + boundary, start, StringComparison.Ordinal);
            return end <= start + 4 ? null : request.Body.Skip(start + 4).Take(end - start - 4).ToArray();
        }
    }
}
