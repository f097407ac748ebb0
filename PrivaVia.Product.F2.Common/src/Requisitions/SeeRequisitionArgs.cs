/*
 * Describes marking one requisition as accepted (seen) by its receiver, and checks whether that is
 * allowed. The two DTO constructors capture the node, requisition and receiver as they were when
 * the args were built. CanSee later compares that captured receiver with the requisition's current
 * one, so the args must be built from the same data the user was looking at.
 */
using System;
using System.Diagnostics;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [DebuggerDisplay("Seeing Requisition [{" + nameof(RequisitionId) + "}]")]
    public sealed class SeeRequisitionArgs
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long DossierNodeId { get; set; }

        public long RequisitionId { get; set; }

        public int? ReceiverDocId { get; set; }

        public int? ReceiverMembershipId { get; set; }

        public DateTime? SeenDate { get; set; }

        public int? SeenByDocId { get; set; }

        public int? SeenByMembershipId { get; set; }

        public string Comment { get; set; }

        public SeeRequisitionArgs()
        {

        }

        /// <summary>
        /// Throws through the Conditions check when requisition is null; copies the ids and the
        /// receiver snapshot, leaving the seen fields and Comment null.
        /// </summary>
        public SeeRequisitionArgs(RequisitionDTO requisition)
        {
            Condition.Requires(requisition, nameof(requisition)).IsNotNull();

            DossierNodeId = requisition.NodeId;
            RequisitionId = requisition.Id;
            ReceiverDocId = requisition.ReceiverDocId;
            ReceiverMembershipId = requisition.ReceiverMembershipId;
        }

        /// <summary>
        /// Same as the DTO constructor but from a list row, which names the node DossierNodeId,
        /// plus an optional comment that defaults to null.
        /// </summary>
        public SeeRequisitionArgs(RequisitionListItemDTO dto, string comment = null)
        {
            Condition.Requires(dto, nameof(dto)).IsNotNull();

            DossierNodeId = dto.DossierNodeId;
            RequisitionId = dto.Id;
            ReceiverDocId = dto.ReceiverDocId;
            ReceiverMembershipId = dto.ReceiverMembershipId;
            Comment = comment;
        }

        /// <summary>
        /// Guards run in order and the first failure wins: state checks first, then the
        /// executing-unit check, then the stale-receiver check.
        /// </summary>
        public CanResult CanSee(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be set as accepted because the dossier is locked."));
            
            if (req.Retracted)
                return CanResult.Failure(_("The requisition cannot be set as accepted because it has been retracted."));

            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be set as accepted because it has already been closed."));

            if (!req.Sent)
                return CanResult.Failure(_("The requisition cannot be set as accepted because it has not been sent."));

            if (req.Seen)
                return CanResult.Failure(_("The requisition cannot be set as accepted because it is already accepted."));

            if (req.Executed)
                return CanResult.Failure(_("The requisition cannot be set as accepted because it is already executed."));

            if (req.RelevantAnswerSent)
                return CanResult.Failure(_("The requisition cannot be set as accepted because an answer has already been sent."));
                        
            if (req.RelevantApprovalApproved)
                return CanResult.Failure(_("The requisition cannot be accepted because the answer has already been approved."));
            
            // The || short-circuits, so ReceiverUnitDocId.Value is read only when HasReceiver is
            // true; a requisition without a receiver fails here.
            if (!req.HasReceiver || !RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value))
                return CanResult.Failure(_("You cannot set this requisition as accepted because you are not in the executing unit - only users in {0} can accept the requisition.", req.ReceiverUnitName));

            // Compares the receiver captured at construction with the current one: args built with
            // ReceiverDocId 5 fail once the requisition's receiver is 7, and a membership change
            // from null to 12 fails the same way.
            if (req.ReceiverDocId != ReceiverDocId || req.ReceiverMembershipId != ReceiverMembershipId)
                return CanResult.Failure(_("You cannot set this requisition as accepted because the receiver has been changed, you must save or cancel first."));

            return CanResult.Success;
        }

    }
}
