/*
 * Carries only the integer id of the distribution list to read.
 */
namespace PrivaVia.Product.F2.Common.Teams;

public class GetTeamMembersFromDistributionListArgs
{
    public int Id { get; set; }
}
