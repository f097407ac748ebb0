/*
 * Looks up a team by an optional document id, null by default.
 */
namespace PrivaVia.Product.F2.Common.Teams;

public class GetTeamArgs
{
    public int? TeamDocId { get; set; } = null;
}
