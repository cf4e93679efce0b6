using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CydeNo.Services;
using CydeNo.UIComponents;
using Host;
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using UnitSystem = NokiaRegistryUtils.UnitSystem;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of both programs that rest on the phone and the start program: dialogs, settings, culture, lists and
    /// text boxes, phone paths, the map view, launch addresses and long presses.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class PhoneJobsTests : IDisposable
    {
        private readonly string store = Path.Combine(Path.GetTempPath(), "phone-jobs-" + Guid.NewGuid().ToString("N"));

        public PhoneJobsTests()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", store);
            Environment.SetEnvironmentVariable("PHONE_POSITION", "52.52,13.40");
            // The settings stay loaded in the process: each program here starts as on a new phone.
            IsolatedStorageSettings.ApplicationSettings.Clear();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PHONE_POSITION", null);
            IsolatedStorageSettings.ApplicationSettings.Clear();
        }

        /// <summary>The navigation program on a phone where first use was done (no account, licence shown, no voice).</summary>
        private static ProgramHost StartDrive(string launchAddress = null)
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            settings["was_app_is_ftu_after_eol"] = false;
            settings["FTUNavigationLicenseShown"] = true;
            settings["ftuVoiceDownloadDone"] = true;
            settings["online"] = false;
            var host = new ProgramHost();
            host.Start(launchAddress);
            return host;
        }

        /// <summary>D 55: offline, About → Support asks to go online; yes opens the support page in the browser.</summary>
        [Fact]
        public void SupportOfflineAsksToGoOnlineThenOpensTheBrowser()
        {
            var host = StartDrive();
            host.Execute("until AboutTile 30000");
            host.Execute("tap AboutTile");
            host.Execute("until SupportListItem 30000");

            var asked = host.Execute("tap SupportListItem");
            host.Execute("until FirstButton 30000");
            var page = host.Execute("show");
            var opened = host.Execute("tap FirstButton") + host.Execute("wait 1000");

            Assert.DoesNotContain("error", asked);
            Assert.Contains("named: FirstButton", page);
            Assert.Contains("task: WebBrowserTask Uri=https://support.example/", opened);
            host.Execute("close");
        }

        /// <summary>D 8 and 22: a drive-to link opens the route preview; a long press on Start starts a simulated drive (no voice: asked first).</summary>
        [Fact]
        public void DriveToLinkThenLongPressOnStartStartsTheSimulatedDrive()
        {
            var host = StartDrive("ms-drive-to:?destination.latitude=52.5163&destination.longitude=13.3777&destination.name=Brandenburg Gate");
            host.Execute("until PanelStartNavigationButton 30000");
            Assert.Equal("Drive.Pages.RoutePlannerPage", host.CurrentPage.GetType().FullName);

            var held = host.Execute("hold PanelStartNavigationButton 3500");
            host.Execute("until Voice later btn 30000");
            host.Execute("tap Voice later btn");
            host.Execute("until NavigationPage 30000");

            Assert.True(!held.Contains("error"), held + host.Execute("show"));
            Assert.Equal("Drive.Pages.NavigationPage", host.CurrentPage.GetType().FullName);
            host.Execute("close");
        }

        /// <summary>M 3: the second app's settings (stored as bytes) are saved, as when it goes to the background.</summary>
        [Fact]
        public void SecondAppSavesItsSettings()
        {
            UiThread.Default.Invoke(() => SettingsService.Current.Save());

            Assert.Contains("HereMaps.Settings.SdkSettings", File.ReadAllText(Path.Combine(store, "__ApplicationSettings")));
        }

        /// <summary>D 29: a long press on a recent destination opens its menu; pin to start pins that destination.</summary>
        [Fact]
        public void RecentDestinationIsPinnedFromItsMenu()
        {
            Directory.CreateDirectory(store);
            File.WriteAllText(Path.Combine(store, "RecentDestinations.xml"),
                "<recentdestinations><destination timestamp=\"639328429883203935\"><title>Brandenburg Gate</title><categoryId>0</categoryId>" +
                "<type /><geocoordinate><latitude>52.5163</latitude><longitude>13.3777</longitude></geocoordinate><address><country /><countryCode />" +
                "<stateCode /><district /><city /><township /><postCode /><streetName /><houseNumber /><county /></address></destination></recentdestinations>");
            var host = StartDrive();
            host.Execute("nav /Pages/RecentsPage.xaml");
            host.Execute("until Brandenburg Gate 30000");

            var menu = host.Execute("hold Brandenburg Gate") + host.Execute("until pin to start 30000") + host.Execute("show");
            var pinned = host.Execute("tap pin to start");

            Assert.True(menu.Contains("text: pin to start"), menu);
            Assert.Contains("tile: pinned /_default", pinned);
            Assert.Contains("Title=Brandenburg Gate", pinned);
            host.Execute("close");
        }

        /// <summary>D 47: the traffic update interval is picked by a tap on it.</summary>
        [Fact]
        public void TrafficUpdateIntervalIsPickedByTap()
        {
            var host = StartDrive();
            host.Execute("nav /Pages/MapOptions/TrafficFlowsSettingsPage.xaml");
            host.Execute("until 15 30000");

            var picked = host.Execute("tap 15");

            Assert.DoesNotContain("error", picked);
            Assert.Equal(TimeSpan.FromMinutes(15).Ticks, Drive.ApplicationContext.Services.TrafficSettings.PollingInterval);
            host.Execute("close");
        }

        /// <summary>M 5: a link of a newer protocol version says so once and offers the store.</summary>
        [Fact]
        public void NewerLinkVersionIsReportedOnce()
        {
            IsolatedStorageSettings.ApplicationSettings["was_app_is_ftu_after_eol"] = false;
            var host = new ProgramHost("CydeNo.App");

            var output = host.Start("/Protocol?uriFragment=explore-maps://v2.9/show/map/") + host.Execute("wait 1000");

            Assert.Single(output.Split('\n'), l => l.StartsWith("message:") && l.Contains("notsupported"));
            Assert.Contains("task: MarketplaceDetailTask", output);
            host.Execute("close");
        }

        /// <summary>M 31: with the units left to the phone, the settings show those of the phone's region (en-US).</summary>
        [Fact]
        public void UnitsFollowThePhonesRegion()
        {
            var units = UiThread.Default.Invoke(() => (UnitSystem)CydeNo.Extensions.RegistryExtensions.GetRegionUnits(SettingsService.Current.SdkSettings));

            Assert.Equal(UnitSystem.USCustomary, units);
        }

        /// <summary>M 23: typing a collection's name keeps the text and hands it on to the edit control.</summary>
        [Fact]
        public void TypedNameStaysInTheEditBox()
        {
            var typed = UiThread.Default.Invoke(() =>
            {
                var edit = new EditControl();
                var box = (TextBox)edit.FindName("EditBox");
                PhoneHost.Type(box, "Weekend");
                return (box.Text, edit.InputText);
            });

            Assert.Equal(("Weekend", "Weekend"), typed);
        }

        /// <summary>D 60: the SIM's country code kept in the phone's shared OEM folder is read back.</summary>
        [Fact]
        public void CountryCodeIsKeptInTheSharedOemFolder()
        {
            var type = typeof(Drive.App).Assembly.GetType("Drive.Services.MccStorage");
            var written = (Drive.Services.Interfaces.IMccStorage)Activator.CreateInstance(type, true);
            written.Mcc = 262;

            var read = (Drive.Services.Interfaces.IMccStorage)Activator.CreateInstance(type, true);

            Assert.Equal(262, read.Mcc);
        }

        /// <summary>D 18 and 24: where the engine moves the map is where the map control shows it.</summary>
        [Fact]
        public void EngineMovesShowOnTheMapControl()
        {
            var center = UiThread.Default.Invoke(() =>
            {
                var map = new Map();
                var engine = new MapExtensionWithGestures(map);
                engine.MoveTo(new GeoCoordinates(52.5163, 13.3777), 0, 0, 0, Animation.None);
                return map.Center;
            });

            Assert.Equal(52.5163, center.Latitude, 6);
            Assert.Equal(13.3777, center.Longitude, 6);
        }
    }
}
