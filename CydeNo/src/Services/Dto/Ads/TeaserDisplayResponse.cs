/*
 * A display entry of a teaser ads reply: an image string, tracking data and an action kept as a
 * plain string, whereas offers carry structured call-to-action objects.
 */
#region using directives

using System;
using System.Runtime.Serialization;

#endregion

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserDisplayResponse")]
    public class TeaserDisplayResponse
    {
        [DataMember(Name = "image")]
        public string Image { get; set; }

        [DataMember(Name = "track")]
        public TeaserTrackResponse Track { get; set; }

        [DataMember(Name = "action")]
        public string Action { get; set; }
    }
}
