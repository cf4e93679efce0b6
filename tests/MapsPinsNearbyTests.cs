using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's pins and nearby places as a user meets them in the start program (through ServersTests.Run,
    /// position in Berlin): a pin's bubble, and nearby places within the area asked.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsPinsNearbyTests
    {
        /// <summary>M 6, M 13: a tap on the pin of a show-place link opens its bubble with the link's title, and a tap on that opens the place.</summary>
        [Fact]
        public void TappedPinOfAShowPlaceLinkOpensItsBubbleAndThePlace()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until DisagreeButton 30000", "tap DisagreeButton", "until Main", "wait 1000",
                MapsAppJobsTests.Link("explore-maps://v2.0/show/place/?latlon=52.516275,13.377704&title=Gate&map.zoom=15"), "wait 2000",
                "touch MapContainer Down 240,400", "touch MapContainer Up 240,400", "until Gate 30000", "show", "tap Gate", "until PlaceDetails", "show"
            });

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("text: Gate (frame)", shows[1]);
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shows[2]);
            Assert.Contains("text: Pariser Platz 1", shows[2]);
        }

        /// <summary>M 7: a search link with one match opens the bubble of its pin on the map.</summary>
        [Fact]
        public void SearchLinkWithOneMatchShowsItsPinsBubble()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until DisagreeButton 30000", "tap DisagreeButton", "until Main", "wait 500",
                MapsAppJobsTests.Link("explore-maps://v2.0/search/places/?term=brandenburg&latlon=52.52,13.40"),
                "until SecondaryActionControlImage 30000", "show"
            });

            Assert.Contains("page: CydeNo.UIProcess.Search", output);
            Assert.Contains("text: Brandenburg Gate (frame)", output);
        }

        /// <summary>M 17: a place's nearby pivot lists the places around it, not those of other cities.</summary>
        [Fact]
        public void PlaceNearbyListsOnlyThePlacesAroundIt()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until DisagreeButton 30000", "tap DisagreeButton", "until Main", "wait 500",
                MapsAppJobsTests.Link("places://v2.0/show/details/?latlon=52.516275,13.377704&title=Gate"), "until Brandenburg Gate", "show"
            });

            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", output);
            Assert.Contains("text: Brandenburg Gate", output);
            Assert.DoesNotContain("text: Helsinki Cathedral", output);
        }
    }
}
