// Stand-in for the vendor map engine: the commute engine (places, commutes, their tracks and suggestions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;
using Windows.UI;
using Newtonsoft.Json;

namespace Nokia.CALTATO
{
    public interface IAddress
    {
        string City { get; }
        string Country { get; }
        string CountryCode { get; }
        string County { get; }
        string District { get; }
        string House { get; }
        string Neighborhood { get; }
        string PostalCode { get; }
        string StateCode { get; }
        string Street { get; }
    }

    /// <summary>Reads a stored interface-typed value as the given class.</summary>
    internal class ConcreteConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return true; }
        public override bool CanWrite { get { return false; } }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) { return serializer.Deserialize<T>(reader); }
    }

    /// <summary>
    /// Address of a place. Seen only by the places wrappers (InternalsVisibleTo): the vendor ships it
    /// with the places component, whose name would clash with the apps' own Address types elsewhere.
    /// </summary>
    internal class Address : IAddress
    {
        public Address() { }

        internal Address(PlaceRecord p)
        {
            City = p.City; Country = p.Country; CountryCode = p.CountryCode; County = p.State; District = p.District; State = p.State;
            House = p.House; Neighborhood = p.District; PostalCode = p.PostalCode; StateCode = p.StateCode; Street = p.Street;
            Text = string.Join(", ", new[] { (p.Street + " " + p.House).Trim(), (p.PostalCode + " " + p.City).Trim(), p.Country }.Where(x => !string.IsNullOrEmpty(x)));
        }

        public string City { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string County { get; set; }
        public string District { get; set; }
        public string Floor { get; set; }
        public string House { get; set; }
        public string Neighborhood { get; set; }
        public string PostalCode { get; set; }
        public string State { get; set; }
        public string StateCode { get; set; }
        public string Street { get; set; }
        public string Suite { get; set; }
        public string Text { get; set; }
    }

    public interface IMyPlace
    {
        uint Id { get; }
        string Name { get; }
        IGeoCoordinates Coordinates { get; }
        IAddress Address { get; }
        string FavouriteId { get; }
    }

    internal class MyPlace : IMyPlace
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        [JsonConverter(typeof(ConcreteConverter<GeoCoordinates>))] public IGeoCoordinates Coordinates { get; set; }
        [JsonConverter(typeof(ConcreteConverter<Address>))] public IAddress Address { get; set; }
        public string FavouriteId { get; set; }
    }

    public interface ITrack
    {
        uint Id { get; }
        string Name { get; }
        /// <summary>Length in metres.</summary>
        uint Length { get; }
        TimeSpan TravelTime { get; }
        TimeSpan EstimatedTime { get; }
        bool IsBlocking { get; }
        IList<ITrafficLevelSection> TrafficLevelGraph { get; }
    }

    /// <summary>A stretch of a track with one traffic level, as a share of the track's length.</summary>
    public interface ITrafficLevelSection
    {
        TrafficLevel Level { get; }
        double PercentLength { get; }
    }

    internal class TrafficLevelSection : ITrafficLevelSection
    {
        public TrafficLevel Level { get; set; }
        public double PercentLength { get; set; }
    }

    internal class Track : ITrack
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public uint Length { get; set; }
        public TimeSpan TravelTime { get; set; }
        public TimeSpan EstimatedTime { get; set; }
        public bool IsBlocking { get; set; }
        public IList<ITrafficLevelSection> TrafficLevelGraph { get; set; }
        internal IRoute Route { get; set; }
    }

    public interface ICommute
    {
        uint Id { get; }
        IMyPlace Start { get; }
        IMyPlace End { get; }
        IList<ITrack> Tracks { get; }
        string DestinationName { get; }
        /// <summary>Unix time (seconds) the commute was made for.</summary>
        long CreatedTime { get; }
        /// <summary>Mean travel time of the tracks in seconds.</summary>
        double AverageTime { get; }
        IGeoRect BoundingBox { get; }
    }

    internal class Commute : ICommute
    {
        public uint Id { get; set; }
        public IMyPlace Start { get; set; }
        public IMyPlace End { get; set; }
        public IList<ITrack> Tracks { get; set; }
        public string DestinationName { get { return End.Name; } }
        public long CreatedTime { get; set; }
        public double AverageTime { get { return Tracks.Count == 0 ? 0 : Tracks.Average(t => t.TravelTime.TotalSeconds); } }
        public IGeoRect BoundingBox { get { return GeoRect.Around(new[] { Start.Coordinates, End.Coordinates }); } }
    }

    public interface ICommuteCreatedArgs
    {
        ICommute Commute { get; }
        MyRouteError Error { get; }
        bool UserCreatedCommute { get; }
    }

    internal class CommuteCreatedArgs : ICommuteCreatedArgs
    {
        public ICommute Commute { get; set; }
        public MyRouteError Error { get; set; }
        public bool UserCreatedCommute { get; set; }
    }

    public interface IAssistanceEnteredArgs { ICommute Commute { get; } }
    public interface IAssistanceUpdatedArgs { IList<IAssistanceTrackInfo> Esimations { get; } }
    public interface IAssistanceTrackInfo { ITrack Track { get; } bool IsBlocked { get; } TimeSpan RemainingTime { get; } double RemainingDistance { get; } double RemainingDecisionPointDistance { get; } }
    public interface ITrafficUpdatedArgs { uint RequestId { get; } uint CommuteId { get; } MyRouteError Error { get; } }

    internal class AssistanceEnteredArgs : IAssistanceEnteredArgs { public ICommute Commute { get; set; } }
    internal class AssistanceUpdatedArgs : IAssistanceUpdatedArgs { public IList<IAssistanceTrackInfo> Esimations { get; set; } }

    internal class AssistanceTrackInfo : IAssistanceTrackInfo
    {
        public ITrack Track { get; set; }
        public bool IsBlocked { get { return Track.IsBlocking; } }
        public TimeSpan RemainingTime { get; set; }
        public double RemainingDistance { get; set; }
        public double RemainingDecisionPointDistance { get; set; }
    }

    internal class TrafficUpdatedArgs : ITrafficUpdatedArgs
    {
        public uint RequestId { get; set; }
        public uint CommuteId { get; set; }
        public MyRouteError Error { get; set; }
    }

    public interface IMyRoute
    {
        bool Enabled { get; set; }
        IList<ICommute> Commutes { get; }
        event EventHandler<ICommuteCreatedArgs> CommuteCreated;
        event EventHandler<ICommuteCreatedArgs> CommuteCreatedEvent;
        event EventHandler<MyRouteError> PullCompleted;
        event EventHandler<MyRouteError> PushCompleted;
        event EventHandler<MyRouteError> DeleteRemoteDataCompleted;
        event EventHandler<MyRouteError> SynchronizeCanceled;
        event EventHandler<MyRouteError> CatalogDownloadFinished;
        event EventHandler<ITrafficUpdatedArgs> TrafficUpdated;
        event EventHandler<IAssistanceEnteredArgs> AssistanceEnteredEvent;
        event EventHandler<IAssistanceUpdatedArgs> AssistanceUpdatedEvent;
        event EmptyEventHandler AssistanceLostEvent;
        void Initialize(string folder);
        void CreatePlace(GeoCoordinates center, string name, string favouriteId, out IMyPlace place);
        IList<IMyPlace> GetPlaces();
        void RenamePlace(IMyPlace place, string name);
        void DeletePlace(IMyPlace place);
        void SetPlaceFavourite(IMyPlace place, string favouriteId);
        uint CreateCommute(IMyPlace start, IMyPlace end, long startTime);
        void CancelCommuteCreation();
        bool DeleteCommute(ICommute commute);
        ICommute GetCommuteById(uint id);
        IList<ICommute> GetCommutesStartingNear(GeoCoordinates position);
        IList<ICommute> SuggestCommutes(IGeoCoordinates position, long unixTime);
        uint UpdateTraffic(ICommute commute);
        void CancelTraffic();
        void CancelTraffic(uint requestId);
        MyRouteError Pull();
        MyRouteError Push();
        MyRouteError DeleteRemoteData();
        MyRouteError CancelSynchronize();
        void DeleteLocalData();
        MyRouteError Poll();
        void SetScbeOptions(string url, string user, string token);
        bool IsCatalogAvailable();
        void RequestCatalogDownload();
        long GetCatalogLastUpdateUtcDateTime();
        bool GetMccAvailability(string mcc);
        void StartAssistance(ICommute commute);
        void StopAssistance();
        bool ShowTrackInAssistance(ITrack track, TrackOrder order);
        bool HideTrackInAssistance(ITrack track);
        void SetUserPreferredTrackInAssistance(ITrack track);
        void SetTrackColorsInAssistance(TrackOrder track, Color fill, Color outline);
        void SetTrackColorsInOverview(TrackOrder track, Color fill, Color outline);
        void SetTrafficColorsInOverview(TrafficLevel level, Color fill, Color outline);
    }

    /// <summary>
    /// Keeps the places and commutes it is given (in memory). A commute's track is the route between
    /// its places; suggestions are the commutes that start within reach of a position, the one whose
    /// time of day is nearest first. Pull, push and remote delete exchange the data, as one object of the
    /// user's, with the sync server given in SetScbeOptions.
    /// </summary>
    public class MyRoute : IMyRoute
    {
        /// <summary>Distance in metres from a commute's start within which it is suggested.</summary>
        public const double SuggestReach = 2000;
        private readonly List<ICommute> commutes = new List<ICommute>();
        private readonly List<IMyPlace> places = new List<IMyPlace>();
        private string store;

        public MyRoute() { Initialize("MyRoute"); }
        private uint lastId;
        private ICommute assisted;
        private bool following;
        private int syncing;
        private readonly Dictionary<string, Color[]> colors = new Dictionary<string, Color[]>();

        public bool Enabled { get; set; }
        public IList<ICommute> Commutes { get { lock (commutes) return commutes.ToList(); } }
        public event EventHandler<ICommuteCreatedArgs> CommuteCreated;
        public event EventHandler<ICommuteCreatedArgs> CommuteCreatedEvent;
        public event EventHandler<MyRouteError> PullCompleted;
        public event EventHandler<MyRouteError> PushCompleted;
        public event EventHandler<MyRouteError> DeleteRemoteDataCompleted;
        public event EventHandler<MyRouteError> SynchronizeCanceled;
        public event EventHandler<MyRouteError> CatalogDownloadFinished;
        public event EventHandler<ITrafficUpdatedArgs> TrafficUpdated;
        public event EventHandler<IAssistanceEnteredArgs> AssistanceEnteredEvent;
        public event EventHandler<IAssistanceUpdatedArgs> AssistanceUpdatedEvent;
        public event EmptyEventHandler AssistanceLostEvent;

        /// <summary>
        /// Keeps the data in the folder named last in the given path (e.g. "...\Local\MyRoute\"), under
        /// PHONE_ISOLATED_STORAGE, and loads what is there.
        /// </summary>
        public void Initialize(string folder)
        {
            var name = (folder ?? string.Empty).Replace('\\', '/').TrimEnd('/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            store = Path.Combine(NokiaRegistryUtils.Registry.Folder, string.IsNullOrEmpty(name) ? "MyRoute" : name, "myroute.json");
            Enabled = true;
            Load();
        }

        private class Stored
        {
            public List<MyPlace> Places = new List<MyPlace>();
            public List<StoredCommute> Commutes = new List<StoredCommute>();
            public uint LastId;
        }

        private class StoredCommute
        {
            public uint Id, Start, End;
            public long CreatedTime;
        }

        private void Load()
        {
            lock (commutes)
            {
                commutes.Clear();
                places.Clear();
                if (!File.Exists(store)) return;
                var stored = JsonConvert.DeserializeObject<Stored>(File.ReadAllText(store));
                places.AddRange(stored.Places);
                lastId = stored.LastId;
                foreach (var c in stored.Commutes)
                {
                    var start = stored.Places.First(p => p.Id == c.Start);
                    var end = stored.Places.First(p => p.Id == c.End);
                    commutes.Add(MakeCommute(c.Id, start, end, c.CreatedTime));
                }
            }
        }

        private void Save()
        {
            lock (commutes)
            {
                var stored = new Stored { LastId = lastId, Places = places.Cast<MyPlace>().ToList() };
                stored.Commutes = commutes.Select(c => new StoredCommute { Id = c.Id, Start = c.Start.Id, End = c.End.Id, CreatedTime = c.CreatedTime }).ToList();
                foreach (var c in commutes)
                    foreach (var p in new[] { (MyPlace)c.Start, (MyPlace)c.End })
                        if (!stored.Places.Contains(p)) stored.Places.Add(p);
                Directory.CreateDirectory(Path.GetDirectoryName(store));
                File.WriteAllText(store, JsonConvert.SerializeObject(stored));
            }
        }

        /// <summary>A commute with one track: the route between its places.</summary>
        private static Commute MakeCommute(uint id, IMyPlace start, IMyPlace end, long createdTime)
        {
            var route = new Route(new List<IGeoCoordinates> { start.Coordinates, end.Coordinates }, new RouteOptions());
            var graph = new List<ITrafficLevelSection> { new TrafficLevelSection { Level = TrafficLevel.Low, PercentLength = 100 } };
            var track = new Track { Id = id, Name = end.Name, Length = route.Length, TravelTime = TimeSpan.FromSeconds(route.Duration), EstimatedTime = TimeSpan.FromSeconds(route.Duration), TrafficLevelGraph = graph, Route = route };
            return new Commute { Id = id, Start = start, End = end, CreatedTime = createdTime, Tracks = new List<ITrack> { track } };
        }

        public void CreatePlace(GeoCoordinates center, string name, string favouriteId, out IMyPlace place)
        {
            place = new MyPlace { Id = ++lastId, Coordinates = center, Name = name, FavouriteId = favouriteId ?? "", Address = new Address(World.NearestPlace(center)) };
            lock (places) places.Add(place);
            Save();
        }

        public IList<IMyPlace> GetPlaces() { lock (places) return places.ToList(); }
        public void RenamePlace(IMyPlace place, string name) { ((MyPlace)place).Name = name; Save(); }
        public void DeletePlace(IMyPlace place) { lock (places) places.Remove(place); Save(); }
        public void SetPlaceFavourite(IMyPlace place, string favouriteId) { ((MyPlace)place).FavouriteId = favouriteId ?? ""; Save(); }

        /// <summary>Makes the commute in the background; the answer comes with CommuteCreated.</summary>
        public uint CreateCommute(IMyPlace start, IMyPlace end, long startTime)
        {
            uint id = ++lastId;
            Runtime.Background(() =>
            {
                var args = new CommuteCreatedArgs { UserCreatedCommute = true };
                var stops = new List<IGeoCoordinates> { start.Coordinates, end.Coordinates };
                if (start.Coordinates.DistanceTo(end.Coordinates) < 100) args.Error = MyRouteError.RouteSamePoint;
                else if (Router.Check(stops) != RouterError.None) args.Error = MyRouteError.NoRoute;
                else
                {
                    var commute = MakeCommute(id, start, end, startTime);
                    lock (commutes) commutes.Add(commute);
                    Save();
                    args.Commute = commute;
                }
                var h = CommuteCreated; if (h != null) h(this, args);
                var h2 = CommuteCreatedEvent; if (h2 != null) h2(this, args);
            });
            return id;
        }

        public void CancelCommuteCreation() { }

        public bool DeleteCommute(ICommute commute)
        {
            bool removed;
            lock (commutes) removed = commutes.Remove(commute);
            if (removed) Save();
            return removed;
        }

        public ICommute GetCommuteById(uint id) { lock (commutes) return commutes.FirstOrDefault(c => c.Id == id); }

        public IList<ICommute> GetCommutesStartingNear(GeoCoordinates position)
        {
            return Commutes.Where(c => c.Start.Coordinates.DistanceTo(position) <= SuggestReach).ToList();
        }

        public IList<ICommute> SuggestCommutes(IGeoCoordinates position, long unixTime)
        {
            double now = unixTime % 86400;
            return Commutes.Where(c => c.Start.Coordinates.DistanceTo(position) <= SuggestReach)
                .OrderBy(c => { double d = Math.Abs(c.CreatedTime % 86400 - now); return Math.Min(d, 86400 - d); })
                .ToList();
        }

        /// <summary>Traffic has no source here: the tracks keep their times and the update reports done.</summary>
        public uint UpdateTraffic(ICommute commute)
        {
            uint request = ++lastId;
            Runtime.Background(() => { var h = TrafficUpdated; if (h != null) h(this, new TrafficUpdatedArgs { RequestId = request, CommuteId = commute.Id }); });
            return request;
        }

        public void CancelTraffic() { }
        public void CancelTraffic(uint requestId) { }
        public MyRouteError Pull() { return Exchange(PullCompleted, PullData); }
        public MyRouteError Push() { return Exchange(PushCompleted, PushData); }
        public MyRouteError DeleteRemoteData() { return Exchange(DeleteRemoteDataCompleted, () => Send(HttpMethod.Delete, "/userData/" + SyncType, null) == null ? MyRouteError.NetworkError : Exchanged(null)); }
        /// <summary>Cancels a running pull or push (answered when it ends); with none running, answers before returning.</summary>
        public MyRouteError CancelSynchronize()
        {
            if (syncing > 0) return Sync(SynchronizeCanceled, MyRouteError.Cancelled);
            var h = SynchronizeCanceled;
            if (h != null) h(this, MyRouteError.Cancelled);
            return MyRouteError.None;
        }

        /// <summary>Answers the request in the background with the given result.</summary>
        private MyRouteError Sync(EventHandler<MyRouteError> done, MyRouteError result = MyRouteError.NetworkError)
        {
            System.Threading.Interlocked.Increment(ref syncing);
            Runtime.Background(() => { System.Threading.Interlocked.Decrement(ref syncing); if (done != null) done(this, result); });
            return MyRouteError.None;
        }

        private const string SyncType = "commuteData";
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private string scbeUrl, scbeUser, scbeToken;

        /// <summary>Runs the exchange with the server off the caller's thread, then answers its result.</summary>
        private MyRouteError Exchange(EventHandler<MyRouteError> done, Func<MyRouteError> work)
        {
            System.Threading.Interlocked.Increment(ref syncing);
            Task.Run(() =>
            {
                MyRouteError result;
                try { result = string.IsNullOrEmpty(scbeUrl) ? MyRouteError.NetworkError : work(); }
                catch (Exception) { result = MyRouteError.NetworkError; }
                Runtime.Background(() => { System.Threading.Interlocked.Decrement(ref syncing); if (done != null) done(this, result); });
            });
            return MyRouteError.None;
        }

        /// <summary>Takes the server's data unless the local data changed since the last exchange.</summary>
        private MyRouteError PullData()
        {
            var remote = RemoteData();
            if (remote == null) return MyRouteError.NetworkError;
            string local = File.Exists(store) ? File.ReadAllText(store) : null;
            bool unchanged = local == null || local == ExchangedText() || Commutes.Count == 0 && GetPlaces().Count == 0;
            if (remote["data"] != null && unchanged)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(store));
                File.WriteAllText(store, (string)remote["data"]);
                Load();
            }
            return Exchanged(File.Exists(store) ? File.ReadAllText(store) : null);
        }

        /// <summary>Sends the local data: updates the user's object on the server, or makes it.</summary>
        private MyRouteError PushData()
        {
            var remote = RemoteData();
            if (remote == null) return MyRouteError.NetworkError;
            Save();
            string local = File.ReadAllText(store);
            var body = new Newtonsoft.Json.Linq.JObject { ["data"] = local };
            var sent = remote["id"] == null ? Send(HttpMethod.Post, "", body) : Send(HttpMethod.Put, "/" + Uri.EscapeDataString((string)remote["id"]), body);
            return sent == null ? MyRouteError.NetworkError : Exchanged(local);
        }

        /// <summary>The user's object on the server (empty when there is none), or null when the server refused or was not reached.</summary>
        private Newtonsoft.Json.Linq.JObject RemoteData()
        {
            var list = Send(HttpMethod.Get, "?q=" + Uri.EscapeDataString("creatorId=" + scbeUser) + "&startIndex=0&count=1", null);
            if (list == null) return null;
            var data = list["data"] as Newtonsoft.Json.Linq.JArray;
            return data != null && data.Count > 0 ? (Newtonsoft.Json.Linq.JObject)data[0] : new Newtonsoft.Json.Linq.JObject();
        }

        /// <summary>A request to the commute data of the server; the answer, or null when it failed.</summary>
        private Newtonsoft.Json.Linq.JObject Send(HttpMethod method, string path, Newtonsoft.Json.Linq.JObject body)
        {
            string url = scbeUrl.TrimEnd('/') + (path.StartsWith("/userData/") ? path : "/" + SyncType + path);
            var message = new HttpRequestMessage(method, url);
            message.Headers.TryAddWithoutValidation("Authorization", scbeToken);
            if (body != null) message.Content = new StringContent(body.ToString(Formatting.None), System.Text.Encoding.UTF8, "application/json");
            using (var reply = http.SendAsync(message).Result)
            {
                string text = reply.Content.ReadAsStringAsync().Result;
                if (!reply.IsSuccessStatusCode) return null;
                return string.IsNullOrWhiteSpace(text) ? new Newtonsoft.Json.Linq.JObject() : Newtonsoft.Json.Linq.JObject.Parse(text);
            }
        }

        /// <summary>The local data as last pulled or pushed, kept beside it.</summary>
        private string ExchangedText() { return File.Exists(store + ".synced") ? File.ReadAllText(store + ".synced") : null; }

        private MyRouteError Exchanged(string text)
        {
            if (text == null) { if (File.Exists(store + ".synced")) File.Delete(store + ".synced"); }
            else File.WriteAllText(store + ".synced", text);
            return MyRouteError.None;
        }

        public void DeleteLocalData() { lock (commutes) commutes.Clear(); lock (places) places.Clear(); Save(); }
        public MyRouteError Poll() { return MyRouteError.None; }
        /// <summary>The sync server's address, the user, and the Authorization header ("Bearer ...") for Pull, Push and DeleteRemoteData.</summary>
        public void SetScbeOptions(string url, string user, string token) { scbeUrl = url; scbeUser = user; scbeToken = token; }
        public bool IsCatalogAvailable() { return false; }
        public void RequestCatalogDownload() { Runtime.Background(() => { var h = CatalogDownloadFinished; if (h != null) h(this, MyRouteError.NetworkError); }); }
        public long GetCatalogLastUpdateUtcDateTime() { return 0; }
        /// <summary>Whether the downloaded catalog lists the country code: no catalog is ever downloaded here, so none is listed.</summary>
        public bool GetMccAvailability(string mcc) { return IsCatalogAvailable() && !string.IsNullOrEmpty(mcc); }
        /// <summary>
        /// Follows the commute with the runtime's positions: each position raises AssistanceUpdatedEvent
        /// with each track's remaining distance and time to the commute's end; a position farther from
        /// the end than the track is long loses the assistance.
        /// </summary>
        public void StartAssistance(ICommute commute)
        {
            assisted = commute;
            var runtime = Runtime.Current;
            if (runtime != null && !following) { ((SensorsAccess)runtime.Sensors).PositionChanged += (s, e) => OnPosition(e.Position); following = true; }
            var h = AssistanceEnteredEvent;
            if (h != null) h(this, new AssistanceEnteredArgs { Commute = commute });
        }

        public void StopAssistance() { assisted = null; }

        internal void OnPosition(IGeoCoordinates position)
        {
            var commute = assisted;
            if (commute == null) return;
            double left = position.DistanceTo(commute.End.Coordinates);
            if (commute.Tracks.All(t => left > t.Length)) { StopAssistance(); var lost = AssistanceLostEvent; if (lost != null) lost(); return; }
            var estimations = commute.Tracks.Select(t =>
            {
                double speed = t.TravelTime.TotalSeconds > 0 ? t.Length / t.TravelTime.TotalSeconds : 1;
                return (IAssistanceTrackInfo)new AssistanceTrackInfo { Track = t, RemainingDistance = left, RemainingTime = TimeSpan.FromSeconds(left / speed), RemainingDecisionPointDistance = -1 };
            }).ToList();
            var h = AssistanceUpdatedEvent;
            if (h != null) h(this, new AssistanceUpdatedArgs { Esimations = estimations });
        }
        public bool ShowTrackInAssistance(ITrack track, TrackOrder order) { return assisted != null && assisted.Tracks.Contains(track); }
        public bool HideTrackInAssistance(ITrack track) { return assisted != null && assisted.Tracks.Contains(track); }
        public void SetUserPreferredTrackInAssistance(ITrack track) { }
        public void SetTrackColorsInAssistance(TrackOrder track, Color fill, Color outline) { colors["assistance." + track] = new[] { fill, outline }; }
        public void SetTrackColorsInOverview(TrackOrder track, Color fill, Color outline) { colors["overview." + track] = new[] { fill, outline }; }
        public void SetTrafficColorsInOverview(TrafficLevel level, Color fill, Color outline) { colors["traffic." + level] = new[] { fill, outline }; }
        /// <summary>The colours set for drawing tracks and traffic, by use.</summary>
        public IDictionary<string, Color[]> Colors { get { return colors; } }
    }

    public interface ICommuteOverview
    {
        void ShowTrack(ITrack track, TrackOrder order);
        void Update();
    }

    /// <summary>The tracks of a commute picked out for showing on the map.</summary>
    public class CommuteOverview : ICommuteOverview
    {
        private readonly List<ITrack> shown = new List<ITrack>();

        public static ICommuteOverview Create(IMyRoute myRoute) { return new CommuteOverview(); }

        public IList<ITrack> ShownTracks { get { return shown; } }
        public void ShowTrack(ITrack track, TrackOrder order) { shown.Remove(track); if (order == TrackOrder.TopMost) shown.Insert(0, track); else shown.Add(track); }
        public void Update() { }
    }
}
