/*
 * Answers licensing questions: whether the device is licensed, the license id, country and state
 * code lists grouped by navigability, and whether a given country code is licensed.
 */
using System.Collections.Generic;

namespace Drive.Services.Interfaces
{
    public interface ILicenseService
    { 
        bool DeviceLicensed { get; }

        bool MccNavigable { get; }

        string LicenseId { get; }

        IEnumerable<string> NavigableCountries { get; }

        IEnumerable<string> PartiallyNavigableCountries { get; }

        IEnumerable<string> CountriesNotNavigableOutsideChina { get; }

        IEnumerable<string> NavigableStates { get; }

        bool IsCountryCodeLicensed(string countryCode);
    }
}
