// Stand-in for the social network's profile service that the account's social sign-in asks (/me, /me/picture).
// A plain stand-in: an access token names its user (letters, digits, '.', '_', '-'), whose email is that name at
// social.example; no user has a picture of their own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class SocialServer : ReplacementServer
    {
        public override IEnumerable<string> Hosts { get { return new[] { "social.example" }; } }

        /// <summary>The email of the user the access token names, or null for a token that is not valid.</summary>
        public static string EmailOf(string accessToken)
        {
            bool valid = !string.IsNullOrEmpty(accessToken) && accessToken.All(c => char.IsAsciiLetterOrDigit(c) || c == '.' || c == '_' || c == '-');
            return valid ? accessToken.ToLowerInvariant() + "@social.example" : null;
        }

        public override ServerResponse Handle(ServerRequest request)
        {
            var query = request.Query;
            var email = EmailOf(query["access_token"]);
            if (email == null)
                return ServerResponse.Text(400, new JsonObject
                {
                    ["error"] = new JsonObject { ["message"] = "Invalid OAuth access token.", ["type"] = "OAuthException", ["code"] = 190 }
                }.ToJsonString());
            switch (request.Path)
            {
                case "/me":
                    var me = new JsonObject { ["id"] = email.Split('@')[0] };
                    if ((query["fields"] ?? "").Split(',').Contains("email"))
                        me["email"] = email;
                    return ServerResponse.Text(200, me.ToJsonString());
                case "/me/picture":
                    return ServerResponse.Text(200, new JsonObject
                    {
                        ["data"] = new JsonObject { ["url"] = "https://social.example/silhouette.png", ["is_silhouette"] = true, ["width"] = int.Parse(query["width"] ?? "50"), ["height"] = int.Parse(query["height"] ?? "50") }
                    }.ToJsonString());
                default:
                    return ServerResponse.Text(404, "{}");
            }
        }
    }
}
