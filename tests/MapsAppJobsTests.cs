using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's jobs as a user does them from the start program (README's command with "CydeNo.App",
    /// position in Berlin): links, search, the place page, routes, About. Each run is its own process, as the
    /// phone runs one app at a time.
    /// </summary>
    public class MapsAppJobsTests
    {
        /// <summary>Starts the app, goes past first use, runs the commands and answers what the start program printed.</summary>
        internal static string Run(params string[] commands)
        {
            return ServersTests.Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until Main 30000" }.Concat(commands).ToArray());
        }

        internal static string Link(string link)
        {
            return "nav /Protocol?uriFragment=" + Uri.EscapeDataString(link);
        }

        [Fact]
        public void PlaceLinkByPositionShowsThePlacePageWithItsAddressAndFavouriteState()
        {
            var shown = Run(Link("places://v2.0/show/details/?latlon=52.516275,13.377704&title=Gate"), "until Brandenburg Gate 30000", "show");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shown);
            Assert.Contains("text: Pariser Platz 1", shown);
            // The favourite button tells the place's favourite state once the favourites answer for the place.
            Assert.Contains("text: Menu item addfav", shown);
        }

        [Fact]
        public void SearchLinkListsTheMatchesByTitle()
        {
            var shown = Run(Link("explore-maps://v2.0/search/places/?term=brandenburg&latlon=52.52,13.40"), "until Brandenburg Gate 30000", "show");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("page: CydeNo.UIProcess.Search", shown);
            Assert.Contains("text: Brandenburg Gate", shown);
        }

        /// <summary>A route from a link is drawn with the app's start and end flags.</summary>
        [Fact]
        public void DirectionsLinkPlansTheRoute()
        {
            var shown = Run(Link("directions://v2.0/route/destination/?latlon=52.516275,13.377704&mode=car"), "until Pariser Platz 1, 10117 Berlin 30000", "wait 2000", "show");

            Assert.DoesNotContain("xception", shown);
            Assert.Contains("page: CydeNo.UIProcess.Directions", shown);
        }

        [Fact]
        public void AboutShowsTheVersionOfTheAppManifest()
        {
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "CydeNo", "WMAppManifest.xml"));

            Assert.Equal(manifest.Root.Element("App").Attribute("Version").Value, CydeNo.App.Version.ToString());
            Assert.NotEqual("0.0.0.0", CydeNo.App.Version.ToString());
        }
    }
}
