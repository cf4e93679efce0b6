/*
 * Placement of a teaser offer, holding only the "spot" string.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserPlacementResponse")]
    public class TeaserPlacementResponse
    {
        [DataMember(Name = "spot")]
        public string Spot { get; set; }
    }
}
