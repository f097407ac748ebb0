/*
 * Maps a meeting participant, given either as a party document or as a membership, plus a
 * cancelled flag. The display text is computed in SQL. Equality and hashing depend only on the two
 * party ids.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [Relation("MeetingParticipant")]
    public class MeetingParticipant
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        [Mapping(ColumnName = "Meeting_Id")]
        public long MeetingId { get; set; }

        [Mapping(ColumnName = "PartyDoc_Id")]
        public int? PartyDocId { get; set; }

        [Mapping(ColumnName = "PartyMembership_Id")]
        public int? PartyMembershipId { get; set; }

        /// <summary>
        /// Computed by the query: with a membership id it gives the user title followed by the
        /// organisation title in parentheses, otherwise the organisation title found by
        /// PartyDoc_Id.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"SELECT TOP 1 (CASE WHEN PartyMembership_Id is not Null
                                                       THEN (SELECT usr.docTitle + ' (' + organization.docTitle + ')' 
                                                               FROM [User] AS usr
                                                               JOIN Membership AS mbr 
                                                                 ON usr.StaffId = mbr.StaffId
                                                               JOIN Organization 
                                                                 ON orgId = organizationId
                                                              WHERE mbr.Id = PartyMembership_Id)
                                                       ELSE (SELECT doctitle 
                                                               FROM Organization 
                                                              WHERE organizationId=PartyDoc_Id)
                                                  END) AS PartyAsString
                                      FROM Nodeparty")]
        public string StringRepresentation { get; set; }

        public bool Cancelled { get; set; }

        public MeetingParticipant()
        {
        }

        public MeetingParticipant(int? partyDocId, int? partyMembershipId, bool cancelled)
        {
            PartyDocId = partyDocId;
            PartyMembershipId = partyMembershipId;
            Cancelled = cancelled;
        }

        /// <summary>
        /// Id and Cancelled are ignored, so a cancelled and an active entry for the same party are
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            MeetingParticipant object2 = obj as MeetingParticipant;
            return object2 != null && object2.PartyDocId == PartyDocId && object2.PartyMembershipId == PartyMembershipId;
        }

        /// <summary>
        /// An absent id hashes to 0, so (5, null) and (null, 5) both give 5; they collide but are
        /// not equal.
        /// </summary>
        public override int GetHashCode()
        {
            return PartyDocId.GetHashCode() + PartyMembershipId.GetHashCode();
        }
    }
}
