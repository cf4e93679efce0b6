/*
 * Detail reply for one teaser, combining the "lcapi" header, the campaign, a place-details result
 * from the places DTOs and the teaser offer itself.
 */
using System.Runtime.Serialization;
using CydeNo.Services.Dto.Places.Place;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract]
    public class TeaserDetailResponse
    {
        [DataMember(Name = "lcapi")]
        public TeaserApiHeaderResponse Header { get; set; }

        [DataMember(Name = "campaign")]
        public TeaserCampaignResponse Campaign { get; set; }

        [DataMember(Name = "place")]
        public PlaceDetailsResult Place { get; set; }

        [DataMember(Name = "teaser")]
        public TeaserOfferResponse Teaser { get; set; }
    }
}
