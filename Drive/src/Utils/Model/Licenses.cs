/*
 * Serializer model for a Licenses root element made of License entries. Each License carries
 * plain-string attributes named MCCs, MNCs and Devices. It also has child arrays whose element
 * names are the same, which the serializer keeps apart as attribute versus element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Drive.Utils.Model
{
    public class License
    {
        [XmlAttribute("MCCs")]
        public string MCC { get; set; }

        [XmlAttribute("MNCs")]
        public string MNC { get; set; }

        [XmlAttribute("Devices")]
        public string Device { get; set; }

        [XmlAttribute]
        public string Manufacturer { get; set; }

        [XmlAttribute]
        public string LicensedRegions { get; set; }

        [XmlAttribute]
        public string LicenseId { get; set; }

        public Device[] Devices { get; set; }

        public Mcc[] MCCs { get; set; }

        public Mnc[] MNCs { get; set; }
    }

    [XmlRoot(Namespace = "", ElementName = "Licenses")]
    public class Licenses : List<License>
    {
    }
}
