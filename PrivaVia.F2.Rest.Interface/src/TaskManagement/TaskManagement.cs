using Ramone;
using Ramone.MediaTypes.Atom;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.TaskManagement
{
    /// <summary>
    /// The state of a case's task guide.
    /// </summary>
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class TaskGuideState : IContextContainer
    {
        public TaskGuideState()
        {
            Links = new AtomLinkList();
        }

        public long CaseId { get; set; }
        public string TaskGuideKey { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }

    /// <summary>
    /// Form fields naming a task of a case.
    /// </summary>
    public class TaskArgs
    {
        public long TaskId { get; set; }
        public long CaseNodeId { get; set; }
    }

    public class ExecuteTaskArgs : TaskArgs
    {
        public string AdditionalInfo { get; set; }
    }

    public class CompleteTaskArgs : TaskArgs
    {
    }

    public class SaveTaskArgs : TaskArgs
    {
    }

    /// <summary>
    /// The answer to a task action: whether it went through, and the messages when it did not.
    /// </summary>
    public class TaskResult
    {
        public bool Success { get; set; }
        [XmlArrayItem("Message")]
        public List<string> Messages { get; set; }
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class ExecuteTaskResult : TaskResult
    {
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class CompleteTaskResult : TaskResult
    {
        public bool IsComplete { get; set; }
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class SaveTaskResult : TaskResult
    {
    }
}
