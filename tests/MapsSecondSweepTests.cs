using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's jobs as a user does them in the start program with the README's proxy settings, second sweep:
    /// a long press on the map, walking a planned route, the units picked in the settings, a category tile on a first start.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsSecondSweepTests
    {
        private static string Run(params string[] commands)
        {
            return ServersTests.Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until Main", "wait 1000" }.Concat(commands).ToArray());
        }

        /// <summary>M 13: a long press opens a bubble with the address there; its tap opens the place.</summary>
        [Fact]
        public void LongPressOnTheMapShowsTheAddressThereAndItsTapOpensThePlace()
        {
            var output = Run("touch MapContainer Down 240,300", "wait 1000", "touch MapContainer Move 240,301", "touch MapContainer Up 240,301",
                "until Mitte 30000", "show", "tap Mitte", "until PlaceDetails", "show");

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: CydeNo.UIProcess.Main", shows[1]);
            Assert.Contains("text: Mitte (frame)", shows[1]);
            Assert.Contains("text: Berlin (frame)", shows[1]);
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shows[2]);
            Assert.Contains("text: Alexanderplatz 7", shows[2]);
        }

        /// <summary>M 25–27: a walking route started from the directions page is guided to the point the link asked for.</summary>
        [Fact]
        public void WalkingRouteFromTheDirectionsPageIsGuidedToItsEnd()
        {
            var output = Run(MapsAppJobsTests.Link("directions://v2.0/route/destination/?latlon=52.5205,13.4010&mode=pedestrian"),
                "until StartNavigationButton", "until Alexanderplatz 7, 10178 Berlin 30000", "tap StartNavigationButton", "until WalkGuidancePage", "until Alexanderplatz 30000", "show");

            var arrival = CydeNo.i18n.AppResources.ResourceManager.GetString("DIRECTIONS_MANEUVER_END_TEMPLATE");
            Assert.DoesNotContain("Unhandled exception", output);
            Assert.Contains("page: CydeNo.UIProcess.WalkGuidancePage", output);
            Assert.Contains(arrival + " 96 yd", output);
        }

        /// <summary>M 31: metric units picked in the settings give walk guidance its distances in metres.</summary>
        [Fact]
        public void MetricUnitsPickedInTheSettingsShowInWalkGuidance()
        {
            var output = Run("until Menu item settings 30000", "tap Menu item settings", "until UnitsPicker", "tap UnitsPicker", "until Setting units metric 30000", "tap Setting units metric", "wait 500", "back", "wait 500",
                MapsAppJobsTests.Link("guidance-walk://v2.0/navigate/destination/?latlon=52.5205,13.4010&title=Cafe"), "until WalkGuidancePage", "until Alexanderplatz 30000", "show");

            var arrival = CydeNo.i18n.AppResources.ResourceManager.GetString("DIRECTIONS_MANEUVER_END_TEMPLATE");
            Assert.Contains("page: CydeNo.UIProcess.WalkGuidancePage", output);
            Assert.Contains(arrival + " 88 m", output);
        }

        /// <summary>M 12: a category tile opened on a first start explores its category once first use is done.</summary>
        [Fact]
        public void CategoryTileOnAFirstStartExploresItsCategoryOnceFirstUseIsDone()
        {
            var output = ServersTests.Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until Nearby", "until Berlin Central Station 30000", "show" }, "/Nearby?categoryId=transport");

            Assert.Contains("page: CydeNo.UIProcess.Nearby", output);
            Assert.Contains("text: Berlin Central Station", output);
            Assert.DoesNotContain("text: Alexanderplatz Cafe", output);
        }
    }
}
