using System;
using System.IO;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The navigation program started through the start program, as a new user meets it.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class StartTests
    {
        [Fact]
        public void StartsAtFirstUseThenAtTheMapPageWhereBackCloses()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N")));
            var host = new ProgramHost();

            Assert.DoesNotContain("error", host.Start());
            Assert.Equal("HERE.Account.Phone.Pages.HereSignInPage", host.CurrentPage.GetType().FullName);

            // First use as the user goes through it: no account, the voice download skipped.
            host.Execute("tap DisagreeButton");
            host.Execute("until skip 30000");
            Assert.Equal("Drive.Pages.FTU.VoiceInstallationPage", host.CurrentPage.GetType().FullName);
            host.Execute("tap LeftButton");
            host.Execute("until download maps 30000");
            Assert.DoesNotContain("error", host.Execute("tap LeftButton"));
            host.Execute("until NavigationPage 30000");
            // The menu opens on the map page with a one-second animation that no element shows.
            host.Execute("wait 1500");
            Assert.Equal("Drive.Pages.NavigationPage", host.CurrentPage.GetType().FullName);

            // The menu opened at start-up closes first; the next back leaves the program.
            Assert.DoesNotContain("closed", host.Execute("back"));
            Assert.Contains("closed", host.Execute("back"));
            Assert.True(host.IsClosed);
        }
    }
}
