using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using HERE.Analytics;
using HERE.Analytics.Model;
using HERE.Analytics.Settings;
using HERE.Analytics.Util;
using Servers;
using Xunit;
using EventType = HERE.Analytics.AnalyticsEvent.EventType;

namespace Tests
{
    [Collection("IsolatedStorage")]
    public class AnalyticsJobsTests
    {
        private sealed class TestPlatform : IPlatformInformationService
        {
            public Device DeviceInfo { get; } = new Device { Model = "Test", Manufacturer = "Test" };
            public Network NetworkInfo { get; } = new Network { Carrier = "None" };
            public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo { Version = "1.0.0.0" };
            public Display DisplayInfo { get; } = new Display { Width = 480, Height = 800 };
            public string LanguageCode { get { return "en-US"; } }
            public HERE.Analytics.Model.OperatingSystem OperatingSystemInfo { get; } = new HERE.Analytics.Model.OperatingSystem();
            public Orientation ScreenOrientation { get { return Orientation.Portrait; } }
            public Wifi Wifi { get; } = new Wifi();
            public bool IsNacOptedOut { get { return false; } }
        }

        private sealed class NoLocation : IUserLocationResolver
        {
            public bool Running { get; set; }
            public Task<Location> RetrieveUserLocationAsync(CancellationToken cancellationToken) { return Task.FromResult<Location>(null); }
        }

        /// <summary>
        /// The analytics replacement on a loopback port: each request goes to its Handle, except that the first
        /// <see cref="Refuse"/> posts are answered 503, as a backend that is down would.
        /// </summary>
        private sealed class LoopbackAnalytics : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly AnalyticsServer server = new AnalyticsServer();
            public int Refuse;
            public int Refused;
            public readonly string Host;

