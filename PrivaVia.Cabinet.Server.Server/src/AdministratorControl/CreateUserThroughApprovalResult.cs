/*
 * Holds the single EsdhParty returned as the result of creating a user through approval.
 */
#region

using PrivaVia.Product.F2.Common;

#endregion

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl;

public class CreateUserThroughApprovalResult
{
    public EsdhParty Party { get; set; }
}
