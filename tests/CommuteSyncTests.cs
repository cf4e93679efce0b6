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
            "tap StartNowButton", "wait 1500",
            "tap LeftButton", "tap LeftButton", "wait 1500", "tap NextButton", "wait 1000", "tap FinishButton", "wait 1000",
            "tap MyRouteTile", "wait 1500", "tap My commute button 1", "wait 1500", "tap ToButton", "wait 1000", "tap SearchItem", "wait 800",
            "type SearchField Brandenburg", "key SearchField Enter", "wait 2000", "tap SelectDestinationButton", "wait 1500",
            "type NameTextBox Office", "tap OkButton", "wait 1500", "tap SaveButton", "wait 3000",
            // Stopping commute assistance lets the sync run again and runs it (MyRouteStorageService.AutomaticSync).
            "nav /Pages/CommuteListPage.xaml", "wait 1500", "tap StartIconButton", "wait 1500",
            "tap StopMyRouteAssistanceButton", "wait 300", "tap FirstButton", "wait 4000"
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
                "tap SettingsTile", "wait 800", "tap Edit history item", "wait 1000", "tap DeleteCommuteItem", "wait 500", "tap FirstButton", "wait 3000", "show"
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
                "tap SettingsTile", "wait 800", "tap Edit history item", "wait 1000", "tap DeleteCommuteItem", "wait 500", "tap FirstButton", "wait 3000", "show"
            }, folder: folder, sim: Sim);

            Assert.Contains("text: Something wrong", output);
            Assert.Contains("text: Mycommute serverdown err tryagain btn", output);
            Assert.Contains("Office", File.ReadAllText(Commutes(folder)));
        }
    }
}
