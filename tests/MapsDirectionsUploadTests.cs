using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's directions bar and place uploads as a user meets them in the start program, with the README's
    /// proxy settings (through ServersTests.Run).
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsDirectionsUploadTests
    {
        /// <summary>M 20, M 21: the directions panel opened shows share and pin; pin pins the route's tile.</summary>
        [Fact]
        public void OpenDirectionsPanelSharesAndPinsTheRoute()
        {
            var output = MapsAppJobsTests.Run(MapsAppJobsTests.Link("directions://v2.0/route/destination/?latlon=52.521918,13.413215&mode=car"),
                "until StartNavigationButton", "wait 2000", "tap HeaderPanel", "until Menu item pin to start", "show", "tap Menu item pin to start", "wait 1000");

            Assert.Contains("page: CydeNo.UIProcess.Directions", output);
            Assert.Contains("text: Menu item share", output);
            Assert.Contains("tile: pinned /Directions/?destination.title=Alexanderplatz", output);
        }

        /// <summary>M 19: a place left with Back takes no upload of the next place: the cafe keeps its own review.</summary>
        [Fact]
        public void ReviewOfTheNextPlaceDoesNotLandOnThePlaceLeft()
        {
            var output = ServersTests.Run("CydeNo.App", ServersTests.Concat(ServersTests.MapsSignedUp,
                Review(2, "Good coffee and a friendly place to sit by the square."), Review(0, "A gate to see once, best in the evening light."),
                new[]
                {
                    "nav /PlaceDetails?placeId=2", "until Place pivot reviews addyourown",
                    "until Good coffee and a friendly place to sit by the square. 30000", "show"
                }));

            var shown = Regex.Split(output, "(?=page: )")[1];
            Assert.Contains("text: Alexanderplatz Cafe", shown);
            Assert.Contains("text: Good coffee and a friendly place to sit by the square.", shown);
            Assert.DoesNotContain("text: A gate to see once", shown);
        }

        private static string[] Review(int placeId, string text)
        {
            return new[]
            {
                "nav /PlaceDetails?placeId=" + placeId, "until Place pivot reviews addyourown", "tap Place pivot reviews addyourown",
                "until AddReviewPage", "tap Rating", "type ReviewTextBox " + text, "tap send", "until PlaceDetails", "until " + text + " 30000", "back",
                "until Main 30000"
            };
        }
    }
}
