/*
 * Variant and DynamicIdentifier elements directly under this element are read into two lists;
 * neither list is initialized here.
 */
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class VariantsDefinition
    {
        [XmlElement("Variant", typeof(VariantDefinition))]
        public List<VariantDefinition> VariantItems { get; set; }

        [XmlElement("DynamicIdentifier", typeof(DynamicIdentifierDefinition))]
        public List<DynamicIdentifierDefinition> DynamicIdentifiers { get; set; }
    }
}
