using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's indoor venues and ad teasers as a user meets them in the start program, with the venue and ad
    /// replacements behind the loopback proxy (through ServersTests.Run).
    /// </summary>
    [Collection("IsolatedStorage")]
    public class VenueAdsTests
    {
        /// <summary>M 28: a venue link with an unknown building leaves the page; with the building's id the page lists its spaces, the map its floors, and a space opens its place page.</summary>
        [Fact]
        public void VenueLinkShowsTheBuildingAndASpaceOpensItsPlace()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until DisagreeButton 30000", "tap DisagreeButton", "until Main 30000", "nav /Venue?buildingId=no-such-hall", "until Main", "show",
                "nav /Venue?buildingId=berlin-example-hall", "until Hall Cafe", "show", "tap Hall Books", "until PlaceDetails", "show"
            });

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: CydeNo.UIProcess.Main", shows[1]);
            Assert.Contains("page: CydeNo.UIProcess.VenuePage", shows[2]);
            Assert.Contains("text: Hall Cafe", shows[2]);
            Assert.Contains("text: Hall Books", shows[2]);
            Assert.Contains("text: 0 (frame)", shows[2]);
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shows[3]);
            Assert.Contains("text: Hall Books", shows[3]);
            Assert.Contains("text: Bookshop", shows[3]);
        }

        /// <summary>M 28: started again when the venue server cannot be reached, the map still opens the building it loaded before from its stored index.</summary>
        [Fact]
        public void UnreachableVenueServerLeavesTheStoredBuildingsTappable()
        {
            var folder = Path.Combine(Path.GetTempPath(), "servers-" + Guid.NewGuid().ToString("N"));
            // A tap on the building opens its page once the index and the building have loaded; nothing else shows that they have.
            // The taps go on after the page shows (a tap there may open more), so each try is shown.
            var tapBuilding = Enumerable.Repeat(new[] { "touch MapContainer Down 298,400", "touch MapContainer Up 298,400", "until VenuePage 2000", "show" }, 15).SelectMany(c => c).ToArray();
            var first = ServersTests.Run("CydeNo.App", ServersTests.Concat(new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until Main 30000" }, tapBuilding), folder: folder);
            var output = ServersTests.Run("CydeNo.App", ServersTests.Concat(new[] { "until Main 30000", "tap PositionButton" }, tapBuilding), folder: folder, unreachable: true);

            Assert.Contains("page: CydeNo.UIProcess.VenuePage", first);
            Assert.Contains(Regex.Split(output, "(?=page: )"), show => show.StartsWith("page: CydeNo.UIProcess.VenuePage") && show.Contains("text: Hall Cafe"));
        }

        /// <summary>A search's teaser shown with the place's bubble open: a tap on the map closes the bubble, the next tap the teaser.</summary>
        [Fact]
        public void MapTapAfterTheBubbleClosesDismissesTheTeaser()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until DisagreeButton 30000", "tap DisagreeButton", "until App bar search 30000", "wait 1000", "tap App bar search",
                "until SearchInputTextBox 30000", "type SearchInputTextBox gate", "key SearchInputTextBox Enter", "until AdActionPanel", "wait 1000", "show",
                "touch MapContainer Down 100,600", "touch MapContainer Up 100,600", "wait 1000", "show",
                "touch MapContainer Down 100,600", "touch MapContainer Up 100,600", "wait 1000", "show"
            });

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("text: Brandenburg Gate (frame)", shows[1]);
            Assert.Contains("text: An offer for gate nearby (frame)", shows[1]);
            Assert.DoesNotContain("text: Brandenburg Gate (frame)", shows[2]);
            Assert.Contains("text: An offer for gate nearby (frame)", shows[2]);
            Assert.DoesNotContain("text: An offer for gate nearby (frame)", shows[3]);
        }

        /// <summary>M 29: a search that moves the map shows the teaser the ad server makes for it; its action gives directions to it.</summary>
        [Fact]
        public void SearchShowsATeaserWhoseActionGivesDirections()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until DisagreeButton 30000", "tap DisagreeButton", "until App bar search 30000", "wait 1000", "tap App bar search",
                "until SearchInputTextBox 30000", "type SearchInputTextBox gate", "key SearchInputTextBox Enter", "until AdActionPanel", "show",
                "tap AdActionPanel", "until StartNavigationButton", "show"
            });

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: CydeNo.UIProcess.Search", shows[1]);
            Assert.Contains("text: Brandenburg Gate", shows[1]);
            Assert.Contains("text: An offer for gate nearby (frame)", shows[1]);
            Assert.Contains("page: CydeNo.UIProcess.Directions", shows[2]);
            Assert.Contains("text: gate", shows[2]);
        }
    }
}
