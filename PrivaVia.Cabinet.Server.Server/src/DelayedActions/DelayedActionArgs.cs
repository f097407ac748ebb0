using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public abstract class DelayedActionArgs
{
    /// <summary>
    /// Saved at submission time so the action can later run impersonating the submitter rather than
    /// the approver.
    /// </summary>
    public int ExecutingUserId { get; set; }
    public int ExecutingUserOrgId { get; set; }

    public DelayedActionArgs()
    {

    }

    public DelayedActionArgs(ICurrentUserInformation currentUserInformation)
    {
        ExecutingUserId = currentUserInformation.CurrentUserId;
        // The organization id is stored as a plain int so it serializes alongside the user id.
        ExecutingUserOrgId = currentUserInformation.CurrentOrganizationId;
    }

    /// <summary>
    /// Resolves the full user info when the action executes, not when it is stored.
    /// </summary>
    public EsdhUserInfo GetExecutingUserInfo()
    {
        return UserHelper.GetCompleteUserInfo(ExecutingUserId, ExecutingUserOrgId);
    }
}
