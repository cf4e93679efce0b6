using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EvvoLor;
using EvvoLor.DataModel;
using Servers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Favourites synced with the sync server replacement: the navigation program run in the start program with the
    /// proxy settings, and the sync library pointed (EVVOLOR_SERVICE_HOST) at a listener on 127.0.0.1 that hands its
    /// requests to the sync server.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class SyncJobsTests : IDisposable
    {
        private const string Password = "Secret-123";
        private static readonly HttpListener listener = new HttpListener();
        private static readonly string address;

        static SyncJobsTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(address + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public SyncJobsTests()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", Path.Combine(Path.GetTempPath(), "syncjobs-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("EVVOLOR_SERVICE_HOST", address);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EVVOLOR_SERVICE_HOST", null);
        }

        [Fact]
        public void SavedSpotListsAtOnceAndASecondSaveOfItIsRefused()
        {
            var output = Run(SignUpAndIn.Concat(new[]
            {
                "until SaveLocationTile 30000", "tap SaveLocationTile", "until Alexanderplatz 7 was saved 30000", "show", "wait 4000", "tap SaveLocationTile",
                "until Favorites 1 30000", "show", "wait 4000",
                "tap FavoritesTile", "until SyncButton 30000", "tap SyncButton", "wait 1500", "show"
            }).ToArray());

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("text: Alexanderplatz 7 was saved", shows[shows.Length - 3]);
            Assert.DoesNotContain("was saved", shows[shows.Length - 2]);
            Assert.Contains("page: Drive.Pages.FavoritesPage", shows[shows.Length - 1]);
            Assert.Single(Regex.Matches(shows[shows.Length - 1], "text: (Drive.Entities.Destination|Alexanderplatz 7)\r?\n"));
        }

        [Fact]
        public async Task RequestWithoutValidTokenIsRefusedAndALocalSaveWaitsForTheNextSync()
        {
            var client = new ScbeClient(ScbeEnvironment.Production) { UserId = "u-" + Guid.NewGuid().ToString("N"), BearerToken = "not-issued" };
            var place = new FavoritePlace { name = "Home", location = new Location { position = new EvvoLor.DataModel.GeoCoordinate { latitude = 52.5, longitude = 13.4 } } };

            var saved = new TaskCompletionSource<ScbeResponse<FavoritePlace>>();
            client.Register(place, r => saved.TrySetResult(r));
            var registered = await saved.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal(ScbeResponseStatus.Completed, registered.Status);
            Assert.True(registered.Data.localId > 0);

            var refused = await Synchronize(client);
            Assert.True(refused.Status == ScbeResponseStatus.Failure && refused.HttpStatusCode == 401);

            client.BearerToken = Tokens.Issue(client.UserId);
            Assert.Equal(ScbeResponseStatus.Completed, (await Synchronize(client)).Status);
            Assert.Contains("\"Home\"", Assert.Single(Remote(client.UserId, "favoritePlace")));
        }

        private static readonly string[] SignUpAndIn =
        {
            "until CreateAccountButton 30000", "tap CreateAccountButton", "until SignUpUsingEmailButton 30000", "tap SignUpUsingEmailButton",
            "until FirstNameTextBox 30000", "type FirstNameTextBox Ann", "type LastNameTextBox Lee",
            "type EmailTextBox ann@mail.example", "type PasswordTextBox " + Password, "tap NextButton", "until StartNowButton 30000", "tap StartNowButton",
            "until skip 30000",
            "tap LeftButton", "until download maps 30000", "tap LeftButton"
        };

        /// <summary>
        /// Runs the start program as the README starts it, with the proxy settings on a free port (its replacement
        /// servers answer the program's hosts) and the commands on its input; answers what it printed.
        /// </summary>
        private static string Run(string[] commands)
        {
            return ServersTests.Run(null, commands);
        }

        private static async Task<ScbeSynchronizeResponse<FavoritePlace>> Synchronize(ScbeClient client)
        {
            var done = new TaskCompletionSource<ScbeSynchronizeResponse<FavoritePlace>>();
            await Task.Run(() => client.Synchronize<FavoritePlace>(r => done.TrySetResult(r)));
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        /// <summary>The user's objects of the type that the sync server holds, as JSON.</summary>
        private static List<string> Remote(string user, string type)
        {
            var reply = Send(user, "GET", type + "?q=" + Uri.EscapeDataString("creatorId=" + user), null);
            Assert.Equal(200, reply.Status);
            return System.Text.Json.Nodes.JsonNode.Parse(reply.Body)["data"].AsArray().Select(o => o.ToJsonString()).ToList();
        }

        private static ServerResponse Send(string user, string method, string target, string body)
        {
            return Replacements.For("scbe.example").Handle(Request(method, "scbe.example", "/scbe/v20/" + target, "Bearer " + Tokens.Issue(user), body));
        }

        private static ServerRequest Request(string method, string host, string target, string authorization, string body)
        {
            var request = new ServerRequest { Method = method, Host = host, Target = target, Body = Encoding.UTF8.GetBytes(body ?? "") };
            request.Headers["Content-Type"] = "application/json";
            if (authorization != null)
                request.Headers["Authorization"] = authorization;
            return request;
        }

        /// <summary>Hands each request to the sync server replacement, as the proxy does for its host.</summary>
        private static async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                var request = context.Request;
                var sent = new ServerRequest
                {
                    Method = request.HttpMethod,
                    Host = "scbe.example",
                    Target = request.Url.PathAndQuery,
                    Body = Encoding.UTF8.GetBytes(new StreamReader(request.InputStream).ReadToEnd()),
                };
                foreach (string name in request.Headers)
                    sent.Headers[name] = request.Headers[name];
                var reply = Replacements.For(sent.Host).Handle(sent);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
        }
    }
}
