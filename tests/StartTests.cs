using System;
using System.IO;
using System.IO.IsolatedStorage;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The navigation program started through the start program, as a new user meets it.
    /// </summary>
    public class StartTests
    {
        [Fact(Skip = "Drive.App is not in the build yet: App.xaml.cs waits for 001's services (ApplicationContext, ApplicationService, UriMapper)")]
        public void StartsAtFirstUseThenAtTheMapPageWhereBackCloses()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N")));
            var host = new ProgramHost();

            host.Start();
            Assert.StartsWith("HERE.Account.Phone.Pages.", host.CurrentPage.GetType().FullName);

            // First use done: the account's first use and the program's first-use steps.
            var settings = IsolatedStorageSettings.ApplicationSettings;
            settings["was_app_is_ftu_after_eol"] = false;
            foreach (var flag in new[] { "FTUNavigationLicenseShown", "ftuVoiceDownloadDone", "myRouteFTUIntroDone", "myRouteFTUSetupDone", "myRouteFTUPinToStartDone" })
                settings[flag] = true;
            host.Execute("nav /MainPage.xaml");
            host.Execute("wait 300");
            Assert.Equal("Drive.Pages.NavigationPage", host.CurrentPage.GetType().FullName);

            Assert.Contains("closed", host.Execute("back"));
            Assert.True(host.IsClosed);
        }
    }
}
