using Xunit;
using static Tests.ServersTests;

namespace Tests
{
    /// <summary>
    /// D 18: the commute tile of the map page's drawer, the navigation program run in the start program as the README
    /// starts it, in Berlin with a SIM of a country that has the commute feature, first use gone through without an account.
    /// </summary>
    public class DriveMenuTileTests
    {
        [Fact]
        public void CommuteTileShowsItsTitleThenTheCommuteAndOpensTheCommutes()
        {
            // The map page clears the back stack 100 ms after it shows (a timer that no element shows): the wait after it
            // keeps the commute being made on the back stack. The traffic update's time on the tile comes a moment after
            // the tile's time, in a text with the clock time that no until can name: the wait before the second show.
            var output = Run(null, new[]
            {
                "until DisagreeButton 30000", "tap DisagreeButton", "until skip 30000", "tap LeftButton", "until download maps 30000", "tap LeftButton",
                "until MyRouteIntroPage 30000", "tap NextButton", "until FinishButton 30000", "tap FinishButton", "until NavigationPage 30000", "wait 500", "show",
                "tap my commute", "until My commute button 1 30000", "tap My commute button 1", "until ToButton 30000", "tap ToButton", "until SearchItem 30000",
                "tap SearchItem", "until SearchField 30000", "type SearchField Brandenburg", "key SearchField Enter", "until My commute selec 30000",
                "tap SelectDestinationButton", "until NameTextBox 30000", "type NameTextBox Office", "tap OkButton", "until SaveButton 30000", "tap SaveButton",
                "until HereSignInPage 30000", "nav /Pages/NavigationPage.xaml", "until Unit minute", "wait 500", "show", "tap my commute",
                "until CommuteListPage 30000", "show"
            }, sim: CommuteSyncTests.Sim);
            var shown = output.Split("page: ");

            // No commute yet: the tile shows its title.
            Assert.StartsWith("Drive.Pages.NavigationPage", shown[1]);
            Assert.Contains("text: my commute", shown[1]);
            // With one: the time to the commute's end, its name and when its traffic was read, beside the title.
            Assert.StartsWith("Drive.Pages.NavigationPage", shown[2]);
            Assert.Matches(@"text: \d+\r?\ntext: Unit minute\r?\ntext: (Office|Alexanderplatz 7)\r?\ntext: My commute live tile timestamp .+\r?\ntext: my commute\r?\n", shown[2]);
            Assert.StartsWith("Drive.Pages.CommuteListPage", shown[3]);
            Assert.DoesNotContain("error", output);
        }
    }
}
