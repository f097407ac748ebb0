/*
 * Identity reference definition carrying a task guide key, serialized as the TaskGuideKey XML
 * element.
 */
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    public class IdentityReferencesTaskGuideDefinition : IdentityReferenceDefinition
    {
        [XmlElement("TaskGuideKey")]
        public string TaskGuideKey { get; set; }
    }
}
