/*
 * Names the reply by key and flags whether deletion is permanent.
 */
namespace PrivaVia.F2.Messages.TaskManagement
{
    public class SelfServiceReplyProcessDeletedEvent
    {
        public string ReplyKey { get; set; }
        public bool PermanentDelete { get; set; }
    }
}
