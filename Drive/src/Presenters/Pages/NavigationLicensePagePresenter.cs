/*
 * Fills the navigation-license page each time it is shown: the licensed countries as sorted names,
 * whether the license is global, and whether to offer an upgrade. It also wires the upgrade button
 * and the country-list link.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Presenters.CommonActions;
using Drive.Services.Interfaces;
using Drive.Utils;

namespace Drive.Presenters.Pages
{
    public class NavigationLicensePagePresenter : ApplicationPagePresenter
    {
        private INavigationLicensePage navigationLicensePage;
        private ILicenseService licenseService;

        public override void Setup(IPage page)
        {
            navigationLicensePage = (INavigationLicensePage)page;

            navigationLicensePage.NavigatedTo += OnNavigatedTo;
            navigationLicensePage.UpgradeButtonClick += OnUpgradeButtonClicked;
            navigationLicensePage.LinkClick += OnLinkClicked;

            licenseService = ApplicationContext.Services.LicenseService;
        }

        private void OnUpgradeButtonClicked(object sender, RoutedEventArgs e)
        {
            OpenInAppPurchasingAction.OpenInAppPurchasePage();
        }

        private void OnLinkClicked(object sender, EventArgs e)
        {
            NavigationHelper.Navigate("/Pages/PartiallyNavigableCountryListPage.xaml");
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            UpdateCountryList();

            var isGlobalLicense = LicenseHelper.IsGlobalLicense(licenseService);

            navigationLicensePage.IsGlobalLicense = isGlobalLicense;

            // An upgrade is offered only when the feature switch is on, FTUNavigationLicenseShown
            // is true and the license is not global.
            bool canUpgrade = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.PossibilityToUpgrade) && 
                ApplicationContext.Services.AppSettings.FTUNavigationLicenseShown;
            
            navigationLicensePage.IsUpgradePossible = canUpgrade && !isGlobalLicense;
        }

        private void UpdateCountryList()
        {
            var countries = LicenseHelper.GetLicensedCountries(licenseService);

            // Maps country codes to names and drops codes whose name comes back null or empty,
            // then sorts the names in default string order. Example: three licensed codes, one
            // with no name, yield a two-entry list.
            var licensedCountryList = countries.Select(x => CountryHelper.GetCountryByCountryCode(x, false))
                                               .Where(x => !string.IsNullOrEmpty(x))
                                               .OrderBy(x => x)
                                               .ToList();

            navigationLicensePage.SetCountryList(licensedCountryList);
        }
    }
}
