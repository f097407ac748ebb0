/*
 * Carries a requisition id and a nullable new internal deadline, and CanUpdate decides whether it
 * may be changed. It needs an unlocked dossier and a requisition that is not retracted, closed,
 * answered, approved or executed. Unlike the forced receiver change, it does not require the
 * requisition to be sent or seen, nor the user to be in a given unit.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class InternalDeadlineUpdateArgs : IInternalDeadlineUpdateArgs
    {
        protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }
        public DateTime? InternalDeadline { get; set; }

        public CanResult CanUpdate(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));
            if (req.Retracted)
                return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));

            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));

            if (req.RelevantAnswerSent)
                return CanResult.Failure(_("The requisition cannot be updated because an answer has already been sent"));

            if (req.RelevantApprovalApproved)
                return CanResult.Failure(_("The requisition cannot be updated because the answer has already been approved."));
             
            if (req.Executed)
                return CanResult.Failure(_("The requisition cannot be updated because it has already been executed"));

            return CanResult.Success;
        }
    }
}
