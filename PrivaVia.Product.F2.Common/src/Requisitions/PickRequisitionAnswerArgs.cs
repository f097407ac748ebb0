/*
 * Carries the choice of a dossier as a requisition's answer, and CanPickAnswer checks whether that
 * choice is allowed. The dossier must not already be a requisition answer, and its kind must be
 * among the allowed answer types. Its sent or unsent state must also suit the user's role. The
 * final verdict comes from an AnswerRequisitionArgs built from AnswerArgs. The adapter subclass
 * swaps in AnswerRequisitionArgsAdapter, and XmlInclude lets XmlSerializer handle that subclass
 * where the base type is declared.
 */
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{

    [XmlInclude(typeof(PickRequisitionAnswerArgsAdapter))]
    public class PickRequisitionAnswerArgs
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }
        public long AnswerDossierNodeId { get; set; }
        public bool AutomaticPick { get; set; }
        public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
        
        /// <summary>
        /// Virtual factory returning a new instance on each read, so setting fields on one result
        /// does not affect the next.
        /// </summary>
        public virtual AnswerRequisitionArgs AnswerArgs
        {
            get { return new AnswerRequisitionArgs(); }
        }

        public CanResult CanPickAnswer(IRequisition req, F2Dossier answerDossier, AnswerType allowedAnswerType, bool dossierIsLocked)
        {
            if (answerDossier.ExternalMessageType == PrivaVia.Product.F2.Common.ExternalMessage.ExternalMessageTypes.RequisitionAnswer)
                return CanResult.Failure(_("You cannot select a dossier that is already a requisition answer"));

            // A dossier with an approval process needs the Approval flag and any other dossier
            // needs the Dossier flag. For example, an approval dossier with only Dossier allowed
            // fails.
            if (answerDossier.HasApprovalProcess)
            {
                if (!allowedAnswerType.HasFlag(AnswerType.Approval))
                    return CanResult.Failure(_("An approval is not allowed as requisition answer."));
            }
            else if (!allowedAnswerType.HasFlag(AnswerType.Dossier))
            {
                return CanResult.Failure(_("A dossier is not allowed as requisition answer."));
            }

            // Short-circuiting means .Value is read only when Created, HasReturnTo or HasReceiver
            // is true, or ExecutorDocId has a value.
            var isInCreatorOrReturnToUnit = ((req.Created && RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value)) ||
                                           (req.HasReturnTo && RequisitionSharedHelper.IsInUnit(req.ReturnToUnitDocId.Value)));
            var isInReceiverUnitOrCurrentExecutor = ((req.HasReceiver && RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value)) ||
                                               (req.ExecutorDocId.HasValue && RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)));
            
            var isDossierSent = answerDossier.MailSendDate.HasValue;
            // A user only on the creator side may pick sent dossiers only, and a user only on the
            // receiver or executor side may pick unsent ones only. A user on both sides, or on
            // neither, passes both checks and is left to CanAnswer.
            if (isInCreatorOrReturnToUnit && !isInReceiverUnitOrCurrentExecutor && !isDossierSent)
            {
                return CanResult.Failure(_("Users in creator's and return-to's unit can only select sent dossiers as requisition answer"));
            }
            if (isInReceiverUnitOrCurrentExecutor && !isInCreatorOrReturnToUnit && isDossierSent)
            {
                return CanResult.Failure(_("Users in receiver's unit and the current executor can only select unsent dossiers as requisition answer"));
            }

            // The picked dossier id is copied in so CanAnswer judges the same dossier.
            var args = AnswerArgs;
            args.AnswerDossierNodeId = AnswerDossierNodeId;

            return args.CanAnswer(req, dossierIsLocked);
        }
    }

    public class PickRequisitionAnswerArgsAdapter : PickRequisitionAnswerArgs
    {
        public override AnswerRequisitionArgs AnswerArgs
        {
            get { return new AnswerRequisitionArgsAdapter(); }
        }
    }
}
