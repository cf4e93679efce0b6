namespace Drive.Presenters.CommonActions
{
    /// <summary>
    /// Navigation shortcuts to the in-app purchase pages.
    /// </summary>
    public static class OpenInAppPurchasingAction
    {
        /// <summary>
        /// Open In App Purchase application
        /// </summary>
        public static void OpenInAppPurchasePage()
        {
            Drive.FrameworkExtensions.NavigationHelper.Navigate("/Pages/InAppPurchasePage.xaml");
        }

        /// <summary>
        /// Open In App Purchase product application
        /// </summary>
        /// <param name="productId">product ID</param>
        public static void OpenInAppPurchaseProductPage(string productId)
        {
            // The product page reads the selected product from the application model, so it has to
            // be set before navigating.
            Drive.Model.ApplicationModel.Instance.SelectedProductId = productId;
            Drive.FrameworkExtensions.NavigationHelper.Navigate("/Pages/InAppPurchaseProductPage.xaml");
        }
    }
}
