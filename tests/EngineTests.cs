using System.Device.Location;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CydeNo.Extensions;
using Nokia.CALTATO;
using Xunit;

namespace Tests
{
    /// <summary>The engine through the program's wrappers: Nokia.CALTATO's map gestures, CydeNo.Extensions' router.</summary>
    public class EngineTests
    {
        [Fact]
        public void TouchOnTheMapBecomesAWrapperTapAndTouchBesideItDoesNot()
        {
            var map = new Microsoft.Phone.Maps.Controls.Map { Width = 480, Height = 800 };
            using (var gestures = new MapExtensionWithGestures(map) { UsingEnhancedGestures = true })
            {
                object sender = null;
                MapTapEventArgs tap = null;
                gestures.MapTapTriggered += (s, e) => { sender = s; tap = e; };

                Touch.Report(map, (new Point(500, 100), TouchAction.Down));
                Touch.Report(map, (new Point(500, 100), TouchAction.Up));
                Assert.Null(tap);

                Touch.Report(map, (new Point(100, 200), TouchAction.Down));
                Touch.Report(map, (new Point(100, 200), TouchAction.Up));
                Assert.Same(gestures, sender);
                Assert.Equal(new Windows.Foundation.Point(100, 200), tap.Position);
            }
        }

        [Fact]
        public async Task RouteThroughTwoLegsHasTheirGeodesicLengthADepartureAndAManeuverAtTheEndOfEach()
        {
            var plan = new ManagedRoutePlan();
            plan.AddStopover(new GeoCoordinate(52.5219, 13.4132));
            plan.AddStopover(new GeoCoordinate(52.5251, 13.3694));
            plan.AddStopover(new GeoCoordinate(52.4043, 13.0384));
            var router = new ManagedRouter();
            var done = new TaskCompletionSource<ManagedRoutingProgressEventArgs>();
            router.RoutingProgressChanged += (s, e) => done.TrySetResult(e);

            Assert.True(router.Calculate(plan));
            var args = await done.Task.WaitAsync(System.TimeSpan.FromSeconds(10));

            // Great-circle legs on a 6371 km sphere: 2984.6 m and 26139.1 m.
            Assert.Equal(ManagedRouterError.ErrorNone, args.ErrorCode);
            Assert.Equal(29124, args.Route.Length);
            var maneuvers = args.Route.Maneuvers.ToList();
            Assert.Equal(new[] { 0, 2985, 26139 }, maneuvers.Select(m => m.DistanceFromPreviousManeuver));
            Assert.Equal(new[] { ManagedActionId.Departure, ManagedActionId.ACTION_STOPOVER, ManagedActionId.ACTION_END }, maneuvers.Select(m => m.ActionId));
            Assert.Equal(52.4043, maneuvers[2].GeoCoordinates.Latitude, 6);
        }
    }
}
