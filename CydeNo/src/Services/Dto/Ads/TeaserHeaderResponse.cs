/*
 * Header block of a teaser offer describing the business: intro text, name, phone, place id, image
 * and main message text as strings. Location is the only nested member and brings position,
 * distance and address.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserHeaderResponse")]
    public class TeaserHeaderResponse
    {
        [DataMember(Name = "introtext")]
        public string IntroText { get; set; }

        [DataMember(Name = "businessname")]
        public string BusinessName { get; set; }

        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        [DataMember(Name = "location")]
        public TeaserLocationResponse Location { get; set; }

        [DataMember(Name = "placeid")]
        public string PlaceId { get; set; }

        [DataMember(Name = "image")]
        public string Image { get; set; }

        [DataMember(Name = "mainmessagetext")]
        public string MainMessageText { get; set; }
    }
}
