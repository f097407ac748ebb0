/*
 * XML shape for extra case-party fields: a "Fields" root holding "Field" elements, with PartyField
 * written as "Name".
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    [XmlRoot("Fields")]
    public class ExtraCasePartyTaskFields : List<ExtraCasePartyTaskField>
    {
    }

    [XmlType("Field")]
    public class ExtraCasePartyTaskField
    {
        [XmlElement("Name")]
        public string PartyField { get; set; }

        public string? Value { get; set; }
    }
}
