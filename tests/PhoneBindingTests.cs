using System;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's jobs that rest on the phone's bindings and visual tree, done from the start program (README's
    /// command with "CydeNo.App", position in Berlin): app-bar items found by their text and running their command,
    /// rows of an item template reaching the page's command by element name, the place page's title.
    /// </summary>
    public class PhoneBindingTests
    {
        private const string Gate = "places://v2.0/show/details/?latlon=52.516275,13.377704&title=Quadriga";

        [Fact]
        public void SettingsOpenFromTheMapsMenuByItsText()
        {
            var shown = MapsAppJobsTests.Run("until Menu item settings 30000", "tap Menu item settings", "until Settings 30000", "show");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("page: CydeNo.UIProcess.Settings", shown);
        }

        [Fact]
        public void SearchResultRowOpensItsPlace()
        {
            var shown = MapsAppJobsTests.Run(MapsAppJobsTests.Link("explore-maps://v2.0/search/places/?term=cafe&latlon=52.52,13.40"), "until Alexanderplatz Cafe 30000", "tap Alexanderplatz Cafe", "until Eat Drink 30000", "show");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shown);
            Assert.Contains("text: Alexanderplatz 7", shown);
        }

        [Fact]
        public void PlacePageShowsItsTitle()
        {
            var shown = MapsAppJobsTests.Run(MapsAppJobsTests.Link(Gate), "until Quadriga 30000", "show");

            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shown);
            Assert.Contains("text: Quadriga", shown);
        }

        [Fact]
        public void PlaceIsSharedByEmailFromItsPage()
        {
            var shown = MapsAppJobsTests.Run(MapsAppJobsTests.Link(Gate), "until Brandenburg Gate 30000", "until Menu item share 30000", "tap Menu item share", "until Share type email 30000", "tap Share type email", "wait 1000");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("task: EmailComposeTask Subject=Pariser Platz 1", shown);
        }

        [Fact]
        public void PlaceIsPinnedToStartFromItsPage()
        {
            var shown = MapsAppJobsTests.Run(MapsAppJobsTests.Link(Gate), "until Brandenburg Gate 30000", "until Menu item pin to start 30000", "tap Menu item pin to start", "wait 1000");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("tile: pinned /PlaceDetails?", shown);
        }
    }
}
