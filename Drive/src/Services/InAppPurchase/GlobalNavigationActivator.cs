/*
 * Activating the global coverage product turns off the regional license and upgrade-offer features
 * through FeatureSwitcher.
 */
using Drive.Utils;

namespace Drive.Services.InAppPurchase
{
    public class GlobalNavigationActivator : IProductActivator
    {
        public const string PRODUCT_ID = "IAP_Global_Coverage";

        public void Activate()
        {
            FeatureSwitcher.SetEnabled(FeatureSwitcher.Feature.RegionalLicense, false);
            FeatureSwitcher.SetEnabled(FeatureSwitcher.Feature.PossibilityToUpgrade, false);
        }
    }
}
