using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Drive.Entities;
using Drive.ProtocolHandlers;
using Drive.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The navigation program's own logic: launch URIs, search results, stored history, units.
    /// </summary>
    public class DriveTests
    {
        private static IDictionary<string, string> Parse(string uri, out IDictionary<string, string> errors)
        {
            return ProtocolManager.GetProtocolHandler(uri).TryParseParameters(out errors);
        }

        [Fact]
        public void DriveToUriWithCoordinatesOpensThePreviewOfThatPlace()
        {
            IDictionary<string, string> errors;
            // The phone hands a protocol launch to the app as /Protocol?encodedLaunchUri=...
            var parameters = Parse("/Protocol?encodedLaunchUri=" + Uri.EscapeDataString("ms-drive-to:?destination.latitude=52.5163&destination.longitude=13.3777&destination.name=Brandenburg Gate"), out errors);

            Assert.Empty(errors);
            Assert.Equal("preview", parameters["view"]);
            Assert.Equal("52.5163", parameters["destination.latitude"]);
            Assert.Equal("Brandenburg Gate", parameters.GetDestination().CustomTitle);
        }

        [Fact]
        public void AppToAppLinkBecomesTheLegacyDestinationParameters()
        {
            IDictionary<string, string> errors;
            var parameters = Parse("guidance-drive://v2.0/navigate/destination/?latlon=60.17,24.94&title=Helsinki", out errors);

            Assert.Empty(errors);
            Assert.Equal("preview", parameters["view"]);
            Assert.Equal("60.17", parameters["destination.latitude"]);
            Assert.Equal("24.94", parameters["destination.longitude"]);
            Assert.Equal("Helsinki", parameters["destination.name"]);
        }

        [Fact]
        public void LatitudeOutOfRangeIsAnError()
        {
            IDictionary<string, string> errors;
            var parameters = Parse("/Protocol?encodedLaunchUri=" + Uri.EscapeDataString("ms-drive-to:?destination.latitude=95&destination.longitude=13.4"), out errors);

            Assert.Null(parameters);
            Assert.Equal(new[] { "destination.latitude" }, errors.Keys.ToArray());
        }

        [Fact]
        public void SearchResultsBecomeDestinations()
        {
            const string response = "{\"id\":\"r1\",\"results\":[{\"categories\":[{\"iconId\":3,\"id\":9000284,\"name\":\"Cafe\"}]," +
                "\"properties\":{\"title\":\"Cafe Einstein\",\"type\":\"POI\",\"geoLatitude\":\"52.5096\",\"geoLongitude\":\"13.3761\"," +
                "\"addrStreetName\":\"Kurfuerstenstrasse\",\"addrHouseNumber\":\"N/A\",\"addrCityName\":\"Berlin\",\"addrCountryCode\":\"DEU\",\"placesId\":\"p-42\"}}]}";

            Destination[] results = SearchResultsParser.ParseSearchResults(new MemoryStream(Encoding.UTF8.GetBytes(response)));

            var destination = Assert.Single(results);
            Assert.Equal("Cafe Einstein", destination.AddressTitle);
            Assert.Equal(52.5096, destination.Position.Latitude);
            Assert.Equal(9000284, destination.CategoryId);
            Assert.Equal("p-42", destination.PlaceId);
            Assert.Equal(string.Empty, destination.Address.HouseNumber);
        }
    }
}
