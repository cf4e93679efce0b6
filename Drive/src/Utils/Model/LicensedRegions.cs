/*
 * Describes the XML that XmlSerializer maps into LicensedRegions: regions that hold country lists,
 * plus a separate MCC list. Country flags and codes are read from attributes, not child elements.
 * LicenseHelper filters on these flags, and Mcc, Mnc and Device are reused by the License model.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Drive.Utils.Model
{
    [XmlRoot(Namespace = "")]
    public class LicensedRegions
    {
        public List<Region> Regions { get; set; }
        public List<Mcc> MCCs { get; set; }
    }

    public class Country
    {
        [XmlAttribute]
        public bool PartialNavigable { get; set; }
        [XmlAttribute]
        public string ISO3166Code { get; set; }
        [XmlAttribute]
        public bool IsNotNavigableOutsideChina { get; set; }
        [XmlAttribute]
        public bool IsNavigableState { get; set; }
    }

    public class Region
    {
        [XmlAttribute]
        public string Id { get; set; }
        public List<Country> Countries { get; set; }
    }

    public class Mcc
    {
        [XmlAttribute]
        public int Code { get; set; }
        [XmlAttribute]
        public string RegionId { get; set; }
        /// <summary>
        /// LicenseHelper adds this code to the navigable countries only when it is non-empty.
        /// </summary>
        [XmlAttribute]
        public string ISO3166Code { get; set; }
    }

    public class Mnc
    {
        [XmlAttribute]
        public int Code { get; set; }
    }

    public class Device
    {
        [XmlAttribute]
        public string Name { get; set; }
    }
}
