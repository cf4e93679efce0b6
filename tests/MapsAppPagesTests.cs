using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.Service;
using CydeNo.Services;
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
        /// <summary>
        /// Runs the maps app in the start program with the commands on its input (first use skipped), as the README
        /// starts it; answers what it printed. A process of its own: the app's map service allows one instance.
        /// </summary>
        private static string Run(params string[] commands)
        {
            return ServersTests.Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until Main 30000" }.Concat(commands).ToArray());
        }

        [Fact]
        public void CollectionsPageShowsItsStateAndTheNamePageKeepsAnEmptyName()
        {
            var output = Run("nav /CydeNo;component/UIProcess/CollectionsPage.xaml", "until EmptyStatePanel 30000", "show",
                "nav /CydeNo;component/UIProcess/EditCollectionPage.xaml", "until EditBox 30000", "key EditBox Enter", "wait 500", "show");

            var shows = Regex.Split(output, "(?=page: )");
            Assert.DoesNotContain("error", output);
            Assert.Contains("page: CydeNo.UIProcess.CollectionsPage", shows[1]);
            Assert.Contains("named: EmptyStatePanel", shows[1]);
            Assert.DoesNotContain("named: LoadingStateElement", shows[1]);
            Assert.Contains("page: CydeNo.UIProcess.EditCollectionPage", shows[2]);
        }

        [Fact]
        public void SettingsAndMapOptionsOpenByTheirAddresses()
        {
            var output = Run("nav /CydeNo;component/UIProcess/SettingsPage.xaml?i=1", "until AutoSyncSwitch 30000", "show",
                "nav /CydeNo.OneWorld;component/Pages/MapOptionsPage.xaml", "until MapOptionsPage 30000", "show");

            var shows = Regex.Split(output, "(?=page: )");
            Assert.DoesNotContain("error", output);
            Assert.Contains("named: ZoomControlsSwitch (ToggleSwitch)", shows[1]);
            Assert.Contains("named: AutoSyncSwitch (ToggleSwitch)", shows[1]);
            Assert.Contains("page: CydeNo.OneWorld.Pages.MapOptionsPage", shows[2]);
        }

        private static string Link(string link)
        {
            return "nav /Protocol?uriFragment=" + Uri.EscapeDataString(link);
        }

        [Fact]
        public void DirectionsHandTheCarRouteToTheDriveAppAndWalkGuidanceShowsTheManeuver()
        {
            var maneuver = string.Format(CydeNo.i18n.LocalizedResourceStrings.GUIDANCE_MANEUVER_ACTION_DISTANCE, CydeNo.i18n.AppResources.ResourceManager.GetString("DIRECTIONS_MANEUVER_END_TEMPLATE"), "96 yd");
            var output = Run(Link("directions://v2.0/route/destination/?latlon=52.521918,13.413215&mode=car"), "until Alexanderplatz 30000", "show",
                "tap StartNavigationButton", "wait 1000",
                Link("guidance-walk://v2.0/navigate/destination/?latlon=52.5205,13.4010&title=Cafe"), "until " + maneuver + " 30000", "show");

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: CydeNo.UIProcess.Directions", shows[1]);
            Assert.Contains("text: " + CydeNo.i18n.LocalizedResourceStrings.DIRECTIONS_PIVOT_ROUTE_ITEM_START_NAVIGATION, shows[1]);
            Assert.Contains("text: Alexanderplatz", shows[1]);
            Assert.Contains("launch: ms-drive-to:?destination.latitude=52.521918&destination.longitude=13.413215", output);
            Assert.Contains("page: CydeNo.UIProcess.WalkGuidancePage", shows[2]);
            Assert.Matches("text: .* 96 yd", shows[2]);
        }

        private static T Ui<T>(Func<T> func)
        {
            return UiThread.Default.Invoke(func);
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
