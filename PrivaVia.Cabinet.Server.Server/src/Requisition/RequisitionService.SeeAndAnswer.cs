/*
 * Handles the receiving side of a requisition: seeing (accepting) it, rejecting it, assigning an
 * executor, saving an execution comment, answering it with a new or picked answer dossier, marking
 * the answer as sent or approved, and forcing a deadline change. Most public methods follow the
 * same order. They load the requisition, check dossier access or lock state, change it through its
 * own domain method, notify parties, save, synchronize any linked requisition via
 * SyncRequisitionId, and then write a LogDB entry. The Log...Event helpers run only when
 * IsLatestDesign is true. Later calls use the answer dossier node id to find the requisition
 * again.
 */
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.ExternalMessage;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Product.F2.Common.Signatures;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using Castle.Core.Logging;
using CuttingEdge.Conditions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PrivaVia.Castle;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public partial class RequisitionService : IRequisitionService, ISendDossierService
    {
        /// <summary>
        /// Acts as the accept step: read access to the dossier is required, and the
        /// accept-with-comment notice goes back to the sender only on the latest design and only
        /// when a comment was given.
        /// </summary>
        public RequisitionDTO SeeRequisition(SeeRequisitionArgs args)
        {
            var requisition = GetRequisitionAndRelatedData(args.RequisitionId, useLock: true);
            if (!AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
                throw new ValidationException(_("The requisition cannot be set as accepted because there is no read access to the dossier."));

            // The lock state is passed in rather than checked here, so the requisition's See
            // method decides how a locked dossier is treated.
            requisition.See(args, LockService.IsLocked(requisition.NodeId));

            if (requisition.IsLatestDesign)
            {
                LogAcceptedEvent(args.Comment, args.RequisitionId);
                if (args.Comment.HasValue())
                    NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetAcceptWithCommentMessage(CurrentUserDisplayTitle, args.Comment),
                        requisition.SentByDocId,
                        requisition.SentByMembershipId,
                        requisition.NodeId);
            }

            // Saving comes before synchronizing so the DTO carries the stored state; a linked
            // requisition is only synchronized when SyncRequisitionId is set.
            var result = SaveRequisitionAndGetDTOWithReceiver(requisition);
            if (result.SyncRequisitionId.HasValue)
                SynchronizeRequisition(result);

            LogDB.WriteNewRequisitionSeen(CurrentUserInfo, result);

            return result;
        }

        /// <summary>
        /// A rejection always needs a non-blank comment and a known sender, because the sender is
        /// notified of the rejection.
        /// </summary>
        public RequisitionDTO RejectRequisition(RejectRequisitionArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            if (string.IsNullOrWhiteSpace(args.Comment))
                throw new ValidationException(_("The comment must be filled."));

            var requisition = RequisitionHandler.Get(args.RequisitionId, true);
            // Without SentByDocId there is no one to notify, so the missing value is logged with
            // the requisition id and the call fails before anything is changed.
            if (!requisition.SentByDocId.HasValue)
            {
                Logger.Error($"The requisition with id: '{args.RequisitionId}' is missing a SentByDocId value.");
                throw new MissingResourceException();
            }

            // The notification is sent before Reject and Save, so if it throws, the requisition
            // stays unrejected.
            NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetRejectMessage(CurrentUserDisplayTitle),
                requisition.SentByDocId,
                requisition.SentByMembershipId,
                requisition.NodeId);

            requisition.Reject(args, LockService.IsLocked(requisition.NodeId));
            RequisitionHandler.Save(requisition);

            if (requisition.IsLatestDesign)
                LogRejectedEvent(args.Comment, args.RequisitionId);

            // The returned DTO is reloaded by id after saving rather than built from the in-memory
            // requisition.
            var requisitionDTO = GetRequisitionDTOWithRelatedData(args.RequisitionId);
            LogDB.WriteNewRequisitionRejected(CurrentUserInfo, requisitionDTO);

            return requisitionDTO;
        }

        /// <summary>
        /// Stores the executor, optionally makes them responsible on the dossier, then adds them as
        /// a node party with an unread inbox entry and reports parties that lack access.
        /// </summary>
        public SetRequisitionExecutorResult SetRequisitionExecutor(SetRequisitionExecutorArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            var requisition = RequisitionHandler.Get(args.RequisitionId, true);
            var dossier = requisition.NodeId.ToDossier();

            // The executor is saved before the responsible and node-party steps, so a failure
            // further down still leaves the new executor stored.
            requisition.SetExecutor(args.ExecutorDocId, args.ExecutorMembershipId);
            RequisitionHandler.Save(requisition);

            if (args.SetExecutorAsResponsible)
            {
                // The executor is looked up in the party registry by doc id and membership; a null
                // result stops the call with MissingResourceException.
                var party = EsdhPartyHandler.GetPartyFromPartyRegistry(args.ExecutorDocId,
                    args.ExecutorMembershipId,
                    CurrentUserInfo);

                if (party == null) throw new MissingResourceException(_("Could not retrieve the executor from the database."));

                EsdhPartyHandler.SetResponsible(dossier, party, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);
            }

            var setExecutorResult = new SetRequisitionExecutorResult();
            // No answer dossier exists at this stage, so answerNodeId is null.
            var addExecutorAsNodePartyResult = AddExecutorAsNodePartyAndAddToInboxUnread(args.ExecutorDocId,
                args.ExecutorMembershipId,
                dossier,
                answerNodeId: null,
                RequisitionNodeInfoMessages.GetSetExecutorMessage(),
                args.PartiesWithoutAccessArgs);
            setExecutorResult.PartiesWithoutAccessResult = addExecutorAsNodePartyResult.PartiesWithoutAccessResult;

            // The pattern binds executorNodePartyId only when NodeParty and its Id are both
            // non-null; the warning branch runs whenever either that or IsLatestDesign fails.
            if (requisition.IsLatestDesign && addExecutorAsNodePartyResult.NodeParty?.Id is { } executorNodePartyId)
                LogExecutorChangedEvent(requisition.Id, args.Comment, executorNodePartyId,
                    addExecutorAsNodePartyResult.NodeParty.DisplayTitle);
            else
                Logger.Warn(
                    $"Could not find the executor node party id for the executor with DocId: '{args.ExecutorDocId}' on the requisition with id: {args.RequisitionId}");

            setExecutorResult.RequisitionDTO = GetRequisitionDTOWithRelatedData(args.RequisitionId);
            LogDB.WriteNewRequisitionExecutorSet(CurrentUserInfo, setExecutorResult.RequisitionDTO);
            return setExecutorResult;
        }

        /// <summary>
        /// Stores a free-text execution comment of at most 1024 characters.
        /// </summary>
        public RequisitionDTO SaveExecutionComment(SaveExecutionCommentArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            // The null-conditional makes a null comment pass: null?.Length > 1024 is false. A
            // 1025-character comment is rejected, and one of exactly 1024 is accepted.
            if (args.Comment?.Length > 1024) throw new ValidationException(_("Comment exceeds size limit of 1024 characters."));

            var requisition = RequisitionHandler.Get(args.RequisitionId, true);
            requisition.SetExecutionComment(args.Comment);
            RequisitionHandler.Save(requisition);

            if (requisition.IsLatestDesign)
                LogSaveExecutionCommentEvent(args.Comment, args.RequisitionId);

            var requisitionDTO = GetRequisitionDTOWithRelatedData(args.RequisitionId);
            LogDB.WriteNewRequisitionExecutionCommentSaved(CurrentUserInfo, requisitionDTO);

            return requisitionDTO;
        }

        /// <summary>
        /// Creates the answer dossier, either as a new empty dossier or as a reply to the
        /// requisition's dossier, records it on the requisition, and informs the receiver and the
        /// executor.
        /// </summary>
        public AnswerRequisitionResult AnswerRequisition(AnswerRequisitionArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            PartiesWithoutAccessResult addExecutorAsNodePartyResult = null;
            F2Dossier answerDossier;

            // An organization id on the current user is required before anything is loaded or
            // created.
            if (!CurrentUserInfo.OrganizationId.HasValue) throw new ArgumentException("Current user does not have an organization id");

            var requisition = GetRequisitionAndRelatedDataNullable(args.RequisitionId, true);
            if (requisition == null) throw new ValidationException("Could not find the specified requisition");
            // Accepted is handled by SeeRequisition and NoiMinisterialDocumentAnswer is not
            // allowed here, so both are rejected as answer types.
            if (args.AnswerType == AnswerType.Accepted || args.AnswerType == AnswerType.NoiMinisterialDocumentAnswer) throw new ArgumentException("Invalid answer selection");

            // A null dossier is treated as missing access to the requisition's dossier.
            var dossier = requisition.NodeId.ToDossier();
            if (dossier == null)
                throw new ValidationException(_("You do not have access to the requisition's dossier"));

            if (args.NewEmptyDossierArgs != null)
            {
                // If the new dossier would join the same case as the original, the case id is
                // cleared before creation and the link is made afterwards. Example: original
                // CaseNodeId 42 and requested 42 gives null, then the link is made through
                // AddReplyToCaseEvenWithoutAccessDueToAccessRestrictions. A requested 43 is left
                // unchanged.
                var avoidLinkingTwiceToCase = dossier.CaseNodeId.HasValue && dossier.CaseNodeId == args.NewEmptyDossierArgs.CaseNodeId;
                if (avoidLinkingTwiceToCase) args.NewEmptyDossierArgs.CaseNodeId = null;

                answerDossier = F2DossierHandler.CreateNewEmptyDossier(args.NewEmptyDossierArgs);
                if (answerDossier == null) throw new ValidationException("Failed to create answer dossier");

                // The reply link is set and stored before the optional case linking, which works
                // from the dossier's node id.
                answerDossier.ReplyToDossier = dossier.NodeId;
                F2DossierHandler.Update(answerDossier);

                if (avoidLinkingTwiceToCase)
                    answerDossier = F2DossierHandler.AddReplyToCaseEvenWithoutAccessDueToAccessRestrictions(dossier, answerDossier.NodeId);
            }
            else
            {
                answerDossier = F2DossierHandler.ReplyF2Dossier(dossier.NodeId, false, false, false);
                if (answerDossier == null) throw new ValidationException("Failed to create answer dossier");
            }

            // Only the presence of ReturnToDocId matters here. The party itself comes from
            // GetReturnToOrFallbackParty and becomes the single receiver, and the dossier is
            // marked as a requisition answer.
            if (requisition.ReturnToDocId is { } returnToDocId)
            {
                var returnToParty = GetReturnToOrFallbackParty(requisition);
                var receivers = new List<EsdhParty> { returnToParty };
                EsdhPartyHandler.SetReceivers(answerDossier, receivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                answerDossier.ExternalMessageType = ExternalMessageTypes.RequisitionAnswer;
                answerDossier.ExternalRequisitionId = requisition.Id;
                F2DossierHandler.Update(answerDossier, receivers);
            }

            // The args carry the new dossier id into requisition.Answer, which reads it from
            // there.
            args.AnswerDossierNodeId = answerDossier.NodeId;
            requisition.Answer(args, dossier.NodeIsLocked);

            // Calls .Value on ReceiverDocId and ReceiverUnitDocId, so both must be set here; a
            // null would throw InvalidOperationException.
            AddReceiverAsNodePartyAndAddToInboxUnread(requisition.ReceiverDocId.Value, requisition.ReceiverMembershipId,
                requisition.ReceiverUnitDocId.Value, requisition.VisibleFor, requisition.NodeId,
                requisition.AnswerDossierNodeId,
                pushMessage: CreatePushMessage(dossier, RequisitionNodeInfoMessages.GetAnsweredRequisitionMessage()));

            // When no executor is assigned, the parties-without-access result stays null and is
            // returned as null.
            if (requisition.ExecutorDocId != null)
                addExecutorAsNodePartyResult = AddExecutorAsNodePartyAndAddToInboxUnread(requisition.ExecutorDocId.Value, requisition.ExecutorMembershipId,
                    dossier, requisition.AnswerDossierNodeId, RequisitionNodeInfoMessages.GetAnsweredRequisitionMessage(), args.PartiesWithoutAccessArgs).PartiesWithoutAccessResult;

            if (requisition.IsLatestDesign)
                LogCreatedReplyDossierEvent(answerDossier.NodeId, requisition.Id, null, null, null, null);

            var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(requisition);
            if (requisitionDTO.SyncRequisitionId.HasValue)
                SynchronizeRequisition(requisitionDTO);

            LogDB.WriteNewRequisitionAnswerCreated(CurrentUserInfo, requisitionDTO);

            return new AnswerRequisitionResult { RequisitionDTO = requisitionDTO, PartiesWithoutAccessResult = addExecutorAsNodePartyResult };
        }

        /// <summary>
        /// Attaches an existing dossier as the answer, after checking access to both dossiers, the
        /// automatic-pick rights, the CanPickAnswer rules and the lock.
        /// </summary>
        public PickRequisitionAnswerResult PickRequisitionAnswer(PickRequisitionAnswerArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            PartiesWithoutAccessResult addExecutorAsNodePartyResult = null;

            var requisition = RequisitionHandler.GetNullable(args.RequisitionId, true);
            if (requisition == null) throw new ValidationException(_("Requisition does not exist or you do not have access to it."));

            var dossier = requisition.NodeId.ToDossier();
            if (dossier == null)
                throw new ValidationException(_("You do not have access to the requisition's dossier"));

            // The answer dossier is read with a database read lock, and a null result means the
            // user cannot see it.
            var answerDossier = args.AnswerDossierNodeId.ToDossierWithDBReadLock();
            if (answerDossier == null)
                throw new ValidationException("You cannot select a dossier you do not have access to as an answer to a requisition");
            // An automatic pick is allowed only for the 'return to' party or a system user in that
            // party's unit.
            if (args.AutomaticPick && !requisition.CurrentUserIsReturnTo && !CurrentUserIsSystemUserInReturnTosUnit(requisition))
                throw new ValidationException(_("Cannot automatically associate as requisition answer, as you are not the 'return to' party."));

            // CanPickAnswer checks the pick against the configured allowed answer types and the
            // dossier's lock state, and returns a message used as the error text.
            var canPickAnswer = args.CanPickAnswer(requisition, answerDossier, RequisitionAppSettings.AllowedAnswerTypes, dossier.NodeIsLocked);
            if (!canPickAnswer.Can)
                throw new ValidationException(canPickAnswer.Message);

            LockService.AssertNotLocked(dossier.NodeId);

            var answerRequisitionArgs = args.AnswerArgs;
            answerRequisitionArgs.AnswerDossierNodeId = answerDossier.NodeId;
            requisition.Answer(answerRequisitionArgs, dossier.NodeIsLocked);

            // If the picked dossier already has a mail send date, the answer is marked as sent at
            // once.
            if (answerDossier.MailSendDate.HasValue)
                requisition.SetAnswerSent();

            // The answer dossier takes over the original's case number and parent only when the
            // original has a case number.
            if (!string.IsNullOrEmpty(dossier.F2CaseNumber))
            {
                answerDossier.F2CaseNumber = dossier.F2CaseNumber;
                answerDossier.parentId = dossier.parentId;
            }

            answerDossier.ExternalMessageType = ExternalMessageTypes.RequisitionAnswer;
            answerDossier.ExternalRequisitionId = requisition.Id;
            answerDossier.ReplyToDossier = dossier.NodeId;
            answerDossier.LastUpdated = DateTime.Now;
            answerDossier.LastUpdatedByUserId = UserHandler.GetUserId(CurrentUserInfo);

            F2DossierHandler.Update(answerDossier);
            // The original dossier's last-modified value is also updated, because its requisition
            // changed.
            TouchDossier(dossier.NodeId);

            // Unlike AnswerRequisition, the receiver is added only when both receiver ids are
            // present.
            if (requisition.ReceiverDocId.HasValue && requisition.ReceiverUnitDocId.HasValue)
                AddReceiverAsNodePartyAndAddToInboxUnread(requisition.ReceiverDocId.Value, requisition.ReceiverMembershipId,
                    requisition.ReceiverUnitDocId.Value, requisition.VisibleFor, requisition.NodeId,
                    answerDossier.NodeId,
                    pushMessage: CreatePushMessage(dossier, RequisitionNodeInfoMessages.GetRequisitionAnswerAddedMessage()));

            if (requisition.ExecutorDocId.HasValue)
                addExecutorAsNodePartyResult = AddExecutorAsNodePartyAndAddToInboxUnread(requisition.ExecutorDocId.Value, requisition.ExecutorMembershipId, dossier,
                    answerDossier.NodeId,
                    RequisitionNodeInfoMessages.GetRequisitionAnswerAddedMessage(), args.PartiesWithoutAccessArgs).PartiesWithoutAccessResult;

            // Makes sure the creator's unit can read the answer dossier: if it is not already an
            // additional unit, it is fetched, given read access and added. A unit missing from the
            // registry fails the pick.
            if (requisition.CreatedByUnitDocId is {} createdByUnitDocId)
            {
                var additionalUnits = EsdhPartyHandler.GetAdditionalUnits(answerDossier.NodeId, CurrentUserInfo);
                if (!additionalUnits.Select(p => p.DocId).Contains(requisition.CreatedByUnitDocId))
                {
                    var createdByUnit = EsdhPartyHandler.GetPartyFromPartyRegistry(createdByUnitDocId, default, CurrentUserInfo);
                    if (createdByUnit is null) throw new ValidationException(_("The creator's unit has been deactivated."));

                    createdByUnit.ReadAccessToNode = true;
                    additionalUnits.Add(createdByUnit);
                    EsdhPartyHandler.SetAdditionalUnits(answerDossier, additionalUnits, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, updateNodeInfo: false,
                        userInfo: CurrentUserInfo, skipCreateLocation: true);
                }
            }

            if (requisition.IsLatestDesign)
                LogReplyDossierChangedEvent(answerDossier.NodeId, requisition.Id);

            var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(requisition);
            if (requisitionDTO.SyncRequisitionId.HasValue)
                SynchronizeRequisition(requisitionDTO);

            // Two log entries are written: one for the external answer being added and one for the
            // dossier being associated as the answer.
            LogDB.WriteRequisitionAnswerFromExternalAdded(CurrentUserInfo, requisitionDTO);
            LogDB.WriteDossierAssociatedAsRequisitionAnswer(CurrentUserInfo, requisitionDTO);
            return new PickRequisitionAnswerResult { RequisitionDTO = requisitionDTO, PartiesWithoutAccessResult = addExecutorAsNodePartyResult };
        }

        /// <summary>
        /// Sets the dossier's last-modified value for the current user.
        /// </summary>
        private void TouchDossier(long dossierNodeId) => new DossierLastModifiedHandler().SetLastModified(CurrentUserInfo, dossierNodeId);

        /// <summary>
        /// Records an answer dossier id with only the lock check, and logs it as an answer received
        /// from outside.
        /// </summary>
        public void SetAnswerDossierNodeId(long requisitionId, long answerDossierNodeId)
        {
            var requisition = RequisitionHandler.Get(requisitionId, true);
            LockService.AssertNotLocked(requisition.NodeId);

            requisition.SetAnswerDossierNodeId(answerDossierNodeId);
            RequisitionHandler.Save(requisition);

            LogDB.WriteRequisitionAnswerFromExternalReceived(CurrentUserInfo, requisition);
        }

        /// <summary>
        /// Looks up the requisition through its answer dossier and returns silently if there is
        /// none, so it can be called for any sent dossier.
        /// </summary>
        public void SetAnswerSent(long answerDossierNodeId)
        {
            var requisition = RequisitionHandler.GetRequisitionFromAnswerNodeId(answerDossierNodeId, true);
            if (requisition == null) return;
            LockService.AssertNotLocked(requisition.NodeId);

            requisition.SetAnswerSent();
            RequisitionHandler.Save(requisition);

            // Creator notification, creator-unit access and marking a synced requisition are
            // skipped for distributed requisitions; the LogDB entry below is written in every case
            // where a requisition was found.
            if (!requisition.IsDistributedRequisition)
            {
                var answerDossier = answerDossierNodeId.ToDossierWithDBReadLock();
                // The creator is notified only when the requisition asks for it and a creator doc
                // id exists.
                if (requisition.NotifyCreatorOnExecuted && requisition.CreatedByDocId.HasValue)
                {
                    NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetRequisitionAnswerSentMessage(), requisition.CreatedByDocId, requisition.CreatedByMembershipId, answerDossier);
                }

                if (requisition.CreatedByUnitDocId is { } createdByUnitDocId)
                {
                    var additionalUnits = EsdhPartyHandler.GetAdditionalUnits(answerDossierNodeId, CurrentUserInfo);
                    if (!additionalUnits.Select(p => p.DocId).Contains(requisition.CreatedByUnitDocId))
                    {
                        var createdByUnit = EsdhPartyHandler.GetPartyFromPartyRegistry(createdByUnitDocId, default, CurrentUserInfo);
                        createdByUnit.ReadAccessToNode = true;
                        additionalUnits.Add(createdByUnit);
                        EsdhPartyHandler.SetAdditionalUnits(answerDossier, additionalUnits, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, updateNodeInfo: false,
                            userInfo: CurrentUserInfo, skipCreateLocation: true);
                    }
                }

                if (requisition.SyncRequisitionId.HasValue)
                {
                    // The synced requisition is also marked as sent and gets its own LogDB entry.
                    var syncedRequisition = RequisitionHandler.Get(requisition.SyncRequisitionId.Value, false);

                    syncedRequisition.SetAnswerSent();
                    RequisitionHandler.Save(syncedRequisition);

                    LogDB.WriteRequisitionAnswerSent(CurrentUserInfo, syncedRequisition);
                }
            }

            LogDB.WriteRequisitionAnswerSent(CurrentUserInfo, requisition);

            if (requisition.IsLatestDesign)
                LogReplyDossierSentEvent(answerDossierNodeId, requisition.Id, CurrentUserId,
                    CurrentUserInfo.SelectedMembershipId, CurrentUserDisplayTitle, DateTime.Now);
        }

        /// <summary>
        /// Runs after the answer dossier's approval is approved: the creator is notified only if
        /// requested, the 'return to' party is always notified, and then the approval is recorded
        /// on the requisition.
        /// </summary>
        public void ExecuteOnAnswerApprovalApproved(long answerDossierNodeId)
        {
            var requisition = RequisitionHandler.GetRequisitionFromAnswerNodeId(answerDossierNodeId, true);
            if (requisition == null) return;
            // Does nothing for dossiers that answer no requisition, and fails if the requisition's
            // dossier is locked.
            LockService.AssertNotLocked(requisition.NodeId);

            var dossier = requisition.NodeId.ToDossier();
            if (requisition.NotifyCreatorOnExecuted)
                NotifyCreator(dossier, requisition);

            NotifyReturnTo(dossier, requisition);

            requisition.SetApprovalApprovedUpdated();
            RequisitionHandler.Save(requisition);

            if (requisition.IsLatestDesign)
                LogReplyDossierApprovedEvent(answerDossierNodeId, requisition, CurrentUserId,
                    CurrentUserInfo.SelectedMembershipId, CurrentUserDisplayTitle, DateTime.Now);
        }

        /// <summary>
        /// Changes the deadline even after acceptance, unless the latest design is used and the
        /// setting forbids changes after accept.
        /// </summary>
        public RequisitionDTO ForcedChangeDeadlineRequisition(ForcedChangeDeadlineRequisitionArgs args)
        {
            if (RequisitionAppSettings.UseLatestDesignForRequisitions && !RequisitionAppSettings.CanChangeDeadlineAfterAccept)
                throw new UIApplicationException(_("The system is configured to disallow changing requisition deadline after accept"));

            var requisition = GetRequisitionAndRelatedData(args.Id, useLock: true);
            // The old deadline is kept before the change so the LogDB entry can record both
            // values.
            var oldDeadline = requisition.Deadline;

            var dossier = requisition.NodeId.ToDossier();
            if (dossier == null)
                throw new ValidationException(_("The requisition deadline cannot be changed because there is no read access to the dossier"));

            //Skal sende notifikasjoner selv om fristen reduseres
            if (!requisition.IsExternalRequisition)
            {
                // The notices carry args.Deadline, the new value, and are sent before the change
                // is applied; external requisitions get none.
                if (requisition.HasReceiver)
                    NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetDeadlineChangedMessage(requisition.Id, args.Deadline),
                        requisition.ReceiverDocId,
                        requisition.ReceiverMembershipId,
                        dossier);
                if (requisition.ExecutorDocId.HasValue)
                    NotifyParty(
                        CurrentUserInfo,
                        RequisitionNodeInfoMessages.GetDeadlineChangedMessage(requisition.Id, args.Deadline),
                        requisition.ExecutorDocId,
                        requisition.ExecutorMembershipId,
                        dossier);
            }

            // The dossier's lock state is passed in, and the requisition's ForcedChangeDeadline
            // method decides how a locked dossier is treated.
            requisition.ForcedChangeDeadline(args, dossier.NodeIsLocked);

            if (requisition.IsLatestDesign)
                LogEditedAfterSendEvent(requisition.Id, null, null, null, null);

            var result = SaveRequisitionAndGetDTOWithReceiver(requisition);
            if (result.SyncRequisitionId.HasValue)
                SynchronizeRequisition(result);

            LogDB.WriteNewRequisitionForcedChangeDeadline(CurrentUserInfo, result, oldDeadline);

            return result;
        }
    }
}
