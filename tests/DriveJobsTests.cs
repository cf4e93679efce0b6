using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Drive.ProtocolHandlers;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The navigation program started once in the start program in Berlin, with a SIM of a country that has
    /// the commute feature, its first use gone through without an account or voice.
    /// </summary>
    public sealed class DriveJobsFixture : IDisposable
    {
        private readonly string store = Path.Combine(Path.GetTempPath(), "drive-jobs-" + Guid.NewGuid().ToString("N"));

        public DriveJobsFixture()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", store);
            Environment.SetEnvironmentVariable("PHONE_POSITION", "52.52,13.40");
            Environment.SetEnvironmentVariable("PHONE_SIM", "262,1");
            Host = new ProgramHost();
            Host.Start();
            // The settings stay loaded in the process: first use only if no other run went through it, and the
            // commute's first steps only if no earlier run had a SIM that offers the commute.
            if (Host.CurrentPage.GetType().Name == "HereSignInPage")
                foreach (var command in new[] { "tap DisagreeButton", "tap LeftButton", "tap LeftButton", "wait 1500" })
                    Host.Execute(command);
            if (Host.CurrentPage.GetType().Name == "MyRouteIntroPage")
                foreach (var command in new[] { "tap NextButton", "tap FinishButton", "wait 1000" })
                    Host.Execute(command);
        }

        public ProgramHost Host { get; private set; }

        public void Dispose()
        {
            Host.Execute("close");
            Environment.SetEnvironmentVariable("PHONE_POSITION", null);
            Environment.SetEnvironmentVariable("PHONE_SIM", null);
            Directory.Delete(store, true);
        }
    }

    /// <summary>A class of the navigation program's jobs on the start program of its fixture, each from the map page.</summary>
    public abstract class DriveFromTheMapPage
    {
        protected readonly ProgramHost host;

        protected DriveFromTheMapPage(DriveJobsFixture fixture)
        {
            host = fixture.Host;
            Run("nav /Pages/NavigationPage.xaml", "wait 500");
        }

        /// <summary>Runs the commands; none may fail.</summary>
        protected string Run(params string[] commands)
        {
            var output = string.Concat(commands.Select(c => host.Execute(c)));
            Assert.False(output.Contains("error"), output);
            return output;
        }
    }

    /// <summary>
    /// Jobs of the navigation program as a user does them in the start program, each from the map page.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class DriveJobsTests : DriveFromTheMapPage, IClassFixture<DriveJobsFixture>
    {
        public DriveJobsTests(DriveJobsFixture fixture) : base(fixture)
        {
        }

        private string Page => host.CurrentPage.GetType().FullName;

        private static string Launch(string uri) => "nav /Protocol?encodedLaunchUri=" + Uri.EscapeDataString(uri);

        [Fact]
        public void CarPageShowsWhereTheCarIsAndOpensItsDetails()
        {
            Run("tap MyCarLocationTile", "wait 500", "tap OkButton", "wait 1500");

            Assert.Equal("Drive.Pages.MyCarLocationPage", Page);
            Assert.Contains("text: Alexanderplatz 7, 10178 Berlin", Run("show"));
            Run("tap DetailsItem", "wait 500");
            Assert.Equal("Drive.Pages.MyCarLocationDetailsPage", Page);

            // Back closes the drawer the tap opened, then leaves the car page for the map: the note before
            // it is gone from the back stack.
            Run("back", "wait 500", "back", "back", "wait 500");
            Assert.Equal("Drive.Pages.NavigationPage", Page);
        }

        [Fact]
        public void DriveToAfterAResumePreviewsItsDestination()
        {
            Run("deactivate", "activate", "wait 300",
                Launch("ms-drive-to:?destination.latitude=52.5163&destination.longitude=13.3777&destination.name=Brandenburg Gate"), "wait 2000");

            Assert.Equal("Drive.Pages.RoutePlannerPage", Page);
            Assert.Contains("text: Brandenburg Gate", Run("show"));
        }

        [Fact]
        public void AppToAppLinkAsThePhoneHandsItOverOpensThePreview()
        {
            Run(Launch("guidance-drive://v2.0/navigate/destination/?latlon=52.5219,13.4132&title=Alexanderplatz"), "wait 2000");

            Assert.Equal("Drive.Pages.RoutePlannerPage", Page);
            Assert.Contains("text: Alexanderplatz", Run("show"));
        }

        [Fact]
        public void FacebookReturnIsStillToldByItsLaunchUri()
        {
            IDictionary<string, string> errors;
            var parameters = ProtocolManager.GetProtocolHandler("/Protocol?encodedLaunchUri=" + Uri.EscapeDataString("msft-app://authorize/?state=SignIn"))
                .TryParseParameters(out errors);

            Assert.Equal("facebook", parameters["view"]);
            Assert.Equal("SignIn", parameters["state"]);
        }

        private static IEnumerable<DependencyObject> Tree(DependencyObject element)
        {
            yield return element;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                foreach (var child in Tree(VisualTreeHelper.GetChild(element, i)))
                    yield return child;
        }

        [Fact]
        public void CommuteIsCreatedRenamedAndStartedFromTheList()
        {
            Run("tap MyRouteTile", "wait 1500", "tap My commute button 1", "wait 1500", "tap ToButton", "wait 1000", "tap SearchItem", "wait 800",
                "type SearchField Brandenburg", "key SearchField Enter", "wait 2000", "tap FirstButton", "wait 2000", "tap SelectDestinationButton", "wait 1500",
                "type NameTextBox Office", "tap OkButton", "wait 1500", "tap SaveButton", "wait 3000");
            // Not signed in: the sign-in page is offered, then the commute's pin to start.
            Run("tap CancelButton", "wait 1000", "back", "wait 1000");
            Assert.Equal("Drive.Pages.CommuteListPage", Page);
            Assert.Contains("text: Alexanderplatz 7 - Office", Run("show"));

            // The row's context menu edits the commute; its end is renamed.
            UiThread.Default.Invoke(() =>
            {
                var row = Tree(host.CurrentPage).OfType<Drive.Controls.CommuteListBoxItem>().First();
                PhoneHost.Tap((UIElement)Microsoft.Phone.Controls.ContextMenuService.GetContextMenu(row).Items[0]);
            });
            Run("wait 1500", "tap ToButton", "wait 1500", "type NameTextBox Work", "tap OkButton", "wait 1500", "tap SaveButton", "wait 3000");
            // Back from the sign-in page offered leads to the map; the list shows the commute in its direction.
            Run("back", "wait 1000");
            Assert.Equal("Drive.Pages.NavigationPage", Page);
            Run("nav /Pages/CommuteListPage.xaml", "wait 1500");
            Assert.Equal("Drive.Pages.CommuteListPage", Page);
            Assert.Contains("text: Alexanderplatz 7 - Work", Run("show"));

            Run("tap StartIconButton", "wait 1500");
            Assert.Equal("Drive.Pages.NavigationPage", Page);
            Assert.Contains("named: StopMyRouteAssistanceButton", Run("show"));
            Run("tap StopMyRouteAssistanceButton", "wait 300", "tap FirstButton", "wait 500");
        }

        [Fact]
        public void TrafficFlowsSwitchStoresTheTrafficSetting()
        {
            Run("tap SettingsTile", "wait 800", "tap MapOptionsItem", "wait 800");
            Assert.Contains("text: Map settings traffic flows status on", Run("show"));

            Run("tap TrafficFlowsItem", "wait 800", "tap Switch", "back", "wait 500");

            Assert.Contains("text: Map settings traffic flows status off", Run("show"));
        }

        [Fact]
        public void SpeedLimitSettingsShowTheirOffsets()
        {
            Run("tap SettingsTile", "wait 800", "tap SpeedLimitItem", "wait 800");

            Assert.Equal("Drive.Pages.SpeedLimitSettingsPage", Page);
            Assert.Contains("named: LowSpeedSlider", Run("show"));
        }

        [Fact]
        public void ShortestRouteIsChosenOnTheOptimisationPage()
        {
            Run("tap SettingsTile", "wait 800", "tap RouteSettingsItem", "wait 800", "tap OptimizationListItem", "wait 800",
                "tap ShortestItem", "wait 800");

            Assert.Equal("Drive.Pages.RouteSettingsPage", Page);
            Assert.Contains("text: Route settings shorter", Run("show"));
        }

        [Fact]
        public void DiskFullPageSaysWhy()
        {
            Run("nav /Pages/DiskFullErrorPage.xaml", "wait 500");

            Assert.Contains("text: Wp7 maploader not enough disk space txt", Run("show"));
        }
    }
}
