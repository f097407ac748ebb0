/*
 * Holds an optional approval template id for setting administrator control after approval. The
 * SetAdministratorControl case passes it to DelayedSetAdministratorControlApprovalProcess.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionSetAdministratorControlArgs : DelayedActionArgs
{
    public long? ApprovalProcessTemplateId { get; set; }
    public bool StartApprovalWithInactiveConfirmed { get; set; }


    public DelayedActionSetAdministratorControlArgs()
    {
    }

    /// <summary>
    /// StartApprovalWithInactiveConfirmed is not a constructor parameter, so it is false unless the
    /// caller sets it after construction.
    /// </summary>
    public DelayedActionSetAdministratorControlArgs(ICurrentUserInformation currentUserInformation, long? approvalProcessTemplateId) : base(currentUserInformation)
    {
        ApprovalProcessTemplateId = approvalProcessTemplateId;
    }
}
