/*
 * Handles the receiving side of distributed requisitions: creating an incoming requisition and its
 * dossier from data sent by another party, recording and removing answers, applying remote
 * updates, and registering completed, invalid or failed operations. Most operations follow the
 * same order. They load the requisition with its related data through
 * GetDistributedRequisitionAndRelatedData under a lock and check read access or an authorization
 * token. They then change the entity, passing LockService.IsLocked for its dossier, and save it.
 * Only after that do they clear node info, publish events, add inbox messages and write a LogDB
 * entry. Dossiers for incoming items and answers are created while impersonating the party's user.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.CMail;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.SharedServices;
using PushService.Messages;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common.DossierOperations;
using CuttingEdge.Conditions;
using Macaroons;
using static PrivaVia.Product.F2.Common.NodeAccess;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public partial class RequisitionService : IRequisitionService, ISendDossierService
    {
        /// <summary>
        /// Records an answer on an incoming requisition. The entity is changed and saved before any
        /// mail, node info, event or log work happens, so those side effects always see the stored
        /// answer.
        /// </summary>
        DistributedRequisitionDTO SendIncomingDistributedRequisitionAnswer(SendIncomingDistributedRequisitionAnswerArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition req = GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: true);

            if (!AccessHandler.AccessRightRead(req.NodeId, CurrentUserInfo))
                throw new UIApplicationException(_("The requisition cannot be answered because there is no read access to the requisition dossier."));

            // The current lock state of the requisition dossier is handed to the entity, which
            // decides what the answer may change.
            req.SendAnswer(args, LockService.IsLocked(req.NodeId), true);

            SaveDistributedRequisition(req);

            DistributedRequisitionDTO result = SaveDistributedRequisitionAndGetDTOWithRelatedData(req);

            // Relies on SendAnswer having set AnswerDossierNodeId. Calling .Value on a null id
            // throws InvalidOperationException after the requisition has already been saved.
            var answerDossier = req.AnswerDossierNodeId.Value.ToDossierWithDBReadLock();
            var sendersAndReceivers = new F2DossierHandler().GetAllSendersAndReceivers(answerDossier.NodeId);
            // A mail is sent here only when the answer dossier has CC or BCC receivers. An answer
            // with only direct receivers goes out without this call.
            if (sendersAndReceivers.CcReceivers.Count > 0 || sendersAndReceivers.BccReceivers.Count > 0)
            {
                var sendArgs = new SendWithCheckArgs()
                {
                    DossierNodeId = answerDossier.NodeId
                };
                new DossierMailService().UpdateAndSend(sendArgs, answerDossier, sendersAndReceivers);
            }

            // Clears the DistributedRequisition-type node info on the requisition dossier once the
            // answer has been stored.
            ResetDossierNodeInfo(req.NodeId);

            PublishDistributedRequisitionAnsweredEvent(result);

            LogDB.WriteRequisitionAnswerSent(CurrentUserInfo, req);

            return result;
        }

        /// <summary>
        /// Removes an answer from an incoming requisition. It uses the same read-access rule as
        /// sending one and returns the refreshed DTO.
        /// </summary>
        public DistributedRequisitionDTO RemoveIncomingDistributedRequisitionAnswer(RemoveIncomingDistributedRequisitionAnswerArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition req = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            if (!AccessHandler.AccessRightRead(req.NodeId, CurrentUserInfo))
                throw new UIApplicationException(_("The requisition cannot be updated because there is no read access to the dossier"));

            // Taken before RemoveAnswer changes the requisition. The dossier returned here
            // supplies the document number and node id for the log entry at the end.
            var answerDossier = DecoupleAnswerDossier(req, false);

            req.RemoveAnswer(args, LockService.IsLocked(req.NodeId));
            DistributedRequisitionDTO result = SaveDistributedRequisitionAndGetDTOWithRelatedData(req);

            ResetDossierNodeInfo(req.NodeId);

            PublishDistributedRequisitionAnswerRemovedEvent(result);

            LogDB.WriteRequisitionAnswerRemoved_Requisition(CurrentUserInfo, result, answerDossier.DocumentNumber, answerDossier.NodeId);
            return result;
        }

        /// <summary>
        /// Registers that the other party finished an operation. Both args and args.Requisition
        /// must be non-null.
        /// </summary>
        public void RegisterIncomingDistributedRequisitionOperationComplete(RegisterIncomingDistributedRequisitionOperationCompleteArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.Requisition, "args.Requisition").IsNotNull();

            DistributedRequisition req = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            req.RegisterOperationComplete(args, LockService.IsLocked(req.NodeId));

            SaveDistributedRequisition(req);

            // Only an Answered operation on a requisition that has an answer dossier takes that
            // dossier out of the outbox. Any other operation type only updates and saves the
            // requisition.
            if (args.Operation == RegisterIncomingDistributedRequisitionOperationCompleteArgs.OperationType.Answered &&
                req.AnswerDossierNodeId.HasValue)
                new DossierLocationService().RemoveDossierFromOutbox(req.AnswerDossierNodeId.Value);
        }

        /// <summary>
        /// Registers an operation the other party rejected as invalid. It saves the state, warns
        /// the receiving inbox and writes a log entry.
        /// </summary>
        public void RegisterIncomingDistributedRequisitionOperationInvalid(RegisterIncomingDistributedRequisitionOperationInvalidArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            // args.Requisition may be null only when Operation is exactly "Send". The comparison
            // is an ordinal, case-sensitive string match.
            if (args.Operation != "Send")
                Condition.Requires(args.Requisition, "args.Requisition").IsNotNull();

            DistributedRequisition req = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            req.RegisterOperationInvalid(args, LockService.IsLocked(req.NodeId));

            SaveDistributedRequisition(req);

            F2Dossier requisitionDossier = req.NodeId.ToDossier();
            if (requisitionDossier != null)
                new F2NodeInfoService().CreateNodeInfoAndAddToInbox(requisitionDossier, UserHandler.GetUserId(CurrentUserInfo),
                    __(args.ErrorMessage), "Distributed requisition", NodeInfoTypes.Warning);

            LogDB.WriteDistributedRequisitionOperationInvalid(CurrentUserInfo, req, args.ErrorMessage);
        }

        /// <summary>
        /// Same flow as the invalid case, but it does not require args.Requisition. The node info
        /// is created without NodeInfoTypes.Warning, so the default type of
        /// CreateNodeInfoAndAddToInbox applies.
        /// </summary>
        public void RegisterIncomingDistributedRequisitionOperationFailed(RegisterIncomingDistributedRequisitionOperationFailedArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DistributedRequisition req = GetDistributedRequisitionAndRelatedData(args.RequisitionId, true);

            req.RegisterOperationFailed(args, LockService.IsLocked(req.NodeId));

            SaveDistributedRequisition(req);

            F2Dossier requisitionDossier = req.NodeId.ToDossier();
            if (requisitionDossier != null)
                new F2NodeInfoService().CreateNodeInfoAndAddToInbox(requisitionDossier, UserHandler.GetUserId(CurrentUserInfo),
                    __(args.ErrorMessage), "Distributed requisition");

            LogDB.WriteDistributedRequisitionOperationFailed(CurrentUserInfo, req, args.ErrorMessage);
        }

        /// <summary>
        /// Convenience overload that discards the created flag.
        /// </summary>
        public DistributedRequisition CreateIncomingDistributedRequisition(CreateIncomingDistributedRequisitionArgs args)
        {
            bool _;
            return CreateIncomingDistributedRequisition(args, out _);
        }

        /// <summary>
        /// Creates an incoming requisition from data sent by another party. created is false when
        /// an existing requisition with a matching token is returned instead. Every listed argument
        /// part must be non-null, and ForeignReturnTo is required.
        /// </summary>
        public DistributedRequisition CreateIncomingDistributedRequisition(CreateIncomingDistributedRequisitionArgs args, out bool created)
        {
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.Dossier, "args.Dossier").IsNotNull();
            Condition.Requires(args.Dossier.Receiver, "args.Dossier.Receiver").IsNotNull();
            Condition.Requires(args.Dossier.Sender, "args.Dossier.Sender").IsNotNull();
            Condition.Requires(args.OtherPartysToken, "args.OtherPartysToken").IsNotNull();
            Condition.Requires(args.Requisition, "args.Requisition").IsNotNull();
            Condition.Requires(args.Requisition.ForeignReturnTo, "args.Requisition.ForeignReturnTo").IsNotNull();

            // The feature set version is checked before any dossier is created, so an unacceptable
            // version leaves nothing behind.
            if (!DistributedRequisitionsService.IsAcceptableFeatureSetVersion(args.Requisition.FeatureSetVersion))
                throw new ValidationException(_("The supplied feature set version '{0}' was not acceptable.", args.Requisition.FeatureSetVersion));

            // The dossier is created under the receiver's identity, and its node id is then stored
            // on the requisition.
            var dossierNodeId = CreateIncomingRequisitionDossier(args.Dossier, args.SentDate);

            // The receiver authority name comes from local configuration, not from the sender's
            // data.
            var receiverAssessementAuthorityName = DistributedRequisitionsService.Configuration.AuthorityName;

            DistributedRequisition distributedRequisition;
            DistributedRequisitionDTO distributedRequisitionDTO;
            try
            {
                // CreateDistributedRequisition saves and reloads. A duplicate-key SqlException
                // raised by the save lands in the catch below.
                distributedRequisition = CreateDistributedRequisition(new CreateDistributedRequisitionArgs
                {
                    CreatedDate = args.Requisition.CreatedDate,
                    SentDate = args.SentDate,
                    RequisitionNumber = args.Requisition.RequisitionNumber,
                    SenderAuthorityName = args.Requisition.SenderAuthorityName,
                    ReceiverAuthorityName = receiverAssessementAuthorityName,
                    Deadline = args.Requisition.Deadline,
                    Description = args.Requisition.Description,
                    DistributedRequisitionType = DistributedRequisitionType.Incoming,
                    FeatureSetVersion = args.Requisition.FeatureSetVersion,
                    DossierNodeId = dossierNodeId,
                    ReceiverDocId = args.Dossier.Receiver.DocId,
                    ReceiverMembershipId = args.Dossier.Receiver.MembershipId,
                    OtherPartysToken = args.OtherPartysToken,
                    OtherPartysUrl = args.Requisition.OtherPartysUrl,
                    ForeignReturnTo = args.Requisition.ForeignReturnTo,
                    UpdateVersion = args.Requisition.UpdateVersion,
                    VisibleFor = args.Requisition.VisibleFor,
                    AssessmentVisibility = args.Requisition.AssessmentVisibility,
                    EnableReceiverAssessment = args.Requisition.EnableReceiverAssessment
                });
            }
            catch (SqlException ex)
            {
                // On a duplicate the requisition is looked up by requisition number. Example: the
                // same requisition number arrives twice with the same token, so the existing
                // requisition is returned and created is false. With a different token a
                // ValidationException is thrown. Any other SqlException is rethrown unchanged.
                if (DBHandler.IsViolationOfAnyDuplicateConstraint(ex))
                {
                    created = false;
                    DistributedRequisition existing = GetIncomingDistributedRequisitionByRequisitionNumber(args.Requisition.RequisitionNumber);
                    // The stored token is a string, so the incoming token is serialized before the
                    // comparison.
                    if (existing.OtherPartysToken == args.OtherPartysToken.Serialize())
                        return GetDistributedRequisitionAndRelatedData(existing.Id);
                    throw new ValidationException(_("Cannot create duplicate requisition."));
                }
                throw;
            }

            // Related rows need the new requisition Id, so they are saved only after the
            // requisition itself. Receiver assessment types keep their foreign id and title.
            foreach (var foreignReceiverAssessmentType in args.Requisition.ReceiverAssessmentTypes)
                ForeignRequisitionEnumTypeItemHandler.Save(new ForeignRequisitionEnumTypeItem(distributedRequisition.Id,
                    ForeignRequisitionEnumType.ReceiverAssessmentType, foreignReceiverAssessmentType.ForeignSystemEnumTypeItemId, foreignReceiverAssessmentType.Title));

            // Requisition types arrive as plain strings and are stored with a null foreign id.
            foreach (var requisitionType in args.Requisition.RequisitionTypes)
                ForeignRequisitionEnumTypeItemHandler.Save(new ForeignRequisitionEnumTypeItem(distributedRequisition.Id,
                    ForeignRequisitionEnumType.RequisitionType, null, requisitionType));

            // Each foreign contributor is stored with only a name and an e-mail address.
            foreach (var foreignContributor in args.Requisition.ForeignContributors)
                ForeignRequisitionPartyHandler.Save(new ForeignRequisitionParty(distributedRequisition.Id, foreignContributor.Name, foreignContributor.EMail));

            // Reloaded with the lock so the returned entity includes the rows saved above. The DTO
            // is built only for the log entry.
            created = true;
            distributedRequisition = GetDistributedRequisitionAndRelatedData(distributedRequisition.Id, true);
            distributedRequisitionDTO = ToDTOWithRelatedData(distributedRequisition);
            LogDB.WriteDistributedRequisitionReceived(CurrentUserInfo, distributedRequisitionDTO);

            return distributedRequisition;
        }

        /// <summary>
        /// Applies an update sent by the other party. Authorization comes from the requisition's
        /// token, not from the current user's access rights.
        /// </summary>
        public void UpdateIncomingDistributedRequisition(UpdateIncomingDistributedRequisitionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            var requisition = GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: true);
            if (!requisition.AuthorizationTokenIsValid(args.Token))
                throw new AccessDeniedException();

            bool deadlineChanged = false;
            // Compared before UpdateIncoming runs, so the stored deadline is checked against the
            // incoming one.
            if (requisition.Deadline != args.Requisition.Deadline)
                deadlineChanged = true;
            requisition.UpdateIncoming(args, LockService.IsLocked(requisition.NodeId));
            // Saves the requisition together with its foreign requisition types, contributors and
            // receiver assessment types, and returns the refreshed DTO.
            var requisitionDTO = SaveDistributedRequisitionAndRelatedDataGetDTOWithRelatedData(
                requisition, requisition.ForeignRequisitionTypes, requisition.ForeignContributors, requisition.ReceiverAssessmentTypes);

            if (deadlineChanged)
            {
                // After a deadline change the receiver and the executor each get an unread inbox
                // push message, but only when their DocId is set. If both are set, two messages
                // are added.
                if (requisitionDTO.ReceiverDocId != null)
                    AddToInboxUnread(CurrentUserInfo, (int)requisitionDTO.ReceiverDocId, requisitionDTO.ReceiverMembershipId, requisitionDTO.NodeId,
                        CreatePushMessage(requisitionDTO.NodeId.ToDossier(),
                            GetDeadlineChangedNodeInfoForIncomingDistributedMessage(requisitionDTO.Id, args.Requisition.Deadline)));
                if (requisitionDTO.ExecutorDocId != null)
                    AddToInboxUnread(CurrentUserInfo, (int)requisitionDTO.ExecutorDocId, requisitionDTO.ExecutorMembershipId, requisitionDTO.NodeId,
                        CreatePushMessage(requisitionDTO.NodeId.ToDossier(),
                            GetDeadlineChangedNodeInfoForIncomingDistributedMessage(requisitionDTO.Id, args.Requisition.Deadline)));
            }

            // The log entry is written whether or not the deadline changed, with the reason
            // supplied in args.
            LogDB.WriteDistributedRequisitionUpdated(CurrentUserInfo, requisitionDTO, args.Reason);
        }

        /// <summary>
        /// Loads a requisition for a caller holding a macaroon token. AccessDeniedException is
        /// thrown when the token is not valid for this requisition.
        /// </summary>
        public DistributedRequisition GetDistributedRequisitionUsingAuthorizationToken(long id, MacaroonCredentials token, bool useLock)
        {
            var req = GetDistributedRequisitionAndRelatedData(id, useLock);
            if (!req.AuthorizationTokenIsValid(token))
                throw new AccessDeniedException();
            return req;
        }

        /// <summary>
        /// Merges the dossier's ordinary requisitions with its distributed one. The distributed
        /// entity is added first, so an ordinary requisition with the same Id is skipped and the
        /// richer object wins. The list is empty when the dossier has neither.
        /// </summary>
        public List<Requisition> GetRequisitionAndDistributedForDossier(long dossierNodeId, bool useLock)
        {
            var requisitions = GetRequisitionsForDossier(dossierNodeId);
            var distributedRequisition = GetDistributedRequisitionAndRelatedDataForDossier(dossierNodeId, useLock);

            var result = new List<Requisition>();
            if (distributedRequisition != null)
                result.Add(distributedRequisition);
            foreach (var requisition in requisitions)
            {
                if (!result.Any(r => r.Id == requisition.Id))
                    result.Add(requisition);
            }

            return result;
        }

        /// <summary>
        /// Chooses the DTO builder by runtime type: distributed requisitions get their parties and
        /// answer dossier, while others use GetRequisitionDTOWithRelatedData.
        /// </summary>
        public List<RequisitionDTO> GetRequisitionAndDistributedDTOsForDossier(long dossierNodeId, bool useLock)
        {
            var reqs = GetRequisitionAndDistributedForDossier(dossierNodeId, useLock);
            var result = new List<RequisitionDTO>();

            foreach (var req in reqs)
            {
                if (req is DistributedRequisition)
                {
                    result.Add(ToDTOWithRelatedData((DistributedRequisition)req));
                }
                else
                {
                    result.Add(GetRequisitionDTOWithRelatedData(req));
                }
            }

            return result;
        }


        /// <summary>
        /// Deletes the DistributedRequisition-type node info on the given node. The second argument
        /// is passed as null.
        /// </summary>
        void ResetDossierNodeInfo(long nodeId)
        {
            new F2NodeInfoHandler().DeleteNodeInfoForNode(nodeId, null, NodeInfoTypes.DistributedRequisition);
        }

        /// <summary>
        /// Creates the info mail for a requisition and returns only the node id of the resulting
        /// dossier.
        /// </summary>
        public CreateDistributedRequisitionInfoMailDTO CreateInfoMail(CreateDistributedRequisitionInfoMailArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            var dossier = CreateInfoMail(args.RequisitionId);
            return new CreateDistributedRequisitionInfoMailDTO
            {
                InfoMailNodeId = dossier.NodeId
            };
        }

        /// <summary>
        /// Direct pass-through to the handler for the pending-change state of a requisition.
        /// </summary>
        public DistributedRequisitionChangePendingDTO GetDistributedRequisitionChangePending(long id)
        {
            return DistributedRequisitionHandler.GetDistributedRequisitionChangePending(id);
        }

        /// <summary>
        /// Throws when the license lacks distributed requisition sending. localizeMsg is false
        /// because the text has already gone through _, and showMessageOnClient makes the message
        /// visible to the user.
        /// </summary>
        private void VerifyLicenseForDistributedRequisitions()
        {
            if (!new LicenseService().LicenseInformation.SendDistributedRequisitionsLicensed)
                throw new AccessDeniedException(_("No license to send distributed requisitions."), localizeMsg: false, showMessageOnClient: true);
        }

        /// <summary>
        /// Resolves the receiver, return-to party, executor, contributors and answer dossier, then
        /// lets the entity build its DTO from them.
        /// </summary>
        public DistributedRequisitionDTO ToDTOWithRelatedData(DistributedRequisition req)
        {
            var receiver = GetReceiver(req);
            var returnTo = GetReturnTo(req);
            var executor = GetExecutor(req);
            var contributors = GetContributors(req);
            var answerDossier = GetAnswerDossier(req);

            return req.ToDTO(receiver, returnTo, executor, contributors, answerDossier);
        }

        /// <summary>
        /// Saves a new requisition and reads it back by its database id, so the caller gets the
        /// stored values rather than the in-memory object.
        /// </summary>
        DistributedRequisition CreateDistributedRequisition(CreateDistributedRequisitionArgs args)
        {
            var req = new DistributedRequisition();
            req.Initialize(args);
            var dbId = DistributedRequisitionHandler.Save(req);
            return DistributedRequisitionHandler.Get(dbId);
        }

        /// <summary>
        /// Creates the answer dossier as the return-to party's user. The impersonation ends when
        /// the using block is disposed, including when an exception is thrown.
        /// </summary>
        long CreateAnswerDossier(AnswerOutgoingDistributedRequisitionArgs args, EsdhParty returnTo, long replyToDossierNodeId,
                                 long? caseNodeId)
        {
            EsdhUserInfo returnToUserInfo = GetUserInfoFromParty(returnTo, "return-to");
            using (new CurrentUserImpersonator(returnToUserInfo))
            {
                // A null CcRecipients list yields null ccReceivers through the ?. operator rather
                // than an empty list.
                var answerDossierNodeId = new F2DossierImportFactory().CreateIncomingDossierAndAddToInboxes(
                    args.AnswerDossierArgs.Title,
                    PartyReference.FromEsdhParty(returnTo),
                    "Created answer from distributed requisition",
                    sender: PartyReference.FromEsdhParty(args.AnswerDossierArgs.Sender),
                    receivers: new[] { PartyReference.FromEsdhParty(returnTo) }, ccReceivers: args.AnswerDossierArgs.CcRecipients?.Select(r => PartyReference.FromEsdhParty(r)).ToList(),
                    sentDate: args.SentDate, letterDate: args.SentDate, replyToDossierNodeId: replyToDossierNodeId, caseNodeId: caseNodeId,
                    bodyText: args.AnswerDossierArgs.MailBody,
                    accessType: F2Dossier.AccessTypes.Involved,
                    mailCreator: F2DossierImportFactory.MailCreatorType.Unit);

                // Documents are attached as the return-to user after the dossier exists, because
                // attaching needs its node id.
                foreach (var document in args.AnswerDossierArgs.Documents)
                    DocHandler.LoadFileAndAttachToNode(document.FilePath, document.Title, returnToUserInfo, answerDossierNodeId);
                return answerDossierNodeId;
            }
        }

        /// <summary>
        /// Creates the dossier that carries an incoming requisition in the receiver's inbox,
        /// running as the receiver's user.
        /// </summary>
        private long CreateIncomingRequisitionDossier(CreateIncomingDistributedRequisitionArgs.DossierArgs args, DateTime? sentDate)
        {
            EsdhUserInfo receiverUserInfo = GetUserInfoFromParty(args.Receiver, "receiver");
            // A receiver without an AuthorityId is rejected before anything is created, because
            // its inbox cannot be used.
            if (!receiverUserInfo.AuthorityId.HasValue)
                throw new ValidationException(_("The installation is set up to use an invalid receiver inbox belonging to {0}. This may be the installation root node which doesn't have an inbox.", args.Receiver.Name));

            return Session.Impersonate(receiverUserInfo, () =>
            {
                var dossierNodeId = new F2DossierImportFactory().CreateIncomingDossierAndAddToInboxes(args.Title,
                    PartyReference.FromEsdhParty(args.Receiver), "Created request from distributed requisition", sender: PartyReference.FromEsdhParty(args.Sender),
                    receivers: new[] { PartyReference.FromEsdhParty(args.Receiver) }, sentDate: sentDate, letterDate: sentDate,
                    bodyText: args.MailBody, accessType: F2Dossier.AccessTypes.Involved,
                    mailCreator: F2DossierImportFactory.MailCreatorType.Unit, deliveryType: DeliveryTypes.RequisitionReplyReceived);

                // The dossier is added to a case when configuration asks for it, before any
                // document is attached.
                AddDossierToCaseIfConfigured(dossierNodeId, receiverUserInfo);
                foreach (var document in args.Documents)
                {
                    DocHandler.LoadFileAndAttachToNode(document.FilePath, document.Title, receiverUserInfo, dossierNodeId);
                }
                return dossierNodeId;
            });
        }
    }
}
