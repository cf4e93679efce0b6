/*
 * Shows the store's in-app products as a list of tappable items. PopulateList clears the panel,
 * shows the progress bar and starts a worker thread, and DoPopulateList then builds the items on
 * the UI thread. Each item carries its product id in its own Resources. OnListItemClicked reads
 * that id back when the item is tapped. If there are no listings, the user sees a generic error
 * and the page pops back.
 */
namespace Drive.Pages
{
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using Microsoft.Phone.Controls;
    using System;
    using System.Windows.Navigation;
    using Drive.Common.Assets.i18n;
    using Controls;
    using FrameworkExtensions;
    using Model;
    using Presenters.CommonActions;
    using Services;
    using Services.Interfaces;
    using Windows.ApplicationModel.Store;

    public partial class InAppPurchasePage
    {
        /// <summary>
        /// Service taken from ApplicationContext in the constructor and used for listings, bought
        /// checks and purchases.
        /// </summary>
        IInAppPurchaseService inAppPurchase;

        public InAppPurchasePage()
        {
            InitializeComponent();
            this.inAppPurchase = ApplicationContext.Services.InAppPurchaser;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            PopulateList();
        }

        private void PopulateList()
        {
            this.ContentPanel.Children.Clear();
            this.FetchingBar.Visibility = Visibility.Visible;

            // Runs on every navigation to the page, so returning to it refetches the listings.
            var worker = new Thread(DoPopulateList);
            worker.Start();
        }

        private void DoPopulateList()
        {
            // Read on the worker thread. Everything below that touches controls is posted to the
            // UI thread through BeginInvoke, because controls may only be used on the thread that
            // created them.
            var productListings = this.inAppPurchase.ProductListings;
            Dispatcher.BeginInvoke(() =>
            {
                this.FetchingBar.Visibility = Visibility.Collapsed;
                // Clearing again here means that if two navigations start two workers, the later
                // callback replaces the items instead of appending a second set.
                this.ContentPanel.Children.Clear();

                // An empty sequence is treated the same as a failure.
                var anyItem = productListings.Count() > 0;
                if (anyItem)
                {
                    foreach (var productListing in productListings)
                    {
                        var item = new ListItem();
                        item.Title = productListing.Name;
                        item.SubTitle = GetSubTitle(productListing);
                        item.Style = InAppPurchaseListItemStyle;
                        item.ImageSource = new BitmapImage(productListing.ImageUri);
                        // OnListItemClicked reads the id back under this exact key, so the two
                        // strings must match.
                        item.Resources.Add("ProductId", productListing.ProductId);
                        item.Click += OnListItemClicked;
                        this.ContentPanel.Children.Add(item);
                    }
                }
                else
                {
                    ShowGenericErrorDialog();
                }
            });
        }

        private static void ShowGenericErrorDialog()
        {
            MessageBox.Show(StringResources.WP_Drive_SomethingWrong);
            // Leaves the page after the message box is dismissed, since an empty list offers
            // nothing to do.
            NavigationHelper.PopBack();
        }

        private string GetSubTitle(ProductListing productListing)
        {
            var isProductInstalled = this.inAppPurchase.HasBeenBought(productListing.ProductId);
            // For example, a product that is not bought, with description "More storage" and price
            // "0,99 €", gives "More storage\n0,99 €". Once bought, the price line is replaced by
            // the installed status text.
            return productListing.Description + "\n" + (isProductInstalled ? StringResources.WP_Drive_Upgrade_Status_Installed : productListing.FormattedPrice);
        }

        private void OnListItemClicked(object sender, RoutedEventArgs e)
        {
            // The sender is the ListItem that was tapped.
            var itemControl = sender as ListItem;
            var productId = (string)itemControl.Resources["ProductId"];

            if (inAppPurchase.HasBeenBought(productId))
            {
                inAppPurchase.PurchaseProductAsync(productId);
            }
            else
            {
                Presenters.CommonActions.OpenInAppPurchasingAction.OpenInAppPurchaseProductPage(productId);
            }
        }
    }
}
