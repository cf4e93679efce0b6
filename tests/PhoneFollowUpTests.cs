using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs that rest on the phone's navigation order and touch input, run in the start program as the README starts
    /// it (through ServersTests.Run, with the replacement servers behind the loopback proxy).
    /// </summary>
    public class PhoneFollowUpTests
    {
        /// <summary>D 11: the Facebook return with state SignIn signs in and goes back to the map page, the back stack cleared after it.</summary>
        [Fact]
        public void FacebookReturnSignsInAndGoesBackToTheMap()
        {
            var launch = "/Protocol?encodedLaunchUri=" + Uri.EscapeDataString("msft-app://authorize?access_token=eve&state=SignIn");

            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SkipFirstUse, new[] { "nav " + launch, "until Account 2 30000", "show" }));

            var shown = Regex.Split(output, "(?=page: )")[1];
            Assert.Contains("page: Drive.Pages.NavigationPage", shown);
            Assert.Contains("text: Account 2", shown);
        }

        /// <summary>D 44 offline: the drawer's sign-in tile asks to go online; no stays on the map, yes with "stay online" goes online to the sign-in page.</summary>
        [Fact]
        public void OfflineSignInTileAsksToGoOnline()
        {
            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SkipFirstUse, new[]
            {
                "tap ConnectionTile", "until OnlineConnectionItem 30000", "tap OnlineConnectionItem", "back", "until SignInTile 30000",
                "tap SignInTile", "until Wp8 drive sign in go online 30000", "show", "tap No btn short", "wait 500", "show",
                "tap SignInTile", "until Online chkbox stay online 30000", "tap Online chkbox stay online", "tap Yes btn short", "until HereSignInPage 30000", "show",
                "back", "until ConnectionTile 30000", "tap ConnectionTile", "until Online connection status on 30000", "show"
            }));

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("text: Wp8 drive sign in go online", shows[1]);
            Assert.Contains("page: Drive.Pages.NavigationPage", shows[2]);
            Assert.DoesNotContain("text: Wp8 drive sign in go online", shows[2]);
            Assert.Contains("page: HERE.Account.Phone.Pages.HereSignInPage", shows[3]);
            Assert.Contains("text: Online connection status on", shows[4]);
        }

        /// <summary>D 21: a pan on the map (the first closes the drawer) starts pick-from-map; a long press there picks the address under the finger.</summary>
        [Fact]
        public void LongPressAfterPanningPicksTheAddressFromTheMap()
        {
            const string Map = "touch MapUIElementEventProvider ";
            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SkipFirstUse, new[]
            {
                Map + "Down 200,500", Map + "Move 230,530", Map + "Up 230,530", "wait 500",
                Map + "Down 200,500", Map + "Move 260,560", Map + "Up 260,560", "wait 500",
                Map + "Down 240,600", Map + "Move 241,600", "wait 2500", Map + "Up 241,600", "until Alexanderplatz 7 30000", "show"
            }));

            var shown = Regex.Split(output, "(?=page: )")[1];
            Assert.Contains("page: Drive.Pages.NavigationPage", shown);
            Assert.Contains("text: Alexanderplatz 7", shown);
        }
    }
}
