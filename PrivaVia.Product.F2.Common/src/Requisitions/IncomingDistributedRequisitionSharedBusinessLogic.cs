/*
 * Backs a view of incoming distributed requisitions with its permission checks and actions. Each
 * Can method asks the matching args object on the view model, passing the view model itself as the
 * requisition. Each action forwards that args object to RequisitionService, which must be assigned
 * before any action is called. Deadline, description, requisition types and return-to are never
 * editable here.
 */
using PrivaVia.Product.F2.Common.DistributedRequisitions.Services;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class IncomingDistributedRequisitionSharedBusinessLogic : RequisitionSharedBusinessLogicBase
    {
        /// <summary>
        /// Public setter with a protected getter: callers assign the service, and only this class
        /// and subclasses read it.
        /// </summary>
        public IIncomingDistributedRequisitionService RequisitionService { protected get; set; }

        public bool CanSaveRequisition(IIncomingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            var canReceiverAssess = viewModel.ReceiverAssessmentArgs.CanAssess(viewModel, dossierIsLocked).Can;
            var canEditExecutor = CanEditExecutor(viewModel, dossierIsLocked);
            var canEditInternalDeadline = CanEditInternalDeadline(viewModel, dossierIsLocked);

            // & binds tighter than ||, so this is (assessment mode and can assess) or (execute
            // mode and can edit executor) or can edit internal deadline. All three checks run even
            // when one mode is off.
            return (viewModel.IsReceiverAssessmentMode & canReceiverAssess || viewModel.IsExecuteMode & canEditExecutor) || canEditInternalDeadline;
        }

        public DistributedRequisitionDTO SaveRequisition(IIncomingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Execute mode takes priority; every other mode saves only the internal deadline.
            if (viewModel.IsExecuteMode) 
                return RequisitionService.ExecuteUpdate(viewModel.ExecuteUpdateArgs);
            return RequisitionService.InternalDeadlineUpdate(viewModel.InternalDeadlineUpdateArgs);
        }

        public DistributedRequisitionDTO ReceiverAssessRequisition(IIncomingDistributedRequisitionViewModel viewModel)
        {
            return RequisitionService.ReceiverAssess(viewModel.ReceiverAssessmentArgs);
        }

        public DistributedRequisitionDTO AcceptRequisition(IIncomingDistributedRequisitionViewModel viewModel)
        {
            return RequisitionService.Accept(viewModel.AcceptArgs);
        }

        public DistributedRequisitionDTO CreateRequisitionAnswer(CreateIncomingDistributedRequisitionAnswerArgs args)
        {
            return RequisitionService.CreateAnswer(args);
        }

        public bool CanEditDeadline()
        {
            return false;
        }

        public bool CanEditDescription()
        {
            return false;
        }

        public bool CanEditRequisitionTypes()
        {
            return false;
        }

        public bool CanEditReceiver(IIncomingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Receiver editing is allowed exactly when distribution would be allowed for this view
            // model.
            return viewModel.DistributeArgs(false).CanDistribute(viewModel, dossierIsLocked).Can;
        }

        public bool CanEditReturnTo()
        {
            return false;
        }

        public bool CanEditExecutor(IIncomingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return viewModel.ExecuteUpdateArgs.CanUpdate(viewModel, dossierIsLocked).Can;
        }

        /// <summary>
        /// Uses the same check as executor editing, so the two are always enabled together.
        /// </summary>
        public bool CanEditExecutedComment(IIncomingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return viewModel.ExecuteUpdateArgs.CanUpdate(viewModel, dossierIsLocked).Can;
        }

        public bool CanEditInternalDeadline(IIncomingDistributedRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return viewModel.InternalDeadlineUpdateArgs.CanUpdate(viewModel, dossierIsLocked).Can;
        }
    }
}
