/*
 * Root of one management cabinet file. Cabinet, Filters and Classifications are repeated direct
 * children, while Conditions wraps Condition items. The parser merges these lists from every file.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    [XmlRoot("ManagementCabinet",Namespace= "http://privavia.com/managementcabinet/cabinet/schema/2014/09/12")]
    public class ManagementCabinetDefinition
    {
        [XmlElement("Cabinet")]
        public List<CabinetCollectionDefinition> CabinetCollection { get; set; }

        [XmlElement("Filters")]
        public List<FiltersDef> Filters { get; set; }

        [XmlElement("Classifications")]
        public List<ClassificationsDef> Classifications { get; set; }

        [XmlArray("Conditions"), XmlArrayItem("Condition")]
        public List<ConditionDefinition> Conditions { get; set; }

    }
}
