using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's search and nearby pages as a user meets them in the start program: a search without match says so,
    /// the nearby list's bar pins the category.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsSearchNearbyPageTests
    {
        /// <summary>M 14: a typed search without match says that nothing was found.</summary>
        [Fact]
        public void SearchWithoutMatchSaysSo()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "tap DisagreeButton", "wait 1000", "tap App bar search", "wait 1000", "type SearchInputTextBox zzzz",
                "key SearchInputTextBox Enter", "until Place search no results message 5000", "show"
            });

            Assert.Contains("page: CydeNo.UIProcess.Search", output);
            Assert.Contains("text: Place search no results message", output);
        }

        /// <summary>M 15: the opened nearby list has the pin and refresh buttons; pin pins the chosen category.</summary>
        [Fact]
        public void NearbyListPinsTheChosenCategory()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "tap DisagreeButton", "until Main", "wait 2000", MapsAppJobsTests.Link("explore-maps://v2.0/show/map/?latlon=52.52,13.39&zoom=12"), "wait 2000",
                "tap App bar places", "until Nearby", "wait 2000",
                "tap FilterCategoryButton", "wait 500", "tap Transport", "wait 2000", "tap HeaderPanel", "until Menu item refresh 5000",
                "tap Menu item pin to start", "wait 2000", "show"
            });

            Assert.Contains("tile: pinned /Nearby?categoryId=transport&context=Transport&startAr=False", output);
            Assert.Contains("text: Menu item refresh", output);
        }
    }
}
