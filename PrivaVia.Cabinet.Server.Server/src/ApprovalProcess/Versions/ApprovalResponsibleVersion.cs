/*
 * Records who was responsible for an approval process when a version of it is written. The row is
 * keyed both to its ApprovalActorVersion base row and to its process version. The base constructor
 * copies the shared actor fields from the live ApprovalResponsible, and this constructor adds the
 * node-party id. SetForeignKey then links the row to its process version. Name, DocId and Initials
 * are never written: the mapping fills them on read from NodeParty and UserDetails through
 * ResponsibleNodePartyId. ToDto turns the row into the form the client receives.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.Versions;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.Versions
{
    /// <summary>
    /// Snapshot of the process responsible taken when a version is written, joined to its
    /// ApprovalActorVersion row through ApprovalActorVersion_Id.
    /// </summary>
    [Relation("ApprovalResponsibleVersion", BaseTypeRelationColumn = "ApprovalActorVersion_Id")]
    public class ApprovalResponsibleVersion : ApprovalActorVersion
    {
        /// <summary>
        /// Id of the owning process version; it is set only through SetForeignKey, so it is 0 until
        /// that call.
        /// </summary>
        public long ApprovalProcessVersion_Id { get; protected set; }

        /// <summary>
        /// Nullable; with no party the three derived columns below all read back as null.
        /// </summary>
        public long? ResponsibleNodePartyId { get; protected set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select Name from NodeParty where id=ResponsibleNodePartyId")]
        public string Name { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select docId from NodeParty where id=ResponsibleNodePartyId")]
        public int? DocId { get; set; }

        /// <summary>
        /// Goes from the party to its docId and then to the user with that id, so it holds a value
        /// only when UserDetails has a row for that docId.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select initials from UserDetails where userId=(select docId from NodeParty where id=ResponsibleNodePartyId)")]
        public string Initials { get; set; }

        public ApprovalResponsibleVersion()
        {
        }

        /// <summary>
        /// The base copies the shared actor fields from the responsible; the party id is passed in
        /// separately rather than read from it.
        /// </summary>
        public ApprovalResponsibleVersion(ApprovalResponsible responsible, long? responsibleNodePartyId) : base(responsible)
        {
            ResponsibleNodePartyId = responsibleNodePartyId;
        }

        public void SetForeignKey(long approvalProcessVersion_Id)
        {
            ApprovalProcessVersion_Id = approvalProcessVersion_Id;
        }

        public ApprovalResponsibleVersionDTO ToDto()
        {
            // DisplayTitle repeats Name, and Initials are built by FormatInitials from the derived
            // initials together with the name.
            return new ApprovalResponsibleVersionDTO
                {
                    Id = Id,
                    ApprovalStatus = ApprovalStatus,
                    ApprovalProcessVersion_Id = ApprovalProcessVersion_Id,
                    ResponsibleNodePartyId = ResponsibleNodePartyId,
                    ActorDocId = DocId,
                    Name = Name,
                    DisplayTitle = Name,
                    Initials = ApprovalProcessHelper.FormatInitials(Initials, Name),
                    ImpersonatingName = ImpersonatingName
                };
        }
    }
}
