/*
 * XML shape of one case template: a title, optional attached units and its items.
 * AttachedUnitsSpecified tells XmlSerializer to leave out the AttachedUnits element when the list
 * is empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing;

public class CaseTemplateDefinition
{
    [XmlAttribute("Title")]
    public string Title { get; set; }

    [XmlArray("AttachedUnits")]
    [XmlArrayItem("AttachedUnit")]
    public List<AttachedUnitDefinition> AttachedUnits { get; set; }

    [XmlIgnore]
    public bool AttachedUnitsSpecified => AttachedUnits.Count > 0;

    [XmlArray("Items")]
    [XmlArrayItem("Item")]
    public List<CaseTemplateItemDefinition> Items { get; set; }
}
