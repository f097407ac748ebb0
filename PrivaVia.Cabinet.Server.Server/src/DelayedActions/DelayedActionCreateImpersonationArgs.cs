/*
 * Wraps CreateImpersonationArgs with the requesting user, so the CreateOnBehalfOf case can pass
 * them to AdministratorControlService.DelayedCreateOnBehalfOf as that user.
 */
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Impersonation;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionCreateImpersonationArgs : DelayedActionArgs
{
    public CreateImpersonationArgs CreateArgs { get; set; }

    public DelayedActionCreateImpersonationArgs()
    {
    }

    public DelayedActionCreateImpersonationArgs(ICurrentUserInformation currentUserInformation, CreateImpersonationArgs createArgs) : base(currentUserInformation)
    {
        CreateArgs = createArgs;
    }
}
