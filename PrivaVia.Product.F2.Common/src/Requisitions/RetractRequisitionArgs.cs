/*
 * Holds the input for retracting a requisition (who, when, why) and checks whether retraction is
 * allowed right now. CanRetract runs a fixed chain of guards against the requisition's current
 * state and returns the first failing reason, localized, or success.
 */
using System;
using System.Diagnostics;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [DebuggerDisplay("Retract Requisition [{" + nameof(RequisitionId) + "}]")]
    public class RetractRequisitionArgs
    {
        /// <summary>
        /// Localizer shorthand; each failure message passes through it, with {0} placeholders
        /// filled from the extra arguments.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        public long RequisitionId { get; set; }
        public DateTime? RetractedDate { get; set; }
        public int? RetractedByDocId { get; set; }
        public int? RetractedByMembershipId { get; set; }
        public string Comment { get; set; }
        

        /// <summary>
        /// Retraction is open only for a sent requisition that nobody has answered, approved,
        /// executed or closed, and only to users in the creating unit. The lock check comes first,
        /// so a locked dossier reports that reason even when other checks would also fail.
        /// </summary>
        public CanResult CanRetract(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be retracted because the dossier is locked."));
            
            if (req.Retracted)
                return CanResult.Failure(_("The requisition cannot be retracted because it has already been retracted"));

            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be retracted because it has already been closed."));

            if (!req.Sent)
                return CanResult.Failure(_("The requisition cannot be retracted because it has not been sent"));

            if (req.RelevantAnswerSent)
                return CanResult.Failure(_("The requisition cannot be retracted because an answer has already been sent"));

            if (req.RelevantApprovalApproved)
                return CanResult.Failure(_("The requisition cannot be retracted because the answer has already been approved."));

            if (req.Executed)
                return CanResult.Failure(_("The requisition cannot be retracted because it has been executed"));

            if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId))
                return CanResult.Failure(_("You cannot retract this requisition because you are not in the creating unit - only users in {0} can retract the requisition", req.CreatedByUnitName));

            return CanResult.Success;
        }
    }
}
