/*
 * Wraps SaveDesignModeChangesToProcessArgs with the requesting user. The
 * UpdateApprovalTemplateInUse case passes it to
 * ApprovalProcessService.DelayedUpdateApprovalProcessTemplate while impersonating that user.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionUpdateApprovalTemplateInUseArgs : DelayedActionArgs
{
    public SaveDesignModeChangesToProcessArgs SaveArgs { get; set; }

    public DelayedActionUpdateApprovalTemplateInUseArgs()
    {
    }

    public DelayedActionUpdateApprovalTemplateInUseArgs(ICurrentUserInformation currentUserInformation, SaveDesignModeChangesToProcessArgs saveArgs) : base(currentUserInformation)
    {
        SaveArgs = saveArgs;
    }
}
