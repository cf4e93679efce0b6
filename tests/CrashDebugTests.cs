using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The second app's crash report and the navigation program's debug tools, as a user meets them in the start program.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class CrashDebugTests
    {
        /// <summary>M 4: two navigations to missing pages save a FatalException that goes with the next start's first batch.</summary>
        [Fact]
        public void SecondAppsCrashReportReachesTheServerWithItsNextStart()
        {
            // the analytics queue keeps a crash only once it has loaded its stored copy, and its saves run in the background
            var folder = Path.Combine(Path.GetTempPath(), "crash-" + Guid.NewGuid().ToString("N"));
            ServersTests.Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "wait 5000", "nav /NoSuchPage.xaml", "wait 500", "nav /Pages/Missing.xaml", "wait 3000" }, folder: folder);

            var output = ServersTests.Run("CydeNo.App", new[] { "wait 31000" }, folder: folder);

            Assert.Contains("FatalException", AnalyticsRun.Received(output));
        }

        /// <summary>D 63: the debug menu's daylight info shows the answer for the typed position (night at the pole's latitude).</summary>
        [Fact]
        public void DaylightInfoShowsTheAnswerForTheTypedPosition()
        {
            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SkipFirstUse, new[]
            {
                "nav /Pages/Debug/DebugMenuPage.xaml", "until DebugMenuPage", "tap Daylight info", "until DaylightInfoPage",
                "type Latitude 89", "tap Recalculate", "until Daylight: False 30000", "show"
            }));

            Assert.Contains("text: Daylight: False", output);
        }

        /// <summary>Non-numeric text in a coordinate field leaves the daylight info page working.</summary>
        [Fact]
        public void DaylightInfoKeepsWorkingAfterNonNumericText()
        {
            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SkipFirstUse, new[]
            {
                "nav /Pages/Debug/DebugMenuPage.xaml", "until DebugMenuPage", "tap Daylight info", "until DaylightInfoPage",
                "type Latitude abc", "tap Recalculate", "type Latitude 89", "tap Recalculate", "until Daylight: False 30000", "show"
            }));

            Assert.DoesNotContain("FormatException", output);
            Assert.Contains("text: Daylight: False", output);
        }

        /// <summary>D 63: during guidance started without a reroute the debug menu dumps the guided route.</summary>
        [Fact]
        public void RouteDataIsDumpedDuringGuidance()
        {
            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SkipFirstUse, new[]
            {
                "nav /Protocol?encodedLaunchUri=" + Uri.EscapeDataString("guidance-drive://v2.0/navigate/destination/?latlon=52.5219,13.4132&title=Alexanderplatz"),
                "until PanelStartNavigationButton", "tap PanelStartNavigationButton", "until Voice later btn", "tap Voice later btn",
                "until NavigationPage", "nav /Pages/Debug/DebugMenuPage.xaml", "until DebugMenuPage", "tap Dump route data", "wait 500"
            }));

            Assert.Contains("message: Route info dumped to", output);
        }
    }
}
