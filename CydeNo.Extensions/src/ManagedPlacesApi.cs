using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Provides functionality that represents the HERE places REST API in Windows Phone. This class is part of the native components that will be later incorporated in the Places API.
    /// </summary>
    public class ManagedPlacesApi
    {
        private readonly Nokia.CALTATO.PlacesApi placesApi;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameters"><see cref="CydeNo.Extensions.ManagedRequestParameters"/> object containing the API application code, application ID etc.</param>
        public ManagedPlacesApi(ManagedRequestParameters parameters)
        {
            // The parameters object is dereferenced at once, so passing null throws here.
            placesApi = new Nokia.CALTATO.PlacesApi(parameters.RequestParameters);
        }

        /// <summary>
        /// Gets collection of place categories.
        /// </summary>
        public ManagedCategories Categories
        {
            get { return new ManagedCategories(this.placesApi.Categories); }
        }

        /// <summary>
        /// Gets or sets default request parameters of PlacesAPI. These will be used when there is no parameter set within the new requests.
        /// </summary>
        public ManagedRequestParameters DefaultRequestParameters
        {
            get { return new ManagedRequestParameters(placesApi.DefaultRequestParameters); }
            // The setter dereferences value, so assigning null throws. The getter returns a new
            // wrapper, so editing it changes the native defaults only if the native getter returns
            // the live object.
            set { this.placesApi.put_DefaultRequestParameters(value.RequestParameters); }
        }

        /// <summary>
        /// Gets collection of place category icons.
        /// </summary>
        public ManagedIcons Icons
        {
            get { return new ManagedIcons(this.placesApi.Icons); }
        }

        /// <summary>
        /// Gets or sets the PlacesAPI assets server.
        /// </summary>
        public string PlacesAssetsServerUrl
        {
            get { return this.placesApi.PlacesAssetsServerUrl; }
            set { this.placesApi.put_PlacesAssetsServerUrl(value); }
        }

        /// <summary>
        /// Creates a place discovery request from an URL. The URL that encodes all of the information needed to perform the request.
        /// </summary>
        /// <param name="url"><see cref="System.String"/> The URL that encodes all of the information needed to perform the request.</param>
        /// <param name="context"><see cref="CydeNo.Extensions.ManagedLocationContext"/> The location context for the request. This may be null.</param>
        /// <returns><see cref="CydeNo.Extensions.ManagedDiscoveryRequest"/> A place discovery request.</returns>
        public ManagedDiscoveryRequest CreateExploreRequest(string url, ManagedLocationContext context)
        {
            // A null context is passed to the native call as null rather than dereferenced; the
            // same pattern is used by every factory below.
            return new ManagedDiscoveryRequest(placesApi.CreateExploreRequest(url, context != null ? context.LocationContext : null));
        }

        /// <summary>
        /// Creates a place discovery request.
        /// </summary>
        /// <param name="type"><see cref="CydeNo.Extensions.ManagedDiscoveryRequestType"/> The type of discovery request to perform.</param>
        /// <param name="categoryFilter"><see cref="CydeNo.Extensions.ManagedCategoryFilter"/> A place category filter to specify which categories should or should not be included in the search. This may be null.</param>
        /// <param name="context"><see cref="CydeNo.Extensions.ManagedLocationContext"/> The location context for the request. This may be null.</param>
        /// <returns><see cref="CydeNo.Extensions.ManagedDiscoveryRequest"/> A place discovery request.</returns>
        public ManagedDiscoveryRequest CreateExploreRequest(ManagedDiscoveryRequestType type, ManagedCategoryFilter categoryFilter, ManagedLocationContext context)
        {
            // Both the filter and the context may be null and are unwrapped independently.
            return new ManagedDiscoveryRequest(placesApi.CreateExploreRequest((Nokia.CALTATO.DiscoveryRequestType)type, categoryFilter != null ? categoryFilter.CategoryFilter : null, context != null ? context.LocationContext : null));
        }

        /// <summary>
        /// Creates a place detail request with the given id.
        /// </summary>
        /// <param name="id">The ID of the place to retrieve.</param>
        /// <returns><see cref="CydeNo.Extensions.ManagedPlaceDetailsRequest"/> Place details response object.</returns>
        public ManagedPlaceDetailsRequest CreatePlaceDetailsRequest(string id)
        {
            return new ManagedPlaceDetailsRequest(this.placesApi.CreatePlaceDetailsRequest(id));
        }

        /// <summary>
        /// Creates a place detail request with the given url.
        /// </summary>
        /// <param name="url">The URL for the place details request.</param>
        /// <returns><see cref="CydeNo.Extensions.ManagedPlaceDetailsRequest"/> A request that provides access to the place details web service.</returns>
        public ManagedPlaceDetailsRequest CreatePlaceDetailsRequestFromUrl(string url)
        {
            return new ManagedPlaceDetailsRequest(this.placesApi.CreatePlaceDetailsRequestFromUrl(url));
        }

        /// <summary>
        /// Creates a place discovery request. 
        /// </summary>
        /// <param name="term"><see cref="System.String"/> The search text of the place discovery request.</param>
        /// <param name="context"><see cref="CydeNo.Extensions.ManagedLocationContext"/> The location context for the request. This may be null.</param>
        /// <returns><see cref="CydeNo.Extensions.ManagedDiscoveryRequest"/> A place discovery request.</returns>
        public ManagedDiscoveryRequest CreateSearchRequest(string term, ManagedLocationContext context)
        {
            return new ManagedDiscoveryRequest(placesApi.CreateSearchRequest(term, context != null ? context.LocationContext : null));
        }

        /// <summary>
        /// Creates a text suggestion request to provide results for search suggestion popup. 
        /// </summary>
        /// <param name="term"><see cref="System.String"/> The search text of the place discovery request.</param>
        /// <param name="context"><see cref="CydeNo.Extensions.ManagedLocationContext"/> The location context for the request. This may be null.</param>
        /// <returns><see cref="CydeNo.Extensions.ManagedTextSuggestionRequest"/> A text suggestion request.</returns>
        public ManagedTextSuggestionRequest CreateTextSuggestionRequest(string term, ManagedLocationContext context)
        {
            return new ManagedTextSuggestionRequest(this.placesApi.CreateTextSuggestionRequest(term, context != null ? context.LocationContext : null));
        }

        /// <summary>
        /// Create an instance of IUpdateManager to detect and download resource updates.
        /// </summary>
        /// <returns><see cref="CydeNo.Extensions.ManagedUpdateManager"/> An update manager instance.</returns>
        public ManagedUpdateManager CreateUpdateManager()
        {
            return new ManagedUpdateManager(this.placesApi.CreateUpdateManager());
        }

        /// <summary>
        /// Restores a place discovery request from a URL and location context.
        /// </summary>
        /// <param name="context"><see cref="CydeNo.Extensions.ManagedLocationContext"/> The location context for the request. This may be null.</param>
        /// <param name="state"><see cref="System.String"/> The URL that encodes all of the information needed to perform the request.</param>
        /// <returns><see cref="CydeNo.Extensions.ManagedDiscoveryRequest"/> A place discovery request.</returns>
        public ManagedDiscoveryRequest RestoreDiscoveryRequest(ManagedLocationContext context, string state)
        {
            // Note the argument order: context comes before state here, unlike the Create methods.
            return new ManagedDiscoveryRequest(this.placesApi.RestoreDiscoveryRequest(context != null ? context.LocationContext : null, state));
        }

        /// <summary>
        /// Restores a media collection page request from a URL.
        /// </summary>
        /// <param name="state">The URL of the request.</param>
        /// <returns><see cref="CydeNo.Extensions.ManagedMediaCollectionPageRequest"/> The object that communicates with the media collection query.</returns>
        public ManagedMediaCollectionPageRequest RestoreMediaCollectionPageRequest(string state)
        {
            return new ManagedMediaCollectionPageRequest(this.placesApi.RestoreMediaCollectionPageRequest(state));
        }

        /// <summary>
        /// Restores a place detail request from a URL.
        /// </summary>
        /// <param name="state">The URL of the request.</param>
        /// <returns><see cref="CydeNo.Extensions.ManagedPlaceDetailsRequest"/> A request that performs the actual place details web request.</returns>
        public ManagedPlaceDetailsRequest RestorePlaceDetailsRequest(string state)
        {
            return new ManagedPlaceDetailsRequest(this.placesApi.RestorePlaceDetailsRequest(state));
        }

        /// <summary>
        /// Select the PlacesAPI server.
        /// </summary>
        /// <param name="value"><see cref="System.String"/> The URI of the places API server.</param>
        public void SetPlacesApiServerUrl(string value)
        {
            // Unlike PlacesAssetsServerUrl, the server URL is set through a method and has no
            // getter.
            this.placesApi.SetPlacesApiServerUrl(value);
        }
    }
}
