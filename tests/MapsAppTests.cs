using System;
using CydeNo.Navigation.Mapper.Protocol;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's protocol links, as other apps launch it, mapped to its pages.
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
        [InlineData("directions://v2.3/route/destination/?latlon=52.5,13.4&id=p-1&origin.latlon=52.4,13.3&mode=walk", "/Directions?destination.latlon=52.5%2C13.4&origin.latlon=52.4%2C13.3&mode=walk&destination.placeId=p-1")]
        [InlineData("explore-maps://v2.9/show/map/", "/Map?unsupported=true")]
        [InlineData("not a link", "/Map")]
        public void ProtocolLinksOpenTheirPages(string link, string page)
        {
            Assert.Equal(page, Resolve(link));
        }
    }
}
