/*
 * XML shape of one template item. Key parses as a DataTemplateItem value, and the three flags stay
 * false when absent. Each repeated SelectedItem element, with no wrapping container, adds one
 * selection.
 */
using PrivaVia.Product.F2.Common.CaseTemplates;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing;

public class CaseTemplateItemDefinition
{
    [XmlAttribute("Key")]
    public DataTemplateItem Key { get; set; }

    [XmlAttribute("Mandatory")]
    public bool IsMandatory { get; set; }

    [XmlAttribute("IsReadOnly")]
    public bool IsReadOnly { get; set; }

    [XmlAttribute("IsHidden")]
    public bool IsHidden { get; set; }

    [XmlElement("SelectedItem")]
    public List<CaseTemplateSelectedItemDefinition> SelectedItems { get; set; }
}
