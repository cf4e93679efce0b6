/*
 * Derives sets of ISO 3166 country codes from a LicensedRegions model and answers license
 * questions through ILicenseService extension methods. The list builders each flatten every
 * region's countries, filter on one Country flag and remove duplicates. The ILicenseService
 * helpers then test countries or addresses against those stored lists. China-only restrictions
 * apply unless ApplicationService reports a detailed China map or a China variant. CreateModel and
 * GetResourceText load the XML text and turn it into the model that the builders read.
 */
using System.Collections.Generic;
using System.Linq;
using Drive.Services;
using System;
using Drive.Utils.Model;
using System.Xml.Serialization;
using System.IO;
using Drive.Entities;
using Drive.Services.Interfaces;

namespace Drive.Utils
{
    public static class LicenseHelper
    {
        /// <summary>
        /// Combines two sources: region countries that pass IsNavigableInChina, and every MCC entry
        /// with a non-empty ISO code. It removes duplicates, then drops any code flagged partially
        /// navigable. Example: countries DE, FR (PartialNavigable) and CN
        /// (IsNotNavigableOutsideChina) plus an MCC for IT, outside a China build, give DE, FR, IT
        /// after Distinct and then DE, IT after Except.
        /// </summary>
        public static List<string> GetNavigableCountryCodes(LicensedRegions regions)
        {
            var navigableCountryCodes = regions.Regions.SelectMany(region => region.Countries)
                                      .Where(country => IsNavigableInChina(country))
                                      .Select(country => country.ISO3166Code);

            var mccCountryCodes = (from mcc in regions.MCCs
                                   where !string.IsNullOrEmpty(mcc.ISO3166Code)
                                   select mcc.ISO3166Code);

            var navigableCountries = navigableCountryCodes.Concat(mccCountryCodes).Distinct().ToList();
            var partiallyNavigableCountryCodes = GetPartiallyNavigableCountryCodes(regions);
            // Except also removes duplicates, so a partial country that reached the list through
            // an MCC entry is dropped as well.
            var countryCodes = (navigableCountries.Except(partiallyNavigableCountryCodes)).ToList();
            return countryCodes;
        }

        /// <summary>
        /// This is the complement of the filter in GetNavigableCountryCodes, so it is empty
        /// whenever the detailed China map or China variant flag is set.
        /// </summary>
        public static List<string> GetNotNavigableOutsideChina(LicensedRegions regions)
        {
            var notNavigableInChinaCountryCodes = regions.Regions.SelectMany(region => region.Countries)
                                      .Where(country => !IsNavigableInChina(country))
                                      .Select(country => country.ISO3166Code);
            return notNavigableInChinaCountryCodes.Distinct().ToList();
        }

        /// <summary>
        /// True for any country without the China-only flag; a flagged country passes only on a
        /// detailed-map or China-variant build.
        /// </summary>
        private static bool IsNavigableInChina(Country country)
        {
            return !country.IsNotNavigableOutsideChina || ApplicationService.IsDetailedChinaMap || ApplicationService.IsChinaVariant;
        }

        public static List<string> GetNavigableStates(LicensedRegions regions)
        {
            var navigableStateCountryCodes = regions.Regions.SelectMany(region => region.Countries)
                                      .Where(country => country.IsNavigableState)
                                      .Select(country => country.ISO3166Code);
            return navigableStateCountryCodes.Distinct().ToList();
        }

        public static List<string> GetPartiallyNavigableCountryCodes(LicensedRegions regions)
        {
            var partiallyNavigableCountryCodes = regions.Regions.SelectMany(region => region.Countries)
                                      .Where(country => country.PartialNavigable)
                                      .Select(country => country.ISO3166Code);
            return partiallyNavigableCountryCodes.Distinct().ToList();
        }

        /// <summary>
        /// Returns null for null or empty XML; malformed XML makes XmlSerializer throw instead of
        /// returning null.
        /// </summary>
        public static T CreateModel<T>(string xml) where T : class
        {
            T obj = default(T);
            if (!string.IsNullOrEmpty(xml))
            {
                var serializer = new XmlSerializer(typeof(T));
                obj = serializer.Deserialize(new StringReader(xml)) as T;
            }
            return obj;
        }

        public static string GetResourceText(string path)
        {
            var resource = System.Windows.Application.GetResourceStream(new System.Uri(path, System.UriKind.RelativeOrAbsolute));
            // Disposing the reader also releases the resource stream once its full text has been
            // read.
            using (var reader = new StreamReader(resource.Stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a country passes if it is fully navigable, or
        /// if it is restricted outside China and the address's state code is in NavigableStates. A
        /// null address is never navigable.
        /// </summary>
        public static bool IsCountryNavigable(this ILicenseService licenseService, Address address)
        {
            return address != null &&
                   (licenseService.NavigableCountries.Contains(address.CountryCode) ||
                    licenseService.CountriesNotNavigableOutsideChina.Contains(address.CountryCode) && licenseService.NavigableStates.Contains(address.StateCode));
        }

        public static bool IsCountryPartiallyNavigable(this ILicenseService licenseService, string countryCode)
        {
            var result = licenseService.PartiallyNavigableCountries.Contains(countryCode);
            return result;
        }

        /// <summary>
        /// The filter is lazy: licensing is checked each time the result is enumerated, not when
        /// this method is called.
        /// </summary>
        public static IEnumerable<string> GetLicensedCountries(this ILicenseService licenseService)
        {
            var countries = licenseService.NavigableCountries.Where(x => licenseService.IsCountryCodeLicensed(x));
            return countries;
        }

        /// <summary>
        /// True when every navigable and partially navigable code is licensed; two empty lists also
        /// count as global, because All is true on an empty sequence.
        /// </summary>
        public static bool IsGlobalLicense(this ILicenseService licenseService)
        {
            Func<string, bool> ILicensed = countryCode => licenseService.IsCountryCodeLicensed(countryCode);
            return licenseService.NavigableCountries.All(ILicensed) && licenseService.PartiallyNavigableCountries.All(ILicensed);
        }

        /// <summary>
        /// With the RegionalLicense feature off, every device counts as accessible; with it on,
        /// both the MCC and the device checks must pass.
        /// </summary>
        public static bool IsDeviceAccessible(this ILicenseService licenseService)
        {
            var result = (!FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.RegionalLicense) || (licenseService.MccNavigable && licenseService.DeviceLicensed));
            return result;
        }
    }
}
