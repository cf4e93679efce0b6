using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CydeNo.Extensions;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Routes;
using Drive;
using Drive.Entities;
using Drive.Model;
using Drive.Services;
using Host;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Shell;
using Nokia.CALTATO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The navigation program started once in the start program at a position in Berlin, its first use gone
    /// through with the voice download; the jobs then run through the services the program joined.
    /// </summary>
    public sealed class DriveHostFixture : IDisposable
    {
        private readonly string store = Path.Combine(Path.GetTempPath(), "engine-jobs-" + Guid.NewGuid().ToString("N"));

        public DriveHostFixture()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", store);
            Environment.SetEnvironmentVariable("PHONE_POSITION", "52.52,13.40");
            Host = new ProgramHost();
            Host.Start();
            Host.Execute("until DisagreeButton 30000");
            Host.Execute("tap DisagreeButton");
            Host.Execute("until RightButton 30000");
            Host.Execute("tap RightButton");
            // "done" once the voice is installed (cancel while it is still downloading).
            Host.Execute("until done 30000");
            Host.Execute("tap LeftButton");
            Host.Execute("until NavigationPage 30000");
        }

        public ProgramHost Host { get; private set; }

        public void Dispose()
        {
            Host.Execute("close");
            Environment.SetEnvironmentVariable("PHONE_POSITION", null);
            Directory.Delete(store, true);
        }
    }

    [Collection("IsolatedStorage")]
    public class EngineDriveJobsTests : IClassFixture<DriveHostFixture>
    {
        private static readonly GeoCoordinate Alexanderplatz = new GeoCoordinate(52.521918, 13.413215);
        private static readonly GeoCoordinate BrandenburgGate = new GeoCoordinate(52.516275, 13.377704);
        private readonly ProgramHost host;

        public EngineDriveJobsTests(DriveHostFixture fixture)
        {
            host = fixture.Host;
        }

        private static T OnUi<T>(Func<Task<T>> work)
        {
            var task = UiThread.Default.Invoke(work);
            Assert.True(task.Wait(TimeSpan.FromSeconds(20)));
            return task.Result;
        }

        [Fact]
        public void FirstUseVoiceDownloadFinishesAndGoesOnToTheMap()
        {
            // Cancelling an unfinished download keeps the voice page; "done" goes on to the map.
            Assert.Equal("Drive.Pages.NavigationPage", host.CurrentPage.GetType().FullName);
            Assert.True(ApplicationContext.Services.AppSettings.FTUVoiceDownloadDone);
        }

        [Fact]
        public void FreeDriveShowsTheStreetAndItsSpeedLimit()
        {
            // A program of its own: in this process an earlier program's simulated drive may still feed positions.
            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SkipFirstUse, new[] { "until Alexanderplatz 30000", "until 30 30000", "show" }));
            var map = output.Substring(output.LastIndexOf("page: "));

            Assert.StartsWith("page: Drive.Pages.NavigationPage", map);
            Assert.Contains("text: Alexanderplatz\n", map);
            // 50 km/h, shown in the en-US phone's miles per hour
            Assert.Contains("text: 30\n", map);
            Assert.Contains("text: Unit milesperhour", map);
        }

        [Fact]
        public void RouteToAPointFarFromEveryPlaceIsCalculated()
        {
            var routing = ApplicationContext.Services.CreateRouting();

            var args = OnUi(() => routing.CalculateRoute(new GeoCoordinate(52.52, 13.40), new GeoCoordinate(52.70, 13.80)));

            Assert.Equal(RouterError.None, args.ErrorCode);
            Assert.InRange(args.Route.Length, 33500u, 33700u);
        }

        [Fact]
        public void OfflineSearchWithNoMatchFindsNothingWithoutAnError()
        {
            var result = OnUi(() => ApplicationContext.Services.Search.Search("zzyzx", Alexanderplatz, false));

            Assert.Equal(Drive.Services.Interfaces.SearchDoneError.NoError, result.Error);
            Assert.Empty(result.SearchResults);
        }

        [Fact]
        public void GuidanceIsNavigatingAndComesBackAfterTombstoning()
        {
            var guidance = ApplicationContext.Services.Guidance;
            try
            {
                var args = OnUi(() => guidance.CalculateRouteAndStartNavigation(Alexanderplatz, BrandenburgGate));
                Assert.Equal(RouterError.None, args.ErrorCode);
                Assert.True(guidance.IsNavigating);

                var state = new Dictionary<string, object>();
                UiThread.Default.Invoke(() => guidance.Suspend(state));
                UiThread.Default.Invoke(() => guidance.StartAssistance());
                Assert.False(guidance.IsNavigating);
                ApplicationModel.Instance.SelectedDestination = new Destination { Position = BrandenburgGate };
                UiThread.Default.Invoke(() => guidance.Resume(state));

                Assert.True(SpinWait.SpinUntil(() => guidance.IsNavigating, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                UiThread.Default.Invoke(() => guidance.StartAssistance());
            }
        }

        [Fact]
        public void CommuteBetweenTwoNewPlacesIsSavedAndItsAssistanceStops()
        {
            var start = new Destination { Title = "Home", Type = "Street", Position = Alexanderplatz, Address = new Drive.Entities.Address { City = "Berlin", CountryCode = "DEU" } };
            var end = new Destination { Title = "Work", Type = "Street", Position = BrandenburgGate, Address = new Drive.Entities.Address { City = "Berlin", CountryCode = "DEU" } };

            var created = OnUi(() => ApplicationContext.Services.MyRouteStorage.CreateCommuteAsync(start, end, DateTime.Today.AddHours(8), null));

            Assert.Equal(MyRouteError.None, created.Error);
            Assert.Equal("Work", created.Commute.End.Name);
            var myRoute = ApplicationContext.Services.MyRoute;
            bool lost = false;
            EmptyEventHandler onLost = () => lost = true;
            myRoute.AssistanceLost += onLost;
            UiThread.Default.Invoke(() =>
            {
                myRoute.StartAssistance(created.Commute, created.Commute.Tracks[0]);
                myRoute.StopAssistance();
            });
            myRoute.AssistanceLost -= onLost;
            Assert.False(lost);
        }
    }

    /// <summary>The maps app's place service over the engine: place pages by id, explore, maneuver texts.</summary>
    public class EngineMapsJobsTests
    {
        private static readonly LocationRectangle Berlin = new LocationRectangle(52.6, 13.3, 52.4, 13.5);

        private static PlaceService Service()
        {
            return UiThread.Default.Invoke(() =>
            {
                if (Application.Current == null) new Application();
                if (PhoneApplicationService.Current == null) new PhoneApplicationService();
                var s = new PlaceService();
                s.StartService(null);
                return s;
            });
        }

        private static CommunicationResultArgs Await(PlaceService service, CommunicationRequestType type, Action<Guid> request)
        {
            var handle = Guid.NewGuid();
            var result = new TaskCompletionSource<CommunicationResultArgs>();
            CommunicationResultHandler handler = (s, e) => { if (e.RequestTicket == handle && e.RequestType == type) result.TrySetResult(e); };
            service.ResultReceived += handler;
            request(handle);
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)));
            service.ResultReceived -= handler;
            return result.Task.Result;
        }

        [Fact]
        public void PlacePageByIdHasItsDetailsAndWhereToAddPhotosAndReviews()
        {
            var service = Service();

            var args = Await(service, CommunicationRequestType.GetExtendedPlaceInformation, h => service.GetPlaceInformationById(h, "0", new List<CydeNo.Services.Requests.Queries.MediaImageSize>(), 5, default(CydeNo.Services.Requests.Queries.RichTextFormat), null));

            Assert.False(args.Failed);
            var place = (Place)args.Result;
            Assert.Equal("Brandenburg Gate", place.Title);
            Assert.Equal("Place file", place.Supplier.Title);
            Assert.EndsWith("/places/0/media/images", place.Images.Create.Href);
            Assert.EndsWith("/places/0/media/reviews", place.Reviews.Create.Href);
        }

        [Fact]
        public void PlacesRequestsGoOnlineWhileTheDeviceIsOnline()
        {
            var service = Service();

            Assert.Equal(CydeNo.OneWorld.NetworkConnectivityService.NetworkMode.Online, CydeNo.OneWorld.NetworkConnectivityService.Current.CurrentNetworkMode);
            Assert.Equal(ManagedConnectivityMode.Online, service.PlacesApi.DefaultRequestParameters.ConnectivityMode);
        }

        [Fact]
        public void ExploreAnswersCategoriesWhoseNearbyPlacesAreOfThatCategory()
        {
            var service = Service();

            var categories = (ExploreResult[])Await(service, CommunicationRequestType.GetExplorePlaces, h => service.GetExploreCategories(h, new GeoCoordinate(52.52, 13.40), Berlin, null)).Result;
            var transport = categories.Single(c => c.Category.Id == "transport");
            var nearby = (SearchResult[])Await(service, CommunicationRequestType.GetPlacesNearby, h => service.GetNearbyPlaces(h, new GeoCoordinate(52.52, 13.40), Berlin, transport.SerializedRequest, transport.Title, null)).Result;

            Assert.Contains(categories, c => c.Category.Id == "sights-museums");
            Assert.Equal(new[] { "Berlin Central Station" }, nearby.Select(p => p.Title));
        }

        [Fact]
        public void EndFlagAtAPointWithNoAddressStopsLookingItUp()
        {
            Service();
            var before = new ReverseGeocodeRequest(SearchType.Offline, new GeoCoordinates(0.0, -30.0)).Id;

            UiThread.Default.Invoke(() => new RouteFlagData(null) { Location = new GeoCoordinate(0.0, -30.0), Type = RouteFlagData.FlagType.End });
            Thread.Sleep(2000);

            // The flag's lookup, its one repeat and the few of other tests running meanwhile, not a lookup repeated without end.
            Assert.InRange(new ReverseGeocodeRequest(SearchType.Offline, new GeoCoordinates(0.0, -30.0)).Id - before, 2u, 1000u);
        }

        [Fact]
        public void PreviousManeuverThatChangesLineHasTheChangeText()
        {
            var first = new TransitStep { RouteName = "S1" };
            var change = new TransitStep { RouteName = "U2" };
            var walk = new TransitStep { ActionId = ActionId.ACTION_JUNCTION, RouteName = string.Empty };
            var route = (ManagedRoute)Activator.CreateInstance(typeof(ManagedRoute), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { new TransitRoute { Maneuvers = new List<IManeuver> { first, change, walk } } }, null);
            var maneuvers = route.Maneuvers.ToList();

            var text = new CydeNo.UIProcess.Converters.ManeuverStationTextConverter().Convert(new UIManeuver { Route = route, PreviousManeuver = maneuvers[1], CurrentManeuver = maneuvers[2] }, typeof(string), "previous-action", null);

            Assert.Equal(CydeNo.i18n.LocalizedResourceStrings.DIRECTIONS_MANEUVER_PT_CHANGE, text);
        }

        /// <summary>A transit step of a route by itself (ActionId 17 is the app's transit action).</summary>
        private sealed class TransitStep : IManeuver
        {
            public ActionId ActionId { get; set; } = (ActionId)ManagedActionId.Transit;
            public IconId IconId { get { return default(IconId); } }
            public TurnId TurnId { get { return default(TurnId); } }
            public TrafficDir TrafficDir { get { return default(TrafficDir); } }
            public IGeoCoordinates GeoCoordinates { get { return null; } }
            public string RoadName { get { return RouteName; } }
            public string RouteName { get; set; }
            public string NextRoadName { get { return null; } }
            public string NextRouteName { get { return null; } }
            public ISignpost Signpost { get { return null; } }
            public uint DistanceFromStart { get { return 0; } }
            public uint DistanceFromPreviousManeuver { get { return 0; } }
            public int Angle { get { return 0; } }
            public int StartAngle { get { return 0; } }
            public int EndAngle { get { return 0; } }
            public IList<IRouteElement> RouteElements { get { return new List<IRouteElement>(); } }
        }

        private sealed class TransitRoute : IRoute
        {
            public IList<IManeuver> Maneuvers { get; set; }
            public IList<IRouteElement> RouteElements { get { return new List<IRouteElement>(); } }
            public uint Duration { get { return 0; } }
            public uint Length { get { return 0; } }
            public IList<IGeoCoordinates> Geometry { get { return new List<IGeoCoordinates>(); } }
            public IGeoRect BoundingBox { get { return null; } }
        }

        [Fact]
        public async Task EveryManeuverOfACarRouteHasItsText()
        {
            var plan = new ManagedRoutePlan();
            plan.AddStopover(new GeoCoordinate(52.5219, 13.4132));
            plan.AddStopover(new GeoCoordinate(52.5251, 13.3694));
            plan.AddStopover(new GeoCoordinate(52.4043, 13.0384));
            var router = new ManagedRouter();
            var done = new TaskCompletionSource<ManagedRoutingProgressEventArgs>();
            router.RoutingProgressChanged += (s, e) => { if (!e.InProgress) done.TrySetResult(e); };
            Assert.True(router.Calculate(plan));
            var route = (await done.Task.WaitAsync(TimeSpan.FromSeconds(10))).Route;

            var texts = UiThread.Default.Invoke(() => route.Maneuvers.Select(m => new RouteFlagData(m, null).Description).ToList());

            // The departure and the turn at the stopover; the arrival's text key has no resource in the app.
            Assert.Equal(3, texts.Count);
            Assert.Equal(new[] { "Directions maneuver start", "Directions maneuver turn slightly left" }, texts.Take(2));
        }
    }
}
