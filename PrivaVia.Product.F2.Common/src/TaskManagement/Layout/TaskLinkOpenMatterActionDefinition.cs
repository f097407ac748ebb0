/*
 * Task link action for an OpenMatter element, named so in messages.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;

public class TaskLinkOpenMatterActionDefinition : TaskLinkBaseActionDefinition
{
    [XmlIgnore]
    public override string ElementName => "OpenMatter";
}
