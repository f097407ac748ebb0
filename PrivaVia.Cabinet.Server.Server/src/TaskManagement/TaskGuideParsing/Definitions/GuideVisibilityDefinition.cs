/*
 * Lists the Creator elements of a guide's visibility section, each read into a CreatorDefinition.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class GuideVisibilityDefinition
    {
        [XmlElement("Creator", typeof(CreatorDefinition))]
        public List<CreatorDefinition> CreatorItems { get; set; }
    }
}
