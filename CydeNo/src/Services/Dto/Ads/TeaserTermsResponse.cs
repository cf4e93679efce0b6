/*
 * Data contract holding a teaser's "redeemtext" string and its "description" lines as a string
 * array.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract]
    public class TeaserTermsResponse
    {
        [DataMember(Name = "redeemtext")]
        public string RedeemText { get; set; }

        [DataMember(Name = "description")]
        public string[] Description { get; set; }
    }
}
