using System.Runtime.Serialization;
using CydeNo.Services.Dto.Ads;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Ads;
using CydeNo.UIComponents.LiveSight;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Message which can be passed by NavigationService.
    /// This message contains required information for NearbyPage page.
    /// </summary>
    [DataContract(Name = "PlacesNavigationMessage")]
    public class PlacesNavigationMessage : ArNavigationMessage, INavigationAdvertisementContent
    {
        /// <summary>
        /// Creates a new PlacesNavigationMessage
        /// </summary>
        /// <param name="exploreCategory">The category for which places will be shown</param>
        /// <param name="origin">The origin of places</param>
        public PlacesNavigationMessage(ExploreResult exploreCategory = null, Place origin = null)
            : this(null, null, exploreCategory, origin, null, null, null)
        {

        }

        /// <summary>
        /// Creates a new PlacesNavigationMessage
        /// </summary>
        /// <param name="placesResults">The places to be displayed</param>
        /// <param name="exploreResults">Other facet results</param>
        /// <param name="exploreCategory">The category for which places will be shown</param>
        /// <param name="origin">The origin of places</param>
        /// <param name="headerText">Text to display in the header</param>
        /// <param name="expandableComponentData">The header's expanded state data</param>
        /// <param name="arData">AR data. Null is accepted which means AR is not being used</param>
        /// <param name="verticalOffset">MapList content's location on page where 1 refers page height</param>
        public PlacesNavigationMessage(
            SearchResult[] placesResults,
            ExploreResult[] exploreResults,
            ExploreResult exploreCategory,
            Place origin,
            string headerText,
            ExpandableComponentData expandableComponentData,
            ArData arData,
            double verticalOffset = 0)
            : base(NavigationMessageType.Places, null, expandableComponentData, arData, placesResults, headerText)
        {
            Origin = origin;
            ExploreCategory = exploreCategory;
            ExploreResults = exploreResults;
            VerticalOffset = verticalOffset;
            // -1 means no result is selected yet.
            SelectedResultIndex = -1;
        }

        /// <summary>
        /// Gets/Sets the origin of places.
        /// </summary>
        [DataMember(Name = "origin")]
        public Place Origin { get; set; }

        /// <summary>
        /// Gets or sets the category explored
        /// </summary>
        [DataMember(Name = "exploreCategory")]
        public Services.Entities.Place.ExploreResult ExploreCategory { get; set; }

        /// <summary>
        /// Gets/Sets all the available Whats Here?
        /// </summary>
        [DataMember(Name = "exploreResults")]
        public ExploreResult[] ExploreResults { get; set; }

        /// <summary>
        /// Fraction of page height, where 0 puts the list at the top and 0.5 puts it halfway down.
        /// </summary>
        [DataMember(Name = "verticaloffset")]
        public double VerticalOffset { get; set; }

        /// <summary>
        /// Same member name as in SearchNavigationMessage. -1 means no selection.
        /// </summary>
        [DataMember(Name = "resultIndex")]
        public int SelectedResultIndex { get; set; }

        /// <summary>
        /// Teaser State
        /// </summary>
        [DataMember(Name = "mapTeaserState")]
        public MapTeaserState MapTeaserState { get; set; }

        /// <summary>
        /// Advertisement Data
        /// </summary>
        [DataMember(Name = "advertisementData")]
        public TeaserOfferResponse AdvertisementData { get; set; }

        /// <summary>
        /// IsImpressionTrackingSent
        /// </summary>
        [DataMember(Name = "isImpressionTrackingSent")]
        public bool ImpressionTrackingToSend { get; set; }

        /// <summary>
        /// Copies the base state, then the nearby-specific fields. ImpressionTrackingToSend is not
        /// copied, so the target keeps its own value. A null target is ignored.
        /// </summary>
        public void CopyTo(PlacesNavigationMessage msg)
        {
            if (msg == null)
            {
                return;
            }

            base.CopyTo(msg);
            msg.ExploreCategory = this.ExploreCategory;
            msg.ExploreResults = this.ExploreResults;
            msg.Origin = this.Origin;
            msg.SelectedResultIndex = this.SelectedResultIndex;
            msg.VerticalOffset = this.VerticalOffset;
            msg.MapTeaserState = this.MapTeaserState;
            msg.AdvertisementData = this.AdvertisementData;
        }
    }
}
