using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.ServersTests;

namespace Tests
{
    /// <summary>
    /// Commute sync with the sync server replacement: the navigation program run in the start program as the README
    /// starts it, in Berlin with a SIM of a country that has the commute feature, signed in through first use.
    /// </summary>
    public class CommuteSyncTests
    {
        internal const string Sim = "262,1";

        internal static readonly string[] SignedInWithACommute = Concat(SignUp, new[]
        {
            "tap StartNowButton", "until skip 30000",
            "tap LeftButton", "until download maps 30000", "tap LeftButton", "until NextButton 30000", "tap NextButton", "until FinishButton 30000", "tap FinishButton",
            // The map page opens its menu with a one-second animation that no element shows: left before it ends, the commute made next does not start its assistance.
            "until MyRouteTile 30000", "wait 1000",
            "tap MyRouteTile", "until My commute button 1 30000", "tap My commute button 1", "until ToButton 30000", "tap ToButton", "until SearchItem 30000", "tap SearchItem",
            "until SearchField 30000", "type SearchField Brandenburg", "key SearchField Enter", "until SelectDestinationButton 30000", "tap SelectDestinationButton",
            "until NameTextBox 30000", "type NameTextBox Office", "tap OkButton", "until SaveButton 30000", "tap SaveButton", "wait 3000",
            // Stopping commute assistance lets the sync run again and runs it (MyRouteStorageService.AutomaticSync).
            "nav /Pages/CommuteListPage.xaml", "until StartIconButton 30000", "tap StartIconButton", "until StopMyRouteAssistanceButton 30000",
            "tap StopMyRouteAssistanceButton", "until FirstButton 30000", "tap FirstButton", "wait 4000"
        });

        private static string NewFolder() => Path.Combine(Path.GetTempPath(), "commute-sync-" + Guid.NewGuid().ToString("N"));

        /// <summary>The commute file of the engine stand-in; it keeps the last copy exchanged with the server beside it (.synced).</summary>
        internal static string Commutes(string folder) => Path.Combine(folder, "IsolatedStorage", "MyRoute", "myroute.json");

        [Fact]
        public void CommuteSyncsUpSignedIn()
        {
            var folder = NewFolder();
            Run(null, SignedInWithACommute, folder: folder, sim: Sim);

            // The exchanged copy is the local data as pushed: the server took the commute.
            Assert.Contains("Office", File.ReadAllText(Commutes(folder) + ".synced"));
            Assert.Equal(File.ReadAllText(Commutes(folder)), File.ReadAllText(Commutes(folder) + ".synced"));
        }

        [Fact]
        public void ClearingCommuteHistorySignedInDeletesTheCommuteOnTheServer()
        {
            var folder = NewFolder();
            var output = Run(null, Concat(SignedInWithACommute, new[]
            {
                "tap SettingsTile", "until Edit history item 30000", "tap Edit history item", "until DeleteCommuteItem 30000", "tap DeleteCommuteItem",
                "until FirstButton 30000", "tap FirstButton", "wait 3000", "show"
            }), folder: folder, sim: Sim);

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: Drive.Pages.ClearHistoryPage", shows[shows.Length - 1]);
            Assert.DoesNotContain("text: Something wrong", shows[shows.Length - 1]);
            // The remote delete was answered: the exchanged copy is gone with the local commutes.
            Assert.False(File.Exists(Commutes(folder) + ".synced"));
            Assert.DoesNotContain("Office", File.ReadAllText(Commutes(folder)));
        }

        [Fact]
        public void ClearingCommuteHistoryTheServerRefusesOffersToTryAgainAndKeepsTheCommute()
        {
            var folder = NewFolder();
            Run(null, SignedInWithACommute, folder: folder, sim: Sim);

            // Started again, the servers are new ones that do not know the saved token: the remote delete is refused.
            var output = Run(null, new[]
            {
                "until SettingsTile 30000", "tap SettingsTile", "until Edit history item 30000", "tap Edit history item", "until DeleteCommuteItem 30000",
                "tap DeleteCommuteItem", "until FirstButton 30000", "tap FirstButton", "until Mycommute serverdown err tryagain btn 30000", "show"
            }, folder: folder, sim: Sim);

            Assert.Contains("text: Something wrong", output);
            Assert.Contains("text: Mycommute serverdown err tryagain btn", output);
            Assert.Contains("Office", File.ReadAllText(Commutes(folder)));
        }
    }
}
