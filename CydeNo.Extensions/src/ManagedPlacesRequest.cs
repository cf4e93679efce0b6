/*
 * Serves as the base managed request. It holds the native request, wraps and unwraps its location
 * context and parameters, and passes start, cancel, custom query parameters, extra data lookup and
 * state storage straight to the native object. Subclasses pass their own native request to the
 * internal constructor so these operations act on it.
 */
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedPlacesRequest
    {
        private readonly IPlacesRequest placesRequest;

        public ManagedPlacesRequest()
        {
            placesRequest = new PlacesRequest();
        }

        internal ManagedPlacesRequest(IPlacesRequest placesRequest)
        {
            this.placesRequest = placesRequest;
        }

        public ManagedLocationContext LocationContext
        {
            get { return new ManagedLocationContext(placesRequest.LocationContext); }
            set { placesRequest.LocationContext = value.LocationContext; }
        }

        public ManagedRequestParameters RequestParameters
        {
            get { return new ManagedRequestParameters(placesRequest.RequestParameters); }
            // The setter takes the native parameters out of the given wrapper; the getter wraps
            // them in a new object each time.
            set { placesRequest.RequestParameters = value.RequestParameters; }
        }

        public void AddCustomGetRequestParameter(
            string key,
            string value)
        {
            placesRequest.AddCustomGetRequestParameter(key, value);
        }

        public ManagedResultStatusCode BeginRequest()
        {
            // Returns only the status code from starting the request, cast by value; discovery
            // results are delivered through ManagedDiscoveryRequest.ResultReady.
            return (ManagedResultStatusCode)placesRequest.BeginRequest();
        }

        public ManagedResultStatusCode Cancel()
        {
            return (ManagedResultStatusCode)placesRequest.Cancel();
        }

        public void ClearCustomGetRequestParameters()
        {
            placesRequest.ClearCustomGetRequestParameters();
        }

        public string GetAdditionalData(
            string key)
        {
            return placesRequest.GetAdditionalData(key);
        }

        public string StoreState()
        {
            return placesRequest.StoreState();
        }
    }
}
