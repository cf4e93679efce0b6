using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's collections while signed in, in the start program through the README's proxy settings: the open
    /// collections page has the sync's worker threads rebuild its lists again and again.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsCollectionsTests
    {
        [Fact]
        public void TwoCollectionsAndAFavouriteMadeWhileTheListsAreRebuiltAreKeptThroughASync()
        {
            var commands = new[]
            {
                "until DisagreeButton", "tap DisagreeButton", "until Menu item signin", "tap Menu item signin", "until CreateAccountButton",
                "tap CreateAccountButton", "until SignUpUsingEmailButton", "tap SignUpUsingEmailButton", "until FirstNameTextBox",
                "type FirstNameTextBox Ola", "type LastNameTextBox Berg", "type EmailTextBox ola@mail.example", "type PasswordTextBox Secret-789",
                "tap NextButton", "until StartNowButton", "tap StartNowButton", "until Menu item signout", "wait 4000",
                "until Menu button collections", "tap Menu button collections", "until CollectionsPage", "until Menu item add",
                "tap Menu item add", "until EditBox", "type EditBox Museums", "tap Menu item save", "until CollectionsPage", "until Museums",
                "until Menu item add", "tap Menu item add", "until EditBox", "type EditBox Cafes", "tap Menu item save", "until CollectionsPage",
                "until Cafes", "wait 2000", "back", "until Menu item signout",
                MapsAppJobsTests.Link("places://v2.0/show/details/?latlon=52.525084,13.369402&title=Station"), "until Menu item addfav",
                "tap Menu item addfav", "until Menu item done", "tap Menu item done", "until Cafes", "tap Cafes",
                "tap Menu item save", "until Menu item remfav", "back", "until Menu button collections", "tap Menu button collections",
                "until Cafes", "until SyncItem", "tap SyncItem", "wait 4000", "show", "back", "until Menu item signout",
                MapsAppJobsTests.Link("places://v2.0/show/details/?latlon=52.525084,13.369402&title=Station"), "until PlaceDetails",
                "until Menu item remfav", "show"
            };

            var output = ServersTests.Run("CydeNo.App", commands);
            var shows = output.Split("page: ").Where(s => s.StartsWith("CydeNo.UIProcess")).ToArray();

            Assert.True(shows.Length == 2, string.Join("page: ", shows));
            // The tapped sync ends without the no-connection message.
            Assert.DoesNotContain("Communication no connection", output);
            // Both collections are still listed after the sync, and the place is still a favourite.
            Assert.Contains("text: Museums", shows[0]);
            Assert.Contains("text: Cafes", shows[0]);
            Assert.Contains("text: Menu item remfav", shows[1]);
        }
    }
}
