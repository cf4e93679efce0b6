using System;
using System.Linq;
using Drive.Entities;

namespace Drive.Utils
{
    public static class AddressFormatter
    {
        /// <summary>
        /// Without a house number, the street name is returned alone. Otherwise, street-first gives
        /// "Main St 10", or "Via Roma, 10" for comma countries.
        /// </summary>
        public static string GetStreetAndHouseNumber(this Address address, bool ignoreCountryOrder = false)
        {
            string streetWithHouseNumber;
            if (!string.IsNullOrEmpty(address.HouseNumber))
            {
                // With ignoreCountryOrder the street always comes first, but the separator still
                // follows the country.
                bool returnAfterHouseNumber = !ignoreCountryOrder && IsReversedOrderCountry(address.CountryCode);
                string addressSeparator = GetSeparatorForCountry(address.CountryCode);
                string firstPart  = returnAfterHouseNumber ? address.HouseNumber : address.StreetName;
                string secondPart = returnAfterHouseNumber ? address.StreetName : address.HouseNumber;
                streetWithHouseNumber = StringHelper.CleanConcatenate(addressSeparator, firstPart, secondPart);
            }
            else
            {
                streetWithHouseNumber = address.StreetName;
            }
            return streetWithHouseNumber;
        }

        private static string GetSeparatorForCountry(string countryCode)
        {
            // Exact, case-sensitive match on three-letter codes; unknown or null codes get a plain
            // space.
            bool isCommaAddedBeforeHouseNumber = Array.IndexOf(COMMA_SEPARATED_STREET_COUNTRY_CODES, countryCode) != -1;
            return isCommaAddedBeforeHouseNumber ? ", " : " ";
        }

        /// <summary>
        /// Codes listed here put the house number first, e.g. "10 Main St". Codes also listed in
        /// the comma list, such as "CAN", give "10, Main St".
        /// </summary>
        private static readonly string[] HOUSE_NUMBER_FIRST_COUNTRY_CODES = new string[]
        {
            "AUS", // Australia
            "BHS", // Bahamas
            "BHR", // Bahrain
            "BRN", // Brunei Darussalam
            "CAN", // Canada
            "CYM", // Cayman Islands
            "FRA", // France
            "GIB", // Gibraltar
            "IRL", // Ireland
            "JEY", // Jersey
            "KWT", // Kuwait
            "LBN", // Lebanon
            "MYS", // Malaysia
            "MLT", // Malta
            "NZL", // New Zealand
            "OMN", // Oman
            "PRI", // Puerto Rico
            "QAT", // Qatar
            "SAU", // Saudi Arabia
            "SGP", // Singapore
            "THA", // Thailand
            "ARE", // United Arab Emirates
            "GBR", // United Kingdom
            "USA", // United States
            "VIR", // United States Virgin Islands
            "CAN", // Canada
            "GLP", // Guadaloupe
            "GUF", // French Guiana
            "IND", // India
            "IDN", // Indonesia
            "LUX", // Luxembourg
            "MTQ", // Martinique
            "MCO", // Monaco
            "REU", // Reunion
            "ZAF", // South Africa
            "CHE", // Switzerland
            "TWN", // Taiwan
        };
        private static readonly string[] COMMA_SEPARATED_STREET_COUNTRY_CODES = new string[]
        {
            "ALB", // Albania
            "AND", // Andorra
            "BRA", // Brazil
            "ITA", // Italy
            "RUS", // Russian Federation
            "TUR", // Turkey
            "UKR", // Ukraine
            "VAT", // Vatican City
            "CAN", // Canada
            "GLP", // Guadaloupe
            "GUF", // French Guiana
            "IND", // India
            "IDN", // Indonesia
            "LUX", // Luxembourg
            "MTQ", // Martinique
            "MCO", // Monaco
            "REU", // Reunion
            "ZAF", // South Africa
            "CHE", // Switzerland
            "TWN", // Taiwan
        };

        private static bool IsReversedOrderCountry(string countryCode)
        {
            return HOUSE_NUMBER_FIRST_COUNTRY_CODES.Contains(countryCode);
        }
    }
}
