/*
 * Converts objects returned by the Places API layer into the app's place entities (Place, Address,
 * SearchResult, ExploreResult, categories and paginable image, review and editorial collections),
 * and maps API result codes to HTTP statuses and communication fail reasons. Public converters
 * such as PlacesApiPlaceDetailsToPlace create the target objects and then hand them to private
 * helpers, which fill contact lists, attributes, links and suppliers on objects they are given
 * rather than returning new ones. Requests, categories and icons are kept both as live objects and
 * as StoreState text on the entities. Nothing is kept between calls; the only outside state read
 * is PlaceService.Current and the application's theme resource.
 */
namespace CydeNo.Services
{
    using System.Collections.Generic;
    using System.Device.Location;
    using System.Linq;
    using CydeNo.Extensions;
    using CydeNo.OneWorld;
    using CydeNo.Services.Entities.Place;
    using System;

    /// <summary>
    /// Null handling differs by method: the location, address and category converters return null
    /// for null input, the details converter returns an empty Place, the collection converters
    /// return null when nothing is usable, and the contact, attribute, link and supplier helpers
    /// leave their target untouched.
    /// </summary>
    internal class PlacesApiHelper
    {
        /// <summary>
        /// Delegates to the icon factory on the shared PlaceService.Current.PlacesApi instance, so
        /// that service and its PlacesApi must be in place before this is called.
        /// </summary>
        public static CydeNo.Extensions.ManagedIconInfo CreateServiceIconInfo(string identifier)
        {
            return PlaceService.Current.PlacesApi.Icons.CreateServiceIconInfo(identifier);
        }

        /// <summary>
        /// Converts location object from PlacesApi to Place object
        /// </summary>
        /// <param name="location">PlacesApi location object</param>
        /// <returns>Location converted to Place object</returns>
        public static Place PlacesApiPlaceLocationToPlace(ManagedPlaceLocation location)
        {
            // Null in gives null out, so callers must check the result. Otherwise the new Place
            // gets the label as Title, the bounding box as is, and an address converted by
            // PlacesApiAddressToAddress, which is null when the location carries no address.
            if (location == null)
            {
                return null;
            }

            Place place = new Place
            {
                Title = location.Label
            };

            if (!(location.GeoCoordinate.IsUnknown))
            {
                // A fresh GeoCoordinate is built from latitude and longitude only, so accuracy,
                // altitude and the other fields of the source are not carried over; with an
                // unknown coordinate Location keeps its default.
                place.Location = new System.Device.Location.GeoCoordinate(location.GeoCoordinate.Latitude, location.GeoCoordinate.Longitude);
            }

            place.BoundingBox = location.BoundingBox;
            place.Address = PlacesApiAddressToAddress(location.Address);
            return place;
        }

        /// <summary>
        /// Converts PlacesApi Address object to Address object 
        /// </summary>
        /// <param name="address">PlacesApi Address object</param>
        /// <returns>Address object</returns>
        public static Address PlacesApiAddressToAddress(ManagedAddress address)
        {
            // A null address gives null rather than an empty Address, so a place without address
            // data ends up with a null Address.
            if (address == null)
            {
                return null;
            }

            // Field-by-field copy in which two names change: Country becomes CountryName and House
            // becomes HouseNumber.
            return new Address
            {
                City = address.City,
                CountryName = address.Country,
                District = address.District,
                Street = address.Street,
                HouseNumber = address.House,
                CountryCode = address.CountryCode,
                State = address.State,
                PostalCode = address.PostalCode,
                County = address.County
            };
        }

        /// <summary>
        /// Each listed result code maps to one fixed HttpStatusCode; any code not listed here, such
        /// as Ok or the communication failure codes, falls through to OK.
        /// </summary>
        public static System.Net.HttpStatusCode PlaceResultCodeToHttpStatusCode(CydeNo.Extensions.ManagedResultStatusCode code)
        {
            switch (code)
            {
                case CydeNo.Extensions.ManagedResultStatusCode.BadRequestMissingParameter:
                    return System.Net.HttpStatusCode.Created;
                case CydeNo.Extensions.ManagedResultStatusCode.BadRequestWrongParameter:
                    return System.Net.HttpStatusCode.Accepted;
                case CydeNo.Extensions.ManagedResultStatusCode.BadRequestWrongContent:
                    return System.Net.HttpStatusCode.NoContent;
                case CydeNo.Extensions.ManagedResultStatusCode.DataNotFound:
                    return System.Net.HttpStatusCode.NotFound;
                case CydeNo.Extensions.ManagedResultStatusCode.DataUploadedOrUpdated:
                    return System.Net.HttpStatusCode.PartialContent;
                case CydeNo.Extensions.ManagedResultStatusCode.InternalError:
                    return System.Net.HttpStatusCode.InternalServerError;
                case CydeNo.Extensions.ManagedResultStatusCode.InternalErrorServiceUnavailable:
                    return System.Net.HttpStatusCode.ServiceUnavailable;
                case CydeNo.Extensions.ManagedResultStatusCode.NoDataToUploadOrUpdate:
                    return System.Net.HttpStatusCode.MovedPermanently;
                case CydeNo.Extensions.ManagedResultStatusCode.RequestDenied:
                    return System.Net.HttpStatusCode.BadRequest;
                case CydeNo.Extensions.ManagedResultStatusCode.RequestDeniedAuthenticationFailed:
                    return System.Net.HttpStatusCode.Unauthorized;
                case CydeNo.Extensions.ManagedResultStatusCode.RequestDeniedAuthorizationFailed:
                    return System.Net.HttpStatusCode.Forbidden;
                case CydeNo.Extensions.ManagedResultStatusCode.RequestDispatchingFailedUnsupportedContentType:
                    return System.Net.HttpStatusCode.NotAcceptable;
                case CydeNo.Extensions.ManagedResultStatusCode.RequestDispatchingFailedUnsupportedMethod:
                    return System.Net.HttpStatusCode.Gone;
                case CydeNo.Extensions.ManagedResultStatusCode.RequestTimeout:
                    return System.Net.HttpStatusCode.RequestTimeout;
                default:
                    return System.Net.HttpStatusCode.OK;
            }
        }



