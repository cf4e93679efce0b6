// Stand-in for the outside servers: the shape every replacement server behind the loopback proxy shares.
// A replacement answers the hosts it names; the proxy hands it each request that it receives for one of them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;

namespace Servers
{
    public sealed class ServerRequest
    {
        public string Method;
        public string Host;
        /// <summary>The path with its query, as sent (e.g. "/scbe/v20/favorites?since=3").</summary>
        public string Target;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];

        public string Path { get { int q = Target.IndexOf('?'); return q < 0 ? Target : Target.Substring(0, q); } }
        public NameValueCollection Query { get { int q = Target.IndexOf('?'); return HttpUtility.ParseQueryString(q < 0 ? "" : Target.Substring(q + 1)); } }
        public string BodyText { get { return Encoding.UTF8.GetString(Body); } }
        public string Header(string name) { string value; return Headers.TryGetValue(name, out value) ? value : null; }
    }

    public sealed class ServerResponse
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];

        public static ServerResponse Text(int status, string body, string contentType = "application/json; charset=utf-8")
        {
            return new ServerResponse { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(body ?? "") };
        }
    }

    public abstract class ReplacementServer
    {
        /// <summary>The host names (no port) that this server answers.</summary>
        public abstract IEnumerable<string> Hosts { get; }
        public abstract ServerResponse Handle(ServerRequest request);
    }

    /// <summary>The access tokens that the account replacement hands out, shared by the servers that check them.</summary>
    public static class Tokens
    {
        private static readonly Dictionary<string, string> users = ServerState.Load("tokens.json", new Dictionary<string, string>());

        public static string Issue(string userId)
        {
            lock (users) { string token = Guid.NewGuid().ToString("N"); users[token] = userId; ServerState.Save("tokens.json", users); return token; }
        }

        /// <summary>The user the token was issued to, or null for an unknown token.</summary>
        public static string UserOf(string token)
        {
            lock (users) { string user; return token != null && users.TryGetValue(token, out user) ? user : null; }
        }
    }

    public static class Replacements
    {
        /// <summary>Every replacement server, one instance each for the process.</summary>
        public static readonly List<ReplacementServer> All = new List<ReplacementServer>
        {
            new AccountServer(),
            new SocialServer(),
            new SearchServer(),
            new AnalyticsServer(),
            new SyncServer(),
            new ShortLinkServer(),
            new VenueServer(),
            new AdsServer(),
            new PlacesServer(),
        };

        public static ReplacementServer For(string host)
        {
            return All.FirstOrDefault(s => s.Hosts.Any(h => string.Equals(h, host, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
