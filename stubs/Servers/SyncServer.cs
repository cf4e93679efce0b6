// Stand-in for the sync web service that the sync library (EvvoLor, ScbeWebServiceBackend) and the commute
// engine call at https://[staging.|qa.]scbe.example/scbe/v20/<type>: it keeps each signed-in user's objects by
// type (in memory, or in SERVERS_STATE: ServerState) and answers create, read, update, delete, collection
// membership and the paged "changes since" list. A request whose bearer token the account replacement did not issue gets 401.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Web;

namespace Servers
{
    public sealed class SyncServer : ReplacementServer
    {
        private const string Root = "/scbe/v20/";
        private readonly Dictionary<string, List<JsonObject>> objects = ServerState.Load("sync.json", new Dictionary<string, List<JsonObject>>());
        private long lastTime = ServerState.Load("sync-time.json", 0L);

        public override IEnumerable<string> Hosts
        {
            get { return new[] { "scbe.example", "staging.scbe.example", "qa.scbe.example" }; }
        }

        public override ServerResponse Handle(ServerRequest request)
        {
            if (!request.Path.StartsWith(Root, StringComparison.Ordinal))
            {
                return Error(404, "NOT_FOUND", "No such resource");
            }
            string authorization = request.Header("Authorization") ?? "";
            string user = authorization.StartsWith("Bearer ", StringComparison.Ordinal) ? Tokens.UserOf(authorization.Substring(7).Trim()) : null;
            if (user == null)
            {
                return Error(401, "TOKEN_INVALID", "Sign in again");
            }
            string[] parts = request.Path.Substring(Root.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(HttpUtility.UrlDecode).ToArray();
            ServerResponse response;
            lock (objects)
            {
                response = Answer(request, user, parts);
                if (request.Method != "GET")
                {
                    ServerState.Save("sync.json", objects);
                    ServerState.Save("sync-time.json", lastTime);
                }
            }
            // The client takes the next "since" from the Date header.
            response.Headers["Date"] = DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture);
            return response;
        }

        private ServerResponse Answer(ServerRequest request, string user, string[] parts)
        {
            if (parts.Length == 2 && parts[0] == "userData" && request.Method == "DELETE")
            {
                Store(user, parts[1]).Clear();
                return Json(200, new JsonObject());
            }
            if (parts.Length == 1 && request.Method == "GET")
            {
                return List(request, Store(user, parts[0]));
            }
            if (parts.Length == 1 && request.Method == "POST")
            {
                return Create(request, user, parts[0]);
            }
            if (parts.Length == 2)
            {
                var stored = Find(user, parts[0], parts[1]);
                if (stored == null)
                {
                    return Error(404, "NOT_FOUND", "No " + parts[0] + " " + parts[1]);
                }
                switch (request.Method)
                {
                    case "GET":
                        return Json(200, stored);
                    case "PUT":
                        var sent = Parse(request.BodyText) as JsonObject;
                        if (sent == null)
                        {
                            return Error(400, "BAD_REQUEST", "The body is no object");
                        }
                        foreach (var field in sent.ToList())
                        {
                            if (field.Key != "id" && field.Key != "creatorId" && field.Key != "createdTime")
                            {
                                stored[field.Key] = field.Value == null ? null : field.Value.DeepClone();
                            }
                        }
                        stored["updatedTime"] = Now();
                        return Json(200, stored);
                    case "DELETE":
                        Store(user, parts[0]).Remove(stored);
                        return Json(200, new JsonObject());
                }
            }
            if (parts.Length == 4 && (request.Method == "PUT" || request.Method == "DELETE"))
            {
                // /<collection type>/<collection id>/<member type>/<member id>: membership of a collection.
                var member = Find(user, parts[2], parts[3]);
                if (member == null || Find(user, parts[0], parts[1]) == null)
                {
                    return Error(404, "NOT_FOUND", "No such collection or member");
                }
                var ids = (member["collectionId"] as JsonArray) ?? new JsonArray();
                var kept = new JsonArray(ids.Select(i => (string)i).Where(i => i != parts[1]).Select(i => (JsonNode)JsonValue.Create(i)).ToArray());
                if (request.Method == "PUT")
                {
                    kept.Add(parts[1]);
                }
                member["collectionId"] = kept;
                member["updatedTime"] = Now();
                return Json(200, member);
            }
            return Error(405, "NOT_SUPPORTED", request.Method + " " + request.Path);
        }

