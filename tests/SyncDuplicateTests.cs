using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A favourite saved signed in, synced while its own register is still on its way, is stored once.
    /// </summary>
    public class SyncDuplicateTests
    {
        [Fact]
        public void AFavouriteSavedSignedInAndDeletedStaysDeletedAfterARestart()
        {
            var folder = Path.Combine(Path.GetTempPath(), "dupreg-" + Guid.NewGuid().ToString("N"));
            var servers = Path.Combine(folder, "Servers");
            Directory.CreateDirectory(servers);
            // Saving starts the register and then a sync that sees no synced favourite yet.
            ServersTests.Run(null, ServersTests.Concat(ServersTests.SignUp, new[]
            {
                "tap StartNowButton", "until skip 30000", "tap LeftButton", "until download maps 30000", "tap LeftButton", "until SaveLocationTile 30000",
                "tap SaveLocationTile", "until Alexanderplatz 7 was saved 30000", "wait 4000", "tap FavoritesTile", "until SyncButton 30000",
                "tap SyncButton", "wait 3000", "until Alexanderplatz 7 30000", "hold Alexanderplatz 7 1000", "until delete 30000", "tap delete",
                "until Yes btn short 30000", "tap Yes btn short", "wait 1500",
                "tap SyncButton", "wait 3000"
            }), folder: folder, servers: servers);

            var output = ServersTests.Run(null, new[] { "until FavoritesTile 30000", "wait 3000", "tap FavoritesTile", "until FavoritesPage 30000", "wait 3000", "show" }, folder: folder, servers: servers);

            var shows = Regex.Split(output, "(?=page: )");
            var last = shows[shows.Length - 1];
            Assert.Contains("page: Drive.Pages.FavoritesPage", last);
            Assert.DoesNotContain("text: Alexanderplatz 7", last);
        }
    }
}
