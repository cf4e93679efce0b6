using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.CommuteSyncTests;
using static Tests.ServersTests;

namespace Tests
{
    /// <summary>
    /// The replacement servers keep their state in a folder (SERVERS_STATE) across starts of the start program, as a
    /// real server keeps it while the phone restarts: what a user synced comes back to a fresh phone storage.
    /// </summary>
    public class ServerStateTests
    {
        private static string NewFolder() => Path.Combine(Path.GetTempPath(), "server-state-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void CommuteAndFavouritesSyncedUpComeBackToAFreshStorageAfterSignInAndARestart()
        {
            var servers = NewFolder();
            Run(null, SignedInWithACommute, folder: NewFolder(), sim: Sim, servers: servers);

            // A fresh storage signs in with the same account in first use: the commute's places come back as favourites.
            var fresh = NewFolder();
            var signedIn = Run(null, new[]
            {
                "until EmailPhoneTextBox 30000", "type EmailPhoneTextBox ann@mail.example", "type HintPasswordBox Secret-123", "tap SignInButton", "until skip 30000",
                "tap LeftButton", "until download maps 30000", "tap LeftButton", "until NextButton 30000", "tap NextButton", "until FinishButton 30000", "tap FinishButton",
                "until FavoritesTile 30000", "tap FavoritesTile", "until Office 30000", "show"
            }, folder: fresh, sim: Sim, servers: servers);
            var shows = Regex.Split(signedIn, "(?=page: )");
            Assert.Contains("page: Drive.Pages.FavoritesPage", shows[shows.Length - 1]);
            Assert.Contains("text: Office", shows[shows.Length - 1]);

            // Started again, the commute sync 2 min after the silent sign-in pulls the commute.
            var restarted = Run(null, new[] { "wait 125000", "tap MyRouteTile", "until Alexanderplatz 7 - Office 30000", "show" }, folder: fresh, sim: Sim, servers: servers);
            Assert.Contains("text: Alexanderplatz 7 - Office", restarted);
            Assert.Contains("Office", File.ReadAllText(Commutes(fresh) + ".synced"));
        }
    }
}
