/*
 * Carries the requisition id and the user's confirmation for removing an answer. The static
 * CanRemoveAnswer needs no instance and allows removal only on an unlocked dossier, for an
 * unassessed requisition that has an answer. The user must be in the creating, return-to or
 * receiver unit, or be the executor.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class RemoveRequisitionAnswerArgs : IUserConfirmationArgs
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }
        public bool Confirmed { get; set; }

        public static CanResult CanRemoveAnswer(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition answer cannot be removed because the dossier is locked."));
            if (req.Assessed)
                return CanResult.Failure(_("The requisition answer cannot be removed because the requisition has been assessed."));
            if(!req.AnswerCreated)
                return CanResult.Failure(_("The requisition answer cannot be removed because no answer has been associated to the requisition."));
            // Fails only when all four memberships fail; the executor test runs only when
            // ExecutorDocId has a value.
            if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId) && !RequisitionSharedHelper.IsInUnit(req.ReturnToUnitDocId)
                && !RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId) && (!req.ExecutorDocId.HasValue || !RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)))
            {
                return CanResult.Failure(_("The requisition answer cannot be remove because you are not the executor or in the creator's, return-to's or receiver's unit."));
            }

            return CanResult.Success;
        }
    }
}
