/*
 * A dual-state button read from XML with an extra Hide attribute, which is false when omitted.
 */
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class HideableDualStateButtonDefinition : DualStateButtonDefinition
    {        
        [XmlAttribute]
        public bool Hide { get; set; }
    }
}
