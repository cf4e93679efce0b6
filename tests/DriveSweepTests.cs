using System.Linq;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the navigation program found wanting in a user's sweep of them, each from the map page.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class DriveSweepTests : DriveFromTheMapPage, IClassFixture<DriveJobsFixture>
    {
        public DriveSweepTests(DriveJobsFixture fixture) : base(fixture)
        {
        }

        /// <summary>D 25: a long press on the speed opens the speed-alert options, picked by what they say.</summary>
        [Fact]
        public void AdvancedDashboardSpeedAlertIsPickedByItsText()
        {
            Run("hold SpeedPanel", "wait 500", "tap Speed alerts off", "wait 1000", "tap SettingsTile", "wait 800");
            var settings = Run("show");
            Run("back", "wait 500", "hold SpeedPanel", "wait 500", "tap Speed alerts on", "wait 1000");

            Assert.Contains("text: Speed limit alert off subitem", settings);
        }

        /// <summary>D 56: About, terms and privacy, then the privacy row by what it says.</summary>
        [Fact]
        public void TermsPageOpensPrivacyByItsRow()
        {
            Run("tap AboutTile", "wait 800", "tap TermsListItem", "wait 800", "tap Wplegal about privacy", "wait 800");

            Assert.Equal("Drive.Pages.PrivacyPage", host.CurrentPage.GetType().FullName);
        }
    }
}
