using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.Service;
using CydeNo.Services;
using CydeNo.Services.Entities;
using CydeNo.UIComponents;
using Host;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's collections, edit pages, settings and map options as a user meets them in the start program;
    /// its short links and indoor venues through the loopback proxy to their replacement servers.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsAppPagesTests
    {
        /// <summary>The maps app, started once for these tests: its map service allows one instance in a process.</summary>
        private static readonly Lazy<ProgramHost> mapsApp = new Lazy<ProgramHost>(() =>
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", Path.Combine(Path.GetTempPath(), "maps-pages-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("PHONE_POSITION", "52.52,13.40");
            var host = new ProgramHost("CydeNo.App");
            Assert.DoesNotContain("error", host.Start());
            host.Execute("tap DisagreeButton");
            host.Execute("wait 500");
            return host;
        });

        private static T Ui<T>(Func<T> func)
        {
            return UiThread.Default.Invoke(func);
        }

        /// <summary>The page's application bar button at that place, tapped as the user taps it.</summary>
        private static string TapBarButton(ProgramHost host, int index)
        {
            UiThread.Default.Invoke(() => PhoneHost.Tap((ApplicationBarMenuItem)((PhoneApplicationPage)host.CurrentPage).ApplicationBar.Buttons[index]));
            return host.Execute("wait 1000");
        }

        [Fact]
        public void CollectionsPageListsTheStoredCollectionsAndTheNewCollectionPageKeepsAnEmptyName()
        {
            var host = mapsApp.Value;
            foreach (var name in new[] { "Cafes", "Museums" })
                Ui(() => ScbeService.Current.AddCollectionAsync(new Collection { Name = name }, false)).Wait(5000);

            host.Execute("nav /CydeNo;component/UIProcess/CollectionsPage.xaml");
            var shown = host.Execute("wait 1500") + host.Execute("show");

            var list = Ui(() => (CollectionListControl)((FrameworkElement)host.CurrentPage.Content).FindName("ListControl"));
            Assert.Equal(CollectionListControl.VisualState.List, Ui(() => list.State));
            Assert.Equal(new[] { "Cafes", "Museums" }, Ui(() => list.Items.Select(c => c.Name).OrderBy(n => n).ToArray()));
            Assert.Contains("text: Cafes", shown);

            // Add opens the name page; saving no name keeps the page open.
            Assert.DoesNotContain("error", TapBarButton(host, 0));
            Assert.Equal("CydeNo.UIProcess.EditCollectionPage", host.CurrentPage.GetType().FullName);
            TapBarButton(host, 0);
            Assert.Equal("CydeNo.UIProcess.EditCollectionPage", host.CurrentPage.GetType().FullName);
            Assert.Equal(2, Ui(() => ScbeService.Current.GetAllCollections().Count));
        }

        [Fact]
        public void SettingsSwitchesHaveTheirHeadersAndTheZoomSwitchSetsItsSetting()
        {
            var host = mapsApp.Value;

            host.Execute("nav /CydeNo;component/UIProcess/SettingsPage.xaml?i=1");
            host.Execute("wait 500");

            var page = host.CurrentPage;
            Assert.Equal(CydeNo.i18n.LocalizedResourceStrings.SETTING_SHOW_ZOOM_CONTROLS, Ui(() => ((ToggleSwitch)page.FindName("ZoomControlsSwitch")).Header));
            Assert.Equal(CydeNo.i18n.LocalizedResourceStrings.SETTING_USE_MY_LOCATION, Ui(() => ((ToggleSwitch)page.FindName("PositioningSwitch")).Header));
            var shown = Ui(() => ((CydeNo.OneWorld.BasicMapSettings)SettingsService.Current.SdkSettings).IsZoomControlVisible);
            host.Execute("tap ZoomControlsSwitch");
            Assert.Equal(!shown, Ui(() => ((CydeNo.OneWorld.BasicMapSettings)SettingsService.Current.SdkSettings).IsZoomControlVisible));
            host.Execute("back");
        }

        [Fact]
        public void MapOptionsOpensByItsAddressWithNoMapToAttach()
        {
            var host = mapsApp.Value;

            var opened = host.Execute("nav /CydeNo.OneWorld;component/Pages/MapOptionsPage.xaml") + host.Execute("wait 500");

            Assert.DoesNotContain("error", opened);
            Assert.Equal("CydeNo.OneWorld.Pages.MapOptionsPage", host.CurrentPage.GetType().FullName);
            host.Execute("back");
        }

        [Fact]
        public async Task ShortLinkServerShortensThePlaceLinkTheAppSends()
        {
            using (var proxy = new Servers.LoopbackProxy(0))
            {
                var service = Ui(() =>
                {
                    if (Application.Current == null) new Application();
                    // Plain HTTP to the same host, so that the proxy serves it without the CA this process does not trust.
                    Application.Current.Resources["GetShortUrl"] = "http://short.example/shorten";
                    Application.Current.Resources["ShortUrlClientId"] = "maps";
                    Application.Current.Resources["ShortUrlClientToken"] = "short-url-token";
                    var s = new ShortenUrlService();
                    s.StartService(null);
                    return s;
                });
                var first = await ShortUrl(service, proxy, "https://share.example/p/l/52.5163,13.3777/Brandenburg%20Gate");
                var again = await ShortUrl(service, proxy, "https://share.example/p/l/52.5163,13.3777/Brandenburg%20Gate");
                var other = await ShortUrl(service, proxy, "https://share.example/p/l/52.5186,13.3762/Reichstag");

                var link = ((CydeNo.Services.Dto.ShortenUrlResult)first.Result).Url;
                Assert.False(first.Failed);
                Assert.StartsWith("https://short.example/", link.ShortUrl);
                Assert.Equal("https://share.example/p/l/52.5163,13.3777/Brandenburg%20Gate", link.LongUrl);
                Assert.Equal(link.ShortUrl, ((CydeNo.Services.Dto.ShortenUrlResult)again.Result).Url.ShortUrl);
                Assert.NotEqual(link.ShortUrl, ((CydeNo.Services.Dto.ShortenUrlResult)other.Result).Url.ShortUrl);
            }
        }

        private static async Task<CommunicationResultArgs> ShortUrl(ShortenUrlService service, Servers.LoopbackProxy proxy, string longUrl)
        {
            var handle = Guid.NewGuid();
            var result = new TaskCompletionSource<CommunicationResultArgs>();
            CommunicationResultHandler handler = (s, e) => { if (e.RequestTicket == handle) result.TrySetResult(e); };
            service.ResultReceived += handler;
            var before = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + proxy.Port) { BypassProxyOnLocal = true };
            try
            {
                Ui(() => { service.GetShortUrl(handle, longUrl); return 0; });
                return await result.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                WebRequest.DefaultWebProxy = before;
                service.ResultReceived -= handler;
            }
        }

        [Fact]
        public async Task VenueServiceReadsTheBuildingTheVenueServerServesAndFailsForAnUnknownOne()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", Path.Combine(Path.GetTempPath(), "maps-venue-" + Guid.NewGuid().ToString("N")));
            using (var proxy = new Servers.LoopbackProxy(0))
            {
                var service = Ui(() =>
                {
                    if (Application.Current == null) new Application();
                    if (PhoneApplicationService.Current == null) new PhoneApplicationService();
                    return new VenueService();
                });
                var before = WebRequest.DefaultWebProxy;
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + proxy.Port) { BypassProxyOnLocal = true };
                try
                {
                    var building = (Building)await GetBuilding(service, "berlin-example-hall");
                    var unknown = await GetBuilding(service, "no-such-building");

                    Assert.Equal("Example Hall", building.Content.DefaultName);
                    Assert.Equal(new[] { "0", "1" }, building.Levels.Select(l => l.Synonym).ToArray());
                    Assert.Equal(new[] { "Hall Cafe", "Main entrance" }, building.Levels[0].OuterAreas[0].Spaces.Select(s => s.Name).ToArray());
                    Assert.Equal(52.5204, building.BoundingBox.North);
                    Assert.IsType<BuildingBox>(unknown);
                }
                finally
                {
                    WebRequest.DefaultWebProxy = before;
                }
            }
        }

        /// <summary>The building the service reports for the id, or the box it reports as failed.</summary>
        private static async Task<object> GetBuilding(VenueService service, string id)
        {
            var result = new TaskCompletionSource<object>();
            EventHandler done = (s, e) => result.TrySetResult(s);
            service.GetBuildingByIdCompleted += done;
            service.GetBuildingByIdFailed += done;
            try
            {
                service.GetBuildingById(new BuildingBox { Id = id });
                return await result.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                service.GetBuildingByIdCompleted -= done;
                service.GetBuildingByIdFailed -= done;
            }
        }
    }
}
