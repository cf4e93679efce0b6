using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Xml.Linq;
using CydeNo.OneWorld.I18n;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// This class encapsulates the address information returned by the server.
    /// </summary>
    public class Address
    {
        #region Constructors (1) 

        /// <summary>
        /// The format rules are loaded once per app domain, before the first use of any Address
        /// member, and stay shared by all instances; if the resource is missing this throws and the
        /// type becomes unusable.
        /// </summary>
        static Address()
        {
            Uri uri = new Uri(RepositoryLocation, UriKind.Relative);
            StreamResourceInfo info = Application.GetResourceStream(uri);
            AddressFormatingRepository = XDocument.Load(info.Stream);
            info.Stream.Close();
        }

        #endregion Constructors 

        #region Properties (10) 

        /// <summary>
        /// Gets or sets the formatted address.
        /// </summary>
        /// <value>The formatted address.</value>
        public string AddressFormatted
        {
            get
            {
                // The result is cached, so later changes to the address fields are not reflected
                // until the cache is set to null or empty. Doubled line breaks from empty optional
                // lines collapse to one, e.g. "A\r\n\r\nB" becomes "A\r\nB".
                addressFormatted = string.IsNullOrEmpty(addressFormatted) ? string.Join("\r\n", Address.GetFormattedAddress(this, "FullAddress")).Replace("\r\n\r\n", "\r\n").Trim() : addressFormatted;
                return addressFormatted;
            }
            set
            {
                addressFormatted = value;
            }
        }

        /// <summary>
        /// Gets or sets the country code (relative to ISO-3316-3).
        /// </summary>
        /// <value>The country code.</value>
        public string CountryCode { get; set; }

        /// <summary>
        /// Gets or sets the full name of the country.
        /// </summary>
        /// <value>The full name of the country.</value>
        public string CountryName
        {
            get
            {
                // The translated name wins whenever CountryCode is set, so a name assigned through
                // the setter is returned only when no code is present or no translation is found.
                return TranslateCountryName() ?? countryName;
            }
            set
            {
                // A null assignment is ignored, so the last non-null name is kept.
                if (value != null)
                {
                    countryName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the state of the address.
        /// </summary>
        /// <value>The state.</value>
        public string State { get; set; }

        /// <summary>
        /// Gets or sets the county of the address.
        /// </summary>
        /// <value>The county.</value>
        public string County { get; set; }

        /// <summary>
        /// Gets or sets the name of the city of the address.
        /// </summary>
        /// <value>The city.</value>
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the postal code.
        /// </summary>
        /// <value>The postal code.</value>
        public string PostalCode { get; set; }

        /// <summary>
        /// Gets or sets the district name.
        /// </summary>
        /// <value>The district.</value>
        public string District { get; set; }

        /// <summary>
        /// Gets or sets the name of the street.
        /// </summary>
        /// <value>The street.</value>
        public string Street { get; set; }

        /// <summary>
        /// Gets or sets the street number.
        /// </summary>
        /// <value>The street number.</value>
        public string HouseNumber { get; set; }

        #endregion Properties 

        #region Methods (15) 

        // Public Methods (6) 

        /// <summary>
        /// Determines whether the specified address is null or empty.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>
        /// 	<c>true</c> if the specified address is empty; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNullOrEmpty(Address address)
        {
            // This reads the countryName field, not CountryName, so a translation alone does not
            // make the address non-empty.
            return (address == null || (string.IsNullOrEmpty(address.City) && string.IsNullOrEmpty(address.CountryCode) && string.IsNullOrEmpty(address.countryName) && string.IsNullOrEmpty(address.County) && string.IsNullOrEmpty(address.District) && string.IsNullOrEmpty(address.HouseNumber) && string.IsNullOrEmpty(address.PostalCode) && string.IsNullOrEmpty(address.State) && string.IsNullOrEmpty(address.Street)));
        }

        /// <summary>
        /// When clicked on a points on the map, this method applies the correct formatting
        /// based on the zoom level and other factors.
        /// </summary>
        /// <param name="zoomLevel">The zoom level of the map.</param>
        /// <param name="address">The address to format.</param>
        /// <returns>Address formatted based on zoom level parameters.</returns>
        public static string[] FormatAddressForReverseGeocodeLocations(double zoomLevel, Address address)
        {
            if (address == null)
            {
                // Callers get two null lines rather than null, matching the two-line shape of the
                // bubble formats.
                return new string[2];
            }

            bool isCityValid = !String.IsNullOrEmpty(address.City);
            bool isStateValid = !String.IsNullOrEmpty(address.State);
            bool isDistrictValid = !String.IsNullOrEmpty(address.District);

            // Thresholds sit just below whole levels (14.9, 11.9, 7.9, 4.9) so zoom values
            // slightly under an integer, such as 14.95, still count as that level.
            if (zoomLevel >= 14.9)
            {
                if (isDistrictValid)
                {
                    string[] location = Address.GetFormattedAddress(address, "BubbleInfoLevel15");
                    // An empty first line means the level-15 format produced nothing useful, so it
                    // falls back to the header address as a single line.
                    if (!String.IsNullOrEmpty(location[0]))
                        return location;
                }
                return new string[2] { Address.GetFormattedAddress(address, "PlacesHeaderAddress")[0] , null };
            }
            // Each level falls through to the next coarser one when its required field is empty,
            // ending at level 0.
            if (zoomLevel >= 11.9)
            {
                if (isDistrictValid)
                {
                    return Address.GetFormattedAddress(address, "BubbleInfoLevel12");
                }
            }
            if (zoomLevel >= 7.9)
            {
                if (isCityValid)
                {
                    return Address.GetFormattedAddress(address, "BubbleInfoLevel8");
                }
            }
            if (zoomLevel >= 4.9)
            {
                if (isStateValid)
                {
                    return Address.GetFormattedAddress(address, "BubbleInfoLevel5");
                }
            }
            return Address.GetFormattedAddress(address, "BubbleInfoLevel0");
        }

        /// <summary>
        /// This method formats the address to whatever style is requested.
        /// There are several option how the address can be formatted and these options
        /// can be seen as below:
        /// "FullAddress", "PlaceLine", "PlaceSubLine", "MapPoiText", "BubbleInfoLevel0", "BubbleInfoLevel5",
        /// "BubbleInfoLevel8", "BubbleInfoLevel12", "BubbleInfoLevel15", "PlacesHeaderAddress", "AddressWithDetailLevel"
        /// These options can be seen from the XML file in CydeNo.OneWorld.I18n.AddressFormats.xml located in 
        /// CydeNo.OneWorld.I18n.AddressFormatting folder
        /// </summary>
        /// <param name="address">The address to format.</param>
        /// <param name="addressIdentifier">The specified addressidentifier, ex. "PlacesHeaderAddress"</param>
        /// <returns></returns>
        public static string[] GetFormattedAddress(Address address, string addressIdentifier)
        {
            return GetFormattedAddress(address, addressIdentifier, null, null);
        }

        /// <summary>
        /// Formats this address to the style of the identifier, ex. "PlacesHeaderAddress".
        /// </summary>
        public string[] GetFormattedAddress(string addressIdentifier)
        {
            return GetFormattedAddress(this, addressIdentifier);
        }

        /// <summary>
        /// This method formats the address of a specified country code to whatever style is requested.
        /// There are several option how the address can be formatted and these options
        /// can be seen as below:
        ///"FullAddress", "PlaceLine", "PlaceSubLine", "MapPoiText", "BubbleInfoLevel0", "BubbleInfoLevel5",
        /// "BubbleInfoLevel8", "BubbleInfoLevel12", "BubbleInfoLevel15", "PlacesHeaderAddress", "AddressWithDetailLevel"
        /// These options can be seen from the XML file in CydeNo.OneWorld.I18n.AddressFormats.xml located in 
        /// CydeNo.OneWorld.I18n.AddressFormatting folder
        /// </summary>
        /// <param name="address">The address to format.</param>
        /// <param name="addressIdentifier">The specified addressidentifier, ex. "PlacesHeaderAddress"</param>
        /// <param name="countryCode">The specified country code</param>
        /// <returns></returns>
        public static string[] GetFormattedAddress(Address address, string addressIdentifier, string countryCode)
        {
            return GetFormattedAddress(address, addressIdentifier, countryCode, null);
        }

        /// <summary>
        /// This method formats the address of a specified country code, language and culture to whatever style is requested.
        /// There are several option how the address can be formatted and these options
        /// can be seen as below:
        /// "FullAddress", "PlaceLine", "PlaceSubLine", "MapPoiText", "BubbleInfoLevel0", "BubbleInfoLevel5",
        /// "BubbleInfoLevel8", "BubbleInfoLevel12", "BubbleInfoLevel15", "PlacesHeaderAddress", "AddressWithDetailLevel"
        /// These options can be seen from the XML file in CydeNo.OneWorld.I18n.AddressFormats.xml located in 
        /// CydeNo.OneWorld.I18n.AddressFormatting folder
        /// </summary>
        /// <param name="address">The address to format.</param>
        /// <param name="addressIdentifier">The specified addressidentifier, ex. "PlacesHeaderAddress"</param>
        /// <param name="countryCode">The specified country code</param>
        /// <param name="cultureInfo">Execution culture info</param>
        /// <returns></returns>
        public static string[] GetFormattedAddress(Address address, string addressIdentifier, string countryCode, CultureInfo cultureInfo)
        {
            if (address == null)
            {
                return new string[]{string.Empty};
            }

            // A null culture means the current UI culture is used.
            cultureInfo = cultureInfo ?? CultureInfo.CurrentUICulture;

            XElement identifier = Address.GetIdentifier(addressIdentifier);
            if (identifier != null)
            {
                IEnumerable<string> countryFormatingOrder = BuildCountryCodeFormats(countryCode, address, cultureInfo);

                // Codes are tried from most specific to most general, and the first format that
                // exists in the file wins; see BuildCountryCodeFormats.
                foreach (string code in countryFormatingOrder)
                {
                    if (!string.IsNullOrEmpty(code))
                    {
                        XElement localizedAddressFormat = GetIdentifierFromLocalizedAddressFormat(code, identifier);
                        if (localizedAddressFormat != null)
                        {
                            string[] formatedAddress = ApplyIdentifierToAddress(address, localizedAddressFormat, cultureInfo);
                            if (formatedAddress != null)
                            {
                                return formatedAddress;
                            }
                        }
                    }
                }
            }
            // An unknown identifier or no matching format yields one empty line, never null.
            return new string[] { string.Empty };
        }

        /// <summary>
        /// Compare the attributes of the address (city, country code, county, district, house number, postal code, state and street) to an other address.
        /// </summary>
        /// <param name="address">The address to compare with</param>
        /// <returns></returns>
        public int CompareTo(Address address)
        {
            // Returns 1 for any difference and 0 for equality, so this gives equality only, not
            // ordering. CountryName is not compared.
            if (address != this && (address == null || address.City != City || address.CountryCode != CountryCode || address.County != County || address.District != District || address.HouseNumber != HouseNumber || address.PostalCode != PostalCode || address.State != State || address.Street != Street))
            {
                return 1;
            }
            return 0;
        }

        // Private Methods (9) 

        private static string[] ApplyIdentifierToAddress(Address address, XElement localizedAddressFormat, CultureInfo cultureInfo)
        {
            if (localizedAddressFormat == null)
            {
                return null;
            }

            //one line or multiple lines
            List<string> output = new List<string>();
            StringBuilder formattedOutput = new StringBuilder();

            foreach (XElement line in localizedAddressFormat.Elements("line"))
            {
                // A fresh builder per line; the StringBuilder added to output is not reused,
                // because ToString copies it.
                formattedOutput = new StringBuilder();

                //options or required set of fields separated by option comma
                foreach (XElement options in line.Elements())
                {
                    formattedOutput.Clear();

                    foreach (XElement element in options.Elements())
                    {
                        if (element.Name.LocalName.Equals("addressIdentifier"))
                        {
                            string customLocale = GetCountryCodeFromAttribute(element);

                            XAttribute nameAttribute = element.Attribute("name");
                            if (nameAttribute != null)
                            {
                                // A nested identifier is formatted recursively with its own
                                // country code, if given, and joined onto this line.
                                string[] innerAddressFormating = Address.GetFormattedAddress(address, nameAttribute.Value, customLocale, cultureInfo);

                                if (innerAddressFormating != null && innerAddressFormating.Length > 0)
                                {
                                    AppendAsOneLine(ref formattedOutput, innerAddressFormating, element);
                                }
                            }
                            continue;
                        }
                        if (element.Name.LocalName.Equals("item"))
                        {
                            XElement entityElement = GetEntryElement(element);
                            object addressFormatPropertyValue = null;

                            // A missing entry or an empty property rejects the whole option group,
                            // so a group shows only when every item has a value.
                            if (entityElement == null)
                            {
                                formattedOutput.Clear();
                                break;
                            }

                            XAttribute propertyAttribute = entityElement.Attribute("property");
                            if (propertyAttribute != null)
                            {
                                // The entry names an Address property by reflection; a name that
                                // is not a property throws NullReferenceException here.
                                addressFormatPropertyValue = address.GetType().GetProperty(propertyAttribute.Value).GetValue(address, null);
                            }

                            if (addressFormatPropertyValue == null || string.IsNullOrEmpty(addressFormatPropertyValue.ToString()))
                            {
                                formattedOutput.Clear();
                                break;
                            }

                            if (element.Attribute("prefix") != null)
                            {
                                XAttribute attribute = element.Attribute("prefix");
                                if (attribute != null)
                                {
                                    formattedOutput.Append(attribute.Value);
                                }
                            }

                            formattedOutput.Append(addressFormatPropertyValue);

                            if (element.Attribute("suffix") != null)
                            {
                                // The suffix is skipped when the text already ends with that
                                // one-character value, which avoids doubles such as ",,". Only a
                                // one-character suffix can match.
                                string separator = formattedOutput.ToString(formattedOutput.Length - 1, 1);
                                XAttribute attribute = element.Attribute("suffix");
                                if (attribute != null && !separator.Equals(attribute.Value))
                                {
                                    formattedOutput.Append(attribute.Value);
                                }
                            }
                        }
                        else
                        {
                            // Any other element kind clears the group built so far.
                            formattedOutput.Clear();
                        }
                    }

                    if (formattedOutput.Length > 0)
                    {
                        break;
                    }
                }

                XAttribute optionalAttribute = line.Attribute("optional");
                // A line with no text is still emitted as an empty string unless it is marked
                // optional; bool.Parse throws if the attribute is not "true" or "false".
                bool isOptional = optionalAttribute != null && bool.Parse(optionalAttribute.Value);

                if (formattedOutput.Length > 0 || !isOptional)
                {
                    string lineAddress = formattedOutput.ToString();
                    if (!string.IsNullOrEmpty(lineAddress) && FlowDirectionProperties.FlowDirection == FlowDirection.RightToLeft)
                    {
                        // U+202A (left-to-right embedding) keeps address text in left-to-right
                        // order in right-to-left layouts.
                        output.Add("\u202A" + lineAddress);
                    }
                    else
                    {
                        output.Add(lineAddress);
                    }
                }
            }

            return output.ToArray();
        }

        private static string GetCountryCodeFromAttribute(XElement element)
        {
            string customLocale = null;
            XAttribute countrycodeAttribute = element.Attribute("countrycode");
            if (countrycodeAttribute != null)
            {
                customLocale = countrycodeAttribute.Value;
            }
            return customLocale;
        }

        /// <summary>
        /// Non-empty pieces are concatenated with no separator. The prefix is added only when text
        /// already precedes it, so a leading separator never appears.
        /// </summary>
        private static void AppendAsOneLine(ref StringBuilder formattedOutput, IEnumerable<string> result, XElement element)
        {
            StringBuilder ungapped = new StringBuilder();
            foreach (string gap in result)
            {
                if (!string.IsNullOrEmpty(gap))
                {
                    ungapped.Append(gap);
                }
            }

            if (ungapped.ToString().Length > 0)
            {
                XAttribute attribute = element.Attribute("prefix");
                if (attribute != null && formattedOutput.Length > 0)
                {
                    formattedOutput.Append(attribute.Value);
                }

                formattedOutput.Append(ungapped);

                attribute = element.Attribute("suffix");
                if (attribute != null)
                {
                    formattedOutput.Append(attribute.Value);
                }
            }
        }

        private static XElement GetEntryElement(XElement element)
        {
            XAttribute entityAttribute = element.Attribute("entity");

            // The first "entry" anywhere in the document with a matching id is used; with no
            // entity attribute, nothing matches.
            var result = from entry in AddressFormatingRepository.Descendants("entry")
                         let idAttribute = entry.Attribute("id")
                         where entityAttribute != null && idAttribute != null && idAttribute.Value.Equals(entityAttribute.Value)
                         select entry;

            return result.FirstOrDefault();
        }

        private static IEnumerable<string> BuildCountryCodeFormats(string countryCode, Address address, CultureInfo cultureInfo)
        {
            // With address code "DE" and culture "en-US" the order is: the explicit code,
            // "DE-en-US", "DE-en", "DE", "default". A null explicit code is skipped by the caller.
            string[] countryFormatingOrder = {
                 countryCode,
                address.CountryCode + "-" + cultureInfo.Name, //explicit culture format
                address.CountryCode + "-" + cultureInfo.TwoLetterISOLanguageName, //explicit language-only culture format
                address.CountryCode, //default for country address formatting
                "default" //default for default address formatting
                };

            return countryFormatingOrder;
        }

        private static XElement GetIdentifierFromLocalizedAddressFormat(string countryCode, XElement identifier)
        {
            // Synonyms let one country reuse another's formats; without a synonym the code is used
            // as is.
            string languageToUse = Address.GetLookupCountryCode(countryCode) ?? countryCode;

            var localizedAddress = AddressFormatingRepository.Descendants("localisedAddress");

            var x = from res in localizedAddress
                    let attribute = res.Attribute("countrycode")
                    where attribute != null && attribute.Value.Equals(languageToUse)
                    select res;

            var nameAttribute = identifier.Attribute("name");
            // Only entities inside a localisedAddress with a matching countrycode count, and the
            // first match by name is used.
            var result = from res in x.Descendants("entity")
                         let attribute = res.Attribute("name")
                         where nameAttribute != null && attribute != null && attribute.Value == nameAttribute.Value
                         select res;

            return result.FirstOrDefault();
        }

        private static XElement GetIdentifier(string addressIdentifier)
        {
            var elements = AddressFormatingRepository.Descendants("addressIdentifier");

            var result = from id in elements
                         let nameAttribute = id.Attribute("name")
                         where nameAttribute != null && nameAttribute.Value.Equals(addressIdentifier)
                         select id;

            return result.FirstOrDefault();
        }

        /// <summary>
        /// Gets the look up country code.
        /// </summary>
        /// <param name="country">The country.</param>
        /// <returns></returns>
        private static string GetLookupCountryCode(string country)
        {
            // Only synonyms under countryCodeSynonyms count; the first with a lookup attribute
            // wins.
            var x = from syn in AddressFormatingRepository.Descendants("countryCodeSynonyms").Descendants("synonym")
                    let nameAttribute = syn.Attribute("country")
                    where nameAttribute != null && nameAttribute.Value.Equals(country)
                    let lookUpAttribute = syn.Attribute("lookup")
                    where lookUpAttribute != null
                    select lookUpAttribute.Value;

            return x.FirstOrDefault();
        }

        private string TranslateCountryName()
        {
            // An empty code gives null so that CountryName falls back to the stored name.
            if (!string.IsNullOrEmpty(CountryCode))
            {
                return CountriesStrings.GetCountry(CountryCode);
            }
            return null;
        }

        #endregion Methods 

        #region Fields (4) 

        private static readonly XDocument AddressFormatingRepository;

        private string countryName;
        private string addressFormatted;
        private const string RepositoryLocation = "/CydeNo.OneWorld;component/i18n/AddressFormats.xml";
        #endregion Fields 

    }
}
