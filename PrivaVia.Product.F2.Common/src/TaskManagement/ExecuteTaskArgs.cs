/*
 * Base arguments for executing a task; XmlInclude registers the case-party, matter and
 * self-service subclasses so XmlSerializer can read and write them through this base type.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    [XmlInclude(typeof(ExecuteCasePartyTaskArgs))]
    [XmlInclude(typeof(ExecuteMatterTaskArgs))]
    [XmlInclude(typeof(ExecuteSelfServiceTaskArgs))]
    public class ExecuteTaskArgs
    {
        public long TaskId { get; set; }
        public string? AdditionalInfo { get; set; }
        public bool DisallowEditingCase { get; set; }
        public long CaseNodeId { get; set; }
        public bool SuppressAlerts { get; set; }
    }
}
