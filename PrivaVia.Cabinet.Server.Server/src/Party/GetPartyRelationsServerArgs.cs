/*
 * Party-relations arguments extended with a visited relation level, starting at zero.
 */
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Cabinet.Server.Server.Party
{
    public class GetPartyRelationsServerArgs : GetPartyRelationsArgs
    {
        public int RelationLevelVisited { get; set; } = 0;
    }
}
