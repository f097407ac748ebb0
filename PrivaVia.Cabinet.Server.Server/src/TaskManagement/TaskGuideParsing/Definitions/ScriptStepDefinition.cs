using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Base of step types; the derived type is chosen by the XML element name.
    /// </summary>
    public class ScriptStepDefinition
    {
    }

    public class ExecuteDefinition : ScriptStepDefinition
    {
        [XmlAttribute("ItemKey")] 
        public string ItemKey { get; set; }
        [XmlAttribute("IgnoreErrors")]
        public bool IgnoreErrors { get; set; }

        /// <summary>
        /// The element name picks the action type, and the actions keep their document order.
        /// </summary>
        [XmlElement("ExecuteTask", typeof(ExecuteTaskDefinition))]
        // For execution of the primary action
        [XmlElement("CompleteTask", typeof(CompleteTaskDefinition))]     // for transitioning the task to a completed state
        [XmlElement("UncompleteTask", typeof(UnCompleteTaskDefinition))]   // for transitioning a completed task to an uncompleted state
        [XmlElement("ExecuteAction", typeof(ExecuteActionTaskActionDefinition))]  // for execution of one of the TaskActionRef actions
        [XmlElement("DeleteReplyLink", typeof(DeleteReplyLinkDefinition))]  // for deletion of a reply link on a case
        [XmlElement("CreateForm", typeof(ObsoleteCreateFormDefinition))]  // backwards compat
        public List<ExecuteActionDefinition> Actions { get; set; }
    }






}