        /// <summary>
        /// A page of the user's objects (startIndex, count) that match the q filter ("field=value&amp;...")
        /// and, with since, changed after it (milliseconds).
        /// </summary>
        private ServerResponse List(ServerRequest request, List<JsonObject> all)
        {
            var query = request.Query;
            var filter = HttpUtility.ParseQueryString(query["q"] ?? "");
            long since = long.TryParse(query["since"], out since) ? since : 0;
            int start = int.TryParse(query["startIndex"], out start) ? start : 0;
            int count = int.TryParse(query["count"], out count) ? count : 50;
            var found = all.Where(o => filter.AllKeys.Where(k => k != null).All(k => Matches(o[k], filter[k])))
                .Where(o => since <= 0 || (long)o["updatedTime"] > since)
                .ToList();
            var page = found.Skip(start).Take(count).Select(o => o.DeepClone()).ToArray();
            return Json(200, new JsonObject
            {
                ["total"] = found.Count,
                ["startIndex"] = start,
                ["count"] = page.Length,
                ["data"] = new JsonArray(page),
            });
        }

        /// <summary>A field matches its value, or holds it in a list; an absent flag reads as false.</summary>
        private static bool Matches(JsonNode field, string value)
        {
            if (field == null)
            {
                return value == "false";
            }
            var list = field as JsonArray;
            if (list != null)
            {
                return list.Any(item => item != null && Text(item) == value);
            }
            return Text(field) == value;
        }

        private static string Text(JsonNode node)
        {
            var value = node.AsValue();
            string text;
            return value.TryGetValue(out text) ? text : node.ToJsonString();
        }

        /// <summary>One object, or several under "data" (answered with "data" and "errors").</summary>
        private ServerResponse Create(ServerRequest request, string user, string type)
        {
            var sent = Parse(request.BodyText) as JsonObject;
            if (sent == null)
            {
                return Error(400, "BAD_REQUEST", "The body is no object");
            }
            var many = sent["data"] as JsonArray;
            var created = new JsonArray();
            foreach (var item in many == null ? new JsonNode[] { sent } : many.ToArray())
            {
                var obj = item == null ? new JsonObject() : (JsonObject)item.DeepClone();
                string id = obj["id"] == null ? null : Text(obj["id"]);
                if (string.IsNullOrEmpty(id))
                {
                    obj["id"] = Guid.NewGuid().ToString("N");
                }
                else if (Find(user, type, id) != null)
                {
                    return Error(409, "CONFLICT", "The " + type + " " + id + " exists");
                }
                obj.Remove("instanceId");
                obj["creatorId"] = user;
                obj["createdTime"] = Now();
                obj["updatedTime"] = (long)obj["createdTime"];
                Store(user, type).Add(obj);
                created.Add(obj.DeepClone());
            }
            if (many == null)
            {
                return Json(201, created[0]);
            }
            return Json(201, new JsonObject { ["data"] = created, ["errors"] = new JsonArray() });
        }

        private List<JsonObject> Store(string user, string type)
        {
            List<JsonObject> list;
            string key = user + "/" + type;
            if (!objects.TryGetValue(key, out list))
            {
                objects[key] = list = new List<JsonObject>();
            }
            return list;
        }

        private JsonObject Find(string user, string type, string id)
        {
            return Store(user, type).FirstOrDefault(o => o["id"] != null && Text(o["id"]) == id);
        }

        /// <summary>Milliseconds since 1970, rising with each change.</summary>
        private long Now()
        {
            lastTime = Math.Max(lastTime + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            return lastTime;
        }

        private static JsonNode Parse(string text)
        {
            try
            {
                return JsonNode.Parse(text);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static ServerResponse Json(int status, JsonNode body)
        {
            return ServerResponse.Text(status, body.ToJsonString());
        }

        private static ServerResponse Error(int status, string code, string message)
        {
            return Json(status, new JsonObject { ["errorCode"] = code, ["errorMessage"] = message });
        }
    }
}
