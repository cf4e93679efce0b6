/*
 * One teaser offer, used for both listings and offers of TeaserAdsResponse and as the teaser of a
 * detail reply. It bundles the call-to-action array read from "ctas" with placement, category,
 * tracking, provider and header objects, plus details and language strings.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserOfferResponse")]
    public class TeaserOfferResponse
    {
        [DataMember(Name = "ctas")]
        public TeaserCallToActionResponse[] Actions { get; set; }

        [DataMember(Name = "placement")]
        public TeaserPlacementResponse Placement { get; set; }

        [DataMember(Name = "category")]
        public TeaserCategoryResponse Category { get; set; }

        [DataMember(Name = "details")]
        public string Details { get; set; }

        [DataMember(Name = "track")]
        public TeaserTrackResponse Track { get; set; }

        [DataMember(Name = "provider")]
        public TeaserProviderResponse Provider { get; set; }

        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "header")]
        public TeaserHeaderResponse Header { get; set; }
    }
}
