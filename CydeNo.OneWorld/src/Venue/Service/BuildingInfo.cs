/*
 * A data-contract record that pairs a building's BuildingBox with its last-modified date so both
 * serialise together; the parameterless constructor leaves both unset.
 */
using System;
using System.Runtime.Serialization;
using CydeNo.OneWorld.Venue.Dto;

namespace CydeNo.OneWorld.Venue.Service
{
    [DataContract]
    internal class BuildingInfo
    {
        public BuildingInfo()
        {}

        public BuildingInfo(BuildingBox box, DateTime lastModifiedDate)
        {
            Box = box;
            LastModifiedDate = lastModifiedDate;
        }

        [DataMember]
        public BuildingBox Box { get; set; }

        [DataMember]
        public DateTime LastModifiedDate { get; set; }
    }
}
