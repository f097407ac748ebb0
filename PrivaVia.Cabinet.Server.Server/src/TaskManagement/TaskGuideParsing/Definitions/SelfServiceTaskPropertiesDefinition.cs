/*
 * Binds the Properties element of a self-service task, keeping Property and ListProperty elements
 * in separate lists and exposing them together through AllProperties.
 */
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SelfServiceTaskPropertiesDefinition 
    {
        [XmlElement("Property", typeof(SelfServiceTaskPropertyDefinition))]
        public List<SelfServiceTaskPropertyDefinition> SimpleProperties { get; set; }

        [XmlElement("ListProperty", typeof(SelfServiceTaskListPropertyDefinition))]
        public List<SelfServiceTaskListPropertyDefinition> ListProperties { get; set; }

        public IEnumerable<SelfServiceTaskPropertyDefinition> AllProperties
        {
            get
            {
                // Simple properties come first, then list properties, all as the base type;
                // callers use a type test to reach list-specific members.
                foreach (var property in SimpleProperties.DefaultEmpty())
                    yield return property;
                foreach (var property in ListProperties.DefaultEmpty())
                    yield return property;
            }
        }
    }
}
