/*
 * Carries out the requisition lifecycle actions on dossiers: copy, link to a sync node, delete,
 * edit before and after sending, send, retract, distribute and bulk "see". Most actions follow the
 * same sequence. They load the requisition with its related data, resolve its dossier, and let the
 * requisition entity apply the change with the dossier's lock state. They then save through a
 * shared save-and-build-DTO helper. Finally they write the audit log and call
 * SynchronizeRequisition when the requisition carries a SyncRequisitionId. InternalDeadlineUpdate
 * is called before the main entity update, and its result drives an extra internal-deadline log
 * entry written after the save.
 */
namespace PrivaVia.Cabinet.Server.Server.Requisition;

using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.ErrorHandling;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class RequisitionService : IRequisitionService, IRequisitionServiceBase<RequisitionDTO>, ISendDossierService, ISendDossierServiceBase
{
    /// <summary>
    /// Builds a new requisition from the source's deadline, description, types, return-to party and
    /// visibility rather than cloning its row. External sources go through two calls, because
    /// CreateExternalRequisitionArgs only carries the dossier id and SendUpdateRequisition then
    /// applies the remaining fields. Internal sources pass every field to CreateRequisition in one
    /// call.
    /// </summary>
    public RequisitionDTO CopyRequisition(CopyRequisitionArgs args)
    {
        Condition.Requires(args, nameof(args)).IsNotNull();

        // A null from GetRequisitionById is reported as "not found".
        var requisition = GetRequisitionById(new GetRequisitionArgs { RequisitionId = args.CopyFromRequisitionId });

        if (requisition == null)
            throw new ValidationException(_("The requisition cannot be copied because it could not be found"));

        RequisitionDTO requisitionCopy = null;
        var dossier = requisition.NodeId.ToDossier();
        if (dossier == null)
        {
            throw new ValidationException(_("The requisition cannot be copied because there is no read access to the dossier"));
        }

        if (requisition.IsExternalRequisition)
        {
            // An external copy goes onto the dossier this one was forwarded from. For example,
            // dossier 42 with ForwardOfDossier 17 yields a copy on 17, while a dossier 42 that is
            // not a forward keeps 42.
            var forwardDossierNodeId = dossier.ForwardOfDossier == null
                ? dossier.NodeId
                : dossier.ForwardOfDossier.Value;

            if (dossier.ForwardOfDossier != null)
            {
                if (!AccessHandler.AccessRightRead(dossier.ForwardOfDossier.Value, CurrentUserInfo))
                {
                    throw new ValidationException(_("The external requisition cannot be copied because there is no read access to its original dossier"));
                }
            }

            // No additional recipients are passed, which matters because SendUpdateRequisition
            // rejects them on external requisitions.
            requisitionCopy = CreateExternalRequisition(new CreateExternalRequisitionArgs
            {
                DossierNodeId = forwardDossierNodeId,
            });
            SendUpdateRequisition(
                new SendUpdateRequisitionArgs
                {
                    Id = requisitionCopy.Id,
                    Deadline = requisition.Deadline,
                    Description = requisition.Description,
                    RequisitionTypesChecked = requisition.RequisitionTypes,
                    ReturnToDocId = requisition.ReturnToDocId,
                    ReturnToMembershipId = requisition.ReturnToMembershipId,
                    VisibleFor = requisition.VisibleFor,
                });

        }
        else
        {
            // An internal copy stays on the same dossier node, and the vanilla flag comes from the
            // copy arguments, not from the source.
            requisitionCopy = CreateRequisition(
                new CreateRequisitionArgs
                {
                    Deadline = requisition.Deadline,
                    Description = requisition.Description,
                    DossierNodeId = requisition.NodeId,
                    RequisitionTypes = requisition.RequisitionTypes,
                    ReturnToDocId = requisition.ReturnToDocId,
                    ReturnToMembershipId = requisition.ReturnToMembershipId,
                    VisibleFor = requisition.VisibleFor,
                    IsVanillaRequisition = args.IsVanillaRequisition
                });
        }

        return requisitionCopy;
    }

    /// <summary>
    /// Returns false, without saving or logging, when the entity's SetSyncRequisitionId reports
    /// that nothing changed. Otherwise it saves and logs receipt in the external authority. A
    /// missing requisition, missing read access or a locked node all throw before any change.
    /// </summary>
    public bool SetSyncReqId(long requisitionId, long syncNodeId)
    {
        var requisition = RequisitionHandler.Get(requisitionId);
        if (requisition == null)
            throw new ValidationException(_("The requisition cannot be updated because it could not be found"));

        if (!AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
        {
            throw new ValidationException(_("The requisition cannot be updated because there is no read access to the dossier"));
        }

        // The lock is asserted before the entity is touched, so a locked dossier node leaves the
        // requisition untouched.
        LockService.AssertNotLocked(requisition.NodeId);

        if (!requisition.SetSyncRequisitionId(syncNodeId))
            return false;

        RequisitionHandler.Save(requisition);

        Log.LogDB.WriteRequisitionReceivedInExternalAuthority(CurrentUserInfo, requisition);
        return true;
    }

    /// <summary>
    /// Uses the nullable loader so a missing id becomes a ValidationException instead of failing
    /// inside the loader. The method only returns true; every failure surfaces as an exception.
    /// </summary>
    public bool DeleteRequisition(DeleteRequisitionArgs args)
    {
        var requisition = GetRequisitionAndRelatedDataNullable(args.RequisitionId);

        if (requisition == null)
            throw new ValidationException(_("The requested requisition cannot found"));

        if (!AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
        {
            throw new ValidationException(_("The requisition cannot be deleted because there is no read access to the dossier"));
        }

        // The entity's Delete receives the args and the current lock state and runs first. If it
        // throws, none of the handler deletes below are executed.
        requisition.Delete(args, LockService.IsLocked(requisition.NodeId));
        // Each child-table delete is keyed by the requisition id and is skipped when the loaded
        // collection is null or empty.
        if (requisition.RequisitionTypes != null && requisition.RequisitionTypes.Count > 0)
        {
            RequisitionTypeHandler.Delete(requisition.Id);
        }

        if (requisition.AdditionalRecipients != null && requisition.AdditionalRecipients.Count > 0)
        {
            AdditionalRecipientHandler.Delete(requisition.Id);
        }

        if (requisition.Contributors != null && requisition.Contributors.Count > 0)
        {
            ContributorHandler.Delete(requisition.Id);
        }

        if (requisition.IsExternalRequisition)
        {
            // For external requisitions, the dossier marking is also removed, using the dossier
            // resolved from the requisition's node.
            RemoveRequisitionDossierMarking(requisition.NodeId.ToDossier());
        }

        RequisitionEventLogInstanceHandler.DeleteAllReferences(requisition.Id);
        RequisitionHandler.Delete(requisition);

        // The log entry is built from the in-memory entity, which is still available after its
        // stored row has been deleted.
        Log.LogDB.WriteNewRequisitionDeleted(
            CurrentUserInfo,
            requisition.ToDTO());

        return true;
    }

    /// <summary>
    /// Straight pass-through to the handler, with no access filtering at this level.
    /// </summary>
    public List<Requisition> GetOverdueRequisitions()
    {
        return RequisitionHandler.GetOverdueRequisitions();
    }

    #region Send, update, see and distribute

    /// <summary>
    /// Edits a requisition's fields without sending it. Two inputs are rejected before any change:
    /// a receiver that the party registry marks as external, and additional recipients on an
    /// external requisition.
    /// </summary>
    public SendUpdateRequisitionResult SendUpdateRequisition(SendUpdateRequisitionArgs args)
    {
        Condition.Requires(args, nameof(args)).IsNotNull();

        var requisition = GetRequisitionAndRelatedData(args.Id);
        var dossier = ReadDossier(requisition.NodeId);

        // The registry lookup only happens when a receiver doc id is supplied; arguments without a
        // receiver skip this check entirely.
        if (args.ReceiverDocId.HasValue && args.ReceiverDocId.Value.GetPartyFromPartyRegistry(CurrentUserInfo).IsExternal)
        {
            throw new ValidationException("The receiver cannot be an external party.");
        }

        // The property pattern is false for both null and empty lists, so only a non-empty list is
        // rejected.
        if (requisition.IsExternalRequisition && args.AdditionalRecipients is { Count: > 0 })
        {
            throw new ValidationException("An external requisition cannot have additional recipients");
        }

        // Called before SendUpdate; its result carries the previous internal deadline for the
        // extra log entry written after the save.
        var internalDeadlineChanged = requisition.InternalDeadlineUpdate(args, dossier.NodeIsLocked);
        requisition.SendUpdate(args, dossier.NodeIsLocked);

        //Save
        var requisitionDTO = SaveRequisitionAndRelatedDataGetDTOWithRelatedData(requisition, args.RequisitionTypesChecked, args.Contributors, args.AdditionalRecipients);

        // Logged after saving, so the log entry is built from the saved DTO with its related data.
        Log.LogDB.WriteNewRequisitionEdited(
           CurrentUserInfo,
           requisitionDTO);

        if (internalDeadlineChanged.HasChanged)
        {
            Log.LogDB.WriteNewRequisitionInternalDeadlineEdited(
                CurrentUserInfo,
                requisitionDTO,
                internalDeadlineChanged.OldInternalDeadline);
        }

        return new SendUpdateRequisitionResult { RequisitionDTO = requisitionDTO };
    }

    /// <summary>
    /// Guard used by DistributeRequisition; it throws when the dossier has no dossier document.
    /// </summary>
    private void AssertDossierDocumentExist(F2Dossier dossier)
    {
        if (!dossier.HasDossierDocument)
        {
            throw new ValidationException(_("Dossier document does not exist."));
        }
    }

    /// <summary>
    /// Sends a requisition, creating it first when the id is 0. The order of work is: validate the
    /// responsible change, then apply edits through SeeUpdate or SendUpdate, then check receiver
    /// access, then send once per additional recipient, then Send and save. After that it sets the
    /// dossier responsible, adds the receiver and return-to node parties, synchronizes, logs, and
    /// collects external emails for the caller.
    /// </summary>
    public SendRequisitionResult SendRequisition(SendRequisitionArgs args)
    {
        //This is used to check if a party has access to a dossier,
        //and if not gives that party the right access to the dossier.
        //Every time before a dossier is send this gets checked.
        PartiesWithoutAccessResult partiesWithoutAccessResult = null;

        var requisitionIsNew = false;

        // The new id is written back into args, so the rest of this method works with it.
        if (args.RequisitionId == 0)
        {
            args.RequisitionId = CreateRequisition(args.CreateArgs).Id;
            requisitionIsNew = true;
        }

        // The flag passed here is false only for a requisition created just above.
        var requisition = GetRequisitionAndRelatedData(args.RequisitionId, !requisitionIsNew);

        var dossier = requisition.NodeId.ToDossier();
        if (dossier == null)
        {
            throw new ValidationException(_("The requisition cannot be sent because there is no read access to the dossier"));
        }

        // The permission is computed once and handed to CanSendAndSetResponsible. A refusal throws
        // with that result's message before the requisition is modified.
        var setDossierResponsibleCorrespondentPermission = new DossierBusinessLogic(dossier).CanEditResponsible();

        if (args.SetResponsibleOnSend)
        {
            var result = args.CanSendAndSetResponsible(requisition, dossier.MailSendDate != null, setDossierResponsibleCorrespondentPermission, dossier.NodeIsLocked);
            if (!result.Can)
            {
                throw new ValidationException(result.Message);
            }
        }

        var newResponsibleOnDossier = false;

        var internalDeadlineChanged = requisition.InternalDeadlineUpdate(args.SendUpdateArgs, dossier.NodeIsLocked);

        // An external requisition that was already sent is edited through SeeUpdate with only
        // deadline, description, id and types, so other fields in SendUpdateArgs are not applied
        // here. GetSendFailed then decides newResponsibleOnDossier for Send; every other case uses
        // SendUpdate and leaves it false.
        if (requisition.IsExternalRequisition && requisition.Sent)
        {
            var seeUpdateArgs = new SeeUpdateRequisitionArgs
            {
                Deadline = args.SendUpdateArgs.Deadline,
                Description = args.SendUpdateArgs.Description,
                Id = args.SendUpdateArgs.Id,
                RequisitionTypesChecked = args.SendUpdateArgs.RequisitionTypesChecked
            };

            requisition.SeeUpdate(seeUpdateArgs, dossier.NodeIsLocked);

            newResponsibleOnDossier = GetSendFailed(dossier.NodeId);
        }
        else
        {
            requisition.SendUpdate(args.SendUpdateArgs, dossier.NodeIsLocked);
        }

        EsdhParty receiver = null;

        // Only internal requisitions resolve the receiver here, relying on ReceiverDocId being
        // set. The access check covers that receiver plus the stored additional recipients' doc
        // ids, and its result is returned to the caller.
        if (!requisition.IsExternalRequisition)
        {
            receiver = requisition.ReceiverDocId!.Value.GetPartyFromPartyRegistry(
                requisition.ReceiverMembershipId,
                CurrentUserInfo);

            partiesWithoutAccessResult = CheckAccessRestrictionForReceiverAndAdditionalReceivers(
                dossier.NodeId,
                receiver,
                requisition.AdditionalRecipients.Select(ar => ar.DocId).ToList(),
                args.PartiesWithoutAccessArgs);
        }

        // SendRequisition is called once per additional recipient, with args copied and both
        // CreateArgs and SendUpdateArgs retargeted to that recipient. AdditionalRecipients is
        // nulled in both, so the nested call does not recurse again; for example, two recipients
        // give exactly two nested calls. The nested results are not used.
        if (args.SendUpdateArgs.AdditionalRecipients is { Count: > 0 })
        {
            foreach (var recipient in args.SendUpdateArgs.AdditionalRecipients)
            {
                var sendRequisitionArgs = new SendRequisitionArgs(args)
                {
                    CreateArgs =
                    {
                        AdditionalRecipients = null,
                        ReceiverDocId = recipient.DocId,
                        ReceiverMembershipId = recipient.MembershipId,
                        IsVanillaRequisition = args.CreateArgs.IsVanillaRequisition
                    },
                    SendUpdateArgs =
                    {
                        AdditionalRecipients = null,
                        ReceiverDocId = recipient.DocId,
                        ReceiverMembershipId = recipient.MembershipId,
                    }
                };

                SendRequisition(sendRequisitionArgs);
            }
        }

        // Send is told whether the dossier already has a mail send date and whether a new
        // responsible is involved. The save that follows passes an empty additional-recipient
        // list.
        requisition.Send(args, dossier.MailSendDate != null, newResponsibleOnDossier, dossier.NodeIsLocked);

        //Save
        var requisitionDTO = SaveRequisitionAndRelatedDataGetDTOWithRelatedData(
           requisition,
           args.SendUpdateArgs.RequisitionTypesChecked,
           args.SendUpdateArgs.Contributors,
           []);

        // The new responsible is the receiver resolved above. For external requisitions that
        // receiver is still null, so it is resolved instead from the saved DTO's receiver.
        EsdhParty newResponsibleForDossier;

        if (args.SetResponsibleOnSend)
        {
            newResponsibleForDossier = receiver;
            if (receiver == null)
            {
                newResponsibleForDossier = requisitionDTO.Receiver!
                                                         .DocId!.Value
                                                         .GetPartyFromPartyRegistry(
                                                             requisitionDTO.Receiver.MembershipId,
                                                             CurrentUserInfo);
            }

            if (newResponsibleForDossier == null)
                throw new ValidationException("The new responsible for the dossier could not be found");

            EsdhPartyHandler.SetResponsible(dossier, newResponsibleForDossier, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);
        }

        // Adds the receiver as a node party with an unread inbox entry and the "sent" push
        // message. The returned data supplies the id and title for the sent event below. The DTO's
        // receiver doc id and receiver unit doc id must both be set here.
        var receiverNodePartyData = AddReceiverAsNodePartyAndAddToInboxUnread(
            requisitionDTO.ReceiverDocId!.Value,
            requisitionDTO.ReceiverMembershipId,
            requisitionDTO.ReceiverUnitDocId!.Value,
            requisitionDTO.VisibleFor,
            requisitionDTO.NodeId,
            requisitionDTO.AnswerDossierNodeId,
            CreatePushMessage(dossier, RequisitionNodeInfoMessages.GetRequisitionSentMessage()));

        // The return-to party is only added to the node when one is set.
        if (requisitionDTO.ReturnToDocId.HasValue)
        {
            AddReturnToAsNodeParty(
                requisitionDTO.ReturnToDocId.Value,
                requisitionDTO.ReturnToMembershipId,
                requisitionDTO.NodeId,
                requisitionDTO.AnswerDossierNodeId);
        }

        // Synchronization only happens for requisitions linked to a sync node, as set by
        // SetSyncReqId.
        if (requisitionDTO.SyncRequisitionId.HasValue)
            SynchronizeRequisition(requisitionDTO);

        Log.LogDB.WriteNewRequisitionSent(
               CurrentUserInfo,
               requisitionDTO);

        if (internalDeadlineChanged.HasChanged)
        {
            Log.LogDB.WriteNewRequisitionInternalDeadlineEdited(
                CurrentUserInfo,
                requisitionDTO,
                internalDeadlineChanged.OldInternalDeadline);
        }

        // For latest-design requisitions, the sent event is logged against the receiver node
        // party, and the receiver DocId is recorded only when the responsible was set on send.
        // Without a node party id, a warning is logged instead.
        if (requisition.IsLatestDesign && receiverNodePartyData != null && receiverNodePartyData.Id.HasValue)
        {
            LogSentEvent(
                receiverNodePartyData.Id.Value,
                requisition.Id,
                receiverNodePartyData.DisplayTitle,
                null,
                null,
                null,
                null,
                args.SetResponsibleOnSend ? receiverNodePartyData.DocId : null);
        }
        else if (requisition.IsLatestDesign)
        {
            Logger.Warn(
                $"Could not find the receiver node party id for the receiver with DocId: '{requisitionDTO.ReceiverDocId!.Value}' on the requisition with id: {args.RequisitionId}");
        }

        // Emails are collected only for external requisitions: the receiver's, plus those of
        // contributors with a DocId, with null emails skipped. Internal requisitions return an
        // empty list.
        var receiverAndContributorsExternalEmails = new List<string>();
        if (requisition.IsExternalRequisition)
        {
            if (requisition.ReceiverDocId != null)
            {
                var receiverEmail = GetReceiverExternalEmail(requisition);
                if (receiverEmail != null) receiverAndContributorsExternalEmails.Add(receiverEmail);
            }

            if (requisitionDTO.Contributors is { Count: > 0 })
            {
                foreach (var contributor in requisitionDTO.Contributors)
                {
                    if (contributor?.DocId != null)
                    {
                        var contributorEmail = GetExternalEmail(contributor);
                        if (contributorEmail != null)
                        {
                            receiverAndContributorsExternalEmails.Add(contributorEmail);
                        }
                    }
                }
            }
        }

        return new SendRequisitionResult
        {
            RequisitionDTO = requisitionDTO,
            PartiesWithoutAccessResult = partiesWithoutAccessResult,
            ReceiverAndContributorsExternalEmails = receiverAndContributorsExternalEmails
        };
    }

    /// <summary>
    /// Notifies the receiver and executor, mails external parties, and only then calls Retract on
    /// the entity. After that it logs the retracted event for latest-design requisitions, saves,
    /// synchronizes, and writes the audit entry.
    /// </summary>
    public RequisitionDTO RetractRequisition(RetractRequisitionArgs args)
    {
        var requisition = GetRequisitionAndRelatedData(args.RequisitionId);

        var dossier = requisition.NodeId.ToDossier();

        if (dossier == null)
        {
            throw new ValidationException(_("The requisition cannot be retracted because there is no read access to the dossier"));
        }

        // The receiver and, when set, the executor both get the same "retracted by" message naming
        // the current user.
        if (requisition.HasReceiver)
            NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetRequisitionRetractedByMessage(CurrentUserDisplayTitle), requisition.ReceiverDocId, requisition.ReceiverMembershipId, dossier);

        if (requisition.ExecutorDocId != null)
            NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetRequisitionRetractedByMessage(CurrentUserDisplayTitle), requisition.ExecutorDocId, requisition.ExecutorMembershipId, dossier);

        if (requisition.IsExternalRequisition) SendExternalRequisitionRetractedNotificationMail(requisition, dossier);

        requisition.Retract(args, dossier.NodeIsLocked);

        if (requisition.IsLatestDesign)
        {
            LogRetractedEvent(args.Comment, requisition.Id);
        }

        var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(requisition);

        if (requisitionDTO.SyncRequisitionId.HasValue)
            SynchronizeRequisition(requisitionDTO);

        Log.LogDB.WriteNewRequisitionRetracted(
            CurrentUserInfo,
            requisitionDTO);

        return requisitionDTO;
    }

    /// <summary>
    /// Hands the requisition on to a receiver. The dossier must have a dossier document, and the
    /// responsible change is validated before the entity is modified. The access check also yields
    /// the party that becomes dossier responsible when SetResponsibleOnDistribute is set.
    /// </summary>
    public DistributeRequisitionResult DistributeRequisition(DistributeRequisitionArgs args)
    {
        Condition.Requires(args, nameof(args)).IsNotNull();
        //This is used to check if a party has access to a dossier,
        //and if not gives that party the right access to the dossier.
        //Every time before a dossier is send this gets checked.
        PartiesWithoutAccessResult partiesWithoutAccessResult = null;

        var requisition = GetRequisitionAndRelatedData(args.Id);

        var dossier = requisition.NodeId.ToDossier();
        if (dossier == null)
        {
            throw new ValidationException(_("The requisition cannot be distributed because there is no read access to the dossier"));
        }
        AssertDossierDocumentExist(dossier);
        var setDossierResponsibleCorrespondentPermission = new DossierBusinessLogic(dossier).CanEditResponsible();

        if (args.SetResponsibleOnDistribute)
        {
            var result = args.CanDistributeAndSetResponsible(requisition, setDossierResponsibleCorrespondentPermission, dossier.NodeIsLocked);
            if (!result.Can)
            {
                throw new ValidationException(result.Message);
            }
        }

        var internalDeadlineChanged = requisition.InternalDeadlineUpdate(args, dossier.NodeIsLocked);
        requisition.Distribute(args, dossier.NodeIsLocked);

        EsdhParty newResponsibleOnDossier;
        // The access check runs on every distribute; the resolved party comes back through the out
        // parameter.
        partiesWithoutAccessResult = CheckAccessRestrictionForExecutorOrReceiver(dossier, args.ReceiverDocId, args.ReceiverMembershipId,
                                                                                            args.PartiesWithoutAccessArgs, out var party);

        if (args.SetResponsibleOnDistribute)
        {
            newResponsibleOnDossier = party;
            if (newResponsibleOnDossier == null)
                throw new ValidationException("The new responsible for the dossier could not be found");

            EsdhPartyHandler.SetResponsible(dossier, newResponsibleOnDossier, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);
        }

        // Set before the save so the forward date is persisted; it uses local time from
        // DateTime.Now.
        if (requisition.IsLatestDesign)
        {
            requisition.ForwardedDate = DateTime.Now;
            requisition.CleanEditedAfterSend();
        }

        var requisitionDTO = SaveRequisitionAndGetDTOWithReceiver(requisition);

        // The receiver gets a node party and an unread inbox entry with the "distributed" push
        // message, and the returned party feeds the forwarded event below.
        var receiverEsdhParty = AddReceiverAsNodePartyAndAddToInboxUnread(
            requisitionDTO.ReceiverDocId!.Value,
            requisitionDTO.ReceiverMembershipId,
            requisitionDTO.ReceiverUnitDocId!.Value,
            requisitionDTO.VisibleFor,
            requisitionDTO.NodeId,
            requisitionDTO.AnswerDossierId,
            CreatePushMessage(dossier, RequisitionNodeInfoMessages.GetDistributedRequisitionMessage()));

        if (requisitionDTO.SyncRequisitionId.HasValue)
            SynchronizeRequisition(requisitionDTO);

        Log.LogDB.WriteNewRequisitionDistributed(
              CurrentUserInfo,
              requisitionDTO);

        if (internalDeadlineChanged.HasChanged)
        {
            Log.LogDB.WriteNewRequisitionInternalDeadlineEdited(
                CurrentUserInfo,
                requisitionDTO,
                internalDeadlineChanged.OldInternalDeadline);
        }

        // Log messages are read after LogForwardedEvent, so the returned DTO already includes the
        // forwarded event just written.
        if (requisition.IsLatestDesign)
        {
            LogForwardedEvent(receiverEsdhParty.Id, requisition.Id, receiverEsdhParty.DisplayTitle, args.Comment);

            requisitionDTO.LogMessages = GetLogMessages(requisition.Id);
        }

        return new DistributeRequisitionResult()
        {
            RequisitionDTO = requisitionDTO,
            PartiesWithoutAccessResult = partiesWithoutAccessResult
        };
    }

    /// <summary>
    /// Edits a requisition after it was sent. The update info returned by SeeUpdate decides the
    /// follow-ups: adding a changed executor, notifying parties of a deadline change, and mailing
    /// external parties about changes. The edited-after-send event is logged for latest-design
    /// requisitions whether or not anything changed.
    /// </summary>
    public SeeUpdateRequisitionResult SeeUpdateRequisition(SeeUpdateRequisitionArgs args)
    {
        PartiesWithoutAccessResult partiesWithoutAccessResult = null;

        var requisition = GetRequisitionAndRelatedData(args.Id);
        var dossier = ReadDossier(requisition.NodeId);

        var internalDeadlineChanged = requisition.InternalDeadlineUpdate(args, dossier.NodeIsLocked);
        var updateInfo = requisition.SeeUpdate(args, dossier.NodeIsLocked);

        // The executor is added only when it changed and a new one was supplied, so clearing the
        // executor skips this step and leaves the access result null.
        if (updateInfo.ExecutorChanged && args.ExecutorDocId.HasValue)
        {
            partiesWithoutAccessResult = AddExecutorAsNodePartyAndAddToInboxUnread(
                args.ExecutorDocId.Value,
                args.ExecutorMembershipId,
                dossier,
                requisition.AnswerDossierNodeId,
                RequisitionNodeInfoMessages.GetRequisitionExecutorChangedMessage(),
                args.PartiesWithoutAccessArgs).PartiesWithoutAccessResult;
        }

        // On a deadline change, both the receiver and the executor, whichever are set, get the
        // same notification.
        if (updateInfo.DeadlineChanged)
        {
            if (requisition.HasReceiver)
                NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetRequisitionDeadlineChangedMessage(), requisition.ReceiverDocId, requisition.ReceiverMembershipId, dossier);

            if (requisition.ExecutorDocId != null)
                NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetRequisitionDeadlineChangedMessage(), requisition.ExecutorDocId, requisition.ExecutorMembershipId, dossier);
        }

        // The mail receives the update info and the checked types, so it can describe what
        // changed.
        if (requisition.IsExternalRequisition && updateInfo.Changed)
            SendExternalRequisitionChangedNotificationMail(requisition, dossier, updateInfo,
                args.RequisitionTypesChecked);

        if (requisition.IsLatestDesign)
        {
            LogEditedAfterSendEvent(requisition.Id);
        }

        // The save runs after the notifications; no additional recipients are passed in this
        // overload.
        var requisitionDTO = SaveRequisitionAndRelatedDataGetDTOWithRelatedData(requisition, args.RequisitionTypesChecked, args.Contributors);

        if (requisitionDTO.SyncRequisitionId.HasValue)
            SynchronizeRequisition(requisitionDTO);

        Log.LogDB.WriteNewRequisitionEdited(
            CurrentUserInfo,
            requisitionDTO);

        if (internalDeadlineChanged.HasChanged)
        {
            Log.LogDB.WriteNewRequisitionInternalDeadlineEdited(
                CurrentUserInfo,
                requisitionDTO,
                internalDeadlineChanged.OldInternalDeadline);
        }

        return new SeeUpdateRequisitionResult
        {
            RequisitionDTO = requisitionDTO,
            PartiesWithoutAccessResult = partiesWithoutAccessResult
        };
    }

    /// <summary>
    /// Calls SeeRequisition for each item and adds the results in input order. An exception from
    /// one item ends the loop, so no result object is returned.
    /// </summary>
    public SeeRequisitionsResult SeeRequisitions(SeeRequisitionsArgs args)
    {
        var result = new SeeRequisitionsResult();

        foreach (var requisition in args.Requisitions) result.Results.Add(SeeRequisition(requisition));

        return result;
    }
    #endregion
}
