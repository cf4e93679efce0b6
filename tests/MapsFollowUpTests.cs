using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's leftovers as a user meets them in the start program with the proxy settings: a place link that
    /// names only a building, taps on the map options, picking collections for a place.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsFollowUpTests
    {
        /// <summary>
        /// Runs the maps app in the start program with the commands on its input (first use skipped) and the README's
        /// proxy settings on a port of its own; answers what it printed.
        /// </summary>
        private static string Run(params string[] commands)
        {
            return ServersTests.Run("CydeNo.App", new[] { "tap DisagreeButton", "wait 500" }.Concat(commands).ToArray());
        }

        [Fact]
        public void BuildingLinkMapOptionsTapAndCollectionsPick()
        {
            var output = Run("nav /PlaceDetails?placeBid=berlin-example-hall", "wait 3000", "show",
                "nav /CydeNo.OneWorld;component/Pages/MapOptionsPage.xaml", "wait 500", "tap TrafficRadioButton", "wait 500", "show",
                "nav /PlaceDetails?placeLat=52.5163&placeLon=13.3777&placeTitle=Gate", "wait 3000", "tap CollectionsButton", "wait 2000",
                "tap Menu item add", "wait 1000", "type EditBox Trips", "tap Menu item save", "wait 2000",
                "tap Menu item add", "wait 1000", "type EditBox Food", "tap Menu item save", "wait 2000", "show",
                "tap Trips", "tap Menu item save", "wait 2000", "show");

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shows[1]);
            Assert.Contains("text: Example Hall", shows[1]);
            Assert.Contains("page: CydeNo.OneWorld.Pages.MapOptionsPage", shows[2]);
            Assert.Contains("page: CydeNo.UIProcess.CollectionsListPage", shows[3]);
            Assert.Contains("text: Trips", shows[3]);
            Assert.Contains("text: Food", shows[3]);
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shows[4]);
            Assert.DoesNotContain("error", output);
        }
    }
}
