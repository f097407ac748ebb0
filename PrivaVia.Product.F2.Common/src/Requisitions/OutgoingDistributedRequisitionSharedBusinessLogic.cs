/*
 * Decides which edits and actions a user may take on an outgoing distributed requisition, and
 * carries out the chosen save or retraction. Each permission check hands the view model and the
 * dossier lock flag to an argument object held by the view model. It keeps only the Can flag of
 * the result. The same private predicates drive both the public Can* queries and SaveRequisition,
 * so the screen and the save follow one rule set. The actual work goes to RequisitionService,
 * which must be assigned before SaveRequisition or RetractRequisition runs.
 */
using PrivaVia.Product.F2.Common.DistributedRequisitions.Services;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    /// <summary>
    /// Shared rules for a requisition sent to another unit.
    /// </summary>
    public class OutgoingDistributedRequisitionSharedBusinessLogic : RequisitionSharedBusinessLogicBase
    {
        /// <summary>
        /// The setter is public and the getter protected, so callers can supply the service but not
        /// read it back; saving or retracting before it is set fails on first use.
        /// </summary>
        public IOutgoingDistributedRequisitionService RequisitionService { protected get; set; }

        /// <summary>
        /// The first allowed action wins, in the order send, select receiver, accept, forced
        /// deadline, assess; reordering changes which service call runs when several are allowed.
        /// Returns null when none is allowed.
        /// </summary>
        public DistributedRequisitionDTO SaveRequisition(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Each predicate reads its own argument object. Example: when send and accept are both
            // allowed, only SendUpdate runs and AcceptUpdateArgs is ignored.
            if (CanSendUpdate(viewModel, dossierIsLocked))
                return RequisitionService.SendUpdate(viewModel.SendUpdateArgs);
            if (CanSelectReceiver(viewModel, dossierIsLocked))
                return RequisitionService.SelectReceiver(viewModel.SelectReceiverArgs);
            if (CanAcceptUpdate(viewModel, dossierIsLocked))
                return RequisitionService.AcceptUpdate(viewModel.AcceptUpdateArgs);
            if (CanForcedChangeDeadline(viewModel, dossierIsLocked))
                return RequisitionService.ForcedChangeDeadline(viewModel.ForcedChangeDeadlineArgs);
            if (CanAssessUpdate(viewModel, dossierIsLocked))
                return RequisitionService.AssessUpdate(viewModel.AssessUpdateArgs);
            return null;
        }

        /// <summary>
        /// Unlike SaveRequisition, no Can* predicate is consulted before the service call.
        /// </summary>
        public DistributedRequisitionDTO RetractRequisition(IOutgoingDistributedRequisitionViewModel viewModel)
        {
            return RequisitionService.Retract(viewModel.RetractArgs);
        }

        /// <summary>
        /// Any action that SaveRequisition would perform, including a forced deadline change,
        /// makes the requisition savable.
        /// </summary>
        public bool CanSaveRequisition(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // All five flags are computed even when an earlier one is true. Given the same view
            // model and lock flag, they match the five branches of SaveRequisition, so true here
            // means SaveRequisition would not return null.
            var canEditReceiver = CanSelectReceiver(viewModel, dossierIsLocked);
            var canSendUpdate = CanSendUpdate(viewModel, dossierIsLocked);
            var canAcceptUpdate = CanAcceptUpdate(viewModel, dossierIsLocked);
            var canForcedChangeDeadline = CanForcedChangeDeadline(viewModel, dossierIsLocked);
            var canAssessUpdate = CanAssessUpdate(viewModel, dossierIsLocked);

            return canEditReceiver || canSendUpdate || canAcceptUpdate || canForcedChangeDeadline || canAssessUpdate;
        }

        public bool CanEditDeadline(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Example: with SendUpdate allowed but ReceiverHasChanged true, the result is false;
            // with neither update allowed, it is false whatever the receiver state.
            var canSendUpdate = CanSendUpdate(viewModel, dossierIsLocked);
            var canAcceptUpdate = CanAcceptUpdate(viewModel, dossierIsLocked);

            // Content edits need an existing, unchanged receiver, so a receiver change and a
            // content change are not saved together.
            return (canSendUpdate || canAcceptUpdate) && (viewModel.HasReceiver && !viewModel.ReceiverHasChanged);
        }

        public bool CanEditDescription(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Same rule as CanEditDeadline: an allowed send or accept plus an existing, unchanged
            // receiver.
            var canSendUpdate = CanSendUpdate(viewModel, dossierIsLocked);
            var canAcceptUpdate = CanAcceptUpdate(viewModel, dossierIsLocked);

            return (canSendUpdate || canAcceptUpdate) && (viewModel.HasReceiver && !viewModel.ReceiverHasChanged);
        }

        public bool CanEditRequisitionTypes(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Same condition as the deadline and description checks; change all three together to
            // keep the fields consistent.
            var canSendUpdate = CanSendUpdate(viewModel, dossierIsLocked);
            var canAcceptUpdate = CanAcceptUpdate(viewModel, dossierIsLocked);

            return (canSendUpdate || canAcceptUpdate) && (viewModel.HasReceiver && !viewModel.ReceiverHasChanged);
        }

        public bool CanEditReceiver(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Receiver editing depends only on select-receiver permission, with no HasReceiver or
            // ReceiverHasChanged condition, unlike the content fields.
            return CanSelectReceiver(viewModel, dossierIsLocked);
        }

        /// <summary>
        /// Unlike the other content fields, an accepted update does not unlock the return-to field.
        /// </summary>
        public bool CanEditReturnTo(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Example: accept allowed, send not, receiver unchanged gives false here, while
            // CanEditDescription gives true.
            return (CanSendUpdate(viewModel, dossierIsLocked) && (viewModel.HasReceiver && !viewModel.ReceiverHasChanged));
        }

        public bool CanEditExecutedComment()
        {
            // Returns false for every view model and lock state, so the executed comment is never
            // editable from this side.
            return false;
        }

        private bool CanSelectReceiver(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Uses CanSelect rather than CanUpdate; any message in the result is discarded and
            // only the Can flag is returned.
            return viewModel.SelectReceiverArgs.CanSelect(viewModel, dossierIsLocked).Can;
        }

        private bool CanSendUpdate(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return viewModel.SendUpdateArgs.CanUpdate(viewModel, dossierIsLocked).Can;
        }

        private bool CanAcceptUpdate(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return viewModel.AcceptUpdateArgs.CanUpdate(viewModel, dossierIsLocked).Can;
        }

        /// <summary>
        /// Applies only in forced-deadline mode, whatever the arguments allow.
        /// </summary>
        private bool CanForcedChangeDeadline(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return viewModel.IsForcedChangeDeadlineMode 
                && viewModel.ForcedChangeDeadlineArgs.CanUpdate(viewModel, dossierIsLocked).Can;
        }

        private bool CanAssessUpdate(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Passes false as a third argument, which none of the other permission checks pass.
            return viewModel.AssessUpdateArgs.CanUpdate(viewModel, dossierIsLocked, false).Can;
        }

        private DistributedRequisitionDTO ForcedChangeDeadlineRequisition(IOutgoingDistributedRequisitionViewModel viewModel)
        {
            // Calls the same service method as the forced-deadline branch of SaveRequisition,
            // without the mode or permission checks.
            return RequisitionService.ForcedChangeDeadline(viewModel.ForcedChangeDeadlineArgs);
        }

        public bool CanEditInternalDeadline(IOutgoingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Uses its own argument object and does not depend on send, accept, receiver state or
            // forced-deadline mode.
            return viewModel.InternalDeadlineUpdateArgs.CanUpdate(viewModel, dossierIsLocked).Can;
        }
    }
}
