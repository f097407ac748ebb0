/*
 * Carries what a task guide log entry needs. The log type and alert suppression come from the
 * constructor, and optional context is added through fluent methods. Each method assigns to the
 * instance it is called on and returns that instance, so calls chain. Paired setters keep
 * alternatives exclusive: case node versus guide instance, task id versus item key, and action id
 * versus action title. The task and action setters ignore null and keep earlier values.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class TaskGuideLogEntryWriterArgs
    {
        public TaskGuideLogType LogType { get; }
        public bool SuppressAlert { get; }

        public TaskGuideLogEntryWriterArgs(TaskGuideLogType logType, bool suppressAlert)
        {
            LogType = logType;
            SuppressAlert = suppressAlert;
        }

        /// <summary>
        /// Set only through FromCaseNodeId and FromTaskGuideInstanceId, which clear each other, so
        /// the last call decides which id is present.
        /// </summary>
        public long? CaseNodeId { get; private set; }
        public long? TaskGuideInstanceId { get; private set; }

        public TaskGuideLogEntryWriterArgs FromCaseNodeId(long caseNodeId)
        {
            var clone = this;
            clone.CaseNodeId = caseNodeId;
            clone.TaskGuideInstanceId = null;
            return clone;
        }

        public TaskGuideLogEntryWriterArgs FromTaskGuideInstanceId(long taskGuideInstanceId)
        {
            var clone = this;
            clone.CaseNodeId = null;
            clone.TaskGuideInstanceId = taskGuideInstanceId;
            return clone;
        }

        public long? TaskId { get; private set; }
        public string ItemKey { get; private set; }

        /// <summary>
        /// A null id leaves TaskId and ItemKey unchanged, while a value sets TaskId and clears
        /// ItemKey; for example, WithTask("A") then WithTask(5) leaves TaskId 5 and no key.
        /// </summary>
        public TaskGuideLogEntryWriterArgs WithTask(long? taskId)
        {
            var clone = this;
            if (taskId.HasValue)
            {
                clone.TaskId = taskId.Value;
                clone.ItemKey = null;
            }
            return clone;
        }

        public TaskGuideLogEntryWriterArgs WithTask(string itemKey)
        {
            var clone = this;
            if (itemKey != null)
            {
                clone.TaskId = null;
                clone.ItemKey = itemKey;
            }
            return clone;
        }

        public long? ActionId { get; private set; }
        public string ActionTitle { get; private set; }

        /// <summary>
        /// Follows the same rule as WithTask: a null id changes nothing, otherwise ActionId
        /// replaces any ActionTitle, and WithAction(string) does the reverse.
        /// </summary>
        public TaskGuideLogEntryWriterArgs WithAction(long? actionId)
        {
            var clone = this;
            if (actionId.HasValue)
            {
                clone.ActionId = actionId.Value;
                clone.ActionTitle = null;
            }
            return clone;
        }

        public TaskGuideLogEntryWriterArgs WithAction(string actionTitle)
        {
            var clone = this;
            if (actionTitle != null)
            {
                clone.ActionId = null;
                clone.ActionTitle = actionTitle;
            }
            return clone;
        }

        public System.Guid? ExtensionRowId { get; private set; }
        public bool ShowRowNumber { get; private set; }

        /// <summary>
        /// Always sets both values; unlike the task and action setters, it has no null case.
        /// </summary>
        public TaskGuideLogEntryWriterArgs WithRecord(System.Guid extensionRowId, bool showRowNumber)
        {
            var clone = this;
            clone.ExtensionRowId = extensionRowId;
            clone.ShowRowNumber = showRowNumber;
            return clone;
        }
    }
}
