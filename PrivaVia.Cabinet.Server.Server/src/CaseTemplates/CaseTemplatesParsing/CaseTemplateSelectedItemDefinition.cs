/*
 * XML shape of one selected item, holding the reference it picks.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing;

public class CaseTemplateSelectedItemDefinition
{
    [XmlAttribute("Reference")]
    public string Reference { get; set; }
}
