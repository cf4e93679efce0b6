using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's favourites in collections and its collections page as a user meets them in the start program
    /// (through ServersTests.Run).
    /// </summary>
    [Collection("IsolatedStorage")]
    public class MapsFavouriteCollectionTests
    {
        private static readonly string GateLink =
            MapsAppJobsTests.Link("places://v2.0/show/details/?latlon=52.516275,13.377704&title=Gate");

        /// <summary>M 22: a link place given its own name and put into a new collection is listed in it, and its page offers to remove it.</summary>
        [Fact]
        public void AFavouriteGivenItsOwnNameIsInItsCollection()
        {
            var output = ServersTests.Run("CydeNo.App", ServersTests.Concat(ServersTests.MapsSignedUp, new[]
            {
                GateLink, "until Menu item addfav", "tap Menu item addfav", "until EditBox", "type EditBox Gate of Berlin",
                "tap Menu item done", "until CollectionsListPage", "until Menu item add", "tap Menu item add", "until EditBox", "type EditBox Trips",
                "tap Menu item save", "until CollectionsListPage", "until Trips", "tap Menu item save", "until PlaceDetails", "until Menu item remfav",
                "show", "back", "until Menu button collections", "tap Menu button collections", "until Trips", "tap Trips", "until Gate of Berlin", "show"
            }));

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("text: Menu item remfav", shows[shows.Length - 2]);
            Assert.Contains("page: CydeNo.UIProcess.CollectionsPage", shows[shows.Length - 1]);
            Assert.Contains("text: Gate of Berlin", shows[shows.Length - 1]);
        }

        /// <summary>M 22: signed in, a place saved into no collection is listed in Unsorted after a restart.</summary>
        [Fact]
        public void SignedInAPlaceSavedIntoNoCollectionIsListedInUnsortedAfterARestart()
        {
            var folder = Path.Combine(Path.GetTempPath(), "servers-" + Guid.NewGuid().ToString("N"));
            var servers = Path.Combine(folder, "Servers");
            Directory.CreateDirectory(servers);
            ServersTests.Run("CydeNo.App", ServersTests.Concat(ServersTests.MapsSignedUp, new[]
            {
                GateLink, "until Menu item addfav", "tap Menu item addfav", "until EditBox", "type EditBox Gate of Berlin",
                "tap Menu item done", "until CollectionsListPage", "until Menu item save", "tap Menu item save", "until Menu item remfav", "wait 1000"
            }), folder: folder, servers: servers);

            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until Menu button collections", "tap Menu button collections", "until Collections unsorted title",
                "tap Collections unsorted title", "until Gate of Berlin", "show"
            }, folder: folder, servers: servers);

            Assert.Contains("page: CydeNo.UIProcess.CollectionsPage", output);
            Assert.Contains("text: Gate of Berlin", output);
        }

        /// <summary>M 23: signed out, each collection added on the collections page is listed on coming back.</summary>
        [Fact]
        public void SignedOutEachCollectionAddedIsListed()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until DisagreeButton", "tap DisagreeButton", "until Menu button collections", "tap Menu button collections", "until CollectionsPage",
                "until Menu item add", "tap Menu item add", "until EditBox", "type EditBox Museums", "tap Menu item save", "until CollectionsPage",
                "until Museums 5000", "until Menu item add", "tap Menu item add", "until EditBox", "type EditBox Cafes", "tap Menu item save",
                "until CollectionsPage", "until Cafes 5000", "show"
            });

            Assert.Contains("text: Museums", output);
            Assert.Contains("text: Cafes", output);
        }

        /// <summary>M 23: signed in, the collections list stays shown (it is not rebuilt without end), and a collection deleted from its item's menu is no longer listed.</summary>
        [Fact]
        public void SignedInTheListStaysAndADeletedCollectionIsNoLongerListed()
        {
            var watch = Enumerable.Range(0, 30).SelectMany(i => new[] { "wait 100", "show" });
            var output = ServersTests.Run("CydeNo.App", ServersTests.Concat(ServersTests.MapsSignedUp, new[]
            {
                "until Menu button collections", "tap Menu button collections", "until CollectionsPage", "until Menu item add", "tap Menu item add",
                "until EditBox", "type EditBox Trips", "tap Menu item save", "until CollectionsPage", "until Trips 5000", "until Menu item add",
                "tap Menu item add", "until EditBox", "type EditBox Food", "tap Menu item save", "until CollectionsPage", "until Food 5000", "wait 1000"
            }, watch.ToArray(), new[] { "hold Trips", "until delete", "tap delete", "wait 3500", "show" }));

            var shows = Regex.Split(output, "(?=page: )").Where(s => s.StartsWith("page: ")).ToArray();
            Assert.All(shows.Take(30), s => Assert.Contains("text: Trips", s));
            Assert.Contains("message: Dialog deletecollection", output);
            Assert.Contains("text: Food", shows[30]);
            Assert.DoesNotContain("text: Trips", shows[30]);
        }

        /// <summary>M 23: a tapped collection lists its places.</summary>
        [Fact]
        public void ATappedCollectionListsItsPlaces()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until DisagreeButton", "tap DisagreeButton", "until Menu item signin", GateLink, "until Menu item addfav", "tap Menu item addfav",
                "until Signin cancel", "tap Signin cancel", "until EditBox", "tap Menu item done", "until CollectionsListPage", "until Menu item save",
                "tap Menu item save", "until Menu item remfav", "back", "until Menu button collections", "tap Menu button collections",
                "until Collections unsorted title", "tap Collections unsorted title", "until Gate", "show"
            });

            Assert.Contains("page: CydeNo.UIProcess.CollectionsPage", output);
            Assert.Contains("text: Gate", output);
        }

        /// <summary>M 22: signed out, a place's collections opened again from its page and saved unchanged keep it listed in its collection.</summary>
        [Fact]
        public void SignedOutAPlaceSavedAgainUnchangedStaysInItsCollection()
        {
            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until DisagreeButton", "tap DisagreeButton", "until Menu button collections", "tap Menu button collections", "until CollectionsPage",
                "until Menu item add", "tap Menu item add", "until EditBox", "type EditBox Museums", "tap Menu item save", "until CollectionsPage",
                "until Museums", "back", "until Menu button collections",
                MapsAppJobsTests.Link("places://v2.0/show/details/?latlon=52.516275,13.377704&title=Brandenburg%20Gate"),
                "until Menu item addfav", "tap Menu item addfav", "until Signin cancel", "tap Signin cancel", "until EditBox", "tap Menu item done",
                "until CollectionsListPage", "until Museums", "tap Museums", "tap Menu item save", "until Menu item remfav", "wait 1000",
                "tap CollectionsButton", "until CollectionsListPage", "until Museums", "wait 1000", "tap Menu item save", "until Menu item remfav",
                "wait 1000", "back", "until Menu button collections", "tap Menu button collections", "until Museums", "tap Museums",
                "until Brandenburg Gate 5000", "show"
            });

            Assert.Contains("page: CydeNo.UIProcess.CollectionsPage", output);
            Assert.Contains("text: Brandenburg Gate", output);
        }

        /// <summary>M 22: signed out, two places saved into a collection are listed in it, also after a restart.</summary>
        [Fact]
        public void SignedOutPlacesSavedIntoACollectionAreListedInItAfterARestart()
        {
            var folder = Path.Combine(Path.GetTempPath(), "servers-" + Guid.NewGuid().ToString("N"));
            var intoMuseums = new[]
            {
                "until Menu item addfav", "tap Menu item addfav", "until Signin cancel", "tap Signin cancel", "until EditBox", "tap Menu item done",
                "until CollectionsListPage", "until Museums", "tap Museums", "tap Menu item save", "until Menu item remfav", "back",
                "until Menu button collections"
            };
            ServersTests.Run("CydeNo.App", ServersTests.Concat(new[]
            {
                "until DisagreeButton", "tap DisagreeButton", "until Menu button collections", "tap Menu button collections", "until CollectionsPage",
                "until Menu item add", "tap Menu item add", "until EditBox", "type EditBox Museums", "tap Menu item save", "until CollectionsPage",
                "until Museums", "back", "until Menu button collections",
                MapsAppJobsTests.Link("places://v2.0/show/details/?latlon=52.516275,13.377704&title=Brandenburg%20Gate")
            }, intoMuseums, new[] { MapsAppJobsTests.Link("places://v2.0/show/details/?latlon=52.525084,13.369402&title=Station") }, intoMuseums),
                folder: folder);

            var output = ServersTests.Run("CydeNo.App", new[]
            {
                "until Menu button collections", "tap Menu button collections", "until Museums", "tap Museums", "until Station", "show"
            }, folder: folder);

            Assert.Contains("page: CydeNo.UIProcess.CollectionsPage", output);
            Assert.Contains("text: Brandenburg Gate", output);
            Assert.Contains("text: Station", output);
        }
    }
}
