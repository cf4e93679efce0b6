/*
 * Turns the license service's partially navigable country codes into a sorted list of country
 * names and hands it to the page.
 */
using System.Collections.Generic;
using System.Linq;
using Drive.Pages.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Drive.Common;

namespace Drive.Presenters.Pages
{
	public class PartiallyNavigableCountryListPagePresenter : ApplicationPagePresenter
	{
		private IPartiallyNavigableCountryListPage navigationLicensePage;

		public override void Setup(FrameworkExtensions.IPage page)
		{
			navigationLicensePage = (IPartiallyNavigableCountryListPage)page;

			// Codes that resolve to a null or empty name are dropped; OrderBy then sorts the
			// resolved names, although its lambda parameter is called code.
			List<string> countryList = ApplicationContext.Services.LicenseService.PartiallyNavigableCountries
				.Select(code => CountryHelper.GetCountryByCountryCode(code, false))
				.Where(x => !string.IsNullOrEmpty(x))
				.OrderBy(code => code)
				.ToList();

			navigationLicensePage.SetCountryList(countryList);
		}
	}
}
