/*
 * Looks up localized country names by code from the Countries resources, in the current UI
 * culture.
 */
namespace CydeNo.OneWorld.I18n
{
    using System.Globalization;
    using System.Resources;

    internal class CountriesStrings
    {
        static readonly ResourceManager Manager;
        static CountriesStrings()
        {
            Manager = new ResourceManager(@"CydeNo.OneWorld.I18n.Countries", typeof(Countries).Assembly);
        }

        public static string GetCountry(string code)
        {
            // On the China variant, TWN becomes TWN_CN, so the lookup key is
            // MAPS_COUNTRIES_TWN_CN.
            if (code.Equals("TWN") && ChinaConfiguration.IsChinaVariant) 
            {
                code = "TWN_CN";
            }

            return Manager.GetString("MAPS_COUNTRIES_" + code, CultureInfo.CurrentUICulture);
        }
    }
}
