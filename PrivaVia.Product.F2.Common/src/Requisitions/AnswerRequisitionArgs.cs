/*
 * Holds the arguments for answering a requisition and decides, through CanAnswer, whether the
 * answer may go ahead. CanAnswer checks the dossier lock and then the requisition's state flags in
 * a fixed order, and returns the first failing reason as a localized CanResult failure, so the
 * order decides which message a user sees. Only after every state check passes does it test
 * whether the current user is involved with the requisition. The adapter subclass turns off the
 * already-answered check by overriding the virtual hook, and XmlInclude lets XML serialization
 * accept the adapter wherever the base type is declared.
 */
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;
using System;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [XmlInclude(typeof(AnswerRequisitionArgsAdapter))]
    public class AnswerRequisitionArgs : IHasPartiesWithoutAccessArgs
    {
        /// <summary>
        /// Localizing delegate, so each failure text below is written as a plain call to _.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }

        public long? AnswerDossierNodeId { get; set; }

        public DateTime? AnswerDate { get; set; }

        public int? AnswerByDocId { get; set; }

        public int? AnswerByMembershipId { get; set; }

        public AnswerType AnswerType { get; set; }

        public NewEmptyDossierArgs NewEmptyDossierArgs { get; set; }

        public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }

        public CanResult CanAnswer(IRequisition req, bool dossierIsLocked)
        {
            //Cannot answer
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be answered because the dossier is locked."));
            if (req.Retracted)
                return CanResult.Failure(_("The requisition cannot be answered because it has been retracted"));
            // Goes through a virtual hook rather than reading AnswerCreated directly, so a
            // subclass can drop this one check and keep all the others.
            if (CanAnswerDependsOnAnswerCreated(req))
                return CanResult.Failure(_("The requisition cannot be answered because it has already been answered."));
            if (req.Executed)
                return CanResult.Failure(_("The requisition cannot be answered because it has already been executed"));
            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be answered because it has already been assesed"));
            if (!req.Sent)
                return CanResult.Failure(_("The requisition cannot be answered because it has not been sent"));
            if (req.SendFailed)
                return CanResult.Failure(_("The requisition cannot be answered because send failed - try to resend"));

            if (!req.HasReturnTo)
                return CanResult.Failure(_("The requisition cannot be answered because no 'return to' has been set"));

            // Answering is refused only when all four routes fail: the user is not in the
            // creator's unit, not in the receiver's unit (or there is no receiver), is not the
            // executor, and is not in the return-to unit. For example, a user who is only in the
            // receiver's unit makes the second clause false, so the whole condition is false and
            // the method returns Success.
            if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value)
                && (!req.HasReceiver || !RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value))
                && (req.ExecutorDocId == null || !RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)) &&
                (!req.HasReturnTo || !RequisitionSharedHelper.IsInUnit(req.ReturnToUnitDocId.Value)))
            {
                return CanResult.Failure(_("You cannot answer this requisition because you are not involved as either in the units of creator, receiver, return-to or are the current executor"));
            }

            return CanResult.Success;
        }

        /// <summary>
        /// The default reads AnswerCreated, so a requisition that already has an answer is
        /// rejected.
        /// </summary>
        protected virtual bool CanAnswerDependsOnAnswerCreated(IRequisition req) => req.AnswerCreated;
    }

    /// <summary>
    /// Variant of the arguments that does not count an existing answer as a reason to refuse.
    /// </summary>
    public class AnswerRequisitionArgsAdapter : AnswerRequisitionArgs
    {
        /// <summary>
        /// Always false, so AnswerCreated is ignored; every other check in CanAnswer still applies.
        /// </summary>
        protected override bool CanAnswerDependsOnAnswerCreated(IRequisition req) => false;
    }
}
