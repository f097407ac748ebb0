/*
 * Extends the party grid row with a relation Type, the party's Id and its doc search id. Type
 * becomes part of equality, of the hash and of the identifier.
 */
using System;
using PrivaVia.F2.CSearch.Common;

namespace PrivaVia.Product.F2.Common.Party
{
    [Serializable]
    public class RelatedPartiesGridItemDTO : PartyGridItemDTO, ICollectionViewItemIdentifier
    {
        public string Type { get; set; }

        public long PartyId { get; set; }

        public int? PartySearchId { get; set; }

        public RelatedPartiesGridItemDTO() { }

        /// <summary>
        /// Passes the party's own restriction check to the base constructor; p.Id must have a
        /// value, since Value is read directly.
        /// </summary>
        public RelatedPartiesGridItemDTO(EsdhParty p, string type) : base(p, p.CurrentUserHasRestrictedAccessToParty())
        {
            PartyId = p.Id.Value;
            PartySearchId = p.DocSearchId;
            Type = type;
        }

        public override bool Equals(object obj)
        {
            var item = obj as RelatedPartiesGridItemDTO;
            if (item == null)
                return false;

            return base.Equals(obj) && Type == ((RelatedPartiesGridItemDTO)obj).Type;
        }

        /// <summary>
        /// The hash and the identifier are built from Type, DocId and MembershipId only. Unlike the
        /// base class, they ignore search template values and are not cached. Example: Type "X",
        /// DocId 5 and MembershipId 3 hash the string "X_5_3".
        /// </summary>
        public override int GetHashCode()
        {
            return $"{Type}_{DocId}_{MembershipId}".GetHashCode();
        }

        public override int GetIdentifier()
        {
            return $"{Type}_{DocId}_{MembershipId}".GetHashCode();
        }
    }
}
