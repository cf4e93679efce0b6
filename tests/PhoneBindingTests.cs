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
            var shown = MapsAppJobsTests.Run("tap Menu item settings", "wait 1000", "show");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("page: CydeNo.UIProcess.Settings", shown);
        }

        [Fact]
        public void SearchResultRowOpensItsPlace()
        {
            var shown = MapsAppJobsTests.Run(MapsAppJobsTests.Link("explore-maps://v2.0/search/places/?term=cafe&latlon=52.52,13.40"), "wait 1500", "tap Alexanderplatz Cafe", "wait 1500", "show");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shown);
            Assert.Contains("text: Alexanderplatz 7", shown);
        }

        [Fact]
        public void PlacePageShowsItsTitle()
        {
            var shown = MapsAppJobsTests.Run(MapsAppJobsTests.Link(Gate), "wait 1500", "show");

            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shown);
            Assert.Contains("text: Quadriga", shown);
        }

        [Fact]
        public void PlaceIsSharedByEmailFromItsPage()
        {
            var shown = MapsAppJobsTests.Run(MapsAppJobsTests.Link(Gate), "wait 1500", "tap Menu item share", "wait 1000", "tap Share type email", "wait 1000");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("task: EmailComposeTask Subject=Pariser Platz 1", shown);
        }

        [Fact]
        public void PlaceIsPinnedToStartFromItsPage()
        {
            var shown = MapsAppJobsTests.Run(MapsAppJobsTests.Link(Gate), "wait 1500", "tap Menu item pin to start", "wait 1000");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("tile: pinned /PlaceDetails?", shown);
        }
    }
}
