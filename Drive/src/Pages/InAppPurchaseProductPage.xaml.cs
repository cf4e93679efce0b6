/*
 * Shows one product's details for purchase. The product is chosen by the id in
 * ApplicationModel.Instance.SelectedProductId. On arrival, an already-bought product sends the
 * user straight back; otherwise the listing is fetched and shown. Buy starts a purchase for the
 * cached listing. Both Cancel and the bought path clear the selected id before popping back.
 */
namespace Drive.Pages
{
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;

    using Microsoft.Phone.Controls;

    using Drive.FrameworkExtensions;

    using Services;
    using Services.Interfaces;

    using Windows.ApplicationModel.Store;
    using Model;

    public partial class InAppPurchaseProductPage
    {
        private IInAppPurchaseService inAppPurchase;
        /// <summary>
        /// Set in OnNavigatedTo and read by OnBuyClicked. It stays unset when the page returns
        /// early for a bought product.
        /// </summary>
        private ProductListing productListing;

        public InAppPurchaseProductPage()
        {
            this.InitializeComponent();
            this.inAppPurchase = ApplicationContext.Services.InAppPurchaser;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var productId = Model.ApplicationModel.Instance.SelectedProductId;

            if (inAppPurchase.HasBeenBought(productId))
            {
                NavigateBack();
                // Stops the bought product's details from being filled in after navigation back
                // has started.
                return;
            }

            productListing = inAppPurchase.GetProduct(productId);
            ProductIcon.Source = new BitmapImage { UriSource = productListing.ImageUri };
            ProductTitle.Text = productListing.Name;
            ProductPrice.Text = productListing.FormattedPrice;
            ProductDescription.Text = productListing.Description;
        }

        private static void NavigateBack()
        {
            // Cleared so a stale selection does not carry over to a later visit.
            ApplicationModel.Instance.SelectedProductId = null;
            NavigationHelper.PopBack();
        }

        private void OnBuyClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var productId = productListing.ProductId;
            // The returned task is not awaited, and the page stays open while the purchase runs.
            this.inAppPurchase.PurchaseProductAsync(productId);
        }

        private void OnCancelClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            NavigateBack();
        }
    }
}
