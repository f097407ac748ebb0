/*
 * Keeps a copy of one approver of a step as it stood when a version was written. It holds the
 * shared actor fields copied by the base constructor, plus the approver's node-party id and
 * decision date. SetForeignKey ties the row to its ApprovalStepVersion once that step's id exists.
 * Name, DocId and Initials are filled by the mapping on read from NodeParty and UserDetails and
 * are never written. ToDto gives the form the client receives.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.Versions;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.Versions
{
    /// <summary>
    /// Snapshot of one approver of a step taken when a version is written, joined to its
    /// ApprovalActorVersion row through ApprovalActorVersion_Id.
    /// </summary>
    [Relation("ApproverVersion", BaseTypeRelationColumn = "ApprovalActorVersion_Id")]
    public class ApproverVersion : ApprovalActorVersion
    {
        /// <summary>
        /// Id of the owning step version; it stays 0 until SetForeignKey runs.
        /// </summary>
        public long ApprovalStepVersion_Id { get; protected set; }

        public long? ApproverNodePartyId { get; protected set; }

        /// <summary>
        /// Copied from the live approver as it stood; nullable.
        /// </summary>
        public DateTime? DecisionDate { get; protected set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select Name from NodeParty where id=ApproverNodePartyId")]
        public string Name { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select docId from NodeParty where id=ApproverNodePartyId")]
        public int? DocId { get; set; }

        /// <summary>
        /// Looks up the user whose id is the party's docId, so it is null when UserDetails has no
        /// such row.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select initials from UserDetails where userId=(select docId from NodeParty where id=ApproverNodePartyId)")]
        public string Initials { get; set; }

        public ApproverVersion()
        {
        }

        /// <summary>
        /// The base copies the shared actor fields; the party id and decision date are taken from
        /// the approver itself.
        /// </summary>
        public ApproverVersion(Approver approver) : base(approver)
        {
            ApproverNodePartyId = approver.ApproverNodePartyId;
            DecisionDate = approver.DecisionDate;
        }

        public void SetForeignKey(long approvalStepVersion_Id)
        {
            ApprovalStepVersion_Id = approvalStepVersion_Id;
        }

        public ApproverVersionDTO ToDto()
        {
            // DisplayTitle repeats Name, and Initials come from FormatInitials applied to the
            // derived initials and the name.
            return new ApproverVersionDTO
                {
                    Id = Id,
                    ApprovalStatus = ApprovalStatus,
                    ApprovalStepVersion_Id = ApprovalStepVersion_Id,
                    ApproverNodePartyId = ApproverNodePartyId,
                    DecisionDate = DecisionDate,
                    ActorDocId = DocId,
                    Name = Name,
                    DisplayTitle = Name,
                    Initials = ApprovalProcessHelper.FormatInitials(Initials, Name),
                    ImpersonatingName = ImpersonatingName
                };
        }
    }
}
