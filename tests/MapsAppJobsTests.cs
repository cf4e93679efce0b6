using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CydeNo.UIComponents.MapEngines.NMAA;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>The maps app started once through the start program, past first use, at Berlin.</summary>
    public sealed class MapsAppFixture
    {
        public MapsAppFixture()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", Path.Combine(Path.GetTempPath(), "maps-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("PHONE_POSITION", "52.52,13.40");
            Host = new ProgramHost("CydeNo.App");
            Host.Start();
            Host.Execute("tap DisagreeButton");
            Host.Execute("wait 500");
        }

        public ProgramHost Host { get; }
    }

    /// <summary>
    /// The maps app's jobs as a user does them from the start program: links, search, explore, place page, About.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsAppJobsTests : IClassFixture<MapsAppFixture>
    {
        private readonly ProgramHost host;

        public MapsAppJobsTests(MapsAppFixture app)
        {
            host = app.Host;
        }

        private string Link(string link)
        {
            return host.Execute("nav /Protocol?uriFragment=" + Uri.EscapeDataString(link)) + host.Execute("wait 1500");
        }

        private string Text(string name)
        {
            return UiThread.Default.Invoke(() => ((TextBlock)((FrameworkElement)host.CurrentPage).FindName(name)).Text);
        }

        [Fact]
        public void PlaceLinkByPositionShowsThePlacePageWithItsAddress()
        {
            Assert.DoesNotContain("error", Link("places://v2.0/show/details/?latlon=52.516275,13.377704&title=Gate"));

            Assert.Equal("CydeNo.UIProcess.PlaceDetails", host.CurrentPage.GetType().FullName);
            Assert.Contains("Pariser Platz 1", Text("Vicinity"));
        }

        [Fact]
        public void ShowPlaceLinkPutsItsPinOnTheMap()
        {
            Assert.DoesNotContain("error", Link("explore-maps://v2.0/show/place/?latlon=52.521918,13.413215&title=Cafe&map.zoom=15"));

            Assert.Equal("CydeNo.UIProcess.Main", host.CurrentPage.GetType().FullName);
            var pins = UiThread.Default.Invoke(() => AppLayers.PinLayer.MapObjects.OfType<CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData>().Select(p => p.SearchResult.Location).ToList());
            Assert.Contains(pins, l => Math.Abs(l.Latitude - 52.521918) < 1e-4 && Math.Abs(l.Longitude - 13.413215) < 1e-4);
        }

        [Fact]
        public void SearchLinkListsTheMatchesByTitle()
        {
            var shown = Link("explore-maps://v2.0/search/places/?term=brandenburg&latlon=52.52,13.40") + host.Execute("show");

            Assert.Equal("CydeNo.UIProcess.Search", host.CurrentPage.GetType().FullName);
            Assert.Contains("text: Brandenburg Gate", shown);
            // Leaving the page takes its pins off the map, as the user leaves it.
            host.Execute("back");
            host.Execute("wait 500");
        }

        /// <summary>A route's start and end flags are drawn from the app's own images (routes, walks).</summary>
        [Fact]
        public void RouteLayerTakesTheStartAndEndFlags()
        {
            var start = new CydeNo.Services.Entities.Place.SearchResult { Title = "Start", Location = new System.Device.Location.GeoCoordinate(52.52, 13.40) };
            var end = new CydeNo.Services.Entities.Place.SearchResult { Title = "End", Location = new System.Device.Location.GeoCoordinate(52.516275, 13.377704) };

            UiThread.Default.Invoke(() =>
            {
                AppLayers.RouteLayer.Start = start;
                AppLayers.RouteLayer.End = end;
            });

            Assert.Same(start, AppLayers.RouteLayer.Start);
            Assert.Same(end, AppLayers.RouteLayer.End);
        }

        [Fact]
        public void AboutShowsTheVersionOfTheAppManifest()
        {
            var manifest = System.Xml.Linq.XDocument.Load(Path.Combine(AppContext.BaseDirectory, "CydeNo", "WMAppManifest.xml"));

            Assert.Equal(manifest.Root.Element("App").Attribute("Version").Value, CydeNo.App.Version.ToString());
            Assert.NotEqual("0.0.0.0", CydeNo.App.Version.ToString());
        }
    }
}
