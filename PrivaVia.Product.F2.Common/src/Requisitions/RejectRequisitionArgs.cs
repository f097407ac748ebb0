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
        /// Only lock, retraction and closure block a rejection; sending and unit membership are not
        /// checked.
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
             
            return CanResult.Success;
        }
    }
}
