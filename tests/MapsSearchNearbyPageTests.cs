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
                "until DisagreeButton 30000", "tap DisagreeButton", "until App bar search 30000", "tap App bar search",
                "until SearchInputTextBox 30000", "type SearchInputTextBox zzzz", "key SearchInputTextBox Enter",
                "until Place search no results message 30000", "show"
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
                "until DisagreeButton 30000", "tap DisagreeButton", "until Main", "wait 2000",
                MapsAppJobsTests.Link("explore-maps://v2.0/show/map/?latlon=52.52,13.39&zoom=12"), "wait 2000",
                "tap App bar places", "until Nearby", "until An offer for eat-drink nearby 30000",
                "tap FilterCategoryButton", "until Transport 30000", "tap Transport", "until An offer for transport nearby 30000", "tap HeaderPanel",
                "until Menu item pin to start 30000", "tap Menu item pin to start", "wait 2000", "show"
            });

            Assert.Contains("tile: pinned /Nearby?categoryId=transport&context=Transport&startAr=False", output);
            Assert.Contains("text: Menu item refresh", output);
        }
    }
}