        /// <summary>
        /// Converts managed results indicating a network failure (connection error, timeout, etc.) to a websdk communication fail reason
        /// </summary>
        /// <param name="code">The result code for which to get the websdk communication fail reason</param>
        /// <returns>The websdk communication fail reason</returns>
        public static CommunicationFailReason PlaceResultCodeToCommunicationFailReason(ManagedResultStatusCode code)
        {
            // Only the five listed codes get a specific reason: Ok yields None, and every other
            // code, including InternalError and the request-denied codes, yields Unknown. Example:
            // RequestTimeout gives CommunicationTimeout, while InternalErrorServiceUnavailable
            // gives Unknown even though IsPlaceResultCodeAnOnlineCommunicationError counts it as a
            // communication error.
            switch (code)
            {
                case ManagedResultStatusCode.CommunicationExceptionRetryLater:
                    return CommunicationFailReason.CommunicationException;
                case ManagedResultStatusCode.CommunicationFailureNoNetwork:
                    return CommunicationFailReason.CommunicationNoNetwork;
                case ManagedResultStatusCode.CommunicationAborted:
                    return CommunicationFailReason.CommunicationAborted;
                case ManagedResultStatusCode.Ok:
                    return CommunicationFailReason.None;
                case ManagedResultStatusCode.RequestTimeout:
                    return CommunicationFailReason.CommunicationTimeout;
                default:
                    return CommunicationFailReason.Unknown;
            }
        }

