using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An account made during first use, then on through first use to the map page.
    /// </summary>
    public class FirstUseSignUpTests
    {
        [Fact]
        public void SignUpDuringFirstUseGoesOnToTheVoicePageAndTheMapPageSignedIn()
        {
            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SignUp, new[]
            {
                "tap StartNowButton", "until VoiceInstallationPage 30000", "show", "tap LeftButton", "until download maps 30000", "tap LeftButton", "until Account 2 30000", "show"
            }));

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: Drive.Pages.FTU.VoiceInstallationPage", shows[1]);
            Assert.Contains("page: Drive.Pages.NavigationPage", shows[2]);
            Assert.Contains("text: Account 2", shows[2]);
        }

        [Fact]
        public void SignUpWithAnEmailTheServerRefusesShowsTheEmailError()
        {
            var output = ServersTests.Run(null, new[]
            {
                "until CreateAccountButton 30000", "tap CreateAccountButton", "until SignUpUsingEmailButton 30000", "tap SignUpUsingEmailButton",
                "until FirstNameTextBox 30000", "type FirstNameTextBox Ann", "type LastNameTextBox Lee",
                "type EmailTextBox ann.mail.example", "type PasswordTextBox Secret-123", "tap NextButton", "until InvalidValue 30000", "show"
            });

            Assert.Contains("page: HERE.Account.Phone.Pages.HereSignupPage", output);
            Assert.Matches(@"text: ann\.mail\.example\s+text: InvalidValue", output);
        }
    }
}
