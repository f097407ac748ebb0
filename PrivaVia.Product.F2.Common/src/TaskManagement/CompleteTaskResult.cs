/*
 * Result of completing or reopening a task, able to build its task-guide log entry.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class CompleteTaskResult : TaskResultBase
{
    public bool IsComplete { get; set; }
    public long? TaskId { get; set; }
    public string ItemKey { get; set; }

    public override TaskGuideLogEntryWriterArgs GetTaskGuideLogEntryWriterArgs(bool suppressAlert)
    {
        // IsComplete false is logged as UnComplete.
        var writer = TaskGuideLogEntryWriterArgs(IsComplete ? TaskGuideLogType.Complete : TaskGuideLogType.UnComplete, suppressAlert);
        // ItemKey wins over TaskId, and with both null the entry names no task. Example: with
        // ItemKey "A" and TaskId 5, only "A" is attached.
        if (ItemKey is not null)
            writer = writer.WithTask(ItemKey);
        else if (TaskId is not null)
            writer = writer.WithTask(TaskId.Value);
        return writer;
    }
}
