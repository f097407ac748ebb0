/*
 * Carries a receiver's assessment, an optional assessment enum item id and a comment. CanAssess
 * allows it only on an unlocked dossier, for a sent requisition, and for a user in the receiver
 * unit.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class ReceiverAssessRequisitionArgs
    {
        protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }
        public int? AssessmentEnumTypeItemId { get; set; }
        public string AssessedComment { get; set; }

        public CanResult CanAssess(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be receiver assessed because the dossier is locked."));
            if (!req.Sent)
                return CanResult.Failure(_("The requisition cannot be receiver assessed because it hasn't been sent."));

            // A null ReceiverUnitDocId fails here before .Value is read, so a sent requisition
            // without a receiver unit cannot be assessed.
            if (req.Sent && (req.ReceiverUnitDocId == null || !RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value)))
                return CanResult.Failure(_("The requisition can be receiver assessed only by members of the receiver's unit."));

            return CanResult.Success;
        }
    }
}
