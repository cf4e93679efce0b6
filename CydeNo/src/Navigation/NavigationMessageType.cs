/*
 * Kinds of navigation message. The members have no explicit numbers, so each takes its position:
 * Unknown is 0 and RoutePickerResults is 20.
 */
namespace CydeNo.Navigation
{
    public enum NavigationMessageType
    {
       Unknown,
       Places,
       PlaceDetails,
       PlaceMedia,
       PlaceGuide,
       EditPlaceName,
       Ads,
       EditCollection,
       CollectionsList,
       Collections,
       RoutePicker,
       SearchPlace,
       UploadPhoto,
       AddReview,
       Share,
       Venue, 
       ViewFTU,
       ViewMap,
       ViewRoute,
       WalkGuidance,
       RoutePickerResults,
       // Names the pages use for the values above, and two more.
       Undefined = Unknown,
       /// <summary>
       /// These aliases all equal ViewRoute (18), so they compare equal, and one switch can't have
       /// case labels for both.
       /// </summary>
       Directions = ViewRoute,
       GetDirections = ViewRoute,
       DirectionsFromMyLocation = ViewRoute,
       ShowAndOpenDirections = ViewRoute,
       DirectionsPicker = RoutePickerResults,
       /// <summary>
       /// Open and Out follow an alias, so they continue from RoutePickerResults: Open is 21 and
       /// Out is 22.
       /// </summary>
       Open,
       Out
    }
}
