/*
 * Binds the login element of a self-service task: the actor to identify, a header text and the
 * identity provider as an attribute.
 */
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SelfServiceLoginDefinition
    {
        [XmlElement]
        public SelfServiceActorDefinition Actor { get; set; }

        [XmlElement]
        public ShortTextDefinition HeaderText { get; set; }

        [XmlAttribute]
        public string IdentityProvider { get; set; }
    }
}
