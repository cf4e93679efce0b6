/*
 * Provider of a teaser offer, giving logo, name and attribution strings under wire fields of the
 * same names.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserProviderResponse")]
    public class TeaserProviderResponse
    {
        [DataMember(Name = "logo")]
        public string Logo { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "attribution")]
        public string Attribution { get; set; }
    }
}
