/*
 * XML shape of one attached unit, holding only its reference.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing;

public class AttachedUnitDefinition
{
    [XmlAttribute("Reference")]
    public string Reference { get; set; }
}
