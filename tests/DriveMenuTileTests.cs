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
            var output = Run(null, new[]
            {
                "tap DisagreeButton", "tap LeftButton", "tap LeftButton", "wait 1500", "tap NextButton", "tap FinishButton", "wait 1500", "show",
                "tap my commute", "wait 1500", "tap My commute button 1", "wait 1500", "tap ToButton", "wait 1000", "tap SearchItem", "wait 800",
                "type SearchField Brandenburg", "key SearchField Enter", "wait 2000", "tap SelectDestinationButton", "wait 1500",
                "type NameTextBox Office", "tap OkButton", "wait 1500", "tap SaveButton", "wait 3000",
                "nav /Pages/NavigationPage.xaml", "until Unit minute", "wait 500", "show", "tap my commute", "wait 1500", "show"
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
