using System.Globalization;

namespace HERE.Account.Common
{
    /// <summary>
    /// Maps ISO 3166 two-letter country codes to the three-letter codes the account server takes.
    /// </summary>
    public static class CountryCodeMap
    {
        public static string GetThreeLetterCode(string twoLetterCode)
        {
            return new RegionInfo(twoLetterCode).ThreeLetterISORegionName;
        }
    }
}
