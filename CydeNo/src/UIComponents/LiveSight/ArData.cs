/*
 * Serializable augmented-reality view state: the AR map mode flags and the around-me request flag,
 * stored under camel-case contract names.
 */
using System.Runtime.Serialization;

namespace CydeNo.UIComponents.LiveSight
{
    [DataContract(Name = "ArData")]
    public class ArData
    {
        [DataMember(Name = "inArMapMode")]
        public bool InArMapMode { get; set; }

        [DataMember(Name = "startInArMapMode")]
        public bool StartInArMapMode { get; set; }

        [DataMember(Name = "useAroundMeRequest")]
        public bool UseAroundMeRequest { get; set; }
    }
}
