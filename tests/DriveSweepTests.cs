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
            // The options close 500 ms after a pick (a timer; closed, they show nothing new): the waits after the picks.
            Run("hold SpeedPanel", "until Speed alerts off 30000", "tap Speed alerts off", "wait 1000", "tap SettingsTile", "until Speed limit alert off subitem 30000");
            var settings = Run("show");
            Run("back", "until NavigationPage 30000", "hold SpeedPanel", "until Speed alerts on 30000", "tap Speed alerts on", "wait 1000");

            Assert.Contains("text: Speed limit alert off subitem", settings);
        }

        /// <summary>D 56: About, terms and privacy, then the privacy row by what it says.</summary>
        [Fact]
        public void TermsPageOpensPrivacyByItsRow()
        {
            Run("tap AboutTile", "until TermsListItem 30000", "tap TermsListItem", "until Wplegal about privacy 30000", "tap Wplegal about privacy", "until PrivacyPage 30000");

            Assert.Equal("Drive.Pages.PrivacyPage", host.CurrentPage.GetType().FullName);
        }
    }
}
