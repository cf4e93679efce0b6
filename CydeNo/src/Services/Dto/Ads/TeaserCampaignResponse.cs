/*
 * Campaign content of a teaser detail reply: main and detail text, an image string and nested
 * terms. The DataContract has no Name, so the contract name is the class name.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract]
    public class TeaserCampaignResponse
    {
        [DataMember(Name = "maintext")]
        public string MainText { get; set; }

        [DataMember(Name = "detailtext")]
        public string DetailText { get; set; }

        [DataMember(Name = "image")]
        public string Image { get; set; }

        [DataMember(Name = "terms")]
        public TeaserTermsResponse Terms { get; set; }
    }
}
