using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's jobs from the start program: started at a link on a first start, and signed in through the
    /// account replacement with its collections synced through the sync replacement (README's proxy settings).
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsSweepTests
    {
        private static readonly string GateLink = "places://v2.0/show/details/?latlon=52.516275,13.377704&title=Gate";

        [Fact]
        public void PlaceLinkOnAFirstStartShowsThePlaceOnceFirstUseIsDone()
        {
            var shown = ServersTests.Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until PlaceDetails", "until Brandenburg Gate 30000", "show" },
                "/Protocol?uriFragment=" + Uri.EscapeDataString(GateLink));

            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shown);
            Assert.Contains("text: Pariser Platz 1", shown);
        }

        [Fact]
        public void CollectionAddedSignedInSyncsAndComesBackAfterSignOutAndSignIn()
        {
            var commands = new[]
            {
                "until DisagreeButton 30000", "tap DisagreeButton", "until Menu item signin", "tap Menu item signin", "until CreateAccountButton", "tap CreateAccountButton",
                "until SignUpUsingEmailButton", "tap SignUpUsingEmailButton", "until FirstNameTextBox 30000", "type FirstNameTextBox Mia", "type LastNameTextBox Roe",
                "type EmailTextBox mia@mail.example", "type PasswordTextBox Secret-456", "tap NextButton", "until StartNowButton",
                "tap StartNowButton", "until Menu item signout", "wait 4000", "tap Menu button collections", "until CollectionsPage", "tap Menu item add",
                "until EditBox", "type EditBox Berlin trip", "tap Menu item save", "until CollectionsPage", "until Berlin trip", "back",
                "until Menu item signout", MapsAppJobsTests.Link(GateLink), "until Menu item addfav", "until Brandenburg Gate 30000", "tap Menu item addfav",
                "until Menu item done", "tap Menu item done", "until Berlin trip", "tap Berlin trip", "tap Menu item save",
                "until Menu item remfav", "show", "back", "until Menu button collections", "tap Menu button collections",
                "until Berlin trip", "tap SyncItem", "wait 5000", "back", "until Menu item signout",
                "tap Menu item signout", "until Menu item signin", "tap Menu button collections", "until CollectionsPage", "until EmptyStatePanel 30000", "show",
                "back", "until Menu item signin", "tap Menu item signin", "until EmailPhoneTextBox",
                "type EmailPhoneTextBox mia@mail.example", "type HintPasswordBox Secret-456", "tap SignInButton", "until Menu item signout",
                "tap Menu button collections", "until Berlin trip", "show"
            };
            var output = ServersTests.Run("CydeNo.App", commands);
            var shows = output.Split("page: ").Where(s => s.StartsWith("CydeNo.UIProcess")).ToArray();

            Assert.True(shows.Length >= 3, string.Join("page: ", shows));
            // The tapped sync ends without the no-connection message.
            Assert.DoesNotContain("Communication no connection", output);
            // The place is a favourite, the collection is gone once signed out and pulled back once signed in again.
            Assert.Contains("text: Menu item remfav", shows[shows.Length - 3]);
            Assert.DoesNotContain("text: Berlin trip", shows[shows.Length - 2]);
            Assert.Contains("text: Berlin trip", shows[shows.Length - 1]);
        }
    }
}
