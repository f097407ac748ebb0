/*
 * Describes an icon given either as a named standard icon or as a resource path, and flattens it
 * into one tagged string.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class IconDefinition
    {
        [XmlElement("Standard")]
        public StandardIconDefinition Standard { get; set; }

        [XmlElement("Resource")]
        public ResourceIconDefinition Resource { get; set; }

        /// <summary>
        /// Standard wins when both are set, so Name "Save" gives "Standard###Save". The method
        /// returns null when neither is set.
        /// </summary>
        public string GetIconDefinition()
        {
            if (Standard != null)
                return "Standard###" + Standard.Name;
            if (Resource != null)
                return "Resource###" + Resource.Path;
            return null;
        }
    }

    public class StandardIconDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
    }

    public class ResourceIconDefinition
    {
        [XmlAttribute("Path")]
        public string Path { get; set; }
    }
}
