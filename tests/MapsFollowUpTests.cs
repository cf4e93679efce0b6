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
            return ServersTests.Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until Main 30000" }.Concat(commands).ToArray());
        }

        [Fact]
        public void BuildingLinkMapOptionsTapAndCollectionsPick()
        {
            var output = Run("nav /PlaceDetails?placeBid=berlin-example-hall", "until Example Hall 30000", "show",
                "nav /CydeNo.OneWorld;component/Pages/MapOptionsPage.xaml", "until TrafficRadioButton 30000", "tap TrafficRadioButton", "wait 500", "show",
                "nav /PlaceDetails?placeLat=52.5163&placeLon=13.3777&placeTitle=Gate", "until Brandenburg Gate 30000", "tap CollectionsButton", "until Menu item add 30000",
                "tap Menu item add", "until EditBox 30000", "type EditBox Trips", "tap Menu item save", "until CollectionsListPage 30000", "until Trips 30000",
                "tap Menu item add", "until EditBox 30000", "type EditBox Food", "tap Menu item save", "until CollectionsListPage 30000", "until Food 30000", "show",
                "tap Trips", "tap Menu item save", "until PlaceDetails 30000", "show");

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
