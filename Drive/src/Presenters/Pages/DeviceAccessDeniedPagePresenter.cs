/*
 * Sets up the page shown when the device may not use navigation. It picks the message and whether
 * the upgrade button appears from the device MCC, the stored MCC and the license service. Once the
 * page is reached and access has become possible, it moves to the default page.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using Drive.Pages;
using Drive.Presenters.CommonActions;
using Drive.Services.Interfaces;
using Drive.Utils;

namespace Drive.Presenters.Pages
{
    public class DeviceAccessDeniedPagePresenter : ApplicationPagePresenter
    {
        private ILicenseService licenseService;
        private DeviceAccessDeniedPage deviceAccessDeniedPage;

        public override void Setup(IPage page)
        {            
            deviceAccessDeniedPage = page as DeviceAccessDeniedPage;
            licenseService = ApplicationContext.Services.LicenseService;

            var mccStorage = ApplicationContext.Services.MccStorage;
            var showUpgradeButton = false;
            string infoText;

            // An MCC of zero gets the SIM-not-found message and clears the back stack. In that
            // case the upgrade button depends only on a stored MCC being present.
            if (Device.Mcc == 0)
            {
                NavigationHelper.RemoveAllBackEntries();
                showUpgradeButton = mccStorage.Mcc.HasValue;
                infoText = StringResources.wp_drive_error_simlock_SimNotFound_1;
            }
            else
            {
                showUpgradeButton = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.PossibilityToUpgrade) &&
                    licenseService.MccNavigable && 
                    mccStorage.Mcc.HasValue;
                infoText = GetMessage(showUpgradeButton);
            }

            deviceAccessDeniedPage.SetUpgradeButtonVisibility(showUpgradeButton);
            deviceAccessDeniedPage.SetMessageText(infoText);

            deviceAccessDeniedPage.NavigatedTo += OnNavigatedTo;

            // The click handler is attached only when the button is shown.
            if (showUpgradeButton)
                deviceAccessDeniedPage.UpgradeButtonClick += OnUpgradeButtonClicked;
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
           // Checked on every arrival. After navigating away, the denied page's entry is dropped
           // from the back stack.
           if (LicenseHelper.IsDeviceAccessible(licenseService))
           {
               NavigationHelper.NavigateToDefault(deviceAccessDeniedPage.Uri);
               NavigationHelper.RemoveBackEntry();
           }                
        }

        private void OnUpgradeButtonClicked(object sender, RoutedEventArgs e)
        {
            OpenInAppPurchasingAction.OpenInAppPurchasePage();
        }

        private string GetMessage(bool isUpgradePossible)
        {
            // Stays empty when the MCC is navigable and the device is licensed. Example: with MCC
            // 244, not licensed and upgrade possible, the text is license_error_4, then a newline
            // and MCC=244, then a blank line and the upgrade hint.
            var message = string.Empty;
            var mccText = string.Format("\nMCC={0}", Device.Mcc);

            if (!licenseService.MccNavigable)
            {
                message = StringResources.wp_drive_license_error_5;
                message += mccText;
            }
            else if (!licenseService.DeviceLicensed)
            {
                message = StringResources.wp_drive_license_error_4;
                message += mccText;

                if (isUpgradePossible)
                {
                    message += "\n\n";
                    message += StringResources.wp_drive_settings_licence_2;
                }
            }

            return message;
        }
    }
}
