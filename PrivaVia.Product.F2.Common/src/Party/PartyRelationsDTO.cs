/*
 * A node in a tree of party relations: it holds a party, its relation type and flags, and child
 * nodes in Relations.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Party
{
    public class PartyRelationsDTO
    {
        public EsdhParty PartyInfo { get; set; }
        public string DisplayTitle { get; set; }
        public string CPR { get; set; }
        public PartyRelationType RelationType { get; set; }
        public bool IsRootRelation { get; set; }
        public bool IsSecondOccurence { get; set; }
        public List<PartyRelationsDTO> Relations { get; set; }

        /// <summary>
        /// Relations starts as an empty list, so children can be added without a null check.
        /// </summary>
        public PartyRelationsDTO() { Relations = new List<PartyRelationsDTO>(); }
    }
}
