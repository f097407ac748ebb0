/*
 * Identifies a user by DocId plus an optional MembershipId, with value equality and hashing over
 * both, so references can be compared or used as dictionary keys.
 */
#nullable enable

using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Party;

public class UserReference
{
    public int DocId { get; set; }
    public int? MembershipId { get; set; }

    public UserReference() { }

    public UserReference(int docId, int? membershipId)
    {
        DocId = docId;
        MembershipId = membershipId;
    }

    /// <summary>
    /// Reading Value on the nullable DocId throws InvalidOperationException when the party has no
    /// DocId.
    /// </summary>
    public UserReference(EsdhParty party) : this(party.DocId!.Value, party.MembershipId) { }

    /// <summary>
    /// True only when DocId and MembershipId both match; a null MembershipId equals only another
    /// null, and null or any other type gives false.
    /// </summary>
    public override bool Equals(object obj)
    {
        var other = obj as UserReference;
        if (other is not null) return (DocId == other.DocId) && (MembershipId == other.MembershipId);

        return false;
    }

    public override int GetHashCode() => HashCodeHelper.CalculateHash(DocId, MembershipId);
}
#nullable restore
