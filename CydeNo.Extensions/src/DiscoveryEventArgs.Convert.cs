using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public partial class ManagedDiscoveryEventArgs
    {
        /// <summary>
        /// Wraps a native result in the most specific wrapper: a place result, a filter criteria
        /// result, or a plain discovery result.
        /// </summary>
        private static ManagedDiscoveryResult ConvertResult(IDiscoveryResult result)
        {
            var place = result as DiscoveryPlaceResult;
            if (place != null)
            {
                return new ManagedDiscoveryPlaceResult(place);
            }

            var criteria = result as IDiscoveryFilterCriteriaResult;
            if (criteria != null)
            {
                return new ManagedDiscoveryFilterCriteriaResult(criteria);
            }

            return new ManagedDiscoveryResult(result);
        }
    }
}
