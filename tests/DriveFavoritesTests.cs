using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The favourites list of the navigation program, run in the start program with the proxy settings.
    /// </summary>
    public class DriveFavoritesTests
    {
        [Fact]
        public void DeletingTheLastFavouriteSignedInShowsNoFavorites()
        {
            // Signed in, the saved spot reaches the server, so its delete is answered only after the server's reply.
            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SignUp, new[]
            {
                "tap StartNowButton", "until skip 30000", "tap LeftButton", "until download maps 30000", "tap LeftButton", "until NavigationPage",
                "tap SaveLocationTile", "until Alexanderplatz 7 was saved 10000", "wait 4000", "tap FavoritesTile", "until Alexanderplatz 7 30000",
                "hold Alexanderplatz 7 1000", "until delete 30000", "tap delete", "until Yes btn short 30000", "tap Yes btn short", "until no favorites 30000", "show"
            }));

            var shows = Regex.Split(output, "(?=page: )");
            var last = shows[shows.Length - 1];
            Assert.Contains("page: Drive.Pages.FavoritesPage", last);
            Assert.DoesNotContain("text: Alexanderplatz 7", last);
            Assert.Contains("text: no favorites", last);
        }
    }
}
