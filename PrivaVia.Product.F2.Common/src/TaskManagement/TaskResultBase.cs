/*
 * Abstract base for task results. It delegates pending scripts, transactional completion and error
 * messages to an optional related ItemActionsResult, and uses empty or true defaults when that
 * result is absent. It also builds log entry writer arguments tied to either a task guide instance
 * or a case node. Subclasses implement GetTaskGuideLogEntryWriterArgs, and the protected helper is
 * there for that use.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public abstract class TaskResultBase : PendingTaskGuideScriptsResult,
    ICheckTransactionalComplete, IHaveTaskGuideLogEntryWriterArgs
{
    public abstract TaskGuideLogEntryWriterArgs GetTaskGuideLogEntryWriterArgs(
        bool suppressAlert);

    public ItemActionsResult RelatedItemActionsResult { get; set; }

    public List<ActionLogEntryDTO> AlertLogs { get; set; }

    public string QualifiedTaskInfo { get; set; }

    public override List<PendingTaskGuideScript> GetPendingTaskGuideScripts()
    {
        return RelatedItemActionsResult != null
            ? RelatedItemActionsResult.GetPendingTaskGuideScripts()
            : new List<PendingTaskGuideScript>();
    }

    public void SetQualifiedTaskInfo(string taskinfo)
    {
        QualifiedTaskInfo = taskinfo;
    }

    /// <summary>
    /// For example, keys "G1" and "I7" with additional "retry" give "TaskGuideKey: G1, ItemKey: I7,
    /// retry"; a null additional leaves off the trailing part.
    /// </summary>
    public void SetQualifiedTaskInfo(string taskguidekey, string itemKey, string additional = null)
    {
        var taskinfo = $"TaskGuideKey: {taskguidekey}, ItemKey: {itemKey}";
        if (additional is not null)
            taskinfo += $", {additional}";
        QualifiedTaskInfo = taskinfo;
    }

    public bool TransactionalTaskExecution { get; set; }

    /// <summary>
    /// With no related result, the task counts as transactionally complete.
    /// </summary>
    public virtual bool TransactionalComplete()
    {
        return RelatedItemActionsResult?.TransactionalComplete() ?? true;
    }

    public virtual IEnumerable<string> GetErrorMessages()
    {
        return RelatedItemActionsResult?.GetErrorMessages() ??
               Enumerable.Empty<string>();
    }

    public long? CaseNodeId { get; set; }
    public long? TaskGuideInstanceId { get; set; }

    /// <summary>
    /// TaskGuideInstanceId takes precedence over CaseNodeId; when neither is set, the arguments
    /// carry no source id.
    /// </summary>
    protected TaskGuideLogEntryWriterArgs TaskGuideLogEntryWriterArgs(
        TaskGuideLogType logType, bool suppressAlert)
    {
        var result =
            new TaskGuideLogEntryWriterArgs(logType, suppressAlert);
        if (TaskGuideInstanceId.HasValue)
            result = result.FromTaskGuideInstanceId(TaskGuideInstanceId.Value);
        else if (CaseNodeId.HasValue)
            result = result.FromCaseNodeId(CaseNodeId.Value);
        return result;
    }
}
