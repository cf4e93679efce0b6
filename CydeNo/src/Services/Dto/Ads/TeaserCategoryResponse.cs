/*
 * Category of a teaser offer, with id, icon and name strings read from wire fields of the same
 * names.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserCategoryResponse")]
    public class TeaserCategoryResponse
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
