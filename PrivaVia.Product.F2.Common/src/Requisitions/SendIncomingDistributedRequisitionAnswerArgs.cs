/*
 * Carries the input for sending an answer to an incoming distributed requisition, building on the
 * shared send-with-check args, and decides whether that answer may be sent.
 */
using System.Diagnostics;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [DebuggerDisplay("SendRequisitionAnswerArgs [{RequisitionId}]")]
    public class SendIncomingDistributedRequisitionAnswerArgs : SendWithCheckArgs
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }        

        public SendIncomingDistributedRequisitionAnswerArgs()
        {
        }

        /// <summary>
        /// Copies only DossierNodeId, MetadataRemoverArgs and PartiesWithoutAccessArgs, so
        /// RequisitionId keeps its default of 0; a null args leaves every property at its default.
        /// </summary>
        public SendIncomingDistributedRequisitionAnswerArgs(SendWithCheckArgs args)
        {
            if (args == null)
                return;
            
            // Copy props
            DossierNodeId = args.DossierNodeId;
            MetadataRemoverArgs = args.MetadataRemoverArgs;
            PartiesWithoutAccessArgs = args.PartiesWithoutAccessArgs;
        }
        /// <summary>
        /// Blocks on a locked dossier, retraction, an answer already sent, execution, closure, not
        /// being sent or a failed send, in that order, before the permission check.
        /// </summary>
        public CanResult CanSendAnswer(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be sent because the dossier is locked."));

            if (req.Retracted)
                return CanResult.Failure(_("The requisition cannot be answered because it has been retracted"));
            
            if (req.AnswerSent)
                return CanResult.Failure(_("The requisition answer cannot be sent because the requisition has already been answered."));

            if (req.Executed)
                return CanResult.Failure(_("The requisition cannot be answered because it has already been executed"));

            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be answered because it has already been assesed"));

            if (!req.Sent)
                return CanResult.Failure(_("The requisition cannot be answered because it has not been sent"));

            if (req.SendFailed)
                return CanResult.Failure(_("The requisition cannot be answered because send failed - try to resend"));
            
            // Passes if the user is in the receiving unit or is the recorded executor: with no
            // receiver but ExecutorDocId equal to the current user, the first part is false and
            // the second true, so sending is allowed. Short-circuiting keeps each .Value read
            // behind its own HasReceiver or HasValue test.
            if (!(req.HasReceiver && RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value)) && !(req.ExecutorDocId.HasValue && RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)))
                return CanResult.Failure(_("The requisition answer cannot be sent because you are not either in the receiver's unit or are the current executor"));

            return CanResult.Success;
        }

    }
}
