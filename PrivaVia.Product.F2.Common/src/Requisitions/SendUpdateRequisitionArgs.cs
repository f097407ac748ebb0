/*
 * Holds the editable requisition fields shared by sending and updating, and checks whether an
 * update is allowed before sending or after a failed send. The sealed subclass adds the receiver,
 * extra recipients and access data. It can be built from CreateRequisitionArgs or copied from
 * another instance. SendUpdateRequisitionResult returns the outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [DebuggerDisplay("Send Update Requisition [{" + nameof(Id) + "}]")]

    public abstract class SendUpdateRequisitionBaseArgs: IInternalDeadlineUpdateArgs
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long Id { get; set; }
        public long RequisitionId => Id;

        public int? ReturnToDocId { get; set; }
        public int? ReturnToMembershipId { get; set; }
        public VisibleForTypes VisibleFor { get; set; }
        public DateTime? Deadline { get; set; }
        public DateTime? InternalDeadline { get; set; }
        public string Description { get; set; }
        public bool NotifyCreatorOnExecuted { get; set; }

        public List<RequisitionTypeDTO> RequisitionTypesChecked { get; set; }
        
        public List<EsdhParty> Contributors { get; set; }
                
        /// <summary>
        /// A requisition not yet created always passes, even when the dossier is locked; a created
        /// one can be edited only while unsent or after a failed send, and only from the creating
        /// unit.
        /// </summary>
        public CanResult CanUpdate(IRequisition req, bool dossierIsLocked)
        {
            if (!req.Created) 
                return CanResult.Success;
            
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));
            
            if (req.Retracted)
                return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));

            if (req.Assessed)
                return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));

            // Sent with SendFailed true passes, so a failed send can be corrected before
            // resending.
            if (req.Sent && !req.SendFailed)
                return CanResult.Failure(_("The requisition cannot be updated because it has been sent"));

            // Reads CreatedByUnitDocId.Value, so every created requisition reaching here needs a
            // creating unit, or .Value throws.
            if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value))
                return CanResult.Failure(_("You cannot update this requisition because you are not in the creating unit - only users in {0} can update the requisition", req.CreatedByUnitName));

            return CanResult.Success;
        }
        
    }

    public sealed class SendUpdateRequisitionArgs : SendUpdateRequisitionBaseArgs, IHasPartiesWithoutAccessArgs
    {
        public int? ReceiverDocId { get; set; }
        public int? ReceiverMembershipId { get; set; }

        public List<UserReference> AdditionalRecipients { get; set; }
        
        public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }

        /// <summary>
        /// A doc id without a membership id marks a unit receiver: DocId 40 with MembershipId null
        /// is a unit, DocId 40 with MembershipId 3 is not, and a missing DocId is never a unit.
        /// </summary>
        public bool ReceiverIsUnit => ReceiverDocId.HasValue && !ReceiverMembershipId.HasValue;

        public bool FinishRequisitionWhenDeadlineIsOverdue { get; set; }

        public SendUpdateRequisitionArgs()
        {
        }

        /// <summary>
        /// Throws through the Conditions check on null. Lists are assigned by reference, so both
        /// objects share them, and a null NotifyCreatorOnExecuted becomes false.
        /// </summary>
        public SendUpdateRequisitionArgs(CreateRequisitionArgs createArgs)
        {
            Condition.Requires(createArgs, nameof(createArgs)).IsNotNull();

            AdditionalRecipients = createArgs.AdditionalRecipients;
            Contributors = createArgs.Contributors;
            Deadline = createArgs.Deadline;
            Description = createArgs.Description;
            FinishRequisitionWhenDeadlineIsOverdue = createArgs.FinishRequisitionWhenDeadlineIsOverdue;
            InternalDeadline = createArgs.InternalDeadline;
            NotifyCreatorOnExecuted = createArgs.NotifyCreatorOnExecuted.GetValueOrDefault();
            ReceiverDocId = createArgs.ReceiverDocId;
            ReceiverMembershipId = createArgs.ReceiverMembershipId;
            RequisitionTypesChecked = createArgs.RequisitionTypes;
            ReturnToDocId = createArgs.ReturnToDocId;
            ReturnToMembershipId = createArgs.ReturnToMembershipId;
            VisibleFor = createArgs.VisibleFor;
        }

        /// <summary>
        /// Copies every listed field from args, sharing list references; Id and
        /// PartiesWithoutAccessArgs are not carried over and keep their defaults. args must be
        /// non-null.
        /// </summary>
        public SendUpdateRequisitionArgs(SendUpdateRequisitionArgs args)
        {
            ReceiverDocId = args.ReceiverDocId;
            ReceiverMembershipId = args.ReceiverMembershipId;
            ReturnToDocId = args.ReturnToDocId;
            ReturnToMembershipId = args.ReturnToMembershipId;
            VisibleFor = args.VisibleFor;
            NotifyCreatorOnExecuted = args.NotifyCreatorOnExecuted;
            Deadline = args.Deadline;
            InternalDeadline = args.InternalDeadline;
            Description = args.Description;
            RequisitionTypesChecked = args.RequisitionTypesChecked;
            Contributors = args.Contributors;
            AdditionalRecipients = args.AdditionalRecipients;
            FinishRequisitionWhenDeadlineIsOverdue = args.FinishRequisitionWhenDeadlineIsOverdue;
        }
    }

    /// <summary>
    /// Returns the requisition DTO and the outcome for parties without access.
    /// </summary>
    public class SendUpdateRequisitionResult
    {
        public RequisitionDTO RequisitionDTO { get; set; }
        public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
    }
}
