/*
 * Carries only an optional approval template id and the requesting user. Once approved, the
 * SetOnBehalfOfControl case calls
 * AdministratorControlService.DelayedSetOnBehalfOfControlApprovalProcess with it under that user's
 * identity.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionSetOnBehalfOfControlArgs : DelayedActionArgs
{
    public long? ApprovalProcessTemplateId { get; set; }

    public DelayedActionSetOnBehalfOfControlArgs()
    {
    }

    public DelayedActionSetOnBehalfOfControlArgs(ICurrentUserInformation currentUserInformation, long? approvalProcessTemplateId) : base(currentUserInformation)
    {
        ApprovalProcessTemplateId = approvalProcessTemplateId;
    }
}
