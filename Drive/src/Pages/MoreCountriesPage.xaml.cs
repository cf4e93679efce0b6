/*
 * Page offering an upgrade. The upgrade text and button are shown only when the
 * PossibilityToUpgrade feature switch is enabled, and the title shows the capitalized product
 * name.
 */
using System.Windows;
using System.Windows.Controls;
using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using Drive.Pages;
using Drive.Presenters.CommonActions;
using Drive.Services;
using Drive.Utils;
using Microsoft.Phone.UserData;

namespace Drive.Pages
{
    public partial class MoreCountriesPage : ApplicationPage
    {
        public MoreCountriesPage()
        {
            InitializeComponent();
            // Break tags in the localized string are converted by FwUtils before the text is
            // displayed.
            UpgradeTextBlock.Text = FwUtils.ReplaceBreakTags(StringResources.wp_drive_ftu_UpgradeText);
            var upgradeVisibility = (Utils.FeatureSwitcher.IsEnabled(Utils.FeatureSwitcher.Feature.PossibilityToUpgrade)
                ? Visibility.Visible
                : Visibility.Collapsed);
            UpgradeButton.Visibility = upgradeVisibility;
            UpgradeTextBlock.Visibility = upgradeVisibility;
            ApplicationTitle.Text = ApplicationService.ProductNameCapital;
            // The title's flow direction is set to left-to-right whatever the flow direction of
            // the rest of the page.
            ApplicationTitle.FlowDirection = System.Windows.FlowDirection.LeftToRight;
        }

        private void OnUpgradeClick(object sender, RoutedEventArgs e)
        {
            OpenInAppPurchasingAction.OpenInAppPurchasePage();
        }
    }
}
