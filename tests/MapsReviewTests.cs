using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's review of a place from the start program with the README's proxy settings: signed up through the
    /// account replacement, the review goes to the place's create link, which the places replacement answers.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsReviewTests
    {
        private static readonly string[] Review =
        {
            "nav /PlaceDetails?placeId=2", "until Place pivot reviews addyourown", "tap Place pivot reviews addyourown",
            "until AddReviewPage", "tap Rating"
        };

        [Fact]
        public void ReviewLongEnoughIsSentAndShowsInThePlacesReviews()
        {
            var output = ServersTests.Run("CydeNo.App", ServersTests.Concat(ServersTests.MapsSignedUp, Review, new[]
            {
                "type ReviewTextBox Too short", "tap send", "wait 1000", "show",
                "type ReviewTextBox Good coffee and a friendly place to sit by the square.", "tap send", "until PlaceDetails",
                "until Good coffee and a friendly place to sit by the square. 30000", "show"
            }));

            var shows = Regex.Split(output, "(?=page: )");
            // A short review is not sent: the page tells how many characters are missing.
            Assert.Contains("page: CydeNo.UIProcess.AddReviewPage", shows[1]);
            Assert.Contains("text: Addreview inputfield label editing 11", shows[1]);
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shows[2]);
            Assert.Contains("text: Good coffee and a friendly place to sit by the square.", shows[2]);
            Assert.DoesNotContain("message:", output);
        }

        [Fact]
        public void ReviewLeftByBackWhileItUploadsLeavesThePlaceShown()
        {
            var output = ServersTests.Run("CydeNo.App", ServersTests.Concat(ServersTests.MapsSignedUp, Review, new[]
            {
                "type ReviewTextBox Good coffee and a friendly place to sit by the square.", "tap send", "back", "wait 3000", "show"
            }));

            // The upload ends after the user went back: its success does not go back a second time.
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", output);
        }

        [Fact]
        public void ReviewWithATokenTheServerDoesNotKnowIsRefused()
        {
            // A new start starts new servers: the saved sign-in's token is unknown to them.
            var folder = Path.Combine(Path.GetTempPath(), "servers-" + Guid.NewGuid().ToString("N"));
            ServersTests.Run("CydeNo.App", ServersTests.MapsSignedUp, folder: folder);

            var output = ServersTests.Run("CydeNo.App", ServersTests.Concat(new[] { "until Menu item signout" }, Review, new[]
            {
                "type ReviewTextBox A gate to see once, best in the evening light.", "tap send", "wait 3000", "show"
            }), folder: folder);

            Assert.Contains("message: Addcontent error caption: Addcontent error message", output);
            Assert.Contains("page: CydeNo.UIProcess.AddReviewPage", output);
        }
    }
}
