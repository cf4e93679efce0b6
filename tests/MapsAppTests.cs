using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using CydeNo.Navigation.Mapper.Protocol;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's protocol links, as other apps launch it, mapped to its pages; its place search.
    /// </summary>
    public class MapsAppTests
    {
        private static string Resolve(string link)
        {
            return new ProtocolResolver().ProcessUri(new Uri("/Protocol?uriFragment=" + Uri.EscapeDataString(link), UriKind.Relative)).OriginalString;
        }

        [Theory]
        [InlineData("explore-maps://v1.0/?center=52.5,13.4", "/Map?center=52.5%2C13.4")]
        [InlineData("explore-maps://v2.0/show/map/?viewport=52.5,13.3,52.6,13.4", "/Map?boundingbox=52.5%2C13.3%2C52.6%2C13.4&showPin=False")]
        [InlineData("places://v2.0/show/details/?latlon=52.5,13.4&title=Cafe&id=p-1", "/PlaceDetails?placeLat=52.5&placeLon=13.4&placeTitle=Cafe&placeId=p-1")]
        [InlineData("explore-maps://v2.2/show/map/?viewport=52.5,13.3,52.6,13.4", "/Map?boundingbox=52.5%2C13.3%2C52.6%2C13.4&showPin=False")]
        [InlineData("directions://v2.3/route/destination/?latlon=52.5,13.4&id=p-1&origin.latlon=52.4,13.3&mode=walk", "/Directions?destination.latlon=52.5%2C13.4&origin.latlon=52.4%2C13.3&mode=walk&destination.placeId=p-1")]
        [InlineData("explore-maps://v2.9/show/map/", "/Map?unsupported=true")]
        [InlineData("not a link", "/Map")]
        public void ProtocolLinksOpenTheirPages(string link, string page)
        {
            Assert.Equal(page, Resolve(link));
        }

        /// <summary>A place link's href gets the app credentials only when it points at the places service.</summary>
        [Fact]
        public void PlaceLinkSignsOnlyAnHrefToThePlacesService()
        {
            UiThread.Default.Invoke(() =>
            {
                if (Application.Current == null) new Application();
                Application.Current.Resources["PlacesServiceURL"] = "https://places.example/places/v1/";
            });

            var outside = Uri.UnescapeDataString(Resolve("places://v2.0/show/details/?title=Cafe&href=" + Uri.EscapeDataString("https://other.example/p?x=1")));
            var service = Uri.UnescapeDataString(Resolve("places://v2.0/show/details/?title=Cafe&href=" + Uri.EscapeDataString("https://places.example/places/v1/places/p-1?x=1")));

            Assert.Contains("placeHref=https://other.example/p?x=1", outside);
            Assert.DoesNotContain("app_id", outside);
            Assert.Contains("placeHref=https://places.example/places/v1/places/p-1?", service);
            Assert.Contains("app_id=", service);
        }

        /// <summary>The same for a version 1 places link's placeHref.</summary>
        [Fact]
        public void VersionOnePlaceLinkSignsOnlyAnHrefToThePlacesService()
        {
            UiThread.Default.Invoke(() =>
            {
                if (Application.Current == null) new Application();
                Application.Current.Resources["PlacesServiceURL"] = "https://places.example/places/v1/";
            });

            var outside = Uri.UnescapeDataString(Resolve("places://v1.0/?placeHref=" + Uri.EscapeDataString("https://other.example/p?x=1")));
            var service = Uri.UnescapeDataString(Resolve("places://v1.0/?placeHref=" + Uri.EscapeDataString("https://places.example/places/v1/places/p-1?x=1")));

            Assert.Contains("placeHref=https://other.example/p?x=1", outside);
            Assert.DoesNotContain("app_id", outside);
            Assert.Contains("placeHref=https://places.example/places/v1/places/p-1?", service);
            Assert.Contains("app_id=", service);
        }

        /// <summary>A category with an id and a title and one with the same title only are equal, also in hashed lookups: a set holds them once, and results of those categories compare equal.</summary>
        [Fact]
        public void CategoriesThatAreEqualAreFoundInHashedLookups()
        {
            var full = new Category { Id = "sights-museums", Title = "Sights & Museums" };
            var titleOnly = new Category { Title = "Sights & Museums" };
            var gate = new GeoCoordinate(52.516275, 13.377704);

            Assert.True(full.Equals(titleOnly));
            Assert.Contains(titleOnly, new HashSet<Category> { full });
            Assert.Equal(new SearchResult { Title = "Brandenburg Gate", Location = gate, Categories = new[] { full } },
                new SearchResult { Title = "Brandenburg Gate", Location = gate, Categories = new[] { titleOnly } });
        }

        /// <summary>Search over the place file: a match comes back as search results, no match as no results.</summary>
        [Fact]
        public async Task SearchFindsThePlaceByNameAndNoMatchFindsNothing()
        {
            var service = UiThread.Default.Invoke(() =>
            {
                if (Application.Current == null) new Application();
                if (PhoneApplicationService.Current == null) new PhoneApplicationService();
                var s = new PlaceService();
                s.StartService(null);
                return s;
            });
            var berlin = new LocationRectangle(52.6, 13.3, 52.4, 13.5);
            var found = await Search(service, "brandenburg gate", berlin);
            var none = await Search(service, "no such place", berlin);

            var place = Assert.Single((SearchResult[])found.Result);
            Assert.Equal("Brandenburg Gate", place.Title);
            Assert.Equal(new GeoCoordinate(52.516275, 13.377704), place.Location);
            Assert.False(none.Failed);
            Assert.Empty((SearchResult[])none.Result);
        }

        private static async Task<CommunicationResultArgs> Search(PlaceService service, string query, LocationRectangle bbox)
        {
            var handle = Guid.NewGuid();
            var result = new TaskCompletionSource<CommunicationResultArgs>();
            CommunicationResultHandler handler = (s, e) => { if (e.RequestTicket == handle) result.TrySetResult(e); };
            service.ResultReceived += handler;
            service.GetSearchPlaces(handle, query, null, bbox, null);
            var args = await result.Task.WaitAsync(TimeSpan.FromSeconds(10));
            service.ResultReceived -= handler;
            Assert.Equal(CommunicationRequestType.GetSearchPlaces, args.RequestType);
            return args;
        }
    }
}
