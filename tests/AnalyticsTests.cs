using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using HERE.Analytics;
using HERE.Analytics.Model;
using HERE.Analytics.Settings;
using HERE.Analytics.Util;
using Newtonsoft.Json.Linq;
using Xunit;
using EventType = HERE.Analytics.AnalyticsEvent.EventType;

namespace Tests
{
    [Collection("IsolatedStorage")]
    public class AnalyticsTests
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

        /// <summary>Records what the session hands to its client.</summary>
        private sealed class RecordingClient : IClient
        {
            public readonly List<string> Tracked = new List<string>();
            public readonly List<SerializeableDictionary> Properties = new List<SerializeableDictionary>();
            public bool Running { get; set; }
            public bool IsOnline { get; set; }
            public void Track(string userId, string hereSessionId, string eventName, SerializeableDictionary properties, Options options) { Tracked.Add(eventName + ":" + userId); Properties.Add(properties); }
            public Task FlushAsync() { return Task.CompletedTask; }
            public Task RefreshPersistentSendQueueAsync() { return Task.CompletedTask; }
            public void ClearSendingQueue() { }
            public void Dispose() { }
        }

        /// <summary>Fresh local storage and settings for each test.</summary>
        private static IPlatformInformationService SetUp()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", Path.Combine(Path.GetTempPath(), "analytics-" + Guid.NewGuid().ToString("N")));
            var platform = new TestPlatform();
            Injection.RegisterSingletonInstance<IPlatformInformationService>(platform);
            Injection.RegisterSingletonInstance<ISettings>(new StoredSettings());
            return platform;
        }

        [Fact]
        public async Task SessionEventsArePostedInABatchOnFlush()
        {
            var platform = SetUp();
            int port;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var bodies = new ConcurrentQueue<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var serving = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        bodies.Enqueue(context.Request.Url.AbsolutePath + " " + await reader.ReadToEndAsync());
                    }
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            });

            var config = new Config { Host = "http://127.0.0.1:" + port };
            using (var session = new SessionClient(config, platform, new NoLocation(), "test-write-key"))
            {
                await session.TrackInCurrentContextAsync(new AnalyticsEvent { Type = EventType.StartSession, HereKind = "AppUsage", CurrentScreen = "Main" });
                await session.TrackInCurrentContextAsync(new AnalyticsEvent { Type = EventType.UserActivity, EventId = "Tap", HereKind = "AppUsage", CurrentScreen = "Main" });
                await session.FlushAsync().WaitAsync(TimeSpan.FromSeconds(20));
            }
            listener.Stop();

            var batch = bodies.Where(b => b.StartsWith("/v1/import ")).Select(b => JObject.Parse(b.Substring(11))).ToList();
            Assert.All(batch, b => Assert.Equal("test-write-key", (string)b["writeKey"]));
            var events = batch.SelectMany(b => b["batch"]).ToList();
            Assert.Equal(new[] { "StartSession", "Tap" }, events.Select(e => (string)e["event"]));
            Assert.Equal(events[0]["userId"], events[1]["userId"]);
        }

        [Fact]
        public void QueuedTrackEventKeepsItsSessionWhenReadBack()
        {
            var stored = new MemoryStream();
            using (var writer = new BinaryWriter(stored, System.Text.Encoding.UTF8, true))
                new Track("user-1", "session-1", "Tap", null, new Options()).Serialize(writer);
            stored.Position = 0;

            var restored = Assert.IsType<Track>(BaseAnalyticsEvent.DeserializeFrom(new BinaryReader(stored)));

            Assert.Equal("session-1", restored.HereSessionId);
            Assert.Equal("user-1", restored.UserId);
            Assert.Equal("Tap", restored.EventName);
        }

        [Fact]
        public async Task FirstEventOnANewScreenNamesTheScreenBeforeIt()
        {
            var platform = SetUp();
            var client = new RecordingClient();
            var session = new SessionClient(new Config(), platform, new NoLocation(), client);

            await session.TrackInCurrentContextAsync(new AnalyticsEvent { Type = EventType.UserActivity, EventId = "Tap", HereKind = "AppUsage", CurrentScreen = "Main" });
            await session.TrackInCurrentContextAsync(new AnalyticsEvent { Type = EventType.UserActivity, EventId = "Tap", HereKind = "AppUsage", CurrentScreen = "Settings" });
            await session.TrackInCurrentContextAsync(new AnalyticsEvent { Type = EventType.UserActivity, EventId = "Tap", HereKind = "AppUsage", CurrentScreen = "Settings" });

            Assert.Equal(3, client.Properties.Count);
            Assert.False(client.Properties[0].ContainsKey("previousScreenName"));
            Assert.Equal("Main", client.Properties[1]["previousScreenName"]);
            Assert.Equal("Main", client.Properties[2]["previousScreenName"]);
        }

        [Fact]
        public async Task OptedOutSessionSendsOnlyEventsMarkedToGoAnyway()
        {
            var platform = SetUp();
            var settings = Injection.Resolve<ISettings>();
            await settings.InitializeAsync();
            settings.OptOut = true;
            var client = new RecordingClient();
            var session = new SessionClient(new Config(), platform, new NoLocation(), client);

            await session.TrackInCurrentContextAsync(new AnalyticsEvent { Type = EventType.UserActivity, EventId = "Tap", HereKind = "AppUsage" });
            await session.TrackInCurrentContextAsync(new AnalyticsEvent { Type = EventType.UserActivity, EventId = "Survey", HereKind = "AppUsage", SendEvenIfOptOut = true });

            var tracked = Assert.Single(client.Tracked);
            Assert.StartsWith("Survey:", tracked);
            Assert.NotEqual("Survey:", tracked);
        }
    }
}
