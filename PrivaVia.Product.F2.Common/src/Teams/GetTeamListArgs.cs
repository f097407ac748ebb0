/*
 * Filters teams by a title substring and by optional member or admin user ids.
 */
namespace PrivaVia.Product.F2.Common.Teams;

public class GetTeamListArgs
{
    public string TeamTitleSubstring { get; set; }
    public int? TeamMemberUserDocId { get; set; }
    public int? TeamAdminUserDocId { get; set; }
}
