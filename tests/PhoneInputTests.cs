using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What a user's touch, back key and app-bar taps do in the start program: sliders set by a touch at a point,
    /// Back with a dialog open, app-bar items tapped by their x:Name.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class PhoneInputTests
    {
        /// <summary>D 58: a touch on the feedback slider's track gives the score of that point (9 here), kept when the page is left.</summary>
        [Fact]
        public void FeedbackScoreIsThePointTouchedOnTheSlider()
        {
            var folder = Path.Combine(Path.GetTempPath(), "servers-" + Guid.NewGuid().ToString("N"));
            ServersTests.Run(null, ServersTests.SkipFirstUse.Concat(new[]
            {
                "tap FeedbackTile", "until HorizontalTrackOverlay 30000", "touch HorizontalTrackOverlay Down 437,10", "touch HorizontalTrackOverlay Up 437,10", "back", "wait 300"
            }).ToArray(), folder: folder);

            var settings = File.ReadAllText(Path.Combine(folder, "IsolatedStorage", "__ApplicationSettings"));
            Assert.Equal("9", Regex.Match(settings, "Score\".*?<double[^>]*>([^<]*)<", RegexOptions.Singleline).Groups[1].Value);
        }

        /// <summary>D 50: a finger held on the speed-offset slider and moved to its middle sets half its range (9 of 18 mph).</summary>
        [Fact]
        public void SpeedOffsetFollowsTheFingerOnTheSlider()
        {
            var output = ServersTests.Run(null, ServersTests.SkipFirstUse.Concat(new[]
            {
                "tap SettingsTile", "until SpeedLimitItem 30000", "tap SpeedLimitItem", "until LowSpeedSlider 30000", "touch LowSpeedSlider Down 100,10", "wait 300",
                "touch LowSpeedSlider Move 240,10", "touch LowSpeedSlider Up 240,10", "until 9 Unit milesperhour 30000", "show"
            }).ToArray());

            Assert.Contains("text: 9 Unit milesperhour", output);
        }

        /// <summary>D 22: Back while the no-voice question is open closes the question; the route stays on the page.</summary>
        [Fact]
        public void BackClosesTheOpenDialogAndThePageStays()
        {
            var output = ServersTests.Run(null, ServersTests.SkipFirstUse.Concat(new[]
            {
                "tap SearchTile", "until SearchField 30000", "type SearchField brandenburg gate", "key SearchField Enter", "until SelectDestinationButton 30000", "tap SelectDestinationButton",
                "until PanelStartNavigationButton 30000", "tap PanelStartNavigationButton", "until Yes btn short 30000", "show", "back", "wait 500", "show"
            }).ToArray());

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("text: Yes btn short", shows[shows.Length - 2]);
            Assert.Contains("page: Drive.Pages.RoutePlannerPage", shows[shows.Length - 1]);
            Assert.DoesNotContain("text: Yes btn short", shows[shows.Length - 1]);
            Assert.Contains("text: Start navigation btn", shows[shows.Length - 1]);
        }

        /// <summary>D 20: back from the directions to the route preview, one tap on Start asks the no-voice question once and stays.</summary>
        [Fact]
        public void StartAfterTheDirectionsAsksTheNoVoiceQuestion()
        {
            var output = ServersTests.Run(null, ServersTests.SkipFirstUse.Concat(new[]
            {
                "tap SearchTile", "until SearchField 30000", "type SearchField brandenburg gate", "key SearchField Enter", "until SelectDestinationButton 30000", "tap SelectDestinationButton",
                "until PanelStartNavigationButton 30000", "tap directions", "until DirectionsPage 30000", "back", "until PanelStartNavigationButton 30000",
                "tap PanelStartNavigationButton", "until Voice later btn 30000", "show"
            }).ToArray());

            var shown = Regex.Split(output, "(?=page: )").Last();
            Assert.Contains("page: Drive.Pages.RoutePlannerPage", shown);
            Assert.Contains("text: Voice later btn", shown);
        }

        /// <summary>M 31: an app-bar menu item tapped by its x:Name does what a tap on its text does (settings open).</summary>
        [Fact]
        public void AppBarItemTappedByItsNameOpensItsPage()
        {
            var output = ServersTests.Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until Menu item signin", "tap SettingsAppBarMenuItem", "until Settings 30000", "show" });

            Assert.Contains("page: CydeNo.UIProcess.Settings", output);
        }
    }
}
