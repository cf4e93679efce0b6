using System;
using System.IO;
using Xunit;
using static Tests.ServersTests;

namespace Tests
{
    /// <summary>
    /// The speed of the fixes of a simulated drive and the tiles pinned to start across starts, run in the start program
    /// as the README starts it (through ServersTests.Run).
    /// </summary>
    [Collection("IsolatedStorage")]
    public class SpeedTilesTests
    {
        /// <summary>D 39 and 50: a simulated drive's fixes have its speed: the dashboard warns of it on a slow street, the car's position is saved on the way, and the car page at the next start shows it away from the phone.</summary>
        [Fact]
        public void SimulatedDriveSavesTheCarPosition()
        {
            var folder = Path.Combine(Path.GetTempPath(), "speed-tiles-" + Guid.NewGuid().ToString("N"));
            // The car's position is saved on the way once the drive has been fast for 4 s (no element shows it): the wait
            // before the show.
            var drive = Run(null, Concat(SkipFirstUse, new[]
            {
                "until NavigationPage", "nav /Protocol?encodedLaunchUri=" + Uri.EscapeDataString("ms-drive-to:?destination.latitude=52.5163&destination.longitude=13.3777"),
                "until RoutePlannerPage", "until PanelStartNavigationButton 30000", "hold PanelStartNavigationButton 3500", "until Voice later btn 30000",
                "tap Voice later btn", "wait 8000", "show"
            }), folder: folder);
            // D 50: 29 mph on the 20 mph square sounds the over-speed alert, and the drive goes on.
            Assert.Contains("text: Pariser Platz\ntext: 20\ntext: 29\ntext: Unit milesperhour", drive.Replace("\r", ""));
            Assert.DoesNotContain("Unhandled exception", drive);

            // The distance to the car shows once a fix comes, in a text that no until can name: the waits.
            var output = Run(null, new[] { "wait 2000", "tap MyCarLocationTile", "until ok", "tap ok", "until MyCarLocationPage", "wait 1500", "show" }, folder: folder);

            Assert.Contains("page: Drive.Pages.MyCarLocationPage", output);
            Assert.Matches(@"text: [1-9]\d* Unit feet", output);
        }

        /// <summary>D 36 and 38: the commute tile pinned from the commute settings is still pinned at the next start, and its agent registered.</summary>
        [Fact]
        public void PinnedCommuteTileAndItsAgentStayAfterARestart()
        {
            var folder = Path.Combine(Path.GetTempPath(), "speed-tiles-" + Guid.NewGuid().ToString("N"));
            // The pin and its agent's registration are kept before the close (no element shows it): the wait before it.
            Run(null, new[]
            {
                "until DisagreeButton 30000", "tap DisagreeButton", "until skip 30000", "tap LeftButton", "until download maps 30000", "tap LeftButton",
                "until MyRouteIntroPage", "tap NextButton", "until FinishButton 30000", "tap FinishButton", "until NavigationPage", "tap SettingsTile",
                "until MyRouteItem 30000", "tap MyRouteItem", "until PinToStartLink 30000", "tap PinToStartLink", "wait 1000", "close"
            }, folder: folder, sim: CommuteSyncTests.Sim);

            var output = Run(null, new[]
            {
                "until SettingsTile 30000", "tap SettingsTile", "until MyRouteItem 30000", "tap MyRouteItem", "until My commute unpin 30000", "show", "agent"
            }, folder: folder, sim: CommuteSyncTests.Sim);

            Assert.Contains("text: My commute unpin", output);
            Assert.Contains("agent completed", output);
        }
    }
}
