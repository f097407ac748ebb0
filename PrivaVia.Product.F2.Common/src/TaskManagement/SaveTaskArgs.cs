using PrivaVia.Product.F2.Common.Extensions;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    /// <summary>
    /// Input for saving a task within a case.
    /// </summary>
    public class SaveTaskArgs
    {
        /// <summary>
        /// Same as the TaskGuideInstanceId
        /// </summary>
        public long TaskId { get; set; }

        public long CaseNodeId { get; set; }
    }

    /// <summary>
    /// Adds nothing to the base result; it is logged as a save.
    /// </summary>
    public class SaveTaskResult : TaskResultBase
    {
        public override TaskGuideLogEntryWriterArgs GetTaskGuideLogEntryWriterArgs(bool suppressAlert)
            => TaskGuideLogEntryWriterArgs(TaskGuideLogType.Save, suppressAlert);
    }
}
