/*
 * Holds one participant's state in an approval process as a database-mapped row: status, inbox
 * date, who returned the item and at what return progress, instruction, comment, and any
 * impersonating staff id. SetAsRevisor puts the actor into Revising and records the returner and
 * the chosen return progress. Resume is called while Revising: it takes the decision arguments,
 * resets the status to None, clears ReturnersId and stamps the update time. SetReturnersIdToNull
 * clears only the returner link.
 */
using System;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{

    [Relation("ApprovalActor")]
    public class ApprovalActor : IApprover
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public DateTime? InboxDate { get; protected set; }

        public ApprovalStatus ApprovalStatus { get; protected set; }

        public long? ReturnersId { get; protected set; }
        public ReturnProgressEnum? ReturnersReturnProgress { get; protected set; }

        /// <summary>
        /// These fields are not saved is not saved in the database
        /// </summary>
        [Mapping(Field.Ignored)]
        public override int? IApproverDocId { get; }

        public string Instruction { get; protected set; }

        public string Comment { get; protected set; }

        public ReturnProgressEnum? LowerFwdReturnProgress { get; protected set; }

        public DateTime LastUpdated { get; protected set; }
        public long? ImpersonatingStaffId { get; protected set; }

        /// <summary>
        /// Not stored: the mapper fills this from the Employees row whose staffId matches
        /// ImpersonatingStaffId.
        /// </summary>
        [Mapping(Field.Derived, Sql = "Select Name from Employees where staffId=ImpersonatingStaffId")]
        public string ImpersonatingName { get; set; }

        public override bool HasApprover() { return false; }

        public override bool HasInactiveApprover() { return false; }

        /// <summary>
        /// A new actor starts with status None and LastUpdated set to the local clock.
        /// </summary>
        public ApprovalActor()
        {
            ApprovalStatus = ApprovalStatus.None;
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// LowerFwdReturnProgress and Comment are cleared so values from an earlier round are not
        /// carried into the revision. LastUpdated is not changed here.
        /// </summary>
        public void SetAsRevisor(long? returnersId, ReturnProgressEnum? chosenReturnProgress)
        {
            ApprovalStatus = ApprovalStatus.Revising;
            ReturnersId = returnersId;
            ReturnersReturnProgress = chosenReturnProgress;
            LowerFwdReturnProgress = null;
            Comment = null;
        }

        public virtual void SetReturnersIdToNull()
        {
            ReturnersId = null;
            // The comment is dropped only while the actor is PendingReview; in any other status it
            // is kept.
            if (ApprovalStatus == ApprovalStatus.PendingReview) Comment = null;
        }

        /// <summary>
        /// This is called when a revisor sends something back upwards
        /// </summary>
        /// <param name="args"></param>
        /// <param name="impersonatingStaffId"></param>
        public virtual void Resume(ApprovalDecisionArgs args, long? impersonatingStaffId)
        {
            // Resume is valid only from Revising; any other status throws before anything is
            // changed.
            if (ApprovalStatus != ApprovalStatus.Revising) throw new InvalidOperationException("Actor is not currently revising this approval process");

            Comment = args.Comment;
            Instruction = args.Instruction;
            ApprovalStatus = ApprovalStatus.None;

            // Both sides are nullable enums, so the lifted comparison is false when either is null
            // and the check passes; it throws only when both have values and the new level is
            // above ReturnersReturnProgress.
            if (args.LowerFwdReturnProgress > ReturnersReturnProgress) throw new InvalidOperationException("You cannot change the return progress level to a higher level");

            ReturnersId = null;
            LowerFwdReturnProgress = args.LowerFwdReturnProgress;
            LastUpdated = DateTime.Now;
            // Null when the actor acted without impersonation.
            ImpersonatingStaffId = impersonatingStaffId;
        }
    }
}