            public LoopbackAnalytics()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Host = "http://127.0.0.1:" + port;
                listener.Prefixes.Add(Host + "/");
                listener.Start();
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    var request = new ServerRequest { Method = context.Request.HttpMethod, Host = "analytics.example", Target = context.Request.Url.PathAndQuery };
                    using (var body = new MemoryStream()) { await context.Request.InputStream.CopyToAsync(body); request.Body = body.ToArray(); }
                    var response = Interlocked.Increment(ref Refused) <= Refuse ? ServerResponse.Text(503, "") : server.Handle(request);
                    context.Response.StatusCode = response.Status;
                    context.Response.ContentType = response.ContentType;
                    await context.Response.OutputStream.WriteAsync(response.Body, 0, response.Body.Length);
                    context.Response.Close();
                }
            }

            public void Dispose() { listener.Stop(); }
        }

        private static IPlatformInformationService SetUp()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", Path.Combine(Path.GetTempPath(), "analytics-jobs-" + Guid.NewGuid().ToString("N")));
            lock (AnalyticsServer.Events) AnalyticsServer.Events.Clear();
            var platform = new TestPlatform();
            Injection.RegisterSingletonInstance<IPlatformInformationService>(platform);
            Injection.RegisterSingletonInstance<ISettings>(new StoredSettings());
            return platform;
        }

        private static List<string> ReceivedNames()
        {
            lock (AnalyticsServer.Events) return AnalyticsServer.Events.Select(e => e.GetProperty("event").GetString()).ToList();
        }

        private static AnalyticsEvent Event(EventType type, string id = null)
        {
            return new AnalyticsEvent { Type = type, EventId = id, HereKind = "AppUsage", CurrentScreen = "Main" };
        }

        [Fact]
        public async Task BatchRefusedOnceIsSentAgainWhole()
        {
            var platform = SetUp();
            using (var backend = new LoopbackAnalytics { Refuse = 1 })
            using (var session = new SessionClient(new Config { Host = backend.Host }, platform, new NoLocation(), "test-write-key"))
            {
                await session.TrackInCurrentContextAsync(Event(EventType.StartSession));
                await session.TrackInCurrentContextAsync(Event(EventType.UserActivity, "Tap"));
                await session.FlushAsync().WaitAsync(TimeSpan.FromSeconds(20));

                Assert.True(backend.Refused > 1);
                Assert.Equal(new[] { "StartSession", "Tap" }, ReceivedNames());
            }
        }

        [Fact]
        public async Task QueueSavedAfterRefusedPostsIsSentAtTheNextStart()
        {
            var platform = SetUp();
            using (var backend = new LoopbackAnalytics { Refuse = int.MaxValue })
            {
                var config = new Config { Host = backend.Host };
                var client = new Client("test-write-key", config, platform);
                using (var session = new SessionClient(config, platform, new NoLocation(), client))
                {
                    await session.TrackInCurrentContextAsync(Event(EventType.StartSession));
                    await session.TrackInCurrentContextAsync(Event(EventType.UserActivity, "Tap"));
                    var flush = client.FlushAsync();
                    for (int i = 0; i < 200 && backend.Refused < 2; i++) await Task.Delay(50);
                    // The phone goes offline: the batch being posted comes back to the queue.
                    session.IsOnline = false;
                    for (int refused = -1; refused != backend.Refused; ) { refused = backend.Refused; await Task.Delay(200); }
                    await session.TrackInCurrentContextAsync(Event(EventType.AppClosed));
                }
                Assert.Empty(ReceivedNames());

                backend.Refuse = 0;
                using (var session = new SessionClient(config, platform, new NoLocation(), "test-write-key"))
                {
                    await session.TrackInCurrentContextAsync(Event(EventType.StartSession));
                    await session.FlushAsync().WaitAsync(TimeSpan.FromSeconds(20));
                }
                Assert.Equal(new[] { "StartSession", "Tap", "AppClosed", "StartSession" }, ReceivedNames());
            }
        }

        [Fact]
        public async Task PlaceSharedAfterReactivationIsThePlaceShown()
        {
            var folder = Path.Combine(Path.GetTempPath(), "servers-" + Guid.NewGuid().ToString("N"));
            ServersTests.Run("CydeNo.App", new[]
            {
                "until DisagreeButton 30000", "tap DisagreeButton", "wait 1000",
                "nav /PlaceDetails?placeId=0", "until Brandenburg Gate 30000", "nav /PlaceDetails?placeId=2", "until Alexanderplatz Cafe 30000",
                "deactivate", "activate tombstoned", "until Alexanderplatz Cafe 30000", "tap Menu item share", "until SharePage", "deactivate"
            }, folder: folder);

            // The maps app's saved queue goes to the server here, with the events' properties.
            var platform = SetUp();
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", Path.Combine(folder, "IsolatedStorage"));
            using (var backend = new LoopbackAnalytics())
            using (var session = new SessionClient(new Config { Host = backend.Host }, platform, new NoLocation(), "test-write-key"))
            {
                await session.TrackInCurrentContextAsync(Event(EventType.StartSession));
                await session.FlushAsync().WaitAsync(TimeSpan.FromSeconds(20));
            }
            List<string> shared;
            lock (AnalyticsServer.Events)
                shared = AnalyticsServer.Events.Where(e => e.GetProperty("event").GetString() == "SharePlace")
                    .Select(e => e.GetProperty("properties").GetProperty("PlaceId").GetString()).ToList();

            Assert.NotEmpty(shared);
            Assert.All(shared, id => Assert.Equal("2", id));
        }
    }

    /// <summary>
    /// The analytics jobs run in the start program with the proxy settings, as a user runs them; the start program
    /// prints each event the analytics replacement receives. The client sends a batch 30 s after its session starts
    /// (or at 20 events), so each run waits that long at its end.
    /// </summary>
    public static class AnalyticsRun
    {
        /// <summary>Runs the start program on the commands, then waits for the batch; answers what it printed.</summary>
        public static string Run(string app, params string[] commands)
        {
            return ServersTests.Run(app, commands.Concat(new[] { "wait 31000" }).ToArray());
        }

        /// <summary>The names of the events the server received, in order of arrival.</summary>
        public static List<string> Received(string output)
        {
            return Regex.Matches(output, @"^analytics: (\S+)", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
        }
    }

    public class DriveAnalyticsJobTests
    {
        [Fact]
        public void SessionEventsAndANavigationFailureReachTheServer()
        {
            var output = AnalyticsRun.Run(null, ServersTests.SkipFirstUse.Concat(new[]
            {
                "deactivate", "activate", "nav /Pages/NoSuchPage.xaml", "wait 500", "deactivate", "activate"
            }).ToArray());

            var received = AnalyticsRun.Received(output);
            var order = new[] { "StartSession", "Deactivate", "StartSession", "FatalException", "Deactivate", "StartSession" };
            int at = 0;
            foreach (var name in received)
                if (at < order.Length && name == order[at]) at++;
            Assert.True(at == order.Length, string.Join(", ", received));
        }
    }

    public class DriveFeedbackJobTests
    {
        [Fact]
        public void FeedbackWithAScoreIsSentOnceAndClosesTheTile()
        {
            var output = AnalyticsRun.Run(null, ServersTests.SkipFirstUse.Concat(new[]
            {
                "tap FeedbackTile", "until SendButton 30000", "tap SendButton", "tap HorizontalTrackOverlay", "type CommentsTextBox The voice is too quiet.",
                "tap SendButton", "until NavigationPage 30000", "tap FeedbackTile", "wait 500", "show"
            }).ToArray());

            Assert.Single(Regex.Matches(output, "message: Please tap to score"));
            Assert.Contains("page: Drive.Pages.NavigationPage", output);
            var received = AnalyticsRun.Received(output);
            Assert.Single(received, "NPS");
            Assert.Single(received, "NPSAmplitude");
        }
    }

    public class MapsAnalyticsJobTests
    {
        [Fact]
        public void SecondAppStartsItsSessionAndSends()
        {
            var output = AnalyticsRun.Run("CydeNo.App", "until DisagreeButton 30000", "tap DisagreeButton", "wait 1000");

            Assert.Equal("StartSession", AnalyticsRun.Received(output).FirstOrDefault());
        }
    }
}
