/*
 * Keeps the DeleteTemplateArgs for deleting an approval template that is in use. After approval it
 * runs through ApprovalProcessService.DelayedDeleteTemplate as the user who asked for it.
 */
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionDeleteApprovalTemplateInUseArgs : DelayedActionArgs
{
    public DeleteTemplateArgs DeleteArgs { get; set; }

    public DelayedActionDeleteApprovalTemplateInUseArgs()
    {
    }

    public DelayedActionDeleteApprovalTemplateInUseArgs(ICurrentUserInformation currentUserInformation, DeleteTemplateArgs deleteArgs) : base(currentUserInformation)
    {
        DeleteArgs = deleteArgs;
    }
}
