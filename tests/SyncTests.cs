using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EvvoLor;
using EvvoLor.Async;
using EvvoLor.DataContext;
using EvvoLor.DataModel;
using Newtonsoft.Json.Linq;
using Xunit;
using V0 = EvvoLor.DataContext.Version0;

namespace Tests
{
    /// <summary>
    /// Tests that point PHONE_ISOLATED_STORAGE (a process-wide setting) at a folder of their own
    /// run alone, not beside other tests.
    /// </summary>
    [CollectionDefinition("IsolatedStorage", DisableParallelization = true)]
    public class IsolatedStorageCollection
    {
    }

    /// <summary>
    /// The sync library: the local store, its schema migration and the web service backend.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class SyncTests : IDisposable
    {
        private readonly string store = Path.Combine(Path.GetTempPath(), "sync-" + Guid.NewGuid().ToString("N"));

        public SyncTests()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", store);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EVVOLOR_SERVICE_HOST", null);
            Directory.Delete(store, true);
        }

        private static FavoritePlace Place(string name)
        {
            return new FavoritePlace { name = name, location = new Location { position = new EvvoLor.DataModel.GeoCoordinate { latitude = 52.5, longitude = 13.4 } } };
        }

        private static List<FavoritePlace> Local(ScbeClient client)
        {
            List<FavoritePlace> found = null;
            client.RetrieveAll<FavoritePlace>(r => found = r.Data, OperationScope.LocalScope);
            return found;
        }

        [Fact]
        public void LocalStore_KeepsCreatedUpdatedAndDeletedObjects_AcrossReopen()
        {
            var client = new ScbeClient { UserId = "user-1" };
            FavoritePlace home = Place("Home"), work = Place("Work");
            client.Register(home, r => Assert.Equal(ScbeResponseStatus.Completed, r.Status), OperationScope.LocalScope);
            client.Register(work, r => Assert.Equal(ScbeResponseStatus.Completed, r.Status), OperationScope.LocalScope);
            home.name = "Home sweet home";
            client.Update(home, r => Assert.Equal(ScbeResponseStatus.Completed, r.Status), OperationScope.LocalScope);
            client.Delete(work, r => Assert.Equal(ScbeResponseStatus.Completed, r.Status), OperationScope.LocalScope);

            var reopened = new ScbeClient { UserId = "user-1" };
            var place = Assert.Single(Local(reopened));
            Assert.Equal("Home sweet home", place.name);
            Assert.Equal(52.5, place.location.position.latitude);
            Assert.Equal(home.localId, reopened.LocalScbeObject<FavoritePlace>(home.localId).localId);
            Assert.Empty(Local(new ScbeClient { UserId = "user-2" }));
        }

        [Fact]
        public void Migration_FromVersion0_ReachesCurrentVersionWithRows()
        {
            var old = new V0.MelsanorDataContextVersion0(MelsanorDataContextBase.DBDefaultConnectionString);
            old.CreateDatabase(0);
            old.DataObjects.InsertOnSubmit(new V0.MelsanorDataObject { type = "favoritePlace", id = "srv-9", data = "{\"id\":\"srv-9\",\"name\":\"Old home\"}" });
            old.SyncRecords.InsertOnSubmit(new V0.MelsanorSyncRecord { type = "favoritePlace", lastSyncTime = 1234 });
            old.SubmitChanges();

            var client = new ScbeClient { UserId = "" };

            Assert.Equal(DatabaseVersion.LatestVersion, new MelsanorDataContext().CurrentSchemaVersion);
            Assert.Equal("Old home", Assert.Single(Local(client)).name);
            Assert.Equal(1234, client.RetrieveLastSyncTime<FavoritePlace>());
        }

        [Fact]
        public async Task WebService_PushesAndPullsObjects_AndReportsARefusedRequest()
        {
            using (var server = new SyncServer())
            {
                Environment.SetEnvironmentVariable("EVVOLOR_SERVICE_HOST", server.Address);
                server.Objects.Add(new JObject { ["id"] = "srv-1", ["clientId"] = "other-device", ["creatorId"] = "user-1", ["name"] = "Office" });
                var client = new ScbeClient(ScbeEnvironment.Production) { UserId = "user-1", BearerToken = "token" };
                client.Register(Place("Home"), r => { }, OperationScope.LocalScope);

                var synced = await Synchronize(client);

                Assert.Equal(ScbeResponseStatus.Completed, synced.Status);
                Assert.Contains(server.Objects, o => (string)o["name"] == "Home" && (string)o["id"] != null);
                Assert.Equal(new[] { "Home", "Office" }, Local(client).Select(p => p.name).OrderBy(n => n));
                Assert.All(Local(client), p => Assert.NotNull(p.id));
                Assert.Equal("Bearer token", server.Authorization);

                server.Refuse = true;
                var refused = await Synchronize(client);

                Assert.True(refused.Status == ScbeResponseStatus.Failure && refused.HttpStatusCode == 401);
                Assert.Equal("TOKEN_EXPIRED", refused.ServerErrorCode);
            }
        }

        [Fact]
        public async Task AsyncCall_FailsWhenTheClientMethodThrows_AndTheNextCallStillRuns()
        {
            var client = new ScbeClient { UserId = "user-1" };
            client.Register(Place("Home"), r => { }, OperationScope.LocalScope);

            // The list overload throws on a null entry instead of dispatching an error.
            var failing = client.RegisterAsync(new List<FavoritePlace> { null });

            Assert.Same(failing, await Task.WhenAny(failing, Task.Delay(TimeSpan.FromSeconds(5))));
            await Assert.ThrowsAsync<NullReferenceException>(() => failing);
            var listed = await client.RetrieveAllAsync<FavoritePlace>();
            Assert.Equal("Home", Assert.Single(listed.Data).name);
        }

        private static async Task<ScbeSynchronizeResponse<FavoritePlace>> Synchronize(ScbeClient client)
        {
            var done = new TaskCompletionSource<ScbeSynchronizeResponse<FavoritePlace>>();
            await Task.Run(() => client.Synchronize<FavoritePlace>(r => done.TrySetResult(r)));
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// Sync endpoint on 127.0.0.1: keeps the objects it is sent and lists them back.
        /// </summary>
        private sealed class SyncServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly List<JObject> Objects = new List<JObject>();
            public bool Refuse;
            public string Authorization;
            public string Address;

            public SyncServer()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Address);
                listener.Start();
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                    var request = context.Request;
                    Authorization = request.Headers["Authorization"];
                    string reply;
                    lock (Objects)
                    {
                        reply = Refuse ? null : Answer(request.HttpMethod, new StreamReader(request.InputStream).ReadToEnd(), request.QueryString);
                    }
                    context.Response.StatusCode = Refuse ? 401 : 200;
                    var body = System.Text.Encoding.UTF8.GetBytes(reply ?? "{\"errorCode\":\"TOKEN_EXPIRED\",\"errorMessage\":\"Sign in again\"}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }

            private string Answer(string method, string body, System.Collections.Specialized.NameValueCollection query)
            {
                if (method == "GET")
                {
                    int start = int.Parse(query["startIndex"] ?? "0"), count = int.Parse(query["count"] ?? "50");
                    var page = Objects.Skip(start).Take(count).ToList();
                    return new JObject { ["total"] = Objects.Count, ["startIndex"] = start, ["count"] = page.Count, ["data"] = new JArray(page) }.ToString();
                }
                var sent = JObject.Parse(body);
                var items = sent["data"] is JArray list ? list.Cast<JObject>().ToList() : new List<JObject> { sent };
                foreach (var item in items)
                {
                    item["id"] = "srv-" + (Objects.Count + 1);
                    item["creatorId"] = "user-1";
                    Objects.Add(item);
                }
                return sent["data"] != null ? new JObject { ["data"] = new JArray(items) }.ToString() : items[0].ToString();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
