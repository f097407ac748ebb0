using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionToBeApprovedHandler
{
    private GenericHandler<DelayedActionToBeApproved> Handler { get; } = new GenericHandler<DelayedActionToBeApproved>();
    public int Create(DelayedActionToBeApproved delayedActionToBeApproved)
    {
        return (int)Handler.Create(delayedActionToBeApproved);
    }

    /// <summary>
    /// Returns null when no row exists. If there are several rows, only the first one read is
    /// returned.
    /// </summary>
    public DelayedActionToBeApproved GetFromApprovalProcessId(long approvalProcessId)
    {
        return Handler.Read("ApprovalProcessId = @param1", approvalProcessId)
            .FirstOrDefault();
    }

    /// <summary>
    /// A check if a approval process has a delayed action to be done or is it a normal approval request.
    /// </summary>
    /// <param name="approvalProcessId">Approval process id</param>
    /// <returns>If there is an delayed action for an approval.</returns>
    public bool DelayedActionForApprovalExists(long approvalProcessId)
    {
        var parameters = new Dictionary<string, object>
        {
            { "@approvalProcessId", approvalProcessId }
        };

        // Uses >= 1 so the check still holds if duplicate rows exist for one approval process.
        return Handler.ExistsWhere("ApprovalProcessId = @approvalProcessId", parameters) >= 1;
    }

    public void Delete(long approvalProcessId)
    {
        // Removes every row for the approval process, not only the first.
        Handler.Delete("ApprovalProcessId = @param1", approvalProcessId);
    }
}
