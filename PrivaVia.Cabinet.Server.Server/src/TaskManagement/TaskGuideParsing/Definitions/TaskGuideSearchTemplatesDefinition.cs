/*
 * Holds the SearchTemplate elements that appear directly under this element, with no wrapping list
 * element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class TaskGuideSearchTemplatesDefinition
    {
        [XmlElement("SearchTemplate")]
        public List<TaskGuideSearchTemplateDefinition> SearchTemplates { get; set; }
    }
}
