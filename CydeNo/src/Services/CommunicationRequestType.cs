/*
 * Request kinds for communication results, numbered by position with no explicit values, so
 * inserting a member shifts the numbers of every member after it.
 */
namespace CydeNo.Services
{
    public enum CommunicationRequestType
    {
        Unknown,
        GetReverseLookup,
        GetSearchPlaces,

        #region Communication with Identicon

        /// <summary>
        /// The members of this region, from CollectionAdded (3) to RecentAdded (24), also name the
        /// kinds of change the favorites and collections store reports.
        /// </summary>
        CollectionAdded,
        CollectionRenamed,
        CollectionRemoved,
        CollectionsRemoved,
        CollectionsUpdated,
        CollectionsSynchronized,
        CollectionRegistered,
        AddedToCollection,
        AddedToCollections, 
        RemovedFromCollection,
        RemovedFromCollections,
        RemovedFromAllCollections,

        FavoriteAdded,
        FavoriteRemoved,
        FavoriteRenamed,
        FavoritesUpdated,
        FavoritesSynchronized,
        FavoriteExists,

        Synchronized,

        RecentListChanged,
        RecentListCleared,
        RecentAdded,

        #endregion


        GetRoute,
        GetPlaceSuggestions,
        GetExtendedPlaceInformation,
        GetMorePlacePaginationCollection,
        GetPlacesNearby,
        GetExplorePlaces,
        GetAroundMePlaces,
        GetRecommendedPlaces,

        GetShortUrl,
        UploadPhoto,
        UploadReview,


        /// <summary>
        /// PlaceCategory is the last member numbered by position (36). The aliases that follow
        /// reuse earlier values and add no new numbers.
        /// </summary>
        PlaceCategory,
        // Names the favourites service sets for the values above.
        CheckFavoriteStatus = FavoriteExists,
        /// <summary>
        /// Each alias equals the member it names, so, for example, a FavoriteRemoved value also
        /// compares equal to FavoritesRemoved.
        /// </summary>
        CollectionMembersAdded = AddedToCollection,
        CollectionMembersRemoved = RemovedFromCollection,
        FavoritesRemoved = FavoriteRemoved,
        CollectionUpdated = CollectionsUpdated
    }
}
