using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 26-28: a favourite saved signed in, synced while its own register is still on its way, is stored once.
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
                "tap StartNowButton", "wait 1000", "tap LeftButton", "tap LeftButton", "until NavigationPage", "wait 500",
                "tap SaveLocationTile", "until Alexanderplatz 7 was saved 10000", "wait 4000", "tap FavoritesTile", "wait 1000",
                "tap SyncButton", "wait 3000", "hold Alexanderplatz 7 1000", "tap delete", "wait 300", "tap Yes btn short", "wait 1500",
                "tap SyncButton", "wait 3000"
            }), folder: folder, servers: servers);

            var output = ServersTests.Run(null, new[] { "until NavigationPage 10000", "wait 3000", "tap FavoritesTile", "wait 3000", "show" }, folder: folder, servers: servers);

            var shows = Regex.Split(output, "(?=page: )");
            var last = shows[shows.Length - 1];
            Assert.Contains("page: Drive.Pages.FavoritesPage", last);
            Assert.DoesNotContain("text: Alexanderplatz 7", last);
        }
    }
}
