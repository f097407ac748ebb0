/*
 * Base for filters read from XML: Key, KeyPart and ViewColumn come from attributes, and each
 * subclass's ToSQL appends its own test on ViewColumn to a shared where clause.
 */
using static PrivaVia.Product.F2.Common.XmlDataSerializer;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{

    public abstract class FilterDef
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlAttribute("KeyPart")]
        public string KeyPart { get; set; }

        [XmlAttribute("ViewColumn")]
        public string ViewColumn { get; set; }

        public abstract void ToSQL(WhereValues values, ManagementCabinetService.WhereClauseWithParameters where);
    }
}
