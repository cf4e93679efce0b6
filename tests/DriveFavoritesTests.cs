using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Job 27: the favourites list of the navigation program, run in the start program with the proxy settings.
    /// </summary>
    public class DriveFavoritesTests
    {
        [Fact]
        public void DeletingTheLastFavouriteSignedInShowsNoFavorites()
        {
            // Signed in, the saved spot reaches the server, so its delete is answered only after the server's reply.
            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SignUp, new[]
            {
                "tap StartNowButton", "wait 1000", "tap LeftButton", "tap LeftButton", "until NavigationPage", "wait 500",
                "tap SaveLocationTile", "until Alexanderplatz 7 was saved 10000", "wait 4000", "tap FavoritesTile", "wait 1000",
                "hold Alexanderplatz 7 1000", "tap delete", "wait 300", "tap Yes btn short", "wait 1500", "show"
            }));

            var shows = Regex.Split(output, "(?=page: )");
            var last = shows[shows.Length - 1];
            Assert.Contains("page: Drive.Pages.FavoritesPage", last);
            Assert.DoesNotContain("text: Alexanderplatz 7", last);
            Assert.Contains("text: no favorites", last);
        }
    }
}
