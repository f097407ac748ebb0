/*
 * Stores a copy of one approval step as it stood when a process version was written: sequence
 * number, deadline, visibility profile and case access. It also holds version objects for the
 * step's approvers and info recipients. The constructor copies these from the live ApprovalStep
 * and wraps each approver and recipient in its own version object. SetForeignKey links the step to
 * its process version afterwards. The two lists are not mapped to columns, so they are stored and
 * read apart from the step row. ToDto converts the step and both lists into DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.Versions;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.Versions
{
    /// <summary>
    /// Snapshot of one step of a process version, with its approvers and info recipients.
    /// </summary>
    [Relation("ApprovalStepVersion")]
    public class ApprovalStepVersion
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        /// <summary>
        /// Zero until SetForeignKey is called with the id of the owning process version.
        /// </summary>
        public long ApprovalProcessVersion_Id { get; protected set; }
        public int SequenceNumber { get; protected set; }
        public DateTime? Deadline { get; protected set; }
        public VisibilityProfile VisibilityProfile { get; protected set; }
        public bool CaseAccess { get; protected set; }

        /// <summary>
        /// Ignored by the mapping, so a step read from the database has no approvers until they are
        /// loaded; ToDto needs this list and Recipients to be set.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<ApproverVersion> Approvers { get; set; }

        [Mapping(Field.Ignored)]
        public List<ApprovalInfoRecipientVersion> Recipients { get; set; }

        public ApprovalStepVersion()
        {
        }

        /// <summary>
        /// Takes the step as it stands; the action type of the version is kept on the process
        /// version itself.
        /// </summary>
        public ApprovalStepVersion(ApprovalStep step, ApprovalVersionActionTypes? versionCreatedActionType)
        {
            SequenceNumber = step.SequenceNumber;
            Deadline = step.Deadline;
            VisibilityProfile = step.VisibilityProfile;
            CaseAccess = step.CaseAccess;
            // Cast throws if an item of StepApprovers is not an Approver; each approver becomes
            // its own ApproverVersion, whose step id is set later through its SetForeignKey.
            Approvers = step.StepApprovers.Cast<Approver>().Select(a => new ApproverVersion(a)).ToList();
            Recipients = step.StepRecipients.Cast<ApprovalInfoRecipient>().Select(r => new ApprovalInfoRecipientVersion(r)).ToList();
        }

        public void SetForeignKey(long approvalProcessVersion_Id)
        {
            ApprovalProcessVersion_Id = approvalProcessVersion_Id;
        }

        public ApprovalStepVersionDTO ToDto()
        {
            var dto = new ApprovalStepVersionDTO
                {
                    Id = Id,
                    ApprovalProcessVersion_Id = ApprovalProcessVersion_Id,
                    SequenceNumber = SequenceNumber,
                    Deadline = Deadline,
                    VisibilityProfile = VisibilityProfile,
                    CaseAccess = CaseAccess
                };
            // The DTO's lists are filled with AddRange rather than assigned, so this relies on
            // ApprovalStepVersionDTO creating its Approvers and Recipients lists itself.
            dto.Approvers.AddRange(Approvers.Select(a => a.ToDto()));
            dto.Recipients.AddRange(Recipients.Select(r => r.ToDto()));
            return dto;
        }
    }
}
