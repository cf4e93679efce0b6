/*
 * Fills a first-run license page with texts built from the license service, and moves on when the
 * user continues. Setup casts the page, takes the license service, hooks the Continue button and
 * builds every text once through SetupTexts. The license kind decides the texts: a global license
 * lists partially navigable countries, any other license lists the licensed ones. The Continue
 * handler records the page as shown and then navigates to the default page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces.FTU;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;

namespace Drive.Presenters.Pages.FTU
{
	/// <summary>
	/// This is a Presenter for a LicensePage.
	///
	/// </summary>
	public class LicensePagePresenter : ApplicationPagePresenter
	{
		private ILicensePage licensePage;

		private ILicenseService license;

		public override void Setup(IPage page)
		{
			this.license = ApplicationContext.Services.LicenseService;
			this.licensePage = (ILicensePage)page;

			this.licensePage.ContinueButtonClick += this.OnContinueButtonClicked;
			this.SetupTexts();
		}

		private void SetupTexts()
		{
			var isGlobal = LicenseHelper.IsGlobalLicense(this.license);
			// Despite the name, the list holds the strings returned by
			// CountryHelper.GetCountryByCountryCode; null or empty results are dropped and the
			// rest are sorted.
			var licensedCountriesCodes = LicenseHelper.GetLicensedCountries(this.license)
				.Select(x => CountryHelper.GetCountryByCountryCode(x, false))
				.Where(x => !string.IsNullOrEmpty(x))
				.OrderBy(code => code).ToList();

			if (isGlobal)
			{
				// Only for a global license, the partially navigable countries are converted the
				// same way and appended, so the list is sorted again below.
				var partiallyNavigableCountries = ApplicationContext.Services.LicenseService.PartiallyNavigableCountries
					.Select(code => CountryHelper.GetCountryByCountryCode(code, false))
					.Where(x => !string.IsNullOrEmpty(x));

				licensedCountriesCodes.AddRange(partiallyNavigableCountries);

				licensedCountriesCodes = licensedCountriesCodes.OrderBy(x => x).ToList();
			}

			// For example, a list of "Austria" and "Germany" becomes "Austria, Germany"; an empty
			// list gives an empty string.
			string licensedCountriesDescription = string.Join(", ", licensedCountriesCodes);

			this.licensePage.PageTitleText = ApplicationService.ProductName;

			// Only the non-global text takes the joined list, inserted at its {0} placeholder.
			this.licensePage.LicenseDescriptionText = isGlobal
				? StringResources.wp_drive_FTU_whatsNew_a1z.ReplaceBreakTags()
				: string.Format(StringResources.wp_drive_FTU_whatsNew_a20.ReplaceBreakTags(), licensedCountriesDescription);

			// Each feature becomes one line "- text\n"; the five lines are appended in this fixed
			// order.
			const string Item = "- {0}\n";

			var featureList = string.Format(Item, StringResources.wp_drive_ftu_license_new_features_1_e18);
			featureList += string.Format(Item, StringResources.wp_drive_ftu_license_new_features_1_e19);
			featureList += string.Format(Item, StringResources.wp_drive_ftu_license_new_features_1_e1a);
			featureList += string.Format(Item, StringResources.wp_drive_ftu_license_new_features_1_e1b);

			featureList += string.Format(Item, StringResources.wp_drive_ftu_license_new_features_1_e1b_share);

			this.licensePage.FeatureListText = featureList;

			// The global text puts the list on its own line by prefixing a newline.
			this.licensePage.GlobalNavigationInfoText = isGlobal
				? string.Format(StringResources.wp_drive_FTU_whatsNew_a22, "\n" + licensedCountriesDescription)
				: StringResources.wp_drive_FTU_whatsNew_a23;
		}

		private void OnContinueButtonClicked(object sender, System.EventArgs e)
		{
			IAppSettingsService settings = ApplicationContext.Services.AppSettings;
			settings.FTUNavigationLicenseShown = true;
			// The setting is read back after writing, and navigation happens only when it reads
			// true.
			bool isShown = settings.FTUNavigationLicenseShown;

			if (isShown)
			{
				NavigationHelper.NavigateToDefault(this.licensePage.Uri);
				NavigationHelper.RemoveBackEntry();
			}
		}
	}
}
