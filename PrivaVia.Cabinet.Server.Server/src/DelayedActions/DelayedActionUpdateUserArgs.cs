/*
 * Holds the party, memberships, login, access limit and controlled membership for a user update
 * that waits for approval. The UpdateUser case reads it back and calls
 * UserHandler.DelayedUpdateUser as the requesting user.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions;

public class DelayedActionUpdateUserArgs : DelayedActionArgs
{
    public EsdhParty UserAsParty { get; set; }
    public List<MembershipObject> Memberships { get; set; }
    public string Login { get; set; }
    public bool LimitedUserAccess { get; set; }
    public ControlledMembership ControlledMembership { get; set; }

    public DelayedActionUpdateUserArgs() { }

    /// <summary>
    /// Assigns the arguments as given, without copying or validation. The base constructor has
    /// already recorded CurrentUserId and CurrentOrganizationId before these lines run.
    /// </summary>
    public DelayedActionUpdateUserArgs(
        ICurrentUserInformation currentUserInformation, 
        EsdhParty userAsParty, 
        List<MembershipObject> memberships, 
        string login, 
        bool limitedUserAccess, 
        ControlledMembership controlledMembership)
        : base(currentUserInformation)
    {
        UserAsParty = userAsParty;
        Memberships = memberships;
        Login = login;
        LimitedUserAccess = limitedUserAccess;
        ControlledMembership = controlledMembership;
    }
}
