/*
 * Data contract carrying the two strings read from a teaser's "impression" and "click" members.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserTrackResponse")]
    public class TeaserTrackResponse
    {
        [DataMember(Name = "impression")]
        public string Impression { get; set; }

        [DataMember(Name = "click")]
        public string Click { get; set; }
    }
}
