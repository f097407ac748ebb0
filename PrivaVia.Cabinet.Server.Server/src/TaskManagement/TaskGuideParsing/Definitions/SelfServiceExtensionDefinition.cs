/*
 * Binds the extension element of a self-service task, carrying only its Key attribute.
 */
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SelfServiceExtensionDefinition
    {
        [XmlAttribute]
        public string Key { get; set; }
    }
}
