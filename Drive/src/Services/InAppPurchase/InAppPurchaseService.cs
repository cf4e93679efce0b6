/*
 * Lists the store's in-app products by lazily loading listings for the product IDs configured in
 * app resources, and checks licenses through CurrentApp. After a purchase, or when all bought
 * products are activated, it runs the activator registered for each bought product. Activators are
 * kept as types keyed by product ID and created through reflection each time one is needed. The
 * constructor registers only GlobalNavigationActivator, and bought products with no registered
 * activator are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Windows.ApplicationModel.Store;

namespace Drive.Services.InAppPurchase
{
    public class InAppPurchaseService : IInAppPurchaseService
    {
        private readonly IEnumerable<string> supportedProducts = AppResources.Get<List<string>>("InAppPurchase.SupportedProducts");

        private IEnumerable<ProductListing> productListings;
        public IEnumerable<ProductListing> ProductListings
        {
            get
            {
                // An empty list counts as not loaded, so after a failed or empty load every access
                // asks the store again.
                if (productListings == null || productListings.Any() == false)
                {
                    if (supportedProducts.Count() != 0)
                    {
                        try
                        {
                            // Blocks on the asynchronous store call through Result. Any failure
                            // leaves an empty list instead of an exception.
                            productListings = LoadListingInformationByIdsAsync(supportedProducts).Result.ProductListings.Values;
                        }
                        catch (Exception)
                        {
                            productListings = new List<ProductListing>();
                        }
                    }
                    else
                    {
                        productListings = new List<ProductListing>();
                    }
                }
                return productListings;
            }
        }

        readonly IDictionary<string, Type> productActivators = new Dictionary<string, Type>();

        public InAppPurchaseService()
        {
            productActivators.Add(GlobalNavigationActivator.PRODUCT_ID, typeof(GlobalNavigationActivator));
        }

        public ProductListing GetProduct(string productId)
        {
            // Throws InvalidOperationException when no listing has that ID, including when
            // listings could not be loaded.
            return ProductListings.First(x => x.ProductId == productId);
        }

        public bool HasBeenBought(string productId)
        {
            ProductLicense productLicense;
            IReadOnlyDictionary<string, ProductLicense> productLicenses = CurrentApp.LicenseInformation.ProductLicenses;
            // A product counts as bought only when a license exists for it and that license is
            // active.
            return productLicenses.TryGetValue(productId, out productLicense) && productLicense.IsActive;
        }

        public async void PurchaseProductAsync(string productId)
        {
            try
            {
                // Activation runs only if the license is active once the purchase request returns.
                // Errors are swallowed, and because the method is async void, callers cannot await
                // or observe the outcome.
                await CurrentApp.RequestProductPurchaseAsync(productId, false);
                if (HasBeenBought(productId))
                {
                    ActivateProduct(productId);
                }
            }
            catch (Exception){}
        }

        public void ActivateAllBoughtProducts()
        {
            IReadOnlyDictionary<string, ProductLicense> productLicenses = CurrentApp.LicenseInformation.ProductLicenses;
            // Walks every license the store reports, so repeated calls re-run the activators of
            // products that are already activated.
            foreach (string productId in productLicenses.Keys)
            {
                if (HasBeenBought(productId))
                {
                    ActivateProduct(productId);
                }
            }
        }

        private void ActivateProduct(string productId)
        {
            IProductActivator activator = GetActivator(productId);
            if (activator != null)
            {
                activator.Activate();
            }
        }

        private IProductActivator GetActivator(string productId)
        {
            IProductActivator productActivator = null;
            if (productActivators.ContainsKey(productId))
            {
                Type activatorType = productActivators[productId];
                productActivator = Activator.CreateInstance(activatorType) as IProductActivator;
            }
            return productActivator;
        }

        private async Task<ListingInformation> LoadListingInformationByIdsAsync(IEnumerable<string> productIds)
        {
            return await CurrentApp.LoadListingInformationByProductIdsAsync(productIds);
        }

    }
}
