using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CleaningLists.ItemDTOs
{
    /// <inheritdoc cref="IEquatable{T}"/>
    /// <inheritdoc cref="ICollectionViewItemIdentifier"/>
    public class CleaningListItemPartyDTO : IEquatable<CleaningListItemPartyDTO>, ICollectionViewItemIdentifier
    {
        /// <summary>
        /// Name of the party
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Document id of the party, 'docId'
        /// </summary>
        public int? DocId { get; set; }

        /// <summary>
        /// Document membership id of the party, 'membershipId'
        /// </summary>
        public int? MembershipId { get; set; }

        /// <summary>
        /// This indicates whether it is a <see cref="PartyType.SFolderResponsible"/> or <see cref="PartyType.LocalEmployee"/>.
        /// </summary>
        public PartyType PartyType { get; set; }

        /// <summary>
        /// DocSearchId of the party
        /// </summary>
        public int PartyNumber { get; set; }

        /// <summary>
        /// Category of the party
        /// </summary>
        public PartyCategory PartyCategory { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CleaningListItemPartyDTO"/> class.
        /// </summary>
        public CleaningListItemPartyDTO(EsdhParty party)
        {
            // party must not be null.
            Name = party.Name;
            // A party without a type is treated as an involved party.
            PartyType = party.Type ?? PartyType.InvolvedParty;
            // A missing DocSearchId becomes 0, so parties without one match each other by name and
            // type alone.
            PartyNumber = party.DocSearchId ?? 0;
            DocId = party.DocId;
            MembershipId = party.MembershipId;
            PartyCategory = party.PartyCategory;
        }

        /// <summary>
        /// Leaves every property at its default: Name and the IDs null, PartyNumber 0, and
        /// PartyType and PartyCategory at their enum defaults.
        /// </summary>
        public CleaningListItemPartyDTO() { }

        /// <summary>
        /// determines if the items potentially expresses the same property, false negatives can occur, true positives can't
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj) => Equals(obj);

        /// <summary>
        /// returns the hashcode for this item
        /// </summary>
        public int GetIdentifier() => GetHashCode();

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            // AreEqual also routes here, so an identifier that is not a party casts to null and
            // compares unequal.
            return Equals(obj as CleaningListItemPartyDTO);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(CleaningListItemPartyDTO other)
        {
            // Identity is name, type and number; DocId, MembershipId and PartyCategory do not take
            // part. Name must not be null on this instance, since Name.Equals is called on it. The
            // string comparison is ordinal and case sensitive.
            return other is not null && Name.Equals(other.Name) && PartyType.Equals(other.PartyType) && PartyNumber.Equals(other.PartyNumber);
        }

        /// <summary>
        /// Determines whether two<see cref="CleaningListItemPartyDTO"/> instances are equal.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are equal, false otherwise.</returns>
        public static bool operator ==(CleaningListItemPartyDTO left, CleaningListItemPartyDTO right)
        {
            return left is null && right is null || left is not null && left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="CleaningListItemPartyDTO"/> instances are different.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns>True if the two instances are different, false otherwise.</returns>
        public static bool operator !=(CleaningListItemPartyDTO left, CleaningListItemPartyDTO right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns the hash code for this object
        /// </summary>
        public override int GetHashCode()
        {
            // Uses the same three fields as Equals. GetIdentifier returns this value, so equal
            // parties share an identifier.
            return HashCodeHelper.CalculateHash(Name, PartyType, PartyNumber);
        }
    }
}
