/*
 * Root XML shape of a case templates file. Its Key labels the file's template set, and
 * CaseTemplate elements repeat directly under the root.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing;

[XmlRoot("CaseTemplates", Namespace = "http://privavia.com/F2Service/CaseTemplates/schema/2018/02/22")]
public class CaseTemplatesDefinition
{
    [XmlAttribute("Key")]
    public string Key { get; set; }

    [XmlElement("CaseTemplate")]
    public List<CaseTemplateDefinition> CaseTemplates { get; set; }
}
