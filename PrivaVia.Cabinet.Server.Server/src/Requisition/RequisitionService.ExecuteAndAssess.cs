/*
 * Runs the steps of a requisition's life after it is created: forced receiver changes, execution
 * and its edits, assessment by the creator and the receiver, internal deadline edits, info mails,
 * PDF and XML attachments, and unlinking an answer dossier. Most public operations follow one
 * order. They load the requisition with its related data (passing true for useLock), check dossier
 * read access and the 1024-character comment limit, and apply the change on the Requisition object
 * together with a dossier lock flag. They then write an event log entry for latest-design
 * requisitions, save and re-read a DTO, synchronize when SyncRequisitionId is set, and finish with
 * a LogDB entry. User-facing failures are raised mostly as ValidationException.
 */
using PrivaVia.Authenticate.Client;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.EventLog;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.Requisition.EventLog;
using PrivaVia.DBAppSettings;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.SharedServices;
using CPort.Domain;
using CuttingEdge.Conditions;
using PushService.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;
using ExternalMessage = PrivaVia.Product.F2.Common.ExternalMessage;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public partial class RequisitionService : IRequisitionService, ISendDossierService
    {
        /// <summary>
        /// Replaces the requisition's receiver and registers the new receiver on the dossier before
        /// saving.
        /// </summary>
        public RequisitionDTO ForcedChangeReceiverRequisition(ForcedChangeReceiverRequisitionArgs args)
        {
            Requisition req = GetRequisitionAndRelatedData(args.Id, true);
            // Read before ForcedChangeReceiver runs, so the LogDB entry at the end gets the
            // receiver name as it was before the change.
            string originalReceiverName = req.ReceiverUserName;
            F2Dossier dossier = req.NodeId.ToDossier();
            // A null dossier is treated as missing read access, and the method stops before the
            // requisition is modified.
            if (dossier == null)
                throw new ValidationException(@_("The requisition receiver cannot be changed because there is no read access to the dossier."));

            // The dossier's NodeIsLocked flag is handed to the domain method, and Requisition
            // decides what a locked dossier allows.
            req.ForcedChangeReceiver(args, dossier.NodeIsLocked);
            // When no receiver remains after the change, the party and inbox step is skipped;
            // otherwise ReceiverDocId and ReceiverUnitDocId are read with .Value, so they must be
            // set whenever HasReceiver is true.
            if (req.HasReceiver)
            {
                // Gets both the requisition dossier and the answer dossier node ids, plus a push
                // message built from the dossier and the receiver-changed text.
                AddReceiverAsNodePartyAndAddToInboxUnread(
                    req.ReceiverDocId.Value,
                    req.ReceiverMembershipId,
                    req.ReceiverUnitDocId.Value,
                    req.VisibleFor,
                    req.NodeId,
                    req.AnswerDossierNodeId,
                    CreatePushMessage(dossier, RequisitionNodeInfoMessages.GetRequisitionReceiverChangedMessage()));
            }

            // Only latest-design requisitions get the edited-after-send event entry; older designs
            // get only the LogDB entry below.
            if (req.IsLatestDesign)
            {
                LogEditedAfterSendEvent(req.Id);
            }

            // Synchronization is decided from the DTO read after the save, so it runs on the
            // stored state rather than the in-memory object.
            var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(req);
            if (requisitionDTO.SyncRequisitionId.HasValue)
                SynchronizeRequisition(requisitionDTO);

            LogDB.WriteNewRequisitionForcedChangedReceiver(CurrentUserInfo, requisitionDTO, originalReceiverName);

            return requisitionDTO;
        }

        /// <summary>
        /// Edits execution data without executing the requisition, and returns the DTO together
        /// with the parties-without-access result.
        /// </summary>
        public ExecuteUpdateRequisitionResult ExecuteUpdateRequisition(ExecuteUpdateRequisitionArgs args)
        {
            // Stays null unless ExecuteUpdate reports a change and an executor is given, so
            // callers must allow a null result.
            DossierOperations.PartiesWithoutAccessResult partiesWithoutAccessResult = null;

            // A null comment passes, because ?.Length yields null and a comparison with null is
            // false; 1024 characters pass and 1025 throw before anything is loaded.
            if (args.ExecutedComment?.Length > 1024)
                throw new ValidationException(@_("Comment exceeds size limit of 1024 characters."));

            var req = GetRequisitionAndRelatedData(args.RequisitionId, true);
            var dossier = ReadDossier(req.NodeId);

            // Runs before ExecuteUpdate and keeps the old deadline, which the deadline log entry
            // needs after the save.
            var internalDeadlineChanged = req.InternalDeadlineUpdate(args, dossier.NodeIsLocked);

            // ExecuteUpdate returns whether anything changed; the executor is only added as a
            // party when it did and ExecutorDocId has a value.
            if (req.ExecuteUpdate(args, dossier.NodeIsLocked))
            {
                if (args.ExecutorDocId.HasValue)
                {
                    // Passes the caller's PartiesWithoutAccessArgs through and keeps only the
                    // PartiesWithoutAccessResult of the call, which is returned to the caller.
                    partiesWithoutAccessResult = AddExecutorAsNodePartyAndAddToInboxUnread(
                                args.ExecutorDocId.Value, 
                                args.ExecutorMembershipId, 
                                dossier,
                                req.AnswerDossierNodeId,
                                RequisitionNodeInfoMessages.GetRequisitionExecutorChangedMessage(),
                                args.PartiesWithoutAccessArgs)
                        .PartiesWithoutAccessResult;
                }
            }

            var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(req);
            if (requisitionDTO.SyncRequisitionId.HasValue)
                SynchronizeRequisition(requisitionDTO);

            LogDB.WriteNewRequisitionEdited(CurrentUserInfo, requisitionDTO);
            // The deadline entry is written separately with the old value, and only when
            // InternalDeadlineUpdate reported a change.
            if (internalDeadlineChanged.HasChanged)
                LogDB.WriteNewRequisitionInternalDeadlineEdited(CurrentUserInfo, requisitionDTO, internalDeadlineChanged.OldInternalDeadline);

            return new ExecuteUpdateRequisitionResult
            {
                RequisitionDTO = requisitionDTO,
                PartiesWithoutAccessResult = partiesWithoutAccessResult
            };
        }

        /// <summary>
        /// Marks the requisition executed, first applying any optional execution edits sent with
        /// the same call.
        /// </summary>
        public RequisitionDTO ExecuteRequisition(ExecuteRequisitionArgs args)
        {
            var req = GetRequisitionAndRelatedData(args.RequisitionId, true);

            // Starts as unchanged, so the deadline log entry is skipped when no ExecuteUpdateArgs
            // are sent.
            var deadlineChanged = new Requisition.InternalDeadlineChanged { HasChanged = false };

            var dossier = req.NodeId.ToDossier();
            if (dossier == null)
                throw new ValidationException(@_("The requisition cannot be executed because there is no read access to the dossier"));

            // Two-step confirmation: when an answer already exists, the caller must repeat the
            // call with ProceedIfAnswerDossierCreated set to true.
            if (req.AnswerCreated && !args.ProceedIfAnswerDossierCreated)
                throw new ValidationException(@_("The requisition cannot be executed because an answer has already been created and confirmation is needed. Please try again if you want to execute the requisition anyway."));

            // Both ExecuteUpdateArgs and its comment may be null; either null skips the size
            // check.
            if (args.ExecuteUpdateArgs?.ExecutedComment?.Length > 1024)
                throw new ValidationException(@_("Comment exceeds size limit of 1024 characters."));
            // The optional edits are applied before Execute, so the executed state is saved
            // together with them.
            if (args.ExecuteUpdateArgs != null)
            {
                deadlineChanged = req.InternalDeadlineUpdate(args.ExecuteUpdateArgs, dossier.NodeIsLocked);
                req.ExecuteUpdate(args.ExecuteUpdateArgs, dossier.NodeIsLocked);
            }

            // Both notifications below run after Execute and before the save.
            req.Execute(args, dossier.NodeIsLocked);

            if (req.NotifyCreatorOnExecuted)
            {
                NotifyCreator(dossier, req);
            }

            // Called on every execution, unlike NotifyCreator, which depends on
            // NotifyCreatorOnExecuted.
            NotifyReturnTo(dossier, req);

            if (req.IsLatestDesign)
            {
                // The comment is null when no ExecuteUpdateArgs were given.
                LogExecutedEvent(args.ExecuteUpdateArgs?.ExecutedComment, req.Id);
            }

            var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(req);
            if (requisitionDTO.SyncRequisitionId.HasValue)
                SynchronizeRequisition(requisitionDTO);

            LogDB.WriteNewRequisitionExecuted(CurrentUserInfo, requisitionDTO);

            if (deadlineChanged.HasChanged)
                LogDB.WriteNewRequisitionInternalDeadlineEdited(CurrentUserInfo, requisitionDTO, deadlineChanged.OldInternalDeadline);

            return requisitionDTO;
        }

        /// <summary>
        /// Saves only the Requisition object through RequisitionHandler; RemoveRequisitionAnswer
        /// uses it for its save step.
        /// </summary>
        public void SaveRequisitionInDB(Requisition requisition)
        {
            RequisitionHandler.Save(requisition);
        }

        /// <summary>
        /// Edits assessment data without closing the requisition; no event log entry is written for
        /// this edit.
        /// </summary>
        public RequisitionDTO AssessUpdateRequisition(AssessUpdateRequisitionArgs args)
        {
            var req = GetRequisitionAndRelatedData(args.RequisitionId, true);

            // Checks read access through AccessHandler on the node id instead of loading the
            // dossier, so the lock state below comes from LockService.
            if (!AccessHandler.AccessRightRead(req.NodeId, CurrentUserInfo))
                throw new ValidationException(@_("The requisition cannot be updated because there is no read access to the dossier"));
            if (args.AssessedComment?.Length > 1024)
                throw new ValidationException(@_("Comment exceeds size limit of 1024 characters."));
            // The system-user flag is passed so the domain method can apply its own rules for
            // system callers.
            req.AssessUpdate(args, LockService.IsLocked(req.NodeId), CurrentUserInfo.IsSystemUser);
            var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(req);
            if (requisitionDTO.SyncRequisitionId.HasValue)
                SynchronizeRequisition(requisitionDTO);

            LogDB.WriteNewRequisitionEdited(CurrentUserInfo, requisitionDTO);

            return requisitionDTO;
        }

        /// <summary>
        /// Closes the requisition after applying the assessment edits sent with it.
        /// </summary>
        public RequisitionDTO AssessRequisition(AssessRequisitionArgs args)
        {
            var req = GetRequisitionAndRelatedData(args.RequisitionId, true);

            // System users skip the read access check; everyone else needs read access to the
            // requisition's node.
            if (!CurrentUserInfo.IsSystemUser && !AccessHandler.AccessRightRead(req.NodeId, CurrentUserInfo))
                throw new ValidationException(@_("The requisition cannot be closed because there is no read access to the dossier."));
            if (args.AssessUpdateArgs?.AssessedComment?.Length > 1024)
                throw new ValidationException(@_("Comment exceeds size limit of 1024 characters."));

            // The lock state is read once and shared by both domain calls, so both see the same
            // value.
            bool locked = LockService.IsLocked(req.NodeId);

            // AssessUpdate runs before Assess, so the edited comment and data are in place when
            // the requisition is closed.
            req.AssessUpdate(args.AssessUpdateArgs, locked, CurrentUserInfo.IsSystemUser);
            req.Assess(args, locked, CurrentUserInfo.IsSystemUser);

            if (req.IsLatestDesign)
            {
                LogFinishedEvent(args.AssessUpdateArgs.AssessedComment, args.RequisitionId);
            }

            var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(req);

            // The external notification mail is sent after the save and before synchronization.
            if (req.IsExternalRequisition)
                SendExternalRequisitionAssessedNotificationMail(req);

            if (requisitionDTO.SyncRequisitionId.HasValue)
            {
                SynchronizeRequisition(requisitionDTO);
            }

            LogDB.WriteNewRequisitionAssessed(CurrentUserInfo, requisitionDTO);
            
            return requisitionDTO;
        }

        /// <summary>
        /// Records the receiver's own assessment; unlike AssessRequisition there is no system-user
        /// bypass of the access check.
        /// </summary>
        public RequisitionDTO ReceiverAssessRequisition(ReceiverAssessRequisitionArgs args)
        {
            var req = GetRequisitionAndRelatedData(args.RequisitionId, true);

            if (!AccessHandler.AccessRightRead(req.NodeId, CurrentUserInfo))
                throw new ValidationException(@_("The requisition cannot be receiver assessed because there is no read access to the dossier."));
            if (args.AssessedComment?.Length > 1024)
                throw new ValidationException(@_("Comment exceeds size limit of 1024 characters."));

            req.ReceiverAssess(args, LockService.IsLocked(req.NodeId));

            if (req.IsLatestDesign)
            {
                LogReceiverAssessedEvent(args.RequisitionId);
            }

            var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(req);
            if (requisitionDTO.SyncRequisitionId.HasValue)
                SynchronizeRequisition(requisitionDTO);

            LogDB.WriteNewRequisitionReceiverAssessed(CurrentUserInfo, requisitionDTO);

            return requisitionDTO;
        }

        /// <summary>
        /// Changes only the internal deadline and always writes the deadline log entry with the
        /// value read before the change.
        /// </summary>
        public RequisitionDTO InternalDeadlineUpdate(InternalDeadlineUpdateArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            var requisition = GetRequisitionAndRelatedData(args.RequisitionId, true);
            // Captured before InternalDeadlineUpdate changes the requisition, for the log entry
            // below.
            var oldInternalDeadline = requisition.InternalDeadline;

            // Missing read access is raised as UIApplicationException here, not as
            // ValidationException.
            if (!AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
                throw new UIApplicationException(@_("The requisition cannot be updated because there is no read access to the dossier"));

            requisition.InternalDeadlineUpdate(args, LockService.IsLocked(requisition.NodeId));
            var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(requisition);

            LogDB.WriteNewRequisitionInternalDeadlineEdited(CurrentUserInfo, requisitionDTO, oldInternalDeadline);

            return requisitionDTO;
        }

        /// <summary>
        /// Creates a new email dossier that attaches the requisition's dossier, adds a PDF of the
        /// requisition, and returns the new node id with a fresh DTO.
        /// </summary>
        public CreateInfoMailResult CreateInfoMail(CreateInfoMailArgs args)
        {
            var req = GetRequisitionAndRelatedDataNullable(args.RequisitionId);
            if (req is null)
                throw new ValidationException(@_("Could not find the requisition"));
            var dossier = req.NodeId.ToDossier();
            if (dossier == null)
                throw new ValidationException(@_("You do not have access to the requisition's dossier"));
            // The organization id is checked before any dossier is created.
            if (!CurrentUserInfo.OrganizationId.HasValue)
                throw new ArgumentException(@_("Current user does not have an organization id"));


            try
            {
                // A locked parent is not used: for example a dossier whose parent node is locked
                // gets a CaseNodeId of null, so the info dossier is created without that case.
                long? parentNodeId = !LockService.IsLocked(dossier.parentId)
                    ? dossier.parentId
                    : null;
                // The title combines the requisition id, the current authority name and the
                // dossier's document number.
                var infoDossier = F2DossierHandler.CreateNewEmptyDossier(new NewEmptyDossierArgs
                {
                    CaseNodeId = parentNodeId,
                    DossiersToAttach = new List<long> { dossier.NodeId },
                    Title = @_("Info about requisition #{0} ({1} dossier id: {2})", args.RequisitionId, CurrentUserAuthorityName, dossier.DocumentNumber),
                    MailBody = @_("Requisition dossier title: {0}", dossier.Title),
                    DeliveryType = DossierOperations.DeliveryTypes.Email
                });
                // A null result from CreateNewEmptyDossier is reported with the same message as an
                // I/O failure.
                if (infoDossier == null)
                    throw new ValidationException(@_("A server error occured while attempting to create info mail"));

                // Runs after the info dossier exists, because the PDF needs its node id.
                CreateAndAttachPdfOfRequisitionToDossier(req, infoDossier.NodeId);

                LogDB.WriteRequisitionInfoMailCreated(CurrentUserInfo, req);
                return new CreateInfoMailResult
                {
                    DossierNodeId = infoDossier.NodeId,
                    Requisition = GetRequisitionDTOWithRelatedData(req)
                };
            }
            catch (IOException e)
            {
                // Only IOException is wrapped, keeping the cause as the inner exception; other
                // exceptions pass through unchanged.
                throw new ValidationException(@_("A server error occured while attempting to create info mail"), e);
            }
        }

        /// <summary>
        /// Renders the requisition as a PDF and stores the bytes as a temporary document, returning
        /// that document's Guid.
        /// </summary>
        public Guid CreatePDFVersionOfRequisition(CreatePDFVersionOfRequisitionArgs args)
        {
            var requisition = GetRequisitionAndRelatedDataNullable(args.RequisitionId);
            if (requisition is null)
                throw new ValidationException(@_("Could not find the requisition"));

            var bytes = CreatePdfOfRequisition(requisition);

            return TempDocumentsHandler.CreateTempDocument(bytes);
        }

        /// <summary>
        /// Id-based overload: loads the requisition with related data and hands it to the overload
        /// that takes a Requisition.
        /// </summary>
        public void CreateAndAttachPdfOfRequisitionToDossier(long requisitionId, long dossierNodeId)
        {
            var requisition = GetRequisitionAndRelatedDataNullable(requisitionId);
            if (requisition == null)
                throw new ValidationException("Could not find the specified requisition");
            CreateAndAttachPdfOfRequisitionToDossier(requisition, dossierNodeId);
        }

        /// <summary>
        /// Requires read access to the requisition's node, then attaches the PDF first and the XML
        /// second to the given dossier.
        /// </summary>
        public void CreateAndAttachXmlAndPdfOfRequisitionToDossier(long requisitionId, long dossierNodeId)
        {
            // Loaded without the useLock flag, since only read data is needed for the attachments.
            var req = GetRequisitionAndRelatedData(requisitionId);
            if (!AccessHandler.AccessRightRead(req.NodeId, CurrentUserInfo))
                throw new ValidationException(@_("The requisition cannot be accessed because there is no read access to the dossier"));
            
            CreateAndAttachPdfOfRequisitionToDossier(req, dossierNodeId);
            CreateAndAttachXmlOfRequisitionToDossier(req, dossierNodeId);
        }

        /// <summary>
        /// Loads the requisition directly with RequisitionHandler and the lock flag, without
        /// contributors, types or recipients, and passes on the caller's confirmation.
        /// </summary>
        public RequisitionDTO RemoveRequisitionAnswer(RemoveRequisitionAnswerArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            var req = RequisitionHandler.GetNullable(args.RequisitionId, true);
            if (req == null)
                throw new ValidationException(@_("Requisition does not exist or you do not have access to it."));
            
            return RemoveRequisitionAnswer(req, args.Confirmed);
        }

        /// <summary>
        /// Unlinks the answer dossier, clears the answer on the requisition, saves it, logs the
        /// removal and returns a freshly read DTO.
        /// </summary>
        private RequisitionDTO RemoveRequisitionAnswer(Requisition requisition, bool removeEvenOnMissingAccessToAnswerConfirmed)
        {
            // .Value throws when no answer dossier is set; the id is kept here so the event and
            // LogDB entries still have it after the answer is removed.
            long answerDossierNodeId = requisition.AnswerDossierNodeId!.Value;
            var answerDossier = DecoupleAnswerDossier(requisition, removeEvenOnMissingAccessToAnswerConfirmed);
            // When the answer dossier was not unlinked (null), the lock flag defaults to false.
            requisition.RemoveAnswer(answerDossier?.NodeIsLocked ?? false);
            SaveRequisitionInDB(requisition);
            var requisitionDTO = GetRequisitionDTOWithRelatedData(requisition.Id);

            if (requisitionDTO.IsLatestDesign)
            {
                LogReplyDossierRemovedEvent(answerDossierNodeId, requisitionDTO.Id);
            }

            if (requisitionDTO.SyncRequisitionId.HasValue)
                SynchronizeRequisition(requisitionDTO);

            // DocumentNumber is null when the answer dossier could not be read or written.
            LogDB.WriteRequisitionAnswerRemoved_Requisition(CurrentUserInfo, requisitionDTO, answerDossier?.DocumentNumber, answerDossierNodeId);
            LogDB.WriteRequisitionAnswerRemoved_AnswerDossier(CurrentUserInfo, answerDossierNodeId, requisitionDTO);

            // Read again so the returned DTO comes after synchronization and logging.
            return GetRequisitionDTOWithRelatedData(requisition.Id);
        }

        /// <summary>
        /// Clears the answer dossier's links to the requisition and stores it, or returns null when
        /// the current user cannot write it and removal may go ahead anyway.
        /// </summary>
        protected F2Dossier DecoupleAnswerDossier(Requisition req, bool removeEvenOnMissingAccessToAnswerConfirmed)
        {
            var (hasBeenDeleted, nodeExists) = NodeBaseHandler.IsNodeDeletedAndOrExists(req.AnswerDossierNodeId!.Value);
            // The caller's confirmation only matters when the node is deleted and no longer
            // exists; in every other case the flag is forced to true, so missing access returns
            // null instead of asking.
            if (!hasBeenDeleted || nodeExists)
                removeEvenOnMissingAccessToAnswerConfirmed = true;

            var answerDossier = req.AnswerDossierNodeId!.Value.ToDossierWithDBReadLock();
            // A dossier that cannot be read (null) and one without write access are handled alike:
            // return null or throw the confirmation exception.
            if (answerDossier == null || !AccessHandler.AccessRightWrite(answerDossier.NodeId, CurrentUserInfo))
            {
                if (removeEvenOnMissingAccessToAnswerConfirmed)
                    return null;
                else
                    ThrowUserConfirmationExceptionForDecouplingAnswerDossier(answerDossier);
            }

            // Removes the link back to the requisition; a message type of Requisition becomes
            // PolicyDocument, and any other type is left as it is.
            answerDossier.ExternalRequisitionId = null;
            if (answerDossier.ExternalMessageType == ExternalMessage.ExternalMessageTypes.Requisition)
                answerDossier.ExternalMessageType = ExternalMessage.ExternalMessageTypes.PolicyDocument;
            answerDossier.ReplyToDossier = null;

            // Stores the changed answer dossier through F2DossierHandler.UpdateInternal before it
            // is returned.
            F2DossierHandler.UpdateInternal(answerDossier);

            return answerDossier;
        }

        /// <summary>
        /// Builds the confirmation question and its short form; a null dossier means no access at
        /// all, otherwise only write access is missing.
        /// </summary>
        private static void ThrowUserConfirmationExceptionForDecouplingAnswerDossier(F2Dossier answerDossier)
        {
            bool noAccess = answerDossier == null;
            string msg1 =
                noAccess ? @_("You do not have access to the answer dossier. Do you want to continue and remove the dossier as answer to this requisition even if other users may still have access?")
                : @_("You do not have write access to the answer dossier. Do you want to continue and remove the dossier as answer to this requisition even if other users may still have access?");
            string msg2 = noAccess ? @_("You do not have access to the answer dossier.") : @_("You do not have write access to the answer dossier.");
            throw new UserConfirmationException(msg1, msg2);
        }

        /// <summary>
        /// Requires the dossier to reference a requisition and to have its documents, then attaches
        /// the requisition's XML and PDF to that dossier.
        /// </summary>
        public void SendExternalRequisition(F2Dossier dossier)
        {
            if (!dossier.ExternalRequisitionId.HasValue)
                throw new ValidationException(@_("The dossier is marked as an external requisition, but it has no reference to a requisition."));

            AssertDossierDocumentExist(dossier);
            CreateAndAttachXmlAndPdfOfRequisitionToDossier(dossier.ExternalRequisitionId.Value, dossier.NodeId);
        }

        /// <summary>
        /// Reads deadline, description, requisition types and a return-to party from the dossier's
        /// external requisition data file for a new requisition.
        /// </summary>
        public DataFromDataFileForNewRequisitionDTO GetDataFromDataFileForNewRequisition(GetDataFromDataFileForNewRequisitionArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            Condition.Requires(args.DossierNodeId, nameof(args.DossierNodeId)).IsGreaterThan(0);

            var dossier = args.DossierNodeId.ToDossier();
            if (dossier == null)
                throw new AccessDeniedException("Either the dossier does not exist or you do not have access to it");

            var requisitionDataFile = FindExternalRequisitionDataFile(args.DossierNodeId);
            if (requisitionDataFile == null)
                throw new ValidationException(@_("No requisition data file found on dossier."));

            var rootElement = requisitionDataFile.Element("RequisitionAndFriendsDTO");
            var requisitionElement = rootElement.Element("Requisition");
            // A missing Requisition element makes every field below null through the ?. chain.
            var deadlineElement = requisitionElement?.Element("Deadline");
            // A deadline text that DateTime.TryParse cannot read gives a null deadline rather than
            // an error.
            var deadline = deadlineElement == null || !DateTime.TryParse(deadlineElement.Value, out var parsedDeadline) ? (DateTime?)null : parsedDeadline;
            var requisitionChoicesElement = requisitionElement?.Element("RequisitionChoices");
            // Each match is a pair of a flag and a value; only pairs whose flag is true are kept,
            // and their values become the types array.
            var receivedTypes = requisitionChoicesElement == null ? null : MatchReceivedRequisitionTypesWithKnown(requisitionChoicesElement);
            // The return-to party comes from an app setting and is only resolved when that setting
            // has a value.
            var returnTo = RequisitionAppSettings.ReturnToForRequisitionsCreatedFromDataFile.Value.HasValue
                ? RequisitionAppSettings.ReturnToForRequisitionsCreatedFromDataFile.Value.Value.GetNullablePartyFromSearchId(CurrentUserInfo)
                : null;

            return new DataFromDataFileForNewRequisitionDTO(
                deadline,
                requisitionElement?.Element("Description")?.Value,
                receivedTypes?.Where(t => t.Item1)?.Select(t => t.Item2.Value).ToArray(),
                returnTo);
        }

        /// <summary>
        /// Writes an event log entry, with the given comment, recording that an automatic finish of
        /// the requisition failed.
        /// </summary>
        public void LogAutomaticFinishedFailedEvent(string comment, long requisitionId)
        {
            var eventData = new RequisitionAutomaticFinishedFailedEventLog { Comment = comment };

            PopulateRequisitionEventLog(eventData, requisitionId);

            new RequisitionEventLogInstanceHandler<RequisitionAutomaticFinishedFailedEventLog>().CreateEventLog(eventData);
        }

        /// <summary>
        /// Wraps every event log of the requisition in merge data.
        /// </summary>
        public RequisitionEventLogMergeData GetRequisitionEventLogMergeData(long requisitionId)
        {
            return new RequisitionEventLogMergeData(RequisitionEventLogInstanceHandler.GetAllLogs(requisitionId));
        }

        /// <summary>
        /// Throws when the license information reports that external requisitions are not licensed.
        /// </summary>
        private void VerifyLicenseForExternalRequisitions()
        {
            if (!new LicenseService().LicenseInformation.ExternalRequisitionsLicensed)
                throw new ApplicationException("No F2 license for external requisitions");
        }

        /// <summary>
        /// Returns null without reading related data when the requisition is missing; otherwise it
        /// fills in the types, contributors and additional recipients.
        /// </summary>
        public Requisition GetRequisitionAndRelatedDataNullable(long id, bool useLock = false)
        {
            Requisition req = RequisitionHandler.GetNullable(id, useLock);
            if (req == null)
                return null;
            req.RequisitionTypes = RequisitionTypeHandler.GetRequisitionTypesFromRequisitionId(id);
            req.Contributors = ContributorHandler.ReadAll(id);
            req.AdditionalRecipients = AdditionalRecipientHandler.ReadAll(id);
            return req;
        }

        /// <summary>
        /// Throwing variant: a missing requisition becomes MissingResourceException.
        /// </summary>
        private Requisition GetRequisitionAndRelatedData(long id, bool useLock = false)
        {
            var req = GetRequisitionAndRelatedDataNullable(id, useLock);
            if (req == null)
                throw new MissingResourceException(@_("The Requisition could not be found or you do not have access to it"));
            return req;
        }

        /// <summary>
        /// Reduces checked types to their enum item ids and copies the contributors into a new
        /// list; null inputs pass on as null.
        /// </summary>
        private RequisitionDTO SaveRequisitionAndRelatedDataGetDTOWithRelatedData(Requisition req, List<RequisitionTypeDTO> checkedTypes, List<EsdhParty> contributors, List<UserReference> additionalRecipients = null)
        {
            var reqid = SaveRequisitionAndRelatedData(req, checkedTypes?.Select(t => t.EnumTypeItem_Id).ToList(), contributors?.ToList(), additionalRecipients);
            return GetRequisitionDTOWithRelatedData(reqid);
        }
    }
}
