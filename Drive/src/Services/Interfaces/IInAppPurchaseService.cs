/*
 * Wraps Windows Store product listings: looks up a product by id, checks whether it was bought,
 * starts a purchase and activates bought products.
 */
using System.Collections.Generic;
using Windows.ApplicationModel.Store;

namespace Drive.Services.Interfaces
{
    public interface IInAppPurchaseService
    {
        IEnumerable<ProductListing> ProductListings { get; }
        bool HasBeenBought(string productId);
        /// <summary>
        /// Returns void, so callers cannot await the purchase.
        /// </summary>
        void PurchaseProductAsync(string productId);
        void ActivateAllBoughtProducts();
        ProductListing GetProduct(string productId);
    }
}
