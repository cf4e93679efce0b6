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
                foreach (var command in new[] { "tap DisagreeButton", "until skip 30000", "tap LeftButton", "until download maps 30000", "tap LeftButton" })
                    Host.Execute(command);
            if (Host.CurrentPage.GetType().Name == "MyRouteIntroPage")
                foreach (var command in new[] { "tap NextButton", "until FinishButton 30000", "tap FinishButton", "until NavigationPage 30000" })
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
            // The map page clears the back stack 100 ms after it shows (a timer that no element shows); a page opened
            // before that would be taken off the back stack with it (a commute being edited ends its editing).
            Run("nav /Pages/NavigationPage.xaml", "until NavigationPage 30000", "wait 500");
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
            // The car page opens only with a position fix, which the receiver reports a second after the map page starts
            // positioning; no element shows it.
            Run("wait 3000", "tap MyCarLocationTile", "until OkButton 30000", "tap OkButton", "until Alexanderplatz 7, 10178 Berlin, Country deu 30000");

            Assert.Equal("Drive.Pages.MyCarLocationPage", Page);
            Assert.Contains("text: Alexanderplatz 7, 10178 Berlin", Run("show"));
            Run("tap DetailsItem", "until MyCarLocationDetailsPage 30000");
            Assert.Equal("Drive.Pages.MyCarLocationDetailsPage", Page);

            // Back closes the drawer the tap opened, then leaves the car page for the map: the note before
            // it is gone from the back stack.
            Run("back", "until MyCarLocationPage 30000", "back", "back", "until NavigationPage 30000");
            Assert.Equal("Drive.Pages.NavigationPage", Page);
        }

        [Fact]
        public void DriveToAfterAResumePreviewsItsDestination()
        {
            Run("deactivate", "activate", "wait 300",
                Launch("ms-drive-to:?destination.latitude=52.5163&destination.longitude=13.3777&destination.name=Brandenburg Gate"), "until Brandenburg Gate 30000");

            Assert.Equal("Drive.Pages.RoutePlannerPage", Page);
            Assert.Contains("text: Brandenburg Gate", Run("show"));
        }

        [Fact]
        public void AppToAppLinkAsThePhoneHandsItOverOpensThePreview()
        {
            Run(Launch("guidance-drive://v2.0/navigate/destination/?latlon=52.5219,13.4132&title=Alexanderplatz"), "until RoutePlannerPage 30000");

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
            Run("tap MyRouteTile", "until My commute button 1 30000", "tap My commute button 1", "until ToButton 30000", "tap ToButton", "until SearchItem 30000",
                "tap SearchItem", "until SearchField 30000", "type SearchField Brandenburg", "key SearchField Enter", "until FirstButton 30000", "tap FirstButton",
                "until My commute selec 30000", "tap SelectDestinationButton", "until NameTextBox 30000",
                "type NameTextBox Office", "tap OkButton", "until SaveButton 30000", "tap SaveButton", "until HereSignInPage 30000");
            // Not signed in: the sign-in page is offered, then the commute's pin to start.
            Run("tap CancelButton", "until pin to start 30000", "back", "until Alexanderplatz 7 - Office 30000");
            Assert.Equal("Drive.Pages.CommuteListPage", Page);
            Assert.Contains("text: Alexanderplatz 7 - Office", Run("show"));

            // The row's context menu edits the commute; its end is renamed.
            UiThread.Default.Invoke(() =>
            {
                var row = Tree(host.CurrentPage).OfType<Drive.Controls.CommuteListBoxItem>().First();
                PhoneHost.Tap((UIElement)Microsoft.Phone.Controls.ContextMenuService.GetContextMenu(row).Items[0]);
            });
            Run("until ToButton 30000", "tap ToButton", "until NameTextBox 30000", "type NameTextBox Work", "tap OkButton", "until SaveButton 30000", "tap SaveButton",
                "until HereSignInPage 30000");
            // Back from the sign-in page offered leads to the map; the list shows the commute in its direction (opened once
            // the map page has cleared the back stack, see the constructor).
            Run("back", "until NavigationPage 30000", "wait 500");
            Assert.Equal("Drive.Pages.NavigationPage", Page);
            Run("nav /Pages/CommuteListPage.xaml", "until Alexanderplatz 7 - Work 30000");
            Assert.Equal("Drive.Pages.CommuteListPage", Page);
            Assert.Contains("text: Alexanderplatz 7 - Work", Run("show"));

            Run("tap StartIconButton", "until StopMyRouteAssistanceButton 30000");
            Assert.Equal("Drive.Pages.NavigationPage", Page);
            Assert.Contains("named: StopMyRouteAssistanceButton", Run("show"));
            Run("tap StopMyRouteAssistanceButton", "until FirstButton 30000", "tap FirstButton", "wait 500");
        }

        [Fact]
        public void TrafficFlowsSwitchStoresTheTrafficSetting()
        {
            Run("tap SettingsTile", "until MapOptionsItem 30000", "tap MapOptionsItem", "until Map settings traffic flows status on 30000");
            Assert.Contains("text: Map settings traffic flows status on", Run("show"));

            Run("tap TrafficFlowsItem", "until Switch 30000", "tap Switch", "back", "until Map settings traffic flows status off 30000");

            Assert.Contains("text: Map settings traffic flows status off", Run("show"));
        }

        [Fact]
        public void SpeedLimitSettingsShowTheirOffsets()
        {
            Run("tap SettingsTile", "until SpeedLimitItem 30000", "tap SpeedLimitItem", "until LowSpeedSlider 30000");

            Assert.Equal("Drive.Pages.SpeedLimitSettingsPage", Page);
            Assert.Contains("named: LowSpeedSlider", Run("show"));
        }

        [Fact]
        public void ShortestRouteIsChosenOnTheOptimisationPage()
        {
            Run("tap SettingsTile", "until RouteSettingsItem 30000", "tap RouteSettingsItem", "until OptimizationListItem 30000", "tap OptimizationListItem",
                "until ShortestItem 30000", "tap ShortestItem", "until Route settings shorter 30000");

            Assert.Equal("Drive.Pages.RouteSettingsPage", Page);
            Assert.Contains("text: Route settings shorter", Run("show"));
        }

        [Fact]
        public void DiskFullPageSaysWhy()
        {
            Run("nav /Pages/DiskFullErrorPage.xaml", "until Wp7 maploader not enough disk space txt 30000");

            Assert.Contains("text: Wp7 maploader not enough disk space txt", Run("show"));
        }
    }
}
