/*
 * Data contract for a teaser reply, pairing the "nlcapi" header object with the "ads" payload.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserResponse")]
    public class TeaserResponse
    {
        [DataMember(Name = "nlcapi")]
        public TeaserApiHeaderResponse ApiHeader { get; set; }

        [DataMember(Name = "ads")]
        public TeaserAdsResponse Ads { get; set; }
    }
}
