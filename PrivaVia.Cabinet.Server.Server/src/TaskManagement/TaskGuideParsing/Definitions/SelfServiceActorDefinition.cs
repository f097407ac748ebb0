/*
 * Binds a self-service actor from XML. The actor is itself a field reference with a party-matching
 * mode and an identity key, and it holds further fields of the same kind.
 */
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SelfServiceActorDefinition : SelfServiceActorFieldDefinition
    {
        [XmlAttribute]
        public string DisplayHint { get; set; }

        /// <summary>
        /// Each child Field element becomes one entry; the task's Check compares their identity
        /// keys with each other and with the actor's.
        /// </summary>
        [XmlElement("Field", typeof(SelfServiceActorFieldDefinition))]
        public List<SelfServiceActorFieldDefinition> Fields { get; set; }
    }

    public class SelfServiceActorFieldDefinition : FieldRefDefinition
    {
        [XmlAttribute]
        public MatchPartyByEnum MatchPartyBy { get; set; }

        [XmlAttribute]
        public string IdentityKey { get; set; }
    }
}
