/*
 * Stores CreateSecurityGroupThroughApprovalArgs with the requesting user. After approval, the
 * CreateSecurityGroup case reads it back and calls SecurityGroupService.DelayedCreateSecurityGroup
 * while impersonating that user.
 */
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.SecurityGroups;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionCreateSecurityGroupArgs : DelayedActionArgs
{
    public CreateSecurityGroupThroughApprovalArgs CreateArgs { get; set; }

    public DelayedActionCreateSecurityGroupArgs()
    {
    }

    public DelayedActionCreateSecurityGroupArgs(ICurrentUserInformation currentUserInformation, CreateSecurityGroupThroughApprovalArgs createArgs) : base(currentUserInformation)
    {
        CreateArgs = createArgs;
    }
}
