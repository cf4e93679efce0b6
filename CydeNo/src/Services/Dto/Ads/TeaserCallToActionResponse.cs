/*
 * One call-to-action of a teaser offer, with all six wire fields kept as strings.
 * CallPhoneAdAction reads Data as the number it dials.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserCallToActionResponse")]
    public class TeaserCallToActionResponse
    {
        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        [DataMember(Name = "default")]
        public string Default { get; set; }

        [DataMember(Name = "event")]
        public string Event { get; set; }

        [DataMember(Name = "data")]
        public string Data { get; set; }

        [DataMember(Name = "trackurl")]
        public string TrackUrl { get; set; }

        [DataMember(Name = "label")]
        public string Label { get; set; }
    }
}
