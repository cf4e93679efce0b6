/*
 * Reads JSON from the search service with DataContractJsonSerializer, either as a flat list of
 * suggestion strings or as a results object whose entries are mapped to Destination objects.
 * JSONResults, JSONSearchResult and JSONSearchResultCategories mirror the JSON shape, and their
 * lower-case member names serve as the JSON keys. A Destination is built only when
 * JSONSearchResult.Destination is read.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Drive.Entities;

namespace Drive.Utils
{
    public class SearchResultsParser
    {
        public static string[] ParseSuggestions(Stream jsonStream)
        {
            // The stream must hold a top-level JSON array of strings.
            var serializer = new DataContractJsonSerializer(typeof(List<string>));
            var results = (List<string>) serializer.ReadObject(jsonStream);
            return results.ToArray();
        }

        public static Destination[] ParseSearchResults(Stream jsonStream)
        {
            var serializer = new DataContractJsonSerializer(typeof(JSONResults));
            var results = (JSONResults) serializer.ReadObject(jsonStream);
            Destination[] convertedResults = results.getConvertedResults();
            return convertedResults;
        }
    }

    [DataContract]
    public class JSONResults
    {
        [DataMember]
        public string id { get; set; }

        [DataMember]
        public List<JSONSearchResult> results { get; set; }

        public Destination[] getConvertedResults()
        {
            var convertedResults = new List<Destination>();
            // Keeps the order of the service's results, with one Destination per entry.
            foreach (JSONSearchResult result in results)
            {
                convertedResults.Add(result.Destination);
            }
            return convertedResults.ToArray();
        }
    }

    [DataContract]
    public class JSONSearchResult
    {
        [DataMember]
        public List<JSONSearchResultCategories> categories { get; set; }

        [DataMember]
        public JSONAddress properties { get; set; }

        /// <summary>
        /// Coordinates are parsed with this fixed culture so a dot is read as the decimal separator
        /// whatever the device culture is.
        /// </summary>
        private static CultureInfo cultureInfo = new CultureInfo("en-GB");

        public Destination Destination
        {
            get
            {
                // A new Destination is made on every read of this property, and both properties
                // and categories must be present.
                var destination = new Destination();
                var address = new Address();
                
                address.City = properties.addrCityName;
                address.Township = properties.addrTownshipName;
                address.Country = properties.addrCountryName;
                address.County = properties.addrCountyName;
                address.CountryCode = properties.addrCountryCode;
                address.StateCode = properties.addrStateCode;
                address.District = properties.addrDistrictName;
                address.PostCode = properties.addrPostalCode;

                // The service's "N/A" placeholder for street and house number becomes an empty
                // string; the other address fields are copied as given.
                address.StreetName = properties.addrStreetName == "N/A" ? string.Empty : properties.addrStreetName;
                address.HouseNumber = properties.addrHouseNumber == "N/A" ? string.Empty : properties.addrHouseNumber;
                
                var position = new GeoCoordinate
                {
                    Longitude = Double.Parse(properties.geoLongitude, cultureInfo),
                    Latitude = Double.Parse(properties.geoLatitude, cultureInfo)
                };

                destination.Address = address;
                destination.Title = properties.title;
                destination.Type = properties.type;
                destination.Position = position;
                // Only the first category's id is kept, and an empty categories list throws here.
                destination.CategoryId = categories[0].id;
                destination.PlaceId = properties.placesId;

                return destination;
            }
        }
    }

    [DataContract]
    public class JSONSearchResultCategories
    {
        [DataMember]
        public int iconId { get; set; }

        [DataMember]
        public int id { get; set; }

        [DataMember]
        public string name { get; set; }
    }
}
