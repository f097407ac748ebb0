/*
 * Result of running a task guide script, with one ScriptResult per case and, within each, per-task
 * results that may be of the ActionTaskResult subtype.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class ExecuteTaskGuideScriptResult
    {
        public string Message { get; set; }

        public List<ScriptResult> Results { get; set; }
    }

    public class ScriptResult
    {
        public long CaseId { get; set; }
        public string ScriptName { get; set; }
        public bool IsOk { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Each entry is named by its runtime type, TaskResult or ActionTaskResult, inside a
        /// TaskResults wrapper, so reading back restores the subtype.
        /// </summary>
        [XmlArrayItem("TaskResult", typeof(TaskResult))]
        [XmlArrayItem("ActionTaskResult", typeof(ActionTaskResult))]
        [XmlArray("TaskResults")]
        public List<TaskResult> TaskResults { get; set; }
    }

    /// <summary>
    /// XmlInclude lets the serializer handle ActionTaskResult wherever TaskResult is the declared
    /// type.
    /// </summary>
    [XmlInclude(typeof(ActionTaskResult))]
    public class TaskResult
    {
        public string TaskType { get; set; }
        public string TaskKey { get; set; }
        public bool IsOk { get; set; }
        public bool IgnoreErrors { get; set; }
        public bool ActionFailed { get; set; }
        public List<string> Errors { get; set; }
    }

    public class ActionTaskResult : TaskResult
    {
        public string ActionKey { get; set; }
    }
}
