using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    /// <summary>
    /// Argumenter i brug Requisition/distributed/forceddeadline
    /// </summary>
    public class ForcedChangeDeadlineDistributedRequisitionArgs
    {
        /// <summary>
        /// Protected so subclasses share this localizer.
        /// </summary>
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Id på den rekvisition skal have ændret deadline
        /// </summary>
        public long RequisitionId { get; set; } = 0;

        /// <summary>
        /// Dato for opdatering.
        /// </summary>
        public DateTime? UpdatedDate { get; set; }
        /// <summary>
        /// Id på den person der har opdateret.
        /// </summary>
        public int? UpdatedByDocId { get; set; }

        /// <summary>
        /// Den forcerede nye deadline
        /// </summary>
        public DateTime? Deadline { get; set; }

        /// <summary>
        /// Kontroller om det er muligt at opdatere rekvisitionen
        /// </summary>
        public CanResult CanUpdate(IRequisition req, bool dossierIsLocked)
        {
            // Unlike accept-update, acceptance (Seen) does not block this; a forced deadline may
            // change after the receiver has accepted.
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));
            if (req.Retracted)
                return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));
            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));
            // The requisition must have been sent and not yet answered for a forced deadline
            // change to apply.
            if (req.Sent == false)
                return CanResult.Failure(_("The requisition cannot be updated because it has not been sent"));
            if (req.AnswerSent)
                return CanResult.Failure(_("The requisition cannot be updated because an answer has already been sent"));

            return CanResult.Success;
        }
    }
}
