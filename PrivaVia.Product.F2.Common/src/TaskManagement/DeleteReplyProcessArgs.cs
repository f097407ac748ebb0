/*
 * Requests a reply-process delete action for a task in a case, optionally for one record, with
 * alert suppression.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class DeleteReplyProcessArgs
{
    public DeleteReplyProcessActions Action { get; set; }
    public Guid? RecordGuid { get; set; }
    public long TaskId { get; set; }
    public long CaseNodeId { get; set; }
    public bool SuppressAlerts { get; set; }
}
