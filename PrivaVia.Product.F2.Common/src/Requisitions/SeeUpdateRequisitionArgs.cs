/*
 * Carries edits a creating unit may make to a requisition after sending it but before the receiver
 * accepts it, plus the deadline and party-access data those edits need. CanUpdate checks that
 * window and the user's unit. SeeUpdateRequisitionResult returns the resulting requisition
 * together with the access outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [DebuggerDisplay("See Requisition [{" + nameof(Id) + "}]")]
    public class SeeUpdateRequisitionArgs: IHasPartiesWithoutAccessArgs, IInternalDeadlineUpdateArgs
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        public long Id { get; set; }
        /// <summary>
        /// Read-only alias of Id; both names always give the same value.
        /// </summary>
        public long RequisitionId => Id;
        public int? ExecutorDocId { get; set; }
        public int? ExecutorMembershipId { get; set; }
        public DateTime? Deadline { get; set; }
        public string Description { get; set; }
        public List<RequisitionTypeDTO> RequisitionTypesChecked { get; set; }
        public List<EsdhParty> Contributors { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedByDocId { get; set; }
        public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
        public DateTime? InternalDeadline { get; set; }
        
        /// <summary>
        /// Allowed only while the requisition is sent but not yet accepted, executed, answered,
        /// approved, retracted or closed, and the dossier is unlocked; checks run in order and the
        /// first failure is returned.
        /// </summary>
        public CanResult CanUpdate(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));

            if (req.Retracted)
                return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));

            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));
            
            if (!req.Sent)
                return CanResult.Failure(_("The requisition cannot be updated because it has not been sent"));
            
            if (req.Seen)
                return CanResult.Failure(_("The requisition cannot be updated because it has been accepted."));

            if (req.Executed)
                return CanResult.Failure(_("The requisition cannot be updated because it has been executed"));

            if (req.RelevantAnswerSent)
                return CanResult.Failure(_("The requisition cannot be updated because an answer has already been sent"));

            if (req.RelevantApprovalApproved)
                return CanResult.Failure(_("The requisition cannot be updated because the answer has already been approved."));

            // Reads CreatedByUnitDocId.Value, so a requisition reaching this point must have a
            // creating unit recorded; a null there throws InvalidOperationException instead of
            // returning a failure.
            if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value))
                return CanResult.Failure(_("You cannot update this requisition because you are not in the creating unit - only users in {0} can update the requisition", req.CreatedByUnitName));

            return CanResult.Success;
        }
    }

    /// <summary>
    /// Returns the requisition DTO after the update together with the outcome for parties without
    /// access.
    /// </summary>
    public class SeeUpdateRequisitionResult: IHasPartiesWithoutAccessResult
    {
        public RequisitionDTO RequisitionDTO { get; set; }
        public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
    }
}
