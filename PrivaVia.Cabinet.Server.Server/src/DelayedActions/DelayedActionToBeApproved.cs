/*
 * A database row linking an approval process to the action to run when it is accepted.
 * DelayedActionType selects the case in ExecuteAction, and DelayedActionAsJson holds the
 * serialized arguments that ExecuteAction reads back.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

[Relation("DelayedActionToBeApproved")]
public sealed class DelayedActionToBeApproved
{
    /// <summary>
    /// The database generates the Id on insert, so new rows are created with it left at its
    /// default.
    /// </summary>
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }

    public long ApprovalProcessId { get; set; }
    public string DelayedActionAsJson { get; set; }
    public DelayedActionType DelayedActionType { get; set; }

    public DelayedActionToBeApproved()
    {
    }

    public DelayedActionToBeApproved(long approvalProcessId, DelayedActionType delayedAction, string jsonArgs)
    {
        ApprovalProcessId = approvalProcessId;
        DelayedActionType = delayedAction;
        DelayedActionAsJson = jsonArgs;
    }
}