        /// <summary>
        /// Checks if the result code of a managed request indicates a failed communication
        /// </summary>
        /// <param name="code">The result code to check</param>
        /// <returns>True if the result code indicates a failed communication(aka no internet connection, etc.)</returns>
        public static bool IsPlaceResultCodeAnOnlineCommunicationError(ManagedResultStatusCode code)
        {
            // Three communication codes, both internal-error codes and RequestTimeout count as
            // online failures; Ok, the data codes and the request-denied codes return false. This
            // set is wider than the one PlaceResultCodeToCommunicationFailReason maps to specific
            // reasons, so a true here can pair with an Unknown reason.
            switch (code)
            {
                case ManagedResultStatusCode.CommunicationAborted:
                case ManagedResultStatusCode.CommunicationFailureNoNetwork:
                case ManagedResultStatusCode.CommunicationExceptionRetryLater:
                case ManagedResultStatusCode.InternalError:
                case ManagedResultStatusCode.InternalErrorServiceUnavailable:
                case ManagedResultStatusCode.RequestTimeout:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Converts results from PlacesApi search to array of SearchResults
        /// </summary>
        /// <param name="results">PlacesApi search results</param>
        /// <returns>SearchResult array</returns>
        public static SearchResult[] PlacesApiSearchResultsToSearchResultArray(IReadOnlyList<ManagedDiscoveryResult> results, ILocationSource locationSource)
        {
            // Only place results are converted; any other kind of discovery result, such as filter
            // criteria, is skipped.
            var placesResults = new List<SearchResult>();
            for (int index = 0; index < results.Count; index++)
            {
                if (results[index] is ManagedDiscoveryPlaceResult)
                {
                    SearchResult result = PlacesApiPlaceResultToSearchResult((results[index] as ManagedDiscoveryPlaceResult), locationSource);
                    // Rank is the position in the input list, not in the output, so skipped
                    // entries leave gaps. Example: input [place, filter, place] produces two
                    // results ranked 0 and 2.
                    result.Rank = index;
                    placesResults.Add(result);
                }
            }

            // An array is returned in every case, empty when the input holds no place results.
            return placesResults.ToArray();
        }

        /// <summary>
        /// Converts results from PlacesApi explore categories to array of ExploreResults
        /// </summary>
        /// <param name="results">List of Discovery results returned from Discovery request</param>
        /// <returns>ExploreResults array</returns>
        public static ExploreResult[] PlacesApiSearchResultsToExploreResultArray(IReadOnlyList<ManagedDiscoveryResult> results)
        {
            // Keeps only filter-criteria results, in input order, and converts each with
            // PlacesApiFilterCriteriaResultToExploreResult; unlike the search conversion, no rank
            // is assigned.
            return results.Where(result => result is ManagedDiscoveryFilterCriteriaResult)
                .Select(result => PlacesApiFilterCriteriaResultToExploreResult(result as ManagedDiscoveryFilterCriteriaResult)).ToArray();
        }

        /// <summary>
        /// Converts PlacesApi place details object to Place object
        /// </summary>
        /// <param name="placeDetails">PlacesApi place details object</param>
        /// <returns>Place object</returns>
        public static Place PlacesApiPlaceDetailsToPlace(ManagedPlaceDetails placeDetails)
        {
            // Unlike the location converter, a null input yields an empty Place rather than null,
            // so callers always receive an object.
            if (placeDetails == null)
            {
                return new Place();
            }

            // IconBaseUrl falls back to an empty string when there is no icon info, and Ratings
            // stays null when the details have no ratings. Supplier is created empty here because
            // PlacesApiSupplierToSupplierLink fills an existing object instead of returning one.
            var place = new Place
            {
                Title = placeDetails.Name,
                Id = placeDetails.Id,
                Attribution = placeDetails.Attribution,
                IconBaseUrl = placeDetails.IconInfo != null ? placeDetails.IconInfo.Url : string.Empty,
                Ratings = placeDetails.Ratings != null ? new Ratings
                {
                    Average = placeDetails.Ratings.Average,
                    Count = placeDetails.Ratings.Count
                } : null,
                ShareLink = placeDetails.ViewUri,
                Supplier = new SupplierLink()
            };

            // Fills place.Supplier in place; a null supplier in the details leaves it as the empty
            // SupplierLink created above.
            PlacesApiSupplierToSupplierLink(placeDetails.Supplier, place.Supplier);

            // Location, bounding box and address all come from placeDetails.Location. Without it,
            // Location and BoundingBox keep their defaults and Address is set to null.
            if (placeDetails.Location != null)
            {
                GeoCoordinate coordinate = placeDetails.Location.GeoCoordinate;
                // An unknown coordinate is skipped so that Location stays unset instead of holding
                // NaN values; only latitude and longitude are copied.
                if (!coordinate.IsUnknown)
                {
                    place.Location = new System.Device.Location.GeoCoordinate(coordinate.Latitude, coordinate.Longitude);
                }
            }

            if (placeDetails.Location != null)
            {
                place.BoundingBox = placeDetails.Location.BoundingBox;
            }

            place.Address = placeDetails.Location != null ? PlacesApiAddressToAddress(placeDetails.Location.Address) : null;
            // Both helpers write into the place directly; a null source leaves the related fields
            // as they are instead of setting empty values.
            PlacesApiContactDetailsToPlaceContactLists(placeDetails.ContactDetails, place);
            PlacesApiAttributesToPlaceAttributes(placeDetails.Attributes, place);
            // Each of these converters returns null when the source has nothing usable, so
            // AlternativeNames, Images, Reviews and Editorials may be null on the result.
            place.AlternativeNames = PlacesApiAlternativeNamesToPlaceAlternativeNames(placeDetails.AlternativeNames);
            place.Images = PlacesApiImageCollectionToImageContentCollection(placeDetails.Images);
            place.Reviews = PlacesApiReviewCollectionToReviewContentCollection(placeDetails.Reviews);
            place.Editorials = PlacesApiEditorialCollectionToEditorialContentCollection(placeDetails.Editorials);

            // Related is queried directly, so the details must carry a Related dictionary even
            // when it is empty. Only a filter-criteria entry under the exact key "recommended" is
            // used, and its request is stored as StoreState text rather than as the live request;
            // an entry of any other kind is ignored.
            if (placeDetails.Related.ContainsKey("recommended"))
            {
                var recommendedRequest = placeDetails.Related["recommended"] as ManagedDiscoveryFilterCriteriaResult;
                if (recommendedRequest != null)
                {
                    place.SerializedRecommendedRequest = recommendedRequest.DiscoveryRequest.StoreState();
                }
            }

            if (placeDetails.Categories != null && placeDetails.Categories.Count > 0)
            {
                // Categories is left unset when the list is null or empty; otherwise each category
                // goes through PlacesApiCategoryToCategory in order, so a null entry in the source
                // becomes a null entry here.
                place.Categories = placeDetails.Categories.Select(PlacesApiCategoryToCategory).ToArray();
            }

            return place;
        }

        /// <summary>
        /// Converts the ExtendedGeoCoordinate object to a ManagedGeoPosition object
        /// </summary>
        /// <param name="geoLocation">An ExtendedGeoCoordinate</param>
        /// <returns>The converted ManagedGeoPosition object</returns>
        public static ManagedGeoPosition ExtendedGeoCoordinateToPlacesApiGeoPosition(System.Device.Location.GeoCoordinate geoLocation)
        {
            // Starts from a default ManagedGeoPosition; a null or unknown input returns it with no
            // coordinate, accuracy or generator set.
            var geoPosition = new CydeNo.Extensions.ManagedGeoPosition();
            if (geoLocation != null && geoLocation != GeoCoordinate.Unknown)
            {
                // The given GeoCoordinate object is stored as is, unlike the place converters,
                // which build a new coordinate from latitude and longitude only.
                geoPosition.GeoCoordinate = geoLocation;
                // A NaN HorizontalAccuracy means no accuracy is known, so AccuracyUncertainty
                // keeps its default.
                if (!double.IsNaN(geoLocation.HorizontalAccuracy))
                {
                    geoPosition.AccuracyUncertainty = geoLocation.HorizontalAccuracy;
                }

                // The generator follows the same NaN test: no accuracy gives Unknown, while with
                // accuracy a coordinate that ChinaConfiguration reports as shifted gives Mixed and
                // any other gives Sensor. Example: accuracy 25 on an unshifted coordinate yields
                // Sensor with an uncertainty of 25.
                geoPosition.CoordinateGenerator = !double.IsNaN(geoLocation.HorizontalAccuracy) ?
                    (ChinaConfiguration.IsShiftedCoordinate(geoLocation) ? CydeNo.Extensions.ManagedCoordinateGenerator.Mixed
                    : CydeNo.Extensions.ManagedCoordinateGenerator.Sensor) : CydeNo.Extensions.ManagedCoordinateGenerator.Unknown;
            }

            return geoPosition;
        }

        /// <summary>
        /// Converts an PlacesApi image media collection page to a websdk PaginableCollection for ImageContent
        /// </summary>
        /// <param name="mediaCollection">The PlacesApi media page collection</param>
        /// <returns>Null if the result isn't an image PaginableCollection, otherwise a PaginableCollection of ImageContent</returns>
        public static PaginableCollection<ImageContent> PlacesApiImageCollectionToImageContentCollection(ManagedMediaCollectionPage mediaCollection)
        {
            // Returns null for a null page, or when the page has no create URL and also no image
            // items (no item list, an empty one, or a type other than Images). Example: a page
            // with a create URL and zero items passes and yields a collection with only Create
            // set; a page without a create URL but with three Images items yields three entries.
            if (mediaCollection == null
                || ((mediaCollection.CreateInfo == null || String.IsNullOrEmpty(mediaCollection.CreateInfo.Url)) && (mediaCollection.Items == null || mediaCollection.Items.Count == 0 || mediaCollection.Type != CydeNo.Extensions.ManagedMediaCollectionType.Images)))
            {
                return null;
            }

            var paginableCollection = new PaginableCollection<ImageContent>();
            // The create link is copied whenever a URL exists, whether or not any items follow.
            if (mediaCollection.CreateInfo != null && !String.IsNullOrEmpty(mediaCollection.CreateInfo.Url))
            {
                paginableCollection.Create = new CreateLink
                {
                    Href = mediaCollection.CreateInfo.Url,
                    Method = mediaCollection.CreateInfo.Method,
                    Title = mediaCollection.CreateInfo.Title,
                    Type = mediaCollection.CreateInfo.Type
                };
            }

            // Items, the next-page request, Offset and Total are filled only when there are items;
            // otherwise they keep their defaults.
            if (mediaCollection.Items != null && mediaCollection.Items.Count > 0)
            {
                var imageContentList = new List<ImageContent>();
                foreach (ManagedImage media in mediaCollection.Items)
                {
                    var attribution = media.Attribution;
                    // Supplier, User and Via are created empty first because the helpers below
                    // fill existing objects; when the image lacks one of these links, the empty
                    // object stays instead of null.
                    var imageContent = new ImageContent
                    {
                        Href = media.Url,
                        Id = media.Id,
                        Attribution = attribution,
                        Supplier = new SupplierLink(),
                        User = new CydeNo.Services.Entities.Place.Link(),
                        Via = new CydeNo.Services.Entities.Place.Link()
                    };

                    PlacesApiSupplierToSupplierLink(media.Supplier, imageContent.Supplier);
                    PlacesApiLinkToLink(media.User, imageContent.User);
                    PlacesApiLinkToLink(media.Via, imageContent.Via);

                    var dimensions = media.Dimensions;
                    if (dimensions != null && media.Dimensions.Count > 0)
                    {
                        imageContent.Dimensions = new ImageDimensions();

                        for (int i = 0; i < dimensions.Count; i++)
                        {
                            uint mediaWidth, mediaHeight;
                            // GetDimension returns the URL for entry i and reports that entry's
                            // width and height through the out parameters; height plays no part in
                            // the choice below.
                            var mediaUrl = dimensions.GetDimension(i, out mediaWidth, out mediaHeight);

                            // Undefined url may be returned by the API
                            if (!string.IsNullOrEmpty(mediaUrl))
                            {
                                // Assign thumbnail or fullscreen url depending on the image width dimension
                                if (mediaWidth <= 100u)
                                {
                                    // When several entries fall on the same side of the 100 pixel
                                    // width limit, the last one wins. Example: widths 80, 480 and
                                    // 1024 leave Thumbnail as the 80 wide URL and Fullscreen as
                                    // the 1024 wide URL.
                                    imageContent.Dimensions.Thumbnail = mediaUrl;
                                }
                                else
                                {
                                    imageContent.Dimensions.Fullscreen = mediaUrl;
                                }
                            }
                        }
                    }

                    imageContentList.Add(imageContent);
                }

                paginableCollection.Items = imageContentList.ToArray();
                // The next page is stored only as StoreState text, and only when the page reports
                // more pages and actually carries a request.
                if (mediaCollection.HasMorePages && mediaCollection.NextPageRequest != null)
                {
                    paginableCollection.SerializedNextRequest = mediaCollection.NextPageRequest.StoreState();
                }

                if (mediaCollection.Offset.HasValue)
                {
                    // Offset and Available are cast to int; when the API leaves them out, Offset
                    // and Total keep their defaults.
                    paginableCollection.Offset = (int)mediaCollection.Offset.Value;
                }

                if (mediaCollection.Available.HasValue)
                {
                    paginableCollection.Total = (int)mediaCollection.Available.Value;
                }
            }

            return paginableCollection;
        }

        /// <summary>
        /// Converts an PlacesApi review media collection page to a websdk PaginableCollection for ReviewContent
        /// </summary>
        /// <param name="mediaCollection">The PlacesApi media page collection</param>
        /// <returns>Null if the result isn't a review PaginableCollection, otherwise a PaginableCollection of ReviewContent</returns>
        public static PaginableCollection<ReviewContent> PlacesApiReviewCollectionToReviewContentCollection(ManagedMediaCollectionPage mediaCollection)
        {
            // Same guard as the image conversion but for the Reviews type: null when neither a
            // create URL nor review items are present.
            if (mediaCollection == null
                || ((mediaCollection.CreateInfo == null || String.IsNullOrEmpty(mediaCollection.CreateInfo.Url)) && (mediaCollection.Items == null || mediaCollection.Items.Count == 0 || mediaCollection.Type != CydeNo.Extensions.ManagedMediaCollectionType.Reviews))) 
            {
                return null;
            }

            var paginableCollection = new PaginableCollection<ReviewContent>();
            if (mediaCollection.CreateInfo != null && !String.IsNullOrEmpty(mediaCollection.CreateInfo.Url))
            {
                paginableCollection.Create = new CreateLink
                {
                    Href = mediaCollection.CreateInfo.Url,
                    Method = mediaCollection.CreateInfo.Method,
                    Title = mediaCollection.CreateInfo.Title,
                    Type = mediaCollection.CreateInfo.Type
                };
            }

            if (mediaCollection.Items != null && mediaCollection.Items.Count > 0)
            {
                var reviewContentList = new List<ReviewContent>();
                foreach (ManagedReview media in mediaCollection.Items)
                {
                    // A missing rating is stored as 0.0; Date, Description, Title, Language and
                    // Attribution are copied unchanged, and the three links start empty for the
                    // helpers below to fill.
                    var review = new ReviewContent
                    {
                        Date = media.Date,
                        Description = media.Description,
                        Title = media.Title,
                        Language = media.Language,
                        Rating = media.Rating.HasValue ? media.Rating.Value : 0.0,
                        Attribution = media.Attribution,
                        Supplier = new SupplierLink(),
                        User = new CydeNo.Services.Entities.Place.Link(),
                        Via = new CydeNo.Services.Entities.Place.Link()
                    };

                    PlacesApiSupplierToSupplierLink(media.Supplier, review.Supplier);
                    PlacesApiLinkToLink(media.User, review.User);
                    PlacesApiLinkToLink(media.Via, review.Via);

                    reviewContentList.Add(review);
                }

                // Paging follows the same rules as for images: a serialized next request only when
                // more pages exist, and Offset and Total only when the API supplies them.
                paginableCollection.Items = reviewContentList.ToArray();
                if (mediaCollection.HasMorePages && mediaCollection.NextPageRequest != null)
                {
                    paginableCollection.SerializedNextRequest = mediaCollection.NextPageRequest.StoreState();
                }

                if (mediaCollection.Offset.HasValue)
                {
                    paginableCollection.Offset = (int)mediaCollection.Offset.Value;
                }

                if (mediaCollection.Available.HasValue)
                {
                    paginableCollection.Total = (int)mediaCollection.Available.Value;
                }
            }

            return paginableCollection;
        }

        /// <summary>
        /// Converts an PlacesApi editorial media collection page to a websdk PaginableCollection for EditorialContent
        /// </summary>
        /// <param name="mediaCollection">The PlacesApi media page collection</param>
        /// <returns>Null if the result isn't an editorial PaginableCollection, otherwise a PaginableCollection of EditorialContent</returns>
        public static PaginableCollection<EditorialContent> PlacesApiEditorialCollectionToEditorialContentCollection(ManagedMediaCollectionPage mediaCollection)
        {
            // Stricter than the image and review guards: editorials need at least one item and the
            // Editorials type, so a page carrying only a create URL returns null.
            if (mediaCollection == null || mediaCollection.Items == null || mediaCollection.Items.Count == 0 || mediaCollection.Type != CydeNo.Extensions.ManagedMediaCollectionType.Editorials)
            {
                return null;
            }

            var paginableCollection = new PaginableCollection<EditorialContent>();
            if (mediaCollection.Items.Count > 0)
            {
                var editorialContentList = new List<EditorialContent>();
                foreach (ManagedEditorial media in mediaCollection.Items)
                {
                    // Editorials have no user link, so only Supplier and Via are created and
                    // filled.
                    var editorial = new EditorialContent
                    {
                        Description = media.Description,
                        Language = media.Language,
                        Attribution = media.Attribution,
                        Supplier = new SupplierLink(),
                        Via = new CydeNo.Services.Entities.Place.Link()
                    };

                    PlacesApiSupplierToSupplierLink(media.Supplier, editorial.Supplier);
                    PlacesApiLinkToLink(media.Via, editorial.Via);

                    editorialContentList.Add(editorial);
                }

                paginableCollection.Items = editorialContentList.ToArray();
                // Here the create link is copied only after items were converted, since pages
                // without items already returned null above.
                if (mediaCollection.CreateInfo != null && !String.IsNullOrEmpty(mediaCollection.CreateInfo.Url))
                {
                    paginableCollection.Create = new CreateLink
                    {
                        Href = mediaCollection.CreateInfo.Url,
                        Method = mediaCollection.CreateInfo.Method,
                        Title = mediaCollection.CreateInfo.Title,
                        Type = mediaCollection.CreateInfo.Type
                    };
                }

                if (mediaCollection.HasMorePages && mediaCollection.NextPageRequest != null)
                {
                    paginableCollection.SerializedNextRequest = mediaCollection.NextPageRequest.StoreState();
                }

                if (mediaCollection.Offset.HasValue)
                {
                    paginableCollection.Offset = (int)mediaCollection.Offset.Value;
                }

                if (mediaCollection.Available.HasValue)
                {
                    paginableCollection.Total = (int)mediaCollection.Available.Value;
                }
            }

            return paginableCollection;
        }

        /// <summary>
        /// Converts an PlacesApi category to a websdk Category
        /// </summary>
        /// <param name="category">An PlacesApi category</param>
        /// <returns>The converted websdk category</returns>
        public static Category PlacesApiCategoryToCategory(ManagedCategory category)
        {
            // Null in gives null out, so arrays built from category lists can hold null entries.
            if (category == null)
            {
                return null;
            }

            // The category is kept both as plain Id and Title and as its full StoreState text in
            // SerializedCategory.
            var placeCategory = new Entities.Place.Category
            {
                Id = category.Id,
                Title = category.Name,
                SerializedCategory = category.StoreState()
            };

            // The icon is kept twice, as the live object in Icon and as StoreState text in
            // SerializedIcon; both stay unset without icon info.
            var announcedIcon = category.IconInfo;
            if (announcedIcon != null)
            {
                placeCategory.SerializedIcon = announcedIcon.StoreState();
                placeCategory.Icon = announcedIcon;
            }

            return placeCategory;
        }

        /// <summary>
        /// Converts PlacesApi search object to SearchResults object
        /// </summary>
        /// <param name="placeResult">PlacesApi search object</param>
        /// <returns>SearchResult object</returns>
        private static SearchResult PlacesApiPlaceResultToSearchResult(ManagedDiscoveryPlaceResult placeResult, ILocationSource locationSource)
        {
            // SerializedRequest is an empty string rather than null when there is no details
            // request, Distance starts as the API distance cast to int or 0, the average rating
            // defaults to 0, and IsOffline is true exactly when the entry has no Id. A non-empty
            // Vicinity has its line breaks turned into ", ", so "Main St 1\nCentre" becomes "Main
            // St 1, Centre"; null or empty is kept as is.
            var place = new SearchResult
            {
                Title = placeResult.Name,
                Id = placeResult.Id,
                Href = placeResult.Url,
                SerializedRequest = placeResult.PlaceDetailsRequest != null ? placeResult.PlaceDetailsRequest.StoreState() : string.Empty,
                Sponsored = placeResult.Sponsored,
                Type = placeResult.Type,
                IconBaseUrl = placeResult.IconInfo != null ? placeResult.IconInfo.Url : string.Empty,
                AddressFormatted = string.IsNullOrEmpty(placeResult.Vicinity) ? placeResult.Vicinity : placeResult.Vicinity.Replace("\n", ", "),
                Distance = placeResult.Distance.HasValue ? (int)placeResult.Distance.Value : 0,
                Ratings = new Ratings { Average = placeResult.AverageRating.HasValue ? placeResult.AverageRating.Value : 0 },
                IsOffline = string.IsNullOrEmpty(placeResult.Id)
            };

            var announcedIcon = placeResult.IconInfo;
            if (announcedIcon != null)
            {
                place.SerializedIcon = announcedIcon.StoreState();
                place.Icon = announcedIcon;
            }

            // Only a known coordinate is copied, as latitude and longitude alone.
            GeoCoordinate coordinate = placeResult.GeoCoordinate;
            if (!(coordinate.IsUnknown))
            {
                place.Location = new System.Device.Location.GeoCoordinate(coordinate.Latitude, coordinate.Longitude);
            }

            // When the location source reports Success and the result has a known position, the
            // API distance is replaced by GetDistanceTo, measured in meters and truncated to int.
            // Example: a computed 1523.8 m becomes 1523. Otherwise the API value, or 0, remains.
            if (locationSource != null && locationSource.Status == LocationStatus.Success && place.Location != null && !place.Location.IsUnknown)
            {
                place.Distance = (int)(locationSource.Location.GetDistanceTo(place.Location));
            }

            place.BoundingBox = placeResult.BoundingBox;
            // RequestQuery gets the same serialized request text as SerializedRequest, an empty
            // string when there was no request.
            place.RequestQuery = place.SerializedRequest;

            if (placeResult.Category != null && placeResult.Category != null)
            {
                // The single category of a discovery entry becomes a one-element Categories array.
                place.Categories = new List<CydeNo.Services.Entities.Place.Category> { PlacesApiCategoryToCategory(placeResult.Category) }.ToArray();
            }

            return place;
        }

        /// <summary>
        /// Converts PlacesApiFilterCriteriaResult object to ExploreResult object
        /// </summary>
        /// <param name="result">PlacesApiFilterCriteriaResult object coming from DiscoverExploreCategories request</param>
        /// <returns>ExploreResult object</returns>
        private static ExploreResult PlacesApiFilterCriteriaResultToExploreResult(ManagedDiscoveryFilterCriteriaResult result)
        {
            // Weight defaults to 0 when the API gives none; Title, Href, Type and Id are copied
            // unchanged.
            ExploreResult exploreResult = new ExploreResult
            {
                Title = result.Name,
                Href = result.Link,
                Type = result.Type,
                Id = result.Id,
                Weight = result.Weight.HasValue ? result.Weight.Value : 0
            };

            var discoveryRequest = result.DiscoveryRequest;
            // The request is stored as StoreState text, and only the first category of its filter
            // becomes the result's Category; any further categories are dropped.
            if (discoveryRequest != null)
            {
                exploreResult.SerializedRequest = discoveryRequest.StoreState();
                var categoryFilter = discoveryRequest.CategoryFilter;
                if (categoryFilter != null)
                {
                    var categories = categoryFilter.Categories;
                    if (categories != null && categories.Count != 0)
                    {
                        exploreResult.Category = PlacesApiCategoryToCategory(categories[0]);
                    }
                }
            }

            // SerializedIcon is taken here, before the block below blanks parts of the icon, so it
            // keeps the icon's full state.
            var announcedIcon = result.IconInfo;
            if (announcedIcon != null)
            {
                exploreResult.SerializedIcon = announcedIcon.StoreState();
                exploreResult.Icon = announcedIcon;
            }

            // When the result has no category Id and no Id of its own but does have an icon, the
            // icon's Theme, Usage, Badge, Size and Format are set to empty strings and its Uid
            // becomes the result's Id.
            if ((exploreResult.Category == null || string.IsNullOrEmpty(exploreResult.Category.Id)) && exploreResult.Icon != null && string.IsNullOrEmpty(exploreResult.Id))
            {
                exploreResult.Icon.Theme = string.Empty;
                exploreResult.Icon.Usage = string.Empty;
                exploreResult.Icon.Badge = string.Empty;
                exploreResult.Icon.Size = string.Empty;
                exploreResult.Icon.Format = string.Empty;
                exploreResult.Id = exploreResult.Icon.Uid;
            }

            // Last fallback: with no category Id and still no Id, the Title serves as Id. Example:
            // a result titled "Eat" with no Id, no category and no icon ends with Id "Eat".
            if ((exploreResult.Category == null || string.IsNullOrEmpty(exploreResult.Category.Id)) && string.IsNullOrEmpty(exploreResult.Id))
            {
                exploreResult.Id = exploreResult.Title;
            }

            return exploreResult;
        }

        /// <summary>
        /// Converts list of ManagedContactDetail objects to lists of strings of specific type
        /// </summary>
        /// <param name="contactDetails">List of ManagedContactDetail objects</param>
        /// <param name="place">Place object to store lists</param>
        private static void PlacesApiContactDetailsToPlaceContactLists(IEnumerable<ManagedContactDetail> contactDetails, Place place)
        {
            // A null list leaves all four contact arrays on the place untouched; otherwise each
            // one is replaced, possibly by an empty array.
            if (contactDetails == null)
            {
                return;
            }

            var email = new List<string>();
            var phone = new List<string>();
            var fax = new List<string>();
            var website = new List<string>();

            // Types are compared as exact, case-sensitive strings, so a contact of any other type,
            // such as "Email", is dropped. Duplicate values are kept, in input order.
            foreach (var contact in contactDetails)
            {
                if (contact.Type == "email")
                {
                    email.Add(contact.Value);
                }
                else if (contact.Type == "website")
                {
                    website.Add(contact.Value);
                }
                else if (contact.Type == "phone")
                {
                    phone.Add(contact.Value);
                }
                else if (contact.Type == "fax")
                {
                    fax.Add(contact.Value);
                }
            }

            place.Email = email.ToArray();
            place.Phone = phone.ToArray();
            place.Website = website.ToArray();
            place.Fax = fax.ToArray();
        }

        /// <summary>
        /// Converts list of ManagedPlaceAttribute objects to ExtendedContentItems and ExtendedTimeContentItems
        /// </summary>
        /// <param name="placeAttributes">List of ManagedPlaceAttribute objects</param>
        /// <param name="place">Place object to store lists</param>
        private static void PlacesApiAttributesToPlaceAttributes(IEnumerable<ManagedPlaceAttribute> placeAttributes, Place place)
        {
            if (placeAttributes == null)
            {
                return;
            }

            foreach (var placeAtribute in placeAttributes)
            {
                // Attributes are matched by exact, case-sensitive id, and unknown ids are ignored.
                // A later attribute with the same target replaces an earlier one. annualClosings
                // writes OpeningHours only when no opening hours have been set yet.
                if (placeAtribute.Id == "payment")
                {
                    // Payment takes the attribute id as Label, the attribute Label as Text, and
                    // the attribute Text as its single Value entry; most attributes below share
                    // this layout.
                    place.Payment = new ExtendedContentItem
                    {
                        Label = placeAtribute.Id,
                        Text = placeAtribute.Label,
                        Value = new List<string> { placeAtribute.Text }.ToArray()
                    };
                }
                else if (placeAtribute.Id == "openingHours")
                {
                    // Opening hours take the attribute Text for both Text and the single Value, so
                    // the attribute Label is not kept here.
                    place.OpeningHours = new ExtendedContentTimeItem
                    {
                        Label = placeAtribute.Id,
                        Text = placeAtribute.Text,
                        Value = new List<string> { placeAtribute.Text }.ToArray()
                    };
                }
                else if (placeAtribute.Id == "annualClosings" && place.OpeningHours == null)
                {
                    // Example: with annualClosings listed before openingHours, the opening hours
                    // replace the closings; with openingHours first, annualClosings is skipped.
                    // Annual closings use the Label-as-Text layout of the other attributes.
                    place.OpeningHours = new ExtendedContentTimeItem
                    {
                        Label = placeAtribute.Id,
                        Text = placeAtribute.Label,
                        Value = new List<string> { placeAtribute.Text }.ToArray()
                    };
                }
                else if (placeAtribute.Id == "nearestLandmark")
                {
                    place.NearestLandmark = new ExtendedContentItem
                    {
                        Label = placeAtribute.Id,
                        Text = placeAtribute.Label,
                        Value = new List<string> { placeAtribute.Text }.ToArray()
                    };
                }
                else if (placeAtribute.Id == "languagesSpoken")
                {
                    place.LanguagesSpoken = new ExtendedContentItem
                    {
                        Label = placeAtribute.Id,
                        Text = placeAtribute.Label,
                        Value = new List<string> { placeAtribute.Text }.ToArray()
                    };
                }
                else if (placeAtribute.Id == "availableParking")
                {
                    place.AvailableParking = new ExtendedContentItem
                    {
                        Label = placeAtribute.Id,
                        Text = placeAtribute.Label,
                        Value = new List<string> { placeAtribute.Text }.ToArray()
                    };
                }
                else if (placeAtribute.Id == "smoking")
                {
                    place.Smoking = new ExtendedContentItem
                    {
                        Label = placeAtribute.Id,
                        Text = placeAtribute.Label,
                        Value = new List<string> { placeAtribute.Text }.ToArray()
                    };
                }
                else if (placeAtribute.Id == "disabledAccess")
                {
                    place.DisabledAccess = new ExtendedContentItem
                    {
                        Label = placeAtribute.Id,
                        Text = placeAtribute.Label,
                        Value = new List<string> { placeAtribute.Text }.ToArray()
                    };
                }
                else if (placeAtribute.Id == "ownerDescription")
                {
                    place.OwnerDescription = new ExtendedContentItem
                    {
                        Label = placeAtribute.Id,
                        Text = placeAtribute.Label,
                        Value = new List<string> { placeAtribute.Text }.ToArray()
                    };
                }
            }
        }

        /// <summary>
        /// Converts alternative names to a dictionary holding the first name for each key
        /// </summary>
        /// <param name="alternativeNames">Dictionary of lists of alternative names</param>
        private static Dictionary<string, string> PlacesApiAlternativeNamesToPlaceAlternativeNames(IReadOnlyDictionary<string, IReadOnlyList<string>> alternativeNames)
        {
            // Null or empty input returns null, while a non-empty input whose lists are all empty
            // returns an empty dictionary.
            if (alternativeNames != null && alternativeNames.Count > 0)
            {
                var alternativeNamesDictionary = new Dictionary<string, string>();
                foreach (var name in alternativeNames)
                {
                    // Only the first name of each key's list is kept, and keys with no names are
                    // skipped. Example: {"en": ["A", "B"], "de": []} yields {"en": "A"}.
                    if (name.Value.Count > 0)
                    {
                        Helper.AddOrUpdate(alternativeNamesDictionary, name.Key, name.Value[0]);
                    }
                }

                return alternativeNamesDictionary;
            }

            return null;
        }

        /// <summary>
        /// Converts ManagedLinkObject object to Link object
        /// </summary>
        /// <param name="placesApiLink">ManagedLinkObject object</param>
        /// <param name="link">Link object to store values from placesApiLink object</param>
        private static void PlacesApiLinkToLink(ManagedLinkObject placesApiLink, Entities.Place.Link link)
        {
            // Both objects must exist; otherwise nothing is written and the target keeps its
            // earlier values.
            if (placesApiLink == null || link == null)
            {
                return;
            }
            link.Href = placesApiLink.Link;
            link.Title = placesApiLink.Name;
            link.Type = placesApiLink.Type;
            // Icon and SerializedIcon are set only when the source has icon info, so a missing
            // icon leaves any earlier icon on the target in place.
            if (placesApiLink.IconInfo != null)
            {
                link.Icon = placesApiLink.IconInfo;
                if (link.Icon != null)
                {
                    link.SerializedIcon = link.Icon.StoreState();
                }
            }
        }

        /// <summary>
        /// Converts ManagedSupplier object to SupplierLink object
        /// </summary>
        /// <param name="placesApiSupplier">ManagedSupplier object</param>
        /// <param name="supplier">Source object to store values in</param>
        private static void PlacesApiSupplierToSupplierLink(ManagedLinkObject placesApiSupplier, Entities.Place.SupplierLink supplier)
        {
            // Fills the base link fields through PlacesApiLinkToLink, which accepts the
            // SupplierLink where a Link is expected, and then derives the themed small and big
            // icon URLs from the icon URL.
            if (placesApiSupplier == null || supplier == null)
            {
                return;
            }
            PlacesApiLinkToLink(placesApiSupplier, supplier);

            // Without an icon, or below without an icon URL, SmallIcon and BigIcon are not set.
            if (supplier.Icon == null)
            {
                return;
            }

            try
            {
                string urlSufffix = supplier.Icon.Url;
                if (String.IsNullOrEmpty(urlSufffix))
                {
                    return;
                }

                // The theme comes from the application's PhoneDarkThemeOpacity resource: a value
                // equal to 1.0 selects the dark variant, anything else the light one. Example: an
                // icon URL "base" under the dark theme gives "base.wp8_dark.small.png" and
                // "base.wp8_dark.large.png".
                string theme = System.Windows.Application.Current.Resources["PhoneDarkThemeOpacity"].Equals(1.0) ? "wp8_dark" : "wp8_light";
                supplier.SmallIcon = urlSufffix + "." + theme + ".small.png";
                supplier.BigIcon = urlSufffix + "." + theme + ".large.png";
            }
            catch (ArgumentException)
            {
                // If the resource lookup or URL handling throws one of these exceptions, the
                // supplier keeps its link data but gets no small or big icon.
                return;
            }
            catch (System.IO.FileNotFoundException)
            {
                return;
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }
    }
}
