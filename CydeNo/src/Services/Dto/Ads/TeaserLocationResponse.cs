/*
 * Location of a teaser business: a numeric position nested under "position", while distance and
 * the address text under "addrtext" arrive as strings.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserLocationResponse")]
    public class TeaserLocationResponse
    {
        [DataMember(Name = "position")]
        public TeaserPositionResponse Position { get; set; }

        [DataMember(Name = "distance")]
        public string Distance { get; set; }

        [DataMember(Name = "addrtext")]
        public string AddressText { get; set; }
    }
}
