/*
 * Turns requisition view-model state into calls on the injected requisition service and answers
 * the matching permission questions. Saving goes by Id to create or update, and update runs the
 * first update kind whose mode flag and args check allow it. Send, distribute, execute-update,
 * see-update and answer go through the view model's access-restriction helper; the other actions
 * call the service directly. The CanEdit and Can methods combine the args objects' checks with the
 * Sent and ReceiverHasChanged flags. Static helpers decide whether a requisition is still unseen
 * and addressed to the current user, whose context is resolved from the container on each call.
 */
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.ExternalMessage;
using PrivaVia.Product.F2.Common.Localization;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Logging;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    /// <summary>
    /// Chooses which service call a save, send, distribute, answer or execute action maps to, and
    /// which fields the current user may edit.
    /// </summary>
    public class RequisitionSharedBusinessLogic : RequisitionSharedBusinessLogicBase
    {
        /// <summary>
        /// Get-only, so it can be set only in a constructor; every service call in this class goes
        /// through it.
        /// </summary>
        private IRequisitionService RequisitionService { get; }
        /// <summary>
        /// Parameterless constructor resolves the service from the container; the other one lets
        /// callers pass their own.
        /// </summary>
        public RequisitionSharedBusinessLogic(): this(ObjectContainer.Instance.Resolve<IRequisitionService>()) { }

        /// <summary>
        /// Stores the given service as is; nothing is resolved from the container on this path.
        /// </summary>
        public RequisitionSharedBusinessLogic(IRequisitionService requisitionService)
        {
            RequisitionService = requisitionService;
        }

        /// <summary>
        /// Resolved on every call, so the static checks below use whichever user context the
        /// container holds at that moment.
        /// </summary>
        private static ICurrentUserInformation GetContext()
        {
            return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
        }
        
        /// <summary>
        /// Id above zero means the requisition is stored, so save becomes an update; zero or
        /// negative creates a new one.
        /// </summary>
        public RequisitionDTO SaveRequisition(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Example: Id 0 goes to CreateRequisition with CreateArgs and ignores dossierIsLocked;
            // Id 17 goes to UpdateRequisition, which can return null.
            if( viewModel.Id > 0)
                return UpdateRequisition(viewModel, dossierIsLocked );
            else
              return CreateRequisition(viewModel);
        }
        public RequisitionDTO CreateRequisition(IRequisitionViewModel viewModel)
        {
            // The create path takes no lock flag; the view model's CreateArgs go to the service
            // unchanged.
            return RequisitionService.CreateRequisition( viewModel.CreateArgs);
        }

        /// <summary>
        /// Order matters: the first update kind whose CanUpdate (or mode plus check) passes wins,
        /// so send-update outranks assessment, see-update, forced changes, execute-update and
        /// internal deadline.
        /// </summary>
        public RequisitionDTO UpdateRequisition(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Send-update calls the service directly, without the access-restriction helper used
            // by the later kinds.
            if (viewModel.SendUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can)
            {
                return SendUpdateRequisition(viewModel);
            }
            // The mode flag is tested first, so CanAssess runs only when the view model is in
            // receiver assessment mode.
            if (viewModel.IsReceiverAssessmentMode && CanReceiverAssessRequisition(viewModel, dossierIsLocked).Can)
            {
                return ReceiverAssessRequisition(viewModel);
            }
            // If an external requisition's confirmation is declined, SeeUpdateRequisition returns
            // null and no later update kind is tried.
            if (viewModel.SeeUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can)
            {
                return SeeUpdateRequisition(viewModel);
            }
            // Deadline mode is checked before receiver mode, so with both modes set and both
            // allowed, only the deadline change is made.
            if (viewModel.IsForcedChangeDeadlineMode && CanForcedChangeDeadline(viewModel, dossierIsLocked).Can)
            {
                return ForcedChangeDeadlineRequisition(viewModel);
            }
            if(viewModel.IsForcedChangeReceiverMode && CanForcedChangeReceiver(viewModel, dossierIsLocked).Can)
            {
                return ForcedChangeReceiverRequisition(viewModel);
            }
            // Reached only when send, assessment, see and forced-change updates were all ruled
            // out.
            if (viewModel.ExecuteUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can)
            {
                return ExecuteUpdateRequisition(viewModel);
            }
            if (viewModel.InternalDeadlineUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can)
                return InternalDeadlineUpdate(viewModel);
            // Null means no update kind was allowed and nothing was saved.
            return null;
        }

        private RequisitionDTO InternalDeadlineUpdate(IRequisitionViewModel viewModel)
        {
            // Direct service call with no access-restriction helper and no party type.
            return RequisitionService.InternalDeadlineUpdate(viewModel.InternalDeadlineUpdateArgs);
        }

        /// <summary>
        /// Runs through the access-restriction helper with the executor as party; null result gives
        /// null.
        /// </summary>
        public RequisitionDTO SendRequisition(IRequisitionViewModel viewModel, bool setResponsibleOnSend)
        {
            // The helper gets the args and a delegate that calls the service, with Executor as the
            // party; the null-conditional turns a null helper result into null instead of
            // throwing.
            var result =viewModel.ExecuteWithAccessRestrictionHelper(viewModel.SendArgs(setResponsibleOnSend),
                                                                     args => RequisitionService.SendRequisition(args), PartyType.Executor);
            return result?.RequisitionDTO;
        }

        public RequisitionDTO DistributeRequisition( IRequisitionViewModel viewModel, bool setResponsibleOnDistribute)
        {
            // The args are built from the flag passed in; CanEditReceiver builds them again with
            // false for its check.
            var result =viewModel.ExecuteWithAccessRestrictionHelper(viewModel.DistributeArgs(setResponsibleOnDistribute),
                                                                     args => RequisitionService.DistributeRequisition(args), PartyType.Executor);
            return result?.RequisitionDTO;
        }
        
        private RequisitionDTO ExecuteUpdateRequisition(IRequisitionViewModel viewModel)
        {
            // Same helper pattern as send, but with the view model's ExecuteUpdateArgs property
            // instead of a built args object.
            var result =viewModel.ExecuteWithAccessRestrictionHelper(viewModel.ExecuteUpdateArgs,
                                                                     args => RequisitionService.ExecuteUpdateRequisition(args), PartyType.Executor);
            return result?.RequisitionDTO;
        }

        /// <summary>
        /// For an external requisition the update runs only after the user confirms via
        /// UserAskedAboutSentExternalRequisition; declining returns null.
        /// </summary>
        private RequisitionDTO SeeUpdateRequisition(IRequisitionViewModel viewModel)
        {
            // Short-circuit: the confirmation prompt is invoked only for external requisitions;
            // non-external ones update without asking.
            if (!viewModel.IsExternalRequisition || viewModel.UserAskedAboutSentExternalRequisition())
            {
                var result =viewModel.ExecuteWithAccessRestrictionHelper(viewModel.SeeUpdateArgs,
                                                                         args => RequisitionService.SeeUpdateRequisition(args), PartyType.Executor);
                return result?.RequisitionDTO;
            }
            return null;
        }

        private RequisitionDTO SendUpdateRequisition(IRequisitionViewModel viewModel)
        {
            // Unlike the other update kinds, this calls the service without the helper; a null
            // service result maps to null.
            var sendUpdateResult=RequisitionService.SendUpdateRequisition(viewModel.SendUpdateArgs);
            if (sendUpdateResult != null )
            {
                return sendUpdateResult.RequisitionDTO;
            }
            return null;
        }

        public RequisitionDTO SeeRequisition(SeeRequisitionArgs args)
        {
            // Pass-through with no permission check; CanSeeRequisition is the matching check.
            return RequisitionService.SeeRequisition(args);
        }

        public RequisitionDTO RejectRequisition(RejectRequisitionArgs args)
        {
            // Forwards the caller's args unchanged; no view model or lock flag is involved.
            return RequisitionService.RejectRequisition(args);
        }

        public SetRequisitionExecutorResult SetRequisitionExecutor(SetRequisitionExecutorArgs args)
        {
            return RequisitionService.SetRequisitionExecutor(args);
        }
        
        public RequisitionDTO SaveExecutionComment(SaveExecutionCommentArgs args)
        {
            return RequisitionService.SaveExecutionComment(args);
        }
        
        public RequisitionDTO ExecuteRequisition(IRequisitionViewModel viewModel)
        {
            // Executing uses ExecuteArgs directly and skips the access-restriction helper, unlike
            // ExecuteUpdateRequisition.
            return RequisitionService.ExecuteRequisition(viewModel.ExecuteArgs);
        }

        /// <summary>
        /// Unlike the other helper calls, no party type is passed here.
        /// </summary>
        public RequisitionDTO AnswerRequisition(IRequisitionViewModel viewModel, AnswerRequisitionArgs answerArgs)
        {
            // The args come from the caller, not from viewModel.AnswerArgs, which is the object
            // CanAnswerRequisition checks.
            var result =viewModel.ExecuteWithAccessRestrictionHelper(answerArgs,
                                                                     args => RequisitionService.AnswerRequisition(args));
            return result?.RequisitionDTO;
        }

        private CanResult CanReceiverAssessRequisition(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Assessment uses CanAssess on its own args rather than CanUpdate.
            return viewModel.ReceiverAssessmentArgs.CanAssess(viewModel.Requisition, dossierIsLocked);
        }

        private RequisitionDTO ReceiverAssessRequisition(IRequisitionViewModel viewModel)
        {
            return RequisitionService.ReceiverAssessRequisition(viewModel.ReceiverAssessmentArgs);
        }

        private CanResult CanForcedChangeDeadline(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return viewModel.ForcedChangeDeadlineArgs.CanUpdate(viewModel.Requisition, dossierIsLocked);
        }

        private RequisitionDTO ForcedChangeDeadlineRequisition(IRequisitionViewModel viewModel)
        {
            return RequisitionService.ForcedChangeDeadlineRequisition(viewModel.ForcedChangeDeadlineArgs);
        }

        private CanResult CanForcedChangeReceiver(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return viewModel.ForcedChangeReceiverArgs.CanUpdate(viewModel.Requisition, dossierIsLocked);
        }

        private RequisitionDTO ForcedChangeReceiverRequisition(IRequisitionViewModel viewModel)
        {
            return RequisitionService.ForcedChangeReceiverRequisition(viewModel.ForcedChangeReceiverArgs);
        }

        /// <summary>
        /// Deadline, description and types share one rule: sender or seer may update, but not after
        /// sending once the receiver has changed.
        /// </summary>
        public bool CanEditDeadline(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Example: send-update allowed, Sent true and ReceiverHasChanged true gives false;
            // before sending, ReceiverHasChanged has no effect.
            return (viewModel.SendUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can ||
                   viewModel.SeeUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can) &&
                   (!viewModel.Sent || !viewModel.ReceiverHasChanged);
        }

        public bool CanEditDescription(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Same expression as CanEditDeadline and CanEditRequisitionTypes, so a rule change has
            // to be made in all three.
            return (viewModel.SendUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can ||
                   viewModel.SeeUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can ) &&
                   (!viewModel.Sent || !viewModel.ReceiverHasChanged);
        }
        
        public bool CanEditRequisitionTypes(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return (viewModel.SendUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can ||
                   viewModel.SeeUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can ) &&
                   (!viewModel.Sent || !viewModel.ReceiverHasChanged);
        }

        public bool CanEditReceiver(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
                // The distribute check uses the plain variant without a responsible, so
                // responsible rights don't affect whether the receiver is editable.
                return viewModel.SendUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can ||
                   viewModel.DistributeArgs(false).CanDistribute(viewModel.Requisition, dossierIsLocked).Can;
        }
        /// <summary>
        /// Additional receivers can only be edited before sending.
        /// </summary>
        public bool CanEditAdditionalReceivers(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
           // Example: send-update allowed but Sent true gives false, even though CanEditReceiver
           // is true.
           return CanEditReceiver(viewModel, dossierIsLocked) && !viewModel.Sent;
        }

        public bool CanEditReturnTo(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Return-to is editable only through send-update, not through see-update or
            // distribute.
            return viewModel.SendUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can;
        }

        public bool CanEditExecutor(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Executor and executed comment both follow the execute-update check.
            return viewModel.ExecuteUpdateArgs.CanUpdate( viewModel.Requisition, dossierIsLocked).Can;
        }
        public bool CanEditExecutedComment(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return viewModel.ExecuteUpdateArgs.CanUpdate( viewModel.Requisition, dossierIsLocked).Can;
        }
        public bool CanEditNotifyCreatorOnExecuted(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // The notify flag follows send-update alone.
            return viewModel.SendUpdateArgs.CanUpdate( viewModel.Requisition, dossierIsLocked).Can;
        }
        public bool CanUpdateRequisition(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // True if any of the four non-mode update kinds is allowed; assessment and the
            // forced-change modes are not part of this union.
            return (viewModel.SendUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can ||
                    viewModel.SeeUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can ||
                    viewModel.ExecuteUpdateArgs.CanUpdate( viewModel.Requisition, dossierIsLocked).Can ) || viewModel.InternalDeadlineUpdateArgs.CanUpdate(viewModel.Requisition, dossierIsLocked).Can;
        }

        /// <summary>
        /// Same Id rule as SaveRequisition: not positive means creation permission is checked
        /// instead of update.
        /// </summary>
        public bool CanSaveRequisition(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // The negated form treats zero and negative Ids as unsaved, matching SaveRequisition.
            if (!(viewModel.Id > 0))
            {
                return CanCreateRequisition(viewModel).Can;
            }
            return CanUpdateRequisition(viewModel, dossierIsLocked);
        }

        public CanResult CanCreateRequisition(IRequisitionViewModel viewModel)
        {
            // Creation checks only the requisition; the dossier lock is not passed.
            return viewModel.CreateArgs.CanCreate( viewModel.Requisition );
        }

        /// <summary>
        /// With setResponsibleOnSend the stricter check also validates that the responsible may be
        /// set.
        /// </summary>
        public CanResult CanSendRequisition(IRequisitionViewModel viewModel, bool dossierSent, bool dossierIsLocked, bool setResponsibleOnSend, bool canEditResponsible)
        {
            if (!setResponsibleOnSend)
            {
                // Without set-responsible, canEditResponsible is not used.
                return viewModel.SendArgs(false).CanSend(viewModel.Requisition, dossierSent, dossierIsLocked);
            }
            else
            {
                // canEditResponsible takes part only in this stricter branch.
                return viewModel.SendArgs(true).CanSendAndSetResponsible(viewModel.Requisition, dossierSent, canEditResponsible, dossierIsLocked, false);
            }
        }

        /// <summary>
        /// Internal deadline is frozen once the requisition is executed or a relevant answer or
        /// approval ends the work.
        /// </summary>
        public bool CanEditInternalDeadline(IRequisitionViewModel viewModel)
        {
            // Takes no lock flag, so a locked dossier doesn't freeze the internal deadline here;
            // the three flags come from the requisition's computed properties.
            return !viewModel.Requisition.Executed && !viewModel.Requisition.RelevantAnswerSent && !viewModel.Requisition.RelevantApprovalApproved;
        }
        public CanResult CanDistributeRequisition(IRequisitionViewModel viewModel, bool dossierIsLocked, bool setResponsibleOnDistribute, bool canEditResponsible)
        {
            if (!setResponsibleOnDistribute)
            {
                // Mirrors CanSendRequisition, but distribute takes no dossierSent argument.
                return viewModel.DistributeArgs(false).CanDistribute(viewModel.Requisition, dossierIsLocked);
            }
            else
            {
                return viewModel.DistributeArgs(true).CanDistributeAndSetResponsible(viewModel.Requisition,  canEditResponsible, dossierIsLocked, false);
            }
        }

        public CanResult CanSeeRequisition(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Thin wrapper over the see args' own check.
            return viewModel.SeeArgs.CanSee(viewModel.Requisition, dossierIsLocked);
        }

        public CanResult CanAnswerRequisition(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            // Checks viewModel.AnswerArgs, which may differ from the args later passed to
            // AnswerRequisition.
            return viewModel.AnswerArgs.CanAnswer(viewModel.Requisition, dossierIsLocked);
        }
        public CanResult CanExecuteRequisition(IRequisitionViewModel viewModel, bool dossierIsLocked)
        {
            return viewModel.ExecuteArgs.CanExecute(viewModel.Requisition, dossierIsLocked);
        }

        public static bool IsRequisitionUnseenForMe(RequisitionDTO requisition)
        {
            // Unseen is tested first, so the user context is resolved only for requisitions that
            // are still unseen.
            return IsRequisitionUnseen(requisition) &&
                   IsRequisitionSentToMeOrMyUnit(requisition);
        }

        /// <summary>
        /// Seen, answered, approved, retracted or assessed all count as no longer unseen.
        /// </summary>
        public static bool IsRequisitionUnseen(IRequisition requisition)
        {
            // Takes IRequisition, so list rows such as RequisitionListItemDTO can be checked too,
            // with their setting-dependent answer and approval flags.
            return !requisition.Seen && !requisition.RelevantAnswerSent && !requisition.RelevantApprovalApproved && !requisition.Retracted && !requisition.Assessed;
        }

        /// <summary>
        /// Unsent requisitions are never "to me". Organization receivers match the user's
        /// organization unit; otherwise the receiver must be the user.
        /// </summary>
        public static bool IsRequisitionSentToMeOrMyUnit(RequisitionDTO requisition)
        {
            // The context is resolved before the Sent check, so it is fetched even for unsent
            // requisitions.
            ICurrentUserInformation ctx = GetContext();

            if (!requisition.Sent)
                return false;

            // Example: an organization receiver with ReceiverUnitDocId 5 matches a user whose
            // OrganizationId is 5; a null Receiver falls through to the person check below.
            if (requisition.Receiver != null && requisition.Receiver.IsOrganization)
                return ctx.CurrentUserInfo.OrganizationId == requisition.ReceiverUnitDocId;

            // The personal case compares the receiver's document id with the current user's id;
            // the unit id is not used here.
            return ctx.CurrentUserId == requisition.ReceiverDocId;
        }
    }
}
