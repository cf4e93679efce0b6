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

            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SkipFirstUse, new[] { "nav " + launch, "wait 3000", "show" }));

            var shown = Regex.Split(output, "(?=page: )")[1];
            Assert.Contains("page: Drive.Pages.NavigationPage", shown);
            Assert.Contains("text: Account 2", shown);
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
                Map + "Down 240,600", Map + "Move 241,600", "wait 2500", Map + "Up 241,600", "wait 1500", "show"
            }));

            var shown = Regex.Split(output, "(?=page: )")[1];
            Assert.Contains("page: Drive.Pages.NavigationPage", shown);
            Assert.Contains("text: Alexanderplatz 7", shown);
        }
    }
}
