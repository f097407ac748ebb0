/*
 * Variable elements directly under this element; the constructor starts with an empty list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class VariablesDefinition
    {
        [XmlElement("Variable", typeof(VariableDefinition))]
        public List<VariableDefinition> VariableItems { get; set; }

        public VariablesDefinition()
        {
            VariableItems = new List<VariableDefinition>();
        }
    }
}
