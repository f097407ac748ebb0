/*
 * Result of a reply-process delete, logged as DeleteReplyKey.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class DeleteReplyProcessResult : TaskResultBase
{
    public long? TaskId { get; set; }
    public string ItemKey { get; set; }

    public override TaskGuideLogEntryWriterArgs GetTaskGuideLogEntryWriterArgs(bool suppressAlert)
    {
        var writer = TaskGuideLogEntryWriterArgs(TaskGuideLogType.DeleteReplyKey, suppressAlert);
        // ItemKey is preferred over TaskId when naming the task; if both are null, the entry
        // carries no task.
        if (ItemKey is not null)
            writer = writer.WithTask(ItemKey);
        else if (TaskId is not null)
            writer = writer.WithTask(TaskId.Value);
        return writer;
    }
}
