using System.Runtime.Serialization;
using CydeNo.Services.Dto.Ads;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Message which can be passed by NavigationService.
    /// This message contains required information for PlaceDetailsPage page.
    /// </summary>
    [DataContract(Name = "PlaceDetailsNavigationMessage")]
    public class PlaceDetailsNavigationMessage : NavigationMessage
    {

        /// <summary>
        /// Creates a new PlaceDetailsNavigationMessage
        /// </summary>
        /// <param name="result">The place which will have details</param>
        /// <param name="showNearby">Setting whether the page will display nearby places or not. Default value is true.</param>
        ///  <param name="addToRecents">Setting whether the place will be added to recents or not. Default value is true.</param>

        public PlaceDetailsNavigationMessage(SearchResult result, bool showNearby = true, bool addToRecents = true)
            : base(NavigationMessageType.PlaceDetails, null)
        {
            Result = result;
            ShowNearby = showNearby;
            AddToRecents = addToRecents;
            if (result == null)
            {
                return;
            }
            // Captured at creation, so a title override survives serialization even if Result
            // changes later.
            IsTitleOverriden = result.HasOverridenTitle;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is title overriden.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is title overriden; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "istitleoverriden")]
        public bool IsTitleOverriden { get; set; }

        /// <summary>
        /// Gets or sets the SearchResult from which the place information will be obtained and shown
        /// </summary>
        [DataMember(Name = "result")]
        public SearchResult Result { get; set; }

        /// <summary>
        /// This flag indicates that the current opened place will be added to the recents or not.
        /// </summary>
        [DataMember(Name = "placeaddtorecent")]
        public bool AddToRecents { get; set; }

        /// <summary>
        /// This flag indicates that nearby places will be displayed or not on page load.
        /// </summary>
        [DataMember(Name = "placeshownearby")]
        public bool ShowNearby { get; set; }

        /// <summary>
        /// Gets and sets the correct CategoryId for nearby title.
        /// </summary>
        [DataMember(Name = "placenearbykey")]
        public string NearbyKey { get; set; }

        /// <summary>
        /// Gets and sets the title for nearby places in cases where there is no ExploreResult.
        /// </summary>
        [DataMember(Name = "nearbytitle")]
        public string NearbyTitle { get; set; }

        /// <summary>
        /// Directions from Place/PoI/Favourite/Search Page
        /// </summary>
        [DataMember(Name = "directionsorigin")]
        public SearchResult DirectionsOrigin { get; set; }

        /// <summary>
        /// Directions from Place/PoI/Favourite/Search/PinPoint Page
        /// </summary>
        [DataMember(Name = "directionsdestination")]
        public SearchResult DirectionsDestination { get; set; }

        /// <summary>
        /// Set list of places from search module to Place detail page
        /// </summary>
        [DataMember(Name = "placenearbyplaces")]
        public SearchResult[] NearbyPlaces { get; set; }

        /// <summary>
        /// When set, the page opens in pan-and-scan mode whatever else the message says.
        /// </summary>
        [DataMember(Name = "forcepanandscan")]
        public bool ForceAsPanAndScan { get; set; }

        /// <summary>
        /// Nullable, so null means "not specified" as distinct from an explicit false.
        /// </summary>
        [DataMember(Name = "hasmarker")]
        public bool? HasMarker { get; set; }
        /// <summary>
        /// Gets or Sets teaser response
        /// </summary>
        [DataMember(Name = "teaserDetails")]
        public TeaserDetailResponse TeaserDetails { get; set; }
    }
}
