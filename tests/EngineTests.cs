using System;
using System.Threading.Tasks;
using Nokia.CALTATO;
using Xunit;

namespace Tests
{
    /// <summary>The map engine stand-in through the engine calls the program makes (router, finder).</summary>
    public class EngineTests
    {
        private static Task<T> Next<T>(Action<TaskCompletionSource<T>> subscribe)
        {
            var done = new TaskCompletionSource<T>();
            subscribe(done);
            return done.Task;
        }

        [Fact]
        public async Task RouteHasGeodesicLegLengthsAndOneManeuverPerLeg()
        {
            var plan = new RoutePlan();
            plan.AddStopover(new GeoCoordinates(52.516275, 13.377704));
            plan.AddStopover(new GeoCoordinates(52.525084, 13.369402));
            plan.AddStopover(new GeoCoordinates(52.521918, 13.413215));
            plan.SetAllRouteOptions(new RouteOptions { RouteType = TRouteType.TR_FASTEST });
            var router = new Router();
            var result = Next<IRoutingProgressArgs>(done => router.RoutingProgressChanged += (s, e) => done.TrySetResult(e));

            Assert.True(router.Calculate(plan));
            var args = await result;

            Assert.Equal(RouterError.None, args.ErrorCode);
            // Leg lengths by the haversine formula on a 6371 km sphere: 1126.6 m and 2991.6 m.
            Assert.InRange(args.Route.Length, 4114u, 4122u);
            Assert.Equal(2, args.Route.Maneuvers.Count);
            Assert.Equal(ActionId.ACTION_END, args.Route.Maneuvers[1].ActionId);
            Assert.True(args.Route.Duration > 0);
        }

        [Fact]
        public async Task ReverseGeocodingOfAPlaceReturnsItsAddress()
        {
            var finder = new Finder();
            var request = new ReverseGeocodeRequest(SearchType.Offline, new GeoCoordinates(60.170377, 24.952170));
            var result = Next<IFinderResultArgs>(done => finder.ResultAvailableEvent += (s, e) => done.TrySetResult(e));

            finder.DoRequest(request);
            var args = await result;

            Assert.Equal(request.Id, args.Id);
            Assert.Equal(FinderError.None, args.ErrorCode);
            Assert.Equal("Unioninkatu", args.Results[0].StreetName);
            Assert.Equal("Helsinki", args.Results[0].CityName);
        }

        [Fact]
        public async Task EmptyQueryAndPointOffEveryRoadComeBackAsErrors()
        {
            var finder = new Finder();
            var search = new PlaceGeocodeRequest(SearchType.Automatic, "", "", PlaceSearchType.User, new GeoCoordinates(52.52, 13.4), 50000, 10, false, 0);
            var result = Next<IFinderResultArgs>(done => finder.ResultAvailableEvent += (s, e) => done.TrySetResult(e));
            finder.DoRequest(search);
            Assert.Equal(-6999, (int)(await result).ErrorCode);

            var plan = new RoutePlan();
            plan.AddStopover(new GeoCoordinates(52.52, 13.4));
            plan.AddStopover(new GeoCoordinates(0.0, -30.0));
            var router = new Router();
            var routed = Next<IRoutingProgressArgs>(done => router.RoutingProgressChanged += (s, e) => done.TrySetResult(e));
            router.Calculate(plan);
            Assert.Equal(RouterError.InvalidDestination, (await routed).ErrorCode);
        }
    }
}
