/*
 * Applies state changes to distributed requisitions on behalf of the current user, on the outgoing
 * side (sent, accepted, executed, answered) and on the incoming side (assessed, accepted,
 * executed, answered). Most public methods follow the same sequence: require non-null args, load
 * the requisition and its related data by id, and confirm the user can read the requisition's
 * dossier. They then read the dossier's lock state, let a DistributedRequisition method apply the
 * change, save, build a DTO and write an entry to the log database. The answer methods also create
 * an answer dossier, give it a single receiver, tag it with the requisition id and put it in the
 * receiver's inbox. The incoming assess, accept and execute methods also reset the dossier's node
 * info and publish an event after saving.
 */
using System.Collections.Generic;
using CuttingEdge.Conditions;
using PrivaVia.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.Windows;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ExternalMessage;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.Signatures;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Node;
using PrivaVia.Cabinet.Server.Server.NodeLock;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public partial class RequisitionService : IRequisitionService, ISendDossierService
    {
        #region RegisterDistributedRequisitionSentComplete

        /// <summary>
        /// Records that sending has finished, then takes the dossier out of the outbox. The outbox
        /// removal runs only after the save returns, so an exception while loading, registering or
        /// saving leaves the dossier in the outbox.
        /// </summary>
        public void RegisterDistributedRequisitionSentComplete(RegisterDistributedRequisitionSentCompleteArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            // The lock state of the requisition's dossier node is read at the moment of the call
            // and handed to the domain method together with the args.
            distributedRequisition.RegisterSentComplete(args, LockService.IsLocked(distributedRequisition.NodeId));

            SaveDistributedRequisition(distributedRequisition);

            new DossierLocationService().RemoveDossierFromOutbox(distributedRequisition.NodeId);
        }

        #endregion

        #region RegisterOutgoingDistributedRequisitionOperationComplete

        /// <summary>
        /// Same load, register and save sequence as the sent-complete case, but for an operation on
        /// the outgoing requisition. It does not touch the outbox and writes no log entry.
        /// </summary>
        public void RegisterOutgoingDistributedRequisitionOperationComplete(RegisterOutgoingDistributedRequisitionOperationCompleteArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            distributedRequisition.RegisterOperationComplete(args, LockService.IsLocked(distributedRequisition.NodeId));

            SaveDistributedRequisition(distributedRequisition);
        }

        #endregion

        #region ReceiverAssessOutgoingDistributedRequisition

        /// <summary>
        /// Returns the DTO built while saving, after logging the update under the action name
        /// "ReceiverAccess".
        /// </summary>
        public DistributedRequisitionDTO ReceiverAssessOutgoingDistributedRequisition(ReceiverAssessOutgoingDistributedRequisitionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            // Read access to the requisition's dossier node is required. Without it a
            // UIApplicationException ends the call before anything is changed or saved.
            if (!AccessHandler.AccessRightRead(distributedRequisition.NodeId, CurrentUserInfo))
            {
                throw new UIApplicationException(@_("The requisition cannot be receiver assessed because there is no read access to the dossier."));
            }

            distributedRequisition.ReceiverAssessOutgoing(args, LockService.IsLocked(distributedRequisition.NodeId));
            // Saving and building the DTO happen in one step, so the log entry below describes the
            // persisted state.
            DistributedRequisitionDTO dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            Log.LogDB.WriteDistributedRequisitionUpdated(CurrentUserInfo, dto, "ReceiverAccess");

            return dto;
        }

        #endregion
        #region AcceptOutgoingDistributedRequisition

        /// <summary>
        /// Marks the outgoing requisition as accepted and logs it under the action name "Accept".
        /// </summary>
        public DistributedRequisitionDTO AcceptOutgoingDistributedRequisition(AcceptOutgoingDistributedRequisitionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            // Same read-access gate as the other receiver actions: no change is applied unless the
            // user can read the dossier.
            if (!AccessHandler.AccessRightRead(distributedRequisition.NodeId, CurrentUserInfo))
			{
				throw new UIApplicationException(@_("The requisition cannot be set as accepted because there is no read access to the dossier."));
			}

            distributedRequisition.Accept(args, LockService.IsLocked(distributedRequisition.NodeId));
            DistributedRequisitionDTO dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            Log.LogDB.WriteDistributedRequisitionUpdated(CurrentUserInfo, dto, "Accept");

            return dto;
        }

        #endregion

        #region ExecuteOutgoingDistributedRequisition

        public DistributedRequisitionDTO ExecuteOutgoingDistributedRequisition(ExecuteOutgoingDistributedRequisitionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            F2Dossier dossier = distributedRequisition.NodeId.ToDossier();

            if (dossier == null)
            {
                throw new UIApplicationException(@_("The requisition cannot be executed because there is no read access to the dossier"));
            }

            // Guards against executing once an answer exists. With AnswerCreated true and
            // ProceedIfAnswerDossierCreated false, a ValidationException asks for confirmation,
            // and the caller repeats the call with the flag set to go ahead. With AnswerCreated
            // false the flag has no effect.
            if (distributedRequisition.AnswerCreated && !args.ProceedIfAnswerDossierCreated)
            {
                throw new ValidationException(@_("The requisition cannot be executed because an answer has already been created and confirmation is needed. Please try again if you want to execute the requisition anyway."));
            }
            // The lock state here comes from the resolved dossier's NodeIsLocked rather than from
            // LockService.
            distributedRequisition.Execute(args, dossier.NodeIsLocked);

            // The creator always gets the executed message. The return-to party gets a second copy
            // only when HasReturnTo is set. Both notifications are issued before the requisition
            // is saved.
            NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetRequisitionExecutedMessage(),
                distributedRequisition.CreatedByDocId, distributedRequisition.CreatedByMembershipId, dossier);

            if (distributedRequisition.HasReturnTo)
                NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetRequisitionExecutedMessage(),
                    distributedRequisition.ReturnToDocId, distributedRequisition.ReturnToMembershipId, dossier);

            DistributedRequisitionDTO dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            Log.LogDB.WriteDistributedRequisitionUpdated(CurrentUserInfo, dto, "Execute");

            return dto;
        }

        #endregion

        #region AnswerCreatedOutgoingDistributedRequisition

        /// <summary>
        /// Updates the answer-created state of the outgoing requisition and logs it under the
        /// action name "AnswerCreated".
        /// </summary>
        public DistributedRequisitionDTO AnswerCreatedOutgoingDistributedRequisition(UpdateAnswerCreatedOutgoingDistributedRequisitionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            // An unreadable dossier stops the update before the domain method runs.
            if (!AccessHandler.AccessRightRead(distributedRequisition.NodeId, CurrentUserInfo))
            {
                throw new UIApplicationException(@_("The requisition cannot update 'answer created' because there is no read access to the dossier."));
            }

            distributedRequisition.UpdateAnswerCreated(args, LockService.IsLocked(distributedRequisition.NodeId));
            DistributedRequisitionDTO dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            Log.LogDB.WriteDistributedRequisitionUpdated(CurrentUserInfo, dto, "AnswerCreated");

            return dto;
        }

        #endregion

        #region AnswerOutgoingDistributedRequisition

        /// <summary>
        /// Answers an outgoing requisition by creating a separate answer dossier addressed to the
        /// return-to party. AnswerDossierArgs must be non-null as well as args.
        /// </summary>
        public DistributedRequisitionDTO AnswerOutgoingDistributedRequisition(AnswerOutgoingDistributedRequisitionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.AnswerDossierArgs, "args.AnswerDossierArgs").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            F2Dossier dossier = distributedRequisition.NodeId.ToDossier();
            if (dossier == null)
            {
                throw new UIApplicationException(@_("The requisition cannot be answered because there is no read access to the dossier"));
            }

            // Resolves the return-to party, with a fallback when it can't be found. The message is
            // the error raised when neither is found, so a missing recipient ends the call before
            // any answer dossier is created.
            EsdhParty sendTo = GetPartyWithFallBack((int) distributedRequisition.ReturnToDocId,
                distributedRequisition.ReturnToMembershipId,
                @_("Configuration error: The requisition answer could not be delivered, as neither the recipient nor the fallback could be found."));

            // The answer dossier is created under the same case node as the requisition dossier.
            // It is then loaded by its node id so its properties can be set.
            long answerDossierNodeId = this.CreateAnswerDossier(args, sendTo, dossier.NodeId, dossier.CaseNodeId);
            F2Dossier answerDossier = answerDossierNodeId.ToDossier();

            List<EsdhParty> receivers = new List<EsdhParty> { sendTo };

            // The return-to party becomes the only receiver. ExternalMessageType and
            // ExternalRequisitionId tie the answer dossier back to this requisition, and Update
            // then persists those values together with the receiver list.
            EsdhPartyHandler.SetReceivers(answerDossier, receivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
            answerDossier.ExternalMessageType = ExternalMessageTypes.RequisitionAnswer;
            answerDossier.ExternalRequisitionId = distributedRequisition.Id;

            F2DossierHandler.Update(answerDossier, receivers);

            // Answer runs after the answer dossier is stored, so it receives the real node id. The
            // inbox step below reads AnswerDossierNodeId afterwards and therefore sees what Answer
            // recorded.
            distributedRequisition.Answer(args, answerDossier.NodeId, LockService.IsLocked(distributedRequisition.NodeId));

            // Adds the receiver as a party on the requisition's dossier and places it unread in
            // the inbox. The answered push message is built from the requisition dossier, not the
            // answer dossier.
            AddReceiverAsNodePartyAndAddToInboxUnread(
                (int) distributedRequisition.ReceiverDocId,
                distributedRequisition.ReceiverMembershipId,
                (int) distributedRequisition.ReceiverUnitDocId,
                distributedRequisition.VisibleFor,
                distributedRequisition.NodeId,
                distributedRequisition.AnswerDossierNodeId,
                CreatePushMessage(dossier, RequisitionNodeInfoMessages.GetAnsweredRequisitionMessage()));

            DistributedRequisitionDTO dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            Log.LogDB.WriteDistributedRequisitionUpdated(CurrentUserInfo, dto, "Answered");

            return dto;
        }

        #endregion

        #region RemoveOutgoingDistributedRequisitionAnswer

        /// <summary>
        /// Removes an existing answer. When AnswerCreated is false, no access check or change
        /// happens, yet the requisition is still saved and an "AnswerRemoved" entry is still
        /// logged.
        /// </summary>
        public DistributedRequisitionDTO RemoveOutgoingDistributedRequisitionAnswer(RemoveOutgoingDistributedRequisitionAnswerArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            if (distributedRequisition.AnswerCreated)
            {
                if (!AccessHandler.AccessRightRead(distributedRequisition.NodeId, CurrentUserInfo))
                {
                    throw new UIApplicationException(@_("The requisition cannot be set as accepted because there is no read access to the dossier."));
                }

                // Decoupling runs before RemoveAnswer, while the requisition still carries its
                // answer data.
                DecoupleAnswerDossier(distributedRequisition, false);

                distributedRequisition.RemoveAnswer(args, LockService.IsLocked(distributedRequisition.NodeId));
            }

            DistributedRequisitionDTO dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            Log.LogDB.WriteDistributedRequisitionUpdated(CurrentUserInfo, dto, "AnswerRemoved");

            return dto;
        }

        #endregion

        /// <summary>
        /// Distributes the requisition and returns both the parties that lack access and the
        /// requisition as it stands afterwards.
        /// </summary>
        public DistributeDistributedRequisitionResult DistributeDistributedRequisition(DistributeDistributedRequisitionArgs args)
        {
            DistributedRequisitionHandler.GetNullable(args.Id, true);

            DistributeRequisitionResult requisitionResult = DistributeRequisition(args);

            // The requisition is loaded again after DistributeRequisition, so the returned DTO
            // reflects the state that distribution left behind, not a copy read earlier.
            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.Id, true);
            
            return new DistributeDistributedRequisitionResult
            {
                PartiesWithoutAccessResult = requisitionResult.PartiesWithoutAccessResult,
                RequisitionDTO = ToDTOWithRelatedData(distributedRequisition)
            };
        }

        #region ExecuteUpdateIncomingDistributedRequisition

        /// <summary>
        /// Updates the execution details of an incoming requisition, including its internal
        /// deadline, and may assign a new executor.
        /// </summary>
        public DistributedRequisitionDTO ExecuteUpdateIncomingDistributedRequisition(ExecuteUpdateIncomingDistributedRequisitionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            PartiesWithoutAccessResult partiesWithoutAccessResult = null;

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            // Read access is checked before the lock state is read or any field is changed.
            if (!AccessHandler.AccessRightRead(distributedRequisition.NodeId, CurrentUserInfo))
            {
                throw new UIApplicationException(@_("The requisition cannot be set as accepted because there is no read access to the dossier."));
            }

            // The lock state is read once and shared by both updates below, so they see the same
            // value.
            bool isLocked = LockService.IsLocked(distributedRequisition.NodeId);

            // The returned change record is kept so that a second log entry with the old deadline
            // is written after saving, and only when HasChanged is true.
            Requisition.InternalDeadlineChanged internalDeadlineChanged = distributedRequisition.InternalDeadlineUpdate(args, isLocked, false);

            // The executor is added as a party and to the inbox only when ExecuteUpdate reports a
            // change and the args carry an executor doc id. Otherwise no one is notified.
            if (distributedRequisition.ExecuteUpdate(args, isLocked))
            {
                if (args.ExecutorDocId.HasValue)
                {
                    F2Dossier dossier = distributedRequisition.NodeId.ToDossier();

                    partiesWithoutAccessResult = AddExecutorAsNodePartyAndAddToInboxUnread(
                        args.ExecutorDocId.Value,
                        args.ExecutorMembershipId,
                        dossier,
                        distributedRequisition.AnswerDossierNodeId,
                        RequisitionNodeInfoMessages.GetRequisitionExecutorChangedMessage(),
                        args.PartiesWithoutAccessArgs)
                    .PartiesWithoutAccessResult;
                }
            }

            DistributedRequisitionDTO dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            Log.LogDB.WriteNewRequisitionEdited(CurrentUserInfo, dto);
            if (internalDeadlineChanged.HasChanged)
                Log.LogDB.WriteNewRequisitionInternalDeadlineEdited(CurrentUserInfo, dto, internalDeadlineChanged.OldInternalDeadline);

            return dto;
        }

        #endregion

        #region CreateIncomingDistributedRequisitionAnswer

        /// <summary>
        /// Creates the answer dossier for an incoming requisition, addressed to the foreign
        /// return-to contact.
        /// </summary>
        public DistributedRequisitionDTO CreateIncomingDistributedRequisitionAnswer(CreateIncomingDistributedRequisitionAnswerArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            F2Dossier dossierToReply = distributedRequisition.NodeId.ToDossier();
            if (dossierToReply == null)
            {
                throw new UIApplicationException(@_("You do not have access to the requisition's dossier"));
            }

            F2Dossier newEmptyDossier;
            // When NewEmptyDossierArgs is given, a blank dossier is created from it. Otherwise a
            // reply to the requisition dossier is created. Either path may yield null, which ends
            // the call with an exception before the requisition is changed.
            if (args.NewEmptyDossierArgs != null)
            {
                newEmptyDossier = F2DossierHandler.CreateNewEmptyDossier(args.NewEmptyDossierArgs);
            }
            else
            {
                newEmptyDossier = F2DossierHandler.ReplyF2Dossier(dossierToReply.NodeId, false, false, false);
            }
            if (newEmptyDossier == null)
            {
                throw new UIApplicationException("Failed to create answer dossier");
            }

            // The single receiver is a new party built from the foreign return-to name and email.
            var receivers = new List<EsdhParty> { CreateNewAnswerRecipientNodeParty(distributedRequisition.ForeignReturnToName, distributedRequisition.ForeignReturnToEmail) };
            EsdhPartyHandler.SetReceivers(newEmptyDossier, receivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
            newEmptyDossier.ExternalMessageType = ExternalMessageTypes.DistributedRequisitionAnswer;
            newEmptyDossier.ExternalRequisitionId = distributedRequisition.Id;
            // Links the answer to the dossier it replies to, in addition to the requisition id set
            // above.
            newEmptyDossier.ReplyToDossier = dossierToReply.NodeId;

            F2DossierHandler.Update(newEmptyDossier, receivers);

            // The delivery type is set to Manual only after the dossier has been updated with its
            // receivers.
            new DeliveryOptionsService().SetNewDeliveryType(newEmptyDossier.NodeId, DeliveryTypes.Manual);

            // The lock state comes from the requisition dossier's NodeIsLocked. This call comes
            // before the inbox steps, so AnswerDossierNodeId is read after it has run.
            distributedRequisition.IncomingAnswerCreated(args, newEmptyDossier.NodeId, dossierToReply.NodeIsLocked);

            // The receiver gets the answered message in its inbox, linked to the answer dossier.
            AddReceiverAsNodePartyAndAddToInboxUnread(distributedRequisition.ReceiverDocId.Value, distributedRequisition.ReceiverMembershipId, distributedRequisition.ReceiverUnitDocId.Value,
                distributedRequisition.VisibleFor, distributedRequisition.NodeId, distributedRequisition.AnswerDossierNodeId, CreatePushMessage(dossierToReply, RequisitionNodeInfoMessages.GetAnsweredRequisitionMessage()));

            // The executor is notified only when one is assigned, and this variant skips the
            // access check.
            if (distributedRequisition.ExecutorDocId.HasValue)
                AddExecutorAsNodePartyAndAddToInboxUnreadNoAccessCheck(distributedRequisition.ExecutorDocId.Value, distributedRequisition.ExecutorMembershipId, dossierToReply, distributedRequisition.AnswerDossierNodeId, RequisitionNodeInfoMessages.GetAnsweredRequisitionMessage());

            var dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            Log.LogDB.WriteNewRequisitionAnswerCreated(CurrentUserInfo, dto);

            return dto;
        }

        #endregion

        #region InternalDeadlineUpdateDistributedRequisition

        /// <summary>
        /// Changes only the internal deadline of the requisition.
        /// </summary>
        public DistributedRequisitionDTO InternalDeadlineUpdateDistributedRequisition(InternalDeadlineUpdateArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);
            // Captured before the update so the log entry can record the previous deadline. That
            // entry is written whether or not the value actually changed.
            var oldDeadline = distributedRequisition.InternalDeadline;

            if (!AccessHandler.AccessRightRead(distributedRequisition.NodeId, CurrentUserInfo))
            {
                throw new UIApplicationException(@_("The requisition cannot be updated because there is no read access to the dossier"));
            }

            // Don't care with returned value that would contain info about whether the internal deadline had been changed (we already know the value here)
            distributedRequisition.InternalDeadlineUpdate(args, LockService.IsLocked(distributedRequisition.NodeId), false);

            var dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            Log.LogDB.WriteNewRequisitionInternalDeadlineEdited(CurrentUserInfo, dto, oldDeadline);

            return dto;
        }

        #endregion

        #region ReceiverAssessIncomingDistributedRequisition

        /// <summary>
        /// Records the receiver's assessment of an incoming requisition.
        /// </summary>
        public DistributedRequisitionDTO ReceiverAssessIncomingDistributedRequisition(ReceiverAssessIncomingDistributedRequisitionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            // Without read access nothing is assessed, saved, reset or published.
            if (!AccessHandler.AccessRightRead(distributedRequisition.NodeId, CurrentUserInfo))
            {
                throw new UIApplicationException(@_("The requisition cannot be receiver assessed because there is no read access to the dossier."));
            }

            distributedRequisition.ReceiverAssessIncoming(args, LockService.IsLocked(distributedRequisition.NodeId));

            DistributedRequisitionDTO dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            // After saving, the dossier's node info is reset and the assessed event is published
            // with both the DTO and the args. The action is logged last.
            ResetDossierNodeInfo(distributedRequisition.NodeId);
            PublishDistributedRequisitionReceiverAssessedEvent(dto, args);

            Log.LogDB.WriteNewRequisitionReceiverAssessed(CurrentUserInfo, dto);

            return dto;
        }

        #endregion
        #region AcceptIncomingDistributedRequisition

        /// <summary>
        /// Marks an incoming requisition as accepted and logs it as seen.
        /// </summary>
        public DistributedRequisitionDTO AcceptIncomingDistributedRequisition(AcceptIncomingDistributedRequisitionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            if (!AccessHandler.AccessRightRead(distributedRequisition.NodeId, CurrentUserInfo))
            {
                throw new UIApplicationException(@_("The requisition cannot be set as accepted because there is no read access to the dossier."));
            }

            distributedRequisition.Accept(args, LockService.IsLocked(distributedRequisition.NodeId));
            DistributedRequisitionDTO dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);
            ResetDossierNodeInfo(distributedRequisition.NodeId);
            PublishDistributedRequisitionAcceptedEvent(dto);

            Log.LogDB.WriteNewRequisitionSeen(CurrentUserInfo, dto);

            // The returned DTO is built again from the requisition after the event is published,
            // rather than reusing the one produced by the save.
            return this.ToDTOWithRelatedData(distributedRequisition);
        }

        #endregion

        #region ExecuteIncomingDistributedRequisition

        /// <summary>
        /// Executes an incoming requisition, applying any execution update in the same call.
        /// </summary>
        public DistributedRequisitionDTO ExecuteIncomingDistributedRequisition(ExecuteIncomingDistributedRequisitionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            if (!AccessHandler.AccessRightRead(distributedRequisition.NodeId, CurrentUserInfo))
            {
                throw new UIApplicationException(@_("The requisition cannot be executed because there is no read access to the dossier"));
            }

            // The null-conditional chain lets the check pass when either ExecuteUpdateArgs or its
            // comment is null, because null > 1024 is false. A 1025-character comment throws,
            // while a 1024-character one passes.
            if  (args.ExecuteUpdateArgs?.ExecutedComment?.Length > 1024)
            {
                throw new ValidationException(@_("Comment exceeds size limit of 1024 characters."));
            }

            bool isLocked = LockService.IsLocked(distributedRequisition.NodeId);

            // The deadline update, the execution update and Execute all use the one lock reading.
            // The deadline change record decides whether a second log entry is written.
            Requisition.InternalDeadlineChanged internalDeadlineChanged = distributedRequisition.InternalDeadlineUpdate(args.ExecuteUpdateArgs, isLocked, false);

            distributedRequisition.ExecuteUpdate(args.ExecuteUpdateArgs, isLocked);

            distributedRequisition.Execute(args, isLocked);

            var dto = SaveDistributedRequisitionAndGetDTOWithRelatedData(distributedRequisition);

            // As with assess and accept, the node info is reset and the event published only after
            // the save has succeeded.
            ResetDossierNodeInfo(distributedRequisition.NodeId);
            PublishDistributedRequisitionExecutedEvent(dto);

            Log.LogDB.WriteNewRequisitionExecuted(CurrentUserInfo, dto);
            if(internalDeadlineChanged.HasChanged)
                Log.LogDB.WriteNewRequisitionInternalDeadlineEdited(CurrentUserInfo, dto, internalDeadlineChanged.OldInternalDeadline);

            return dto;
        }

        #endregion

        #region SendIncomingDistributedRequisitionAnswer

        /// <summary>
        /// Checks that an answer may be sent for an incoming requisition, throwing rather than
        /// returning a result. It returns normally only when the user can read the dossier and
        /// CanSendAnswer allows it.
        /// </summary>
        private void ValidateSendIncomingDistributedRequisitionAnswer(SendIncomingDistributedRequisitionAnswerArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition distributedRequisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            if (!AccessHandler.AccessRightRead(distributedRequisition.NodeId, CurrentUserInfo))
            {
                throw new UIApplicationException(@_("The requisition cannot be answered because there is no read access to the requisition dossier."));
            }

            // CanSendAnswer is given the requisition and its current lock state. When Can is
            // false, its Message becomes the ValidationException text.
            CanResult canResult = args.CanSendAnswer(distributedRequisition, LockService.IsLocked(distributedRequisition.NodeId));
            if (!canResult.Can)
                throw new ValidationException((canResult.Message));
        }

        #endregion
    }
}
