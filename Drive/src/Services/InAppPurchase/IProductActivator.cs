namespace Drive.Services.InAppPurchase
{
    //// <summary>
    /// This interface is implemented by all product classes.
    /// It defines the Activate method, which implements the product specific activation of features.
    /// </summary>
    public interface IProductActivator
    {
        /// <summary>
        /// Activates the features of the specific product
        /// </summary>
        void Activate();
    }
}
