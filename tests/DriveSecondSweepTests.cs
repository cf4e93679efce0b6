using Drive.Common.Assets.i18n;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the navigation program found wanting in a second user's sweep of them, each from the map page.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class DriveSecondSweepTests : DriveFromTheMapPage, IClassFixture<DriveJobsFixture>
    {
        public DriveSecondSweepTests(DriveJobsFixture fixture) : base(fixture)
        {
        }

        /// <summary>D 55: About shows the engine's map version, set in a run of its text after the page is made.</summary>
        [Fact]
        public void AboutShowsTheMapVersion()
        {
            Run("tap AboutTile", "until " + string.Format(StringResources.MAP_DATA_VERSION_TEMPLATE, "places-12") + " 30000");

            Assert.Contains("text: " + string.Format(StringResources.MAP_DATA_VERSION_TEMPLATE, "places-12"), Run("show"));
        }

        /// <summary>D 57: the improvement programme page says what it is beside its switch, and its link says where it goes.</summary>
        [Fact]
        public void ImprovementProgramPageShowsItsTexts()
        {
            Run("tap AboutTile", "until ImprovementListItem 30000", "tap ImprovementListItem",
                "until " + StringResources.wplegal_about_improvement_program_participation_header + " 30000");
            var page = Run("show");
            Run("back", "wait 500");

            Assert.Contains("text: " + StringResources.wplegal_about_improvement_program_participation_header, page);
            Assert.Contains("text: " + StringResources.wplegal_about_improvement_program_more_info_link, page);
        }

        /// <summary>D 52 and 51: the GPS power saving and online pages say what their switch does.</summary>
        [Fact]
        public void PowerSavingAndOnlinePagesExplainTheirSwitch()
        {
            Run("tap SettingsTile", "until GPSPowerSavingItem 30000", "tap GPSPowerSavingItem", "until " + StringResources.wp7_drive_GPS_power_saving_text1 + " 30000");
            var saving = Run("show");
            Run("nav /Pages/NavigationPage.xaml", "until NavigationPage 30000", "tap ConnectionTile", "until " + StringResources.WP_Drive_online_connection_Description + " 30000");
            var online = Run("show");

            Assert.Contains("text: " + StringResources.wp7_drive_GPS_power_saving_text1, saving);
            Assert.Contains("text: " + StringResources.WP_Drive_online_connection_Description, online);
        }

        /// <summary>D 56: the privacy page says what it holds and opens the privacy policy by the link's text.</summary>
        [Fact]
        public void PrivacyPolicyIsOpenedByItsLinkText()
        {
            Run("tap AboutTile", "until TermsListItem 30000", "tap TermsListItem", "until PrivacyListItem 30000", "tap PrivacyListItem",
                "until " + StringResources.wplegal_about_privacy_info + " 30000");
            var page = Run("show");
            var opened = Run("tap " + StringResources.wplegal_nokia_privacy_policy, "wait 300");

            Assert.Contains("text: " + StringResources.wplegal_about_privacy_info, page);
            Assert.Contains("task: WebBrowserTask Uri=https://legal.vendor.example/privacy/policy/", opened);
        }

        /// <summary>D 25: outside guidance a long press on the distance opens the counters' reset, which resets and closes.</summary>
        [Fact]
        public void DistanceHeldOutsideGuidanceOffersTheCountersReset()
        {
            // Outside guidance: an earlier program in this process may have left its drive mode on guidance.
            System.Windows.UiThread.Default.Invoke(() => Drive.Model.ApplicationModel.Instance.CurrentDriveMode = Drive.Model.ApplicationModel.DriveMode.Assistance);
            Run("hold DistancePanel", "until " + StringResources.WP_Drive_Dashboard_Setup_Title_1 + " 30000");
            var shown = Run("show");
            // Closed, the reset shows nothing new: a wait before the show that must not find it.
            Run("tap ResetButton", "wait 800");

            Assert.Contains("text: " + StringResources.WP_Drive_Dashboard_Setup_Title_1, shown);
            Assert.DoesNotContain("text: " + StringResources.WP_Drive_Dashboard_Setup_Title_1, Run("show"));
        }
    }
}
