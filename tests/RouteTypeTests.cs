using System;
using System.Device.Location;
using System.Windows;
using Drive;
using Host;
using Nokia.CALTATO;
using Xunit;

namespace Tests
{
    /// <summary>The route type chosen on the route optimisation page is the route the program plans.</summary>
    [Collection("IsolatedStorage")]
    public class RouteTypeTests : IClassFixture<DriveHostFixture>
    {
        private static readonly GeoCoordinate Position = new GeoCoordinate(52.52, 13.40);
        private static readonly GeoCoordinate PotsdamPalacePark = new GeoCoordinate(52.40428, 13.03838);
        private readonly ProgramHost host;

        public RouteTypeTests(DriveHostFixture fixture)
        {
            host = fixture.Host;
        }

        private static IRoute Route()
        {
            var task = UiThread.Default.Invoke(() => ApplicationContext.Services.CreateRouting().CalculateRoute(Position, PotsdamPalacePark));
            Assert.True(task.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(RouterError.None, task.Result.ErrorCode);
            return task.Result.Route;
        }

        [Fact]
        public void ShortestChosenOnItsPagePlansAShorterSlowerRoute()
        {
            var fastest = Route();
            host.Execute("nav /Pages/RouteOptimizationPage.xaml");
            host.Execute("until ShortestItem 30000");
            host.Execute("tap ShortestItem");
            try
            {
                var shortest = Route();

                Assert.True(shortest.Length < fastest.Length, shortest.Length + " m, fastest " + fastest.Length + " m");
                Assert.True(shortest.Duration > fastest.Duration, shortest.Duration + " s, fastest " + fastest.Duration + " s");
            }
            finally
            {
                host.Execute("nav /Pages/RouteOptimizationPage.xaml");
                host.Execute("until FastestItem 30000");
                host.Execute("tap FastestItem");
            }
        }
    }
}
