/*
 * A user's membership in a team: user id and name, membership id, trust code and name, and team
 * id. The empty constructor leaves the numbers at 0 and the strings null.
 */
namespace PrivaVia.Product.F2.Common.Teams;

public class TeamParty
{
    public int UserId { get; set; }
    public string UserName { get; set; }
    public int MembershipId { get; set; }
    public int TrustCode { get; set; }
    public string TrustName { get; set; }
    public int TeamId { get; set; }

    public TeamParty(int userId, string userName, int membershipId, int trustCode, string trustName, int teamId)
    {
        UserId = userId;
        UserName = userName;
        MembershipId = membershipId;
        TrustCode = trustCode;
        TrustName = trustName;
        TeamId = teamId;
    }

    public TeamParty() { }
}
