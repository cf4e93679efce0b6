using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's jobs as a user does them in the start program with the README's proxy settings: the
    /// collections page's own list (rename and delete from an item's menu), nearby's categories, a review's send, sharing a place, the ends of a route, the arrival in
    /// walk guidance.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsUserSweepTests
    {
        private static string Run(params string[] commands)
        {
            return ServersTests.Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until Main", "wait 500" }.Concat(commands).ToArray());
        }

        [Fact]
        public void CollectionsPageRenamesAndDeletesACollectionFromItsMenu()
        {
            var output = Run("until Menu button collections 30000", "tap Menu button collections", "until CollectionsPage", "until Menu item add 30000",
                "tap Menu item add", "until EditBox", "type EditBox Trips", "tap Menu item save", "until CollectionsPage 30000", "until Trips 30000",
                "tap Menu item add", "until EditBox", "type EditBox Food", "tap Menu item save", "until CollectionsPage 30000", "until Food 30000",
                "hold Trips", "until rename 30000", "tap rename", "until EditBox", "type EditBox Tours", "tap Menu item save", "until CollectionsPage 30000", "until Tours 30000", "show",
                "hold Tours", "until delete 30000", "tap delete", "wait 2000", "show");

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: CydeNo.UIProcess.CollectionsPage", shows[1]);
            Assert.Contains("text: Tours\n", shows[1].Replace("\r", ""));
            Assert.DoesNotContain("text: Trips", shows[1]);
            Assert.Contains("message: Dialog deletecollection", output);
            Assert.DoesNotContain("text: Tours", shows[2]);
        }

        [Fact]
        public void NearbyExploresTheCategoriesItLists()
        {
            var output = Run("wait 1500", MapsAppJobsTests.Link("explore-maps://v2.0/show/map/?latlon=52.52,13.39&zoom=12"), "wait 2000", "tap App bar places", "until Nearby", "until Alexanderplatz Cafe 30000",
                "tap FilterCategoryButton", "until Transport 30000", "show", "tap Eat Drink", "until An offer for eat-drink nearby 30000", "show",
                "tap FilterCategoryButton", "until Transport 30000", "back", "wait 500", "show", "tap FilterCategoryButton", "until Transport 30000", "tap Transport", "until Berlin Central Station", "show");

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: CydeNo.UIProcess.Nearby", shows[1]);
            Assert.Contains("text: Transport", shows[1]);
            Assert.Contains("text: Alexanderplatz Cafe", shows[2]);
            Assert.DoesNotContain("text: Berlin Central Station", shows[2]);
            // Back closes the category list and stays on the page.
            Assert.Contains("page: CydeNo.UIProcess.Nearby", shows[3]);
            Assert.DoesNotContain("text: Transport", shows[3]);
            Assert.Contains("text: Berlin Central Station", shows[4]);
            Assert.DoesNotContain("text: Alexanderplatz Cafe", shows[4]);
        }

        [Fact]
        public void ReviewPageSendsAReviewLongEnoughOnlyAndAsksToSignInFirst()
        {
            var output = Run("nav /PlaceDetails?placeId=2", "until Place pivot reviews addyourown", "until Alexanderplatz Cafe 30000", "tap Place pivot reviews addyourown",
                "until HereLoginChoicePage", "back", "until AddReviewPage", "until ReviewTextBox 30000", "type ReviewTextBox ok", "tap send", "wait 500", "show",
                "tap Rating", "type ReviewTextBox Good coffee and a friendly place to sit by the square.", "tap send", "until HereLoginChoicePage", "show");

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: CydeNo.UIProcess.AddReviewPage", shows[1]);
            Assert.Contains("text: send", shows[1]);
            Assert.Contains("page: HERE.Account.Phone.Pages.HereLoginChoicePage", shows[2]);
        }

        [Fact]
        public void SharedPlaceIsALinkToItsPosition()
        {
            var output = Run("nav /PlaceDetails?placeId=0", "until Menu item share", "until Brandenburg Gate 30000", "tap Menu item share", "until SharePage",
                "until Share type email 30000", "tap Share type email", "wait 500");

            Assert.Contains("task: EmailComposeTask Subject=Brandenburg Gate", output);
            Assert.Contains("https://share.example/p/l/52.51628,13.3777/Brandenburg%20Gate", output);
        }

        [Fact]
        public void DirectionsNameTheStartAndEndOfARouteBetweenPositions()
        {
            var output = Run(MapsAppJobsTests.Link("directions://v2.0/route/destination/?latlon=52.525084,13.369402&origin.latlon=52.521918,13.413215&mode=pedestrian"),
                "until Directions", "until Alexanderplatz 7, 10178 Berlin 30000", "until Europaplatz 1, 10557 Berlin 30000", "show");

            Assert.Contains("page: CydeNo.UIProcess.Directions", output);
            Assert.Contains("text: Alexanderplatz 7, 10178 Berlin", output);
            Assert.Contains("text: Europaplatz 1, 10557 Berlin", output);
        }

        [Fact]
        public void WalkGuidanceTellsTheArrivalBeforeItsDistance()
        {
            var output = Run(MapsAppJobsTests.Link("guidance-walk://v2.0/navigate/destination/?latlon=52.5205,13.4010&title=Cafe"),
                "until WalkGuidancePage", "until Alexanderplatz 30000", "show");

            var arrival = CydeNo.i18n.AppResources.ResourceManager.GetString("DIRECTIONS_MANEUVER_END_TEMPLATE");
            Assert.NotNull(arrival);
            Assert.Contains("page: CydeNo.UIProcess.WalkGuidancePage", output);
            Assert.Contains(arrival + " 96 yd", output);
        }
    }
}
