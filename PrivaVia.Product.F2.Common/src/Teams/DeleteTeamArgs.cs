/*
 * Names a team by document id, with optional save arguments that default to null.
 */
namespace PrivaVia.Product.F2.Common.Teams;

public class DeleteTeamArgs
{
    public int TeamDocId { get; set; }
    public SaveTeamArgs SaveTeamArgs { get; set; } = null;
}
