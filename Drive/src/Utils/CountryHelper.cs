namespace Drive.Utils
{
	using Drive.Common.Assets.i18n;
	using HERE.Common;
	using HERE.Common.Location;
	using System;
	using System.Device.Location;

    /// <summary>
    /// Geographic helpers to determine country of position/location
    /// </summary>
    public class CountryHelper
	{
		/// <summary>
		/// Gets country name information by country code
		/// </summary>
		/// <param name="countryCode"> Country code. For instance, "USA" </param>
		/// <returns> Country name information </returns>
		public static string GetCountryByCountryCode(string countryCode, bool returnCodeForUnknownName = true)
		{
			var countryName = StringResources.ResourceManager.GetString("country_" + countryCode, StringResources.Culture);
			
			// A missing resource and an empty or blank one are treated the same as unknown.
			if (string.IsNullOrWhiteSpace(countryName) || String.IsNullOrEmpty(countryName))
			{
				// Unknown names return the code itself by default, or null when asked.
				if (returnCodeForUnknownName)
					return countryCode;
				return null;
			}
			return countryName;
		}
	}
}
