/*
 * Data contract for a teaser ads reply, holding transaction id and id strings plus three arrays:
 * display entries, listings and offers. Listings and offers share the TeaserOfferResponse shape.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserAdsResponse")]
    public class TeaserAdsResponse
    {
        [DataMember(Name = "tid")]
        public string TransactionId { get; set; }

        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "display")]
        public TeaserDisplayResponse[] Displays { get; set; }

        [DataMember(Name = "listing")]
        public TeaserOfferResponse[] Listings { get; set; }

        [DataMember(Name = "offer")]
        public TeaserOfferResponse[] Offers { get; set; }
    }
}
