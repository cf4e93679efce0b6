/*
 * Maps the wire fields "ver" and "call" to Version and Call strings; TeaserDetailResponse carries
 * it under "lcapi".
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserApiHeaderResponse")]
    public class TeaserApiHeaderResponse
    {
        [DataMember(Name = "ver")]
        public string Version { get; set; }

        [DataMember(Name = "call")]
        public string Call { get; set; }
    }
}
