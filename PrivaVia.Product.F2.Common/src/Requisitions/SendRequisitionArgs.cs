/*
 * Carries the create and update data for sending a requisition, plus who sent it and when, and
 * decides whether a send, a resend, or a send combined with setting the dossier responsible is
 * allowed. CanSendAndSetResponsible builds on CanSend. All three checks read the receiver from
 * SendUpdateArgs, so it must be set before they run.
 */
using System;
using System.Diagnostics;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [DebuggerDisplay("Send requisition [{" + nameof(RequisitionId) + "}]")]
    public abstract class SendRequisitionBaseArgs : SendWithCheckArgs
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }        
        public DateTime? SentDate { get; set; }
        public int? SentByDocId { get; set; }
        public int? SentByMembershipId { get; set; }
        
        /// <summary>
        /// When true, the send also sets the dossier responsible; CanSendAndSetResponsible holds
        /// the rules for that combination.
        /// </summary>
        public bool SetResponsibleOnSend { get; set; }
    }

    public class SendRequisitionArgs : SendRequisitionBaseArgs
    {
        public CreateRequisitionArgs CreateArgs { get; set; }
        public SendUpdateRequisitionArgs SendUpdateArgs { get; set; }
        
        public SendRequisitionArgs()
        {
        }

        /// <summary>
        /// Copies CreateArgs and SendUpdateArgs through their own copy constructors, plus the
        /// sender fields and the responsible flag; SendUpdateArgs must be non-null because its copy
        /// constructor reads it directly. RequisitionId and the inherited check args keep their
        /// defaults.
        /// </summary>
        public SendRequisitionArgs(SendRequisitionArgs args)
        {
            CreateArgs = new CreateRequisitionArgs(args.CreateArgs);
            SendUpdateArgs = new SendUpdateRequisitionArgs(args.SendUpdateArgs);

            SentDate = args.SentDate;
            SentByDocId = args.SentByDocId;
            SentByMembershipId = args.SentByMembershipId;

            SetResponsibleOnSend = args.SetResponsibleOnSend;
        }

        public CanResult CanSend(IRequisition req, bool dossierIsSent, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be sent because the dossier is locked."));
            
            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be sent because it has already been closed."));

            // True means the requisition counts as already sent. && binds tighter than ||: an
            // internal requisition is blocked once sent, an external one only once both it and the
            // dossier are sent, so external with Sent true and dossierIsSent false still passes.
            bool availableForSend = !req.IsExternalRequisition && req.Sent || req.IsExternalRequisition && req.Sent && dossierIsSent;
            if (availableForSend)                 
                return CanResult.Failure(_("The requisition cannot be sent because it has already been sent"));

            // The creating-unit check applies only to requisitions that already exist; an
            // uncreated one skips it.
            if (req.Created)
            {
                if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value))
                    return CanResult.Failure(_("You cannot send this requisition because you are not in the creating unit - only users in {0} can send the requisition", req.CreatedByUnitName));
            }

            if (!SendUpdateArgs.ReceiverDocId.HasValue)
                return CanResult.Failure(_("The requisition cannot be sent because it does not have a receiver."));
            
            return CanResult.Success;
        }
        
        /// <summary>
        /// Same guards as CanSend but for external requisitions only, and a failed send reopens
        /// sending: Sent true, dossierIsSent true, sendFailed true gives false below, so a resend
        /// is allowed.
        /// </summary>
        public CanResult CanResend(IRequisition req, bool dossierIsSent, bool sendFailed, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be sent because the dossier is locked."));
            
            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be sent because it has already been closed."));

            if (!req.IsExternalRequisition)
                return CanResult.Failure(_("Only external requisitions can be resent"));

            bool availableForSend = req.IsExternalRequisition && req.Sent && dossierIsSent && !sendFailed;
            if (availableForSend)                 
                return CanResult.Failure(_("The requisition cannot be sent because it has already been sent"));

            if (req.Created)
            {
                if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value))
                    return CanResult.Failure(_("You cannot send this requisition because you are not in the creating unit - only users in {0} can send the requisition", req.CreatedByUnitName));
            }

            if (!SendUpdateArgs.ReceiverDocId.HasValue)
                return CanResult.Failure(_("The requisition cannot be sent because it does not have a receiver."));
            
            return CanResult.Success;
        }

        /// <summary>
        /// Runs CanSend first and returns its failure unchanged; on success it adds the rules for
        /// setting the receiver as responsible and returns the original success object.
        /// </summary>
        public CanResult CanSendAndSetResponsible(IRequisition req, bool dossierIsSent, bool canEditResponsible, bool dossierIsLocked, bool dossierInEditMode = false)
        {
            var can = CanSend(req, dossierIsSent, dossierIsLocked);
            if (!can.Can) 
                return can;
            
            if (req.IsExternalRequisition)
                return CanResult.Failure(_("You cannot set responsible on the dossier and send an external requisition"));
            if (!SendUpdateArgs.ReceiverDocId.HasValue)
                return CanResult.Failure(_("You cannot set responsible to receiver as no receiver has been assigned"));
            // A null or empty AdditionalRecipients list passes; any entry blocks the combined
            // action.
            if (SendUpdateArgs.AdditionalRecipients != null && SendUpdateArgs.AdditionalRecipients.Count > 0)
                return CanResult.Failure(_("Cannot send and set responsible when requisition have additional recipients."));
            if (!canEditResponsible)
                return CanResult.Failure(_("You do not have permission to change the responsible for the dossier"));
            if (dossierInEditMode)
                return CanResult.Failure(_("You cannot set the responsible to the requisition executor when the dossier is being edited. Close the requisition and finish editing the dossier before sending and setting the executor as responsible."));
            return can;
        }

    }   
}
