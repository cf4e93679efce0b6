/*
 * Decides whether the device may navigate and which country codes count as licensed, from a
 * licenses XML and a regions XML. ReadLicenses runs first: it picks a license entry by
 * manufacturer, falls back to the "All" entry, and sets DeviceLicensed, LicenseId and whether all
 * countries are licensed. ReadRegions relies on those values to check a stored MCC, fill the
 * country lists and derive licensed country codes from the device's MCC. The constructor then
 * stores the current MCC when none is saved and the device is licensed with a navigable MCC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Drive.ApplicationContext;
using Drive.Services.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Utils;
using Drive.Utils.Model;
using Device = Drive.FrameworkExtensions.Device;

namespace Drive.Services
{
    public class LicenseService : ILicenseService
    {
        public const string LICENSES_PATH = "/Drive;component/Assets/Extras/Licenses.xml";
        public const string REGIONS_PATH = "/Drive;component/Assets/Extras/LicensedRegions.xml";

        public const string ALL_ALLOWED = "All";

        private bool allCountriesLicensed;
        private List<string> licensedCountryCodes = new List<string>();
        private List<string> navigableCountryCodes = new List<string>();
        private List<string> countriesNotNavigableOutsideChina = new List<string>();
        private List<string> partialNavigableCountryCodes = new List<string>();
        private List<string> navigableStates = new List<string>();

        /// <summary>
        /// Reads device identity and the two embedded XML files; mccStorage is passed only when the
        /// RegionalLicense feature is on, otherwise null.
        /// </summary>
        public LicenseService()
            : this(
                Device.Mcc,
                Device.Mnc,
                Device.Manufacturer,
                Device.DeviceName,
                LicenseHelper.GetResourceText(LICENSES_PATH),
                LicenseHelper.GetResourceText(REGIONS_PATH),
                FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.RegionalLicense) ? ApplicationContext.Services.MccStorage : null,
                FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.AllowPartiallyNavigation)
                )
        {
        }
        public LicenseService(int mcc, int mnc, string manufacturer, string deviceName, string licensesXml, string regionsXml, IMccStorage mccStorage, bool allowPartiallyNavigation = true)
        {
            ReadLicenses(mcc, manufacturer, licensesXml);
            ReadRegions(mcc, regionsXml, allowPartiallyNavigation, mccStorage);

            if (DeviceLicensed && MccNavigable && mccStorage != null)
            {
                // The MCC is saved only once; later runs compare against it in CheckSavedMcc.
                if (!mccStorage.Mcc.HasValue)
                {
                    mccStorage.Mcc = mcc;
                }
            }
        }

        public bool DeviceLicensed { get; private set; }

        public bool MccNavigable { get; private set; }

        public IEnumerable<string> NavigableCountries
        {
            get { return navigableCountryCodes; }
        }
        public IEnumerable<string> NavigableStates
        {
            get { return navigableStates; }
        }
        public IEnumerable<string> CountriesNotNavigableOutsideChina
        {
            get { return countriesNotNavigableOutsideChina; }
        }

        public IEnumerable<string> PartiallyNavigableCountries
        {
            get { return partialNavigableCountryCodes; }
        }

        /// <summary>
        /// True when the RegionalLicense feature is off, when the license covers all countries, or
        /// when the code is in the list derived from the MCC; with no matching MCC that list is
        /// empty and the result is false.
        /// </summary>
        public bool IsCountryCodeLicensed(string countryCode)
        {
            bool regionLicenseEnabled = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.RegionalLicense);
            return !regionLicenseEnabled || allCountriesLicensed || licensedCountryCodes.Contains(countryCode);
        }

        public string LicenseId { get; private set; }

        private void ReadLicenses(int mcc, string manufacturer, string licensesXml)
        {
            var licenses = LicenseHelper.CreateModel<Licenses>(licensesXml);

            if (licenses != null)
            {
                // The first entry for this manufacturer wins; if there is none, or it does not
                // cover this MCC, the "All" entry is tried.
                License license = licenses.FirstOrDefault(x => x.Manufacturer == manufacturer);

                if (license == null || !IsMCCLicensed(license, mcc))
                {
                    license = licenses.FirstOrDefault(x => x.Manufacturer == ALL_ALLOWED);
                }

                // DeviceLicensed stays false when no entry matches or the licenses model is null.
                if (license != null)
                {
                    DeviceLicensed = IsMCCLicensed(license, mcc);
                    allCountriesLicensed = license.LicensedRegions == ALL_ALLOWED;
                    LicenseId = license.LicenseId;                    
                }
            }
        }

        private void ReadRegions(int mcc, string regionsXml, bool allowPartiallyNavigation, IMccStorage mccStorage)
        {
            var regions = LicenseHelper.CreateModel<LicensedRegions>(regionsXml);
            if (regions != null)
            {
                // Only a licensed device is rechecked, and CheckSavedMcc can only clear the flag.
                if (DeviceLicensed)
                {
                    DeviceLicensed = CheckSavedMcc(mccStorage, mcc, regions);
                }
                

                navigableCountryCodes = LicenseHelper.GetNavigableCountryCodes(regions);

                // When partial navigation is off, the partial list stays empty.
                if (allowPartiallyNavigation)
                {
                    partialNavigableCountryCodes = LicenseHelper.GetPartiallyNavigableCountryCodes(regions);
                }

                countriesNotNavigableOutsideChina = LicenseHelper.GetNotNavigableOutsideChina(regions);

                navigableStates = LicenseHelper.GetNavigableStates(regions);

                Mcc foundMcc = regions.MCCs.FirstOrDefault(x => x.Code == mcc);

                // MccNavigable becomes true only when the regions file lists the current MCC.
                if (foundMcc != null)
                {
                    MccNavigable = true;

                    if (!allCountriesLicensed)
                    {
                        // An MCC entry may name one country or one region, not both; having both
                        // throws an ArgumentException, which leaves the constructor.
                        if (foundMcc.ISO3166Code != null && foundMcc.RegionId != null)
                        {
                            const string errorMsg = "ambiguous definition. MCC:{0} contains both ISO3166Code: {1} and RegionId: {2}";
                            throw new ArgumentException(string.Format(errorMsg, mcc, foundMcc.ISO3166Code, foundMcc.RegionId));
                        }

                        if (foundMcc.ISO3166Code != null)
                        {
                            licensedCountryCodes = new List<string> {foundMcc.ISO3166Code};
                        }
                        else
                        {
                            // A RegionId with no matching region leaves licensedCountryCodes
                            // empty.
                            Region region = regions.Regions.FirstOrDefault(x => x.Id == foundMcc.RegionId);
                            if (region != null)
                            {
                                licensedCountryCodes = region.Countries.Select(x => x.ISO3166Code).ToList();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when storage exists, holds an MCC, and both the current and the saved MCC
        /// appear in the regions file with the same RegionId; two MCCs of one region pass, and an
        /// MCC from another region fails.
        /// </summary>
        private static bool CheckSavedMcc(IMccStorage mccStorage, int mcc, LicensedRegions regions)
        {
            bool check = mccStorage != null && mccStorage.Mcc.HasValue;

            if (check)
            {
                Mcc currentMcc = regions.MCCs.FirstOrDefault(x => x.Code == mcc);
                Mcc savedMcc = regions.MCCs.FirstOrDefault(x => x.Code == mccStorage.Mcc);
                check = currentMcc != null && savedMcc != null && currentMcc.RegionId == savedMcc.RegionId;
            }

            return check;
        }

        private static bool IsMCCLicensed(License license, int mcc)
        {
            // The license covers the MCC when its MCC attribute is "All" or its MCC list contains
            // the code; && binds tighter than ||, so the list is checked for null before Any is
            // called.
            bool check = ALL_ALLOWED == license.MCC
                         || license.MCCs != null && license.MCCs.Any(x => x.Code == mcc);
            return check;
        }
    }
}
