/*
 * Task link action for a GoToTask element, named so in messages.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;

public class TaskLinkGoToTaskActionDefinition : TaskLinkBaseActionDefinition
{
    [XmlIgnore]
    public override string ElementName => "GoToTask";
}
