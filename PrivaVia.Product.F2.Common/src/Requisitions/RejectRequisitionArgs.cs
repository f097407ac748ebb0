using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    /// <summary>
    /// Arguments for rejecting a requisition with a comment.
    /// </summary>
    public class RejectRequisitionArgs
    {
        protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Lock, retraction and closure block a rejection, and only those involved in the
        /// requisition may reject it; sending is not checked.
        /// </summary>
        public CanResult CanReject(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked)
            {
                return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));    
            }
            if (req.Retracted)
            {
                return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));
            }
            if (req.Assessed)
            {
                return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));
            }
            // Membership in the creating, receiving or return-to unit, or being the executor, is enough.
            if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId) && !RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId)
                && !RequisitionSharedHelper.IsInUnit(req.ReturnToUnitDocId) && (!req.ExecutorDocId.HasValue || !RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)))
            {
                return CanResult.Failure(_("You cannot reject this requisition because you are not the executor or in the creator's, return-to's or receiver's unit."));
            }
             
            return CanResult.Success;
        }
    }
}
