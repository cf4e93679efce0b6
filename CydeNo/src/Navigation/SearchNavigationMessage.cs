using System.Runtime.Serialization;
using CydeNo.Services.Dto.Ads;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Ads;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Message which can be passed by NavigationService.
    /// This message contains required information for SearchPage page.
    /// </summary>
    [DataContract(Name = "SearchNavigationMessage")]
    public class SearchNavigationMessage : ArNavigationMessage, INavigationAdvertisementContent
    {
        /// <summary>
        /// Creates a new SearchNavigationMessage
        /// </summary>
        /// <param name="searchTerm">The search term which will be used in search page</param>
        /// <param name="expandableComponentData">The header's expanded state data</param>
        public SearchNavigationMessage(string searchTerm, ExpandableComponentData expandableComponentData = null)
            : base(NavigationMessageType.SearchPlace, null, expandableComponentData)
        {
            SearchTerm = searchTerm;
            // -1 means no result is selected.
            SelectedResultIndex = -1;
        }


        /// <summary>
        /// Creates a SearchNavigationMessage that carries results found already (e.g. the places near a place).
        /// </summary>
        /// <param name="searchTerm">The search term shown in search page</param>
        /// <param name="headerSubText">The header sub text</param>
        /// <param name="results">The results to show</param>
        public SearchNavigationMessage(string searchTerm, string headerSubText, Services.Entities.Place.SearchResult[] results)
            : base(NavigationMessageType.SearchPlace, placesResults: results)
        {
            SearchTerm = searchTerm;
            HeaderSubText = headerSubText;
            SelectedResultIndex = -1;
        }

        /// <summary>
        /// Gets/Sets the search term.
        /// </summary>
        [DataMember(Name = "searchTerm")]
        public string SearchTerm { get; set; }

        /// <summary>
        /// Gets or sets the header sub text.
        /// This member is obsolete. But needed for compatibility.
        /// </summary>
        /// <value>The header sub text.</value>
        [DataMember(Name = "headerSubText")]
        public string HeaderSubText { get; set; }

        /// <summary>
        /// Selected result index
        /// </summary>
        [DataMember(Name = "resultIndex")]
        public int SelectedResultIndex { get; set; }

        /// <summary>
        /// MapTeaser State
        /// </summary>
        [DataMember(Name = "mapTeaserState")]
        public MapTeaserState MapTeaserState { get; set; }

        /// <summary>
        /// AdvertisementData
        /// </summary>
        [DataMember(Name = "advertisementData")]
        public TeaserOfferResponse AdvertisementData { get; set; }

        /// <summary>
        /// ImpressionTrackingToSend
        /// </summary>
        [DataMember(Name = "isImpressionTrackingSent")]
        public bool ImpressionTrackingToSend { get; set; }       

    }
}
