/*
 * Holds the target of a forced receiver change on a requisition: an id, an optional receiver
 * document or membership id, and who it is visible for. CanUpdate decides whether the current user
 * may apply it by running an ordered chain of guards, each returning a localized failure on the
 * first match. Success needs an unlocked dossier and a requisition that is not external,
 * retracted, closed, executed, answered or approved. The requisition must also be sent and seen,
 * and the user must be in its creating unit.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class ForcedChangeReceiverRequisitionArgs
    {
        /// <summary>
        /// Shared localizer that builds each failure message, filling placeholders such as {0} from
        /// the extra arguments.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long Id { get; set; }
        public int? ReceiverDocId { get; set; }
        public int? ReceiverMembershipId { get; set; }
        

        public VisibleForTypes VisibleFor { get; set; }

        /// <summary>
        /// Guard order decides which reason is reported, so a retracted requisition in a locked
        /// dossier reports the lock.
        /// </summary>
        public CanResult CanUpdate(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));
            if (req.IsExternalRequisition)
                // This can actually happen, if you change it to no longer be external. (since the external requisition is not updated by the program, only on an ExternalMessageIn).
                return CanResult.Failure(_("The requisition receiver cannot be changed on an external requisition."));
            if(req.Retracted)
                return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));
            
            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));
              
            if(!req.Sent)
                return CanResult.Failure(_("The requisition cannot be updated because it has not been sent"));
            if(!req.Seen)
                return CanResult.Failure(_("The requisition cannot be updated because it has not been accepted"));
            if (req.Executed)
                return CanResult.Failure(_("The requisition cannot be updated because it has been executed"));
              
            if (req.RelevantAnswerSent)
                return CanResult.Failure(_("The requisition cannot be updated because an answer has been sent"));
           
            if (req.RelevantApprovalApproved)
                return CanResult.Failure(_("The requisition cannot be updated because an answer has been approved"));
                
            // CreatedByUnitDocId must have a value here, because reading .Value on a null nullable
            // throws InvalidOperationException before the unit check runs.
            if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value))
                return CanResult.Failure(_("You cannot update this requisition because you are not in the creating unit - only users in {0} can update the requisition" , req.CreatedByUnitName));

            return CanResult.Success;
        }
    }
}
