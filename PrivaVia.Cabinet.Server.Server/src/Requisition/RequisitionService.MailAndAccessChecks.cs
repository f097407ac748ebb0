/*
 * Builds and sends notification mails about a requisition's assessment, retraction or changes,
 * applies synchronized updates from a linked requisition, runs access-restriction checks for
 * receivers and executors, and notifies the creator or return-to party. The assessed, retracted
 * and changed mail builders compose a translated subject and body and pass them to one shared
 * sender. That sender gathers parties and their external addresses, creates a mail dossier, widens
 * access for limited-access employees of the current authority, and sends the dossier. The access
 * checks turn a failed restriction check into a PartiesWithoutAccessResult; a null result means
 * there is nothing to handle. CreateRequisition fixes the order of argument check, license check,
 * dossier read, permission check, creation and logging.
 */
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using System.Web;
using PrivaVia.Functional;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.StringUtility;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.EsdhPartySearchArguments;
using PrivaVia.Cabinet.Server.Server.Search;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Localization;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Utility;
using static PrivaVia.Product.F2.Common.F2Dossier;
using PrivaVia.F2.Messages;
using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;
using ExternalMessage = PrivaVia.Product.F2.Common.ExternalMessage;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public partial class RequisitionService : IRequisitionService, ISendDossierService
    {
        /// <summary>
        /// Reads the requisition dossier here, unlike the retracted and changed variants, which
        /// receive it from their caller. For requisition 12 under authority "X" with document
        /// number 345, the subject becomes "Requisition #12 (X dossier id: 345) assessed".
        /// </summary>
        private void SendExternalRequisitionAssessedNotificationMail(Requisition req)
        {
            var requisitionDossier = req.NodeId.ToDossier();
            var translatedMailSubject = _("Requisition #{0} ({1} dossier id: {2}) assessed", req.Id, CurrentUserAuthorityName, requisitionDossier.DocumentNumber);
            var translatedMailBody = _("Requisition dossier title: {0}", requisitionDossier.Title) + "\n\n" + _("The requisition #{0} ({1} dossier id: {2}) has been assessed.", req.Id, CurrentUserAuthorityName, requisitionDossier.DocumentNumber);

            SendExternalRequisitionNotificationMail(req, requisitionDossier, translatedMailSubject, translatedMailBody);
        }

        private void SendExternalRequisitionRetractedNotificationMail(Requisition req, F2Dossier requisitionDossier)
        {
            var translatedMailSubject = _("Requisition #{0} ({1} dossier id: {2}) retracted", req.Id, CurrentUserAuthorityName, requisitionDossier.DocumentNumber);
            var translatedMailBody = _("Requisition dossier title: {0}", requisitionDossier.Title) + "\n\n" + _("The requisition #{0} ({1} dossier id: {2}) has been retracted.", req.Id, CurrentUserAuthorityName, requisitionDossier.DocumentNumber);

            SendExternalRequisitionNotificationMail(req, requisitionDossier, translatedMailSubject, translatedMailBody);
        }

        /// <summary>
        /// The body ends with a separator line, and a paragraph is added for each changed aspect
        /// flagged in changedDetails. If nothing is flagged, only the title and the change sentence
        /// are sent.
        /// </summary>
        private void SendExternalRequisitionChangedNotificationMail(Requisition req, F2Dossier requisitionDossier, Requisition.RequisitionChangedDetails changedDetails, List<RequisitionTypeDTO> requisitionTypes)
        {
            var translatedMailSubject = _("Requisition #{0} ({1} dossier id: {2}) changed", req.Id, CurrentUserAuthorityName, requisitionDossier.DocumentNumber);
            var translatedMailBody = _("Requisition dossier title: {0}", requisitionDossier.Title) + "\n\n" + _("The requisition #{0} ({1} dossier id: {2}) has been changed.", req.Id, CurrentUserAuthorityName, requisitionDossier.DocumentNumber) + "\n\n------------------";
            if (changedDetails.TypesChanged)
            {
                // Type names are looked up even when the list is empty; the empty case then falls
                // through to the "removed" text below.
                var types = new EnumTypeItemsHandler().GetItemsById(requisitionTypes.Select(rt => (long)rt.EnumTypeItem_Id).ToList());
                var typeNames = PrivaVia.StringUtility.Utility.Join(", ", types);

                translatedMailBody += "\n\n" + (requisitionTypes is not null && requisitionTypes.Count > 0
                    ? _("The requisition types has been changed to: '{0}'.", typeNames)
                    : _("The requisition types has been removed."));
            }
            if (changedDetails.DeadlineChanged)
            {
                // The "g" format gives the general short date and short time in the current
                // culture.
                translatedMailBody += "\n\n" + (req.Deadline.HasValue
                    ? _("The deadline has been changed to: {0}.", req.Deadline.Value.ToString("g"))
                    : _("The deadline has been removed."));
            }
            if (changedDetails.DescriptionChanged)
            {
                // A description of only whitespace counts as removed.
                translatedMailBody += "\n\n" + (string.IsNullOrWhiteSpace(req.Description)
                    ? _("The description has been removed.")
                    : _("The description has been changed to:\n'{0}'.", req.Description));
            }

            SendExternalRequisitionNotificationMail(req, requisitionDossier, translatedMailSubject, translatedMailBody);
        }

        /// <summary>
        /// Shared sender for all three notification kinds. It does nothing for requisitions that
        /// were never sent, and also when no recipient party can be found.
        /// </summary>
        private void SendExternalRequisitionNotificationMail(Requisition req, F2Dossier requisitionDossier, string translatedMailSubject, string translatedMailBody)
        {
            if (!req.Sent)
                return;

            // Find all involved parties
            var parties = req.Contributors == null ? new List<EsdhParty>() : EsdhPartyHandler.GetDistinctParties(req.Contributors.Select(c => c.DocId).ToList(), CurrentUserInfo, ResultObjectType.AllButTeams).ToList();

            // External addresses are collected first and turned into receiver parties after the
            // loop, because the loop walks over the parties list itself.
            var externalEmails = new List<string>();
            foreach (var contributor in parties)
            {
                string contributorEmail = null;
                // Only contributors that are not flagged external and have a DocId are looked up;
                // an address that is empty or whitespace is dropped.
                if (!contributor.IsExternal && contributor.DocId != null)
                {
                    contributorEmail = GetExternalEmail(contributor);
                    if (!string.IsNullOrWhiteSpace(contributorEmail))
                        externalEmails.Add(contributorEmail);
                }
            }

            // Find receiver external email
            var receiverExternalEmail = GetReceiverExternalEmail(req);

            // The receiver is added as an extra party carrying only its external address, next to
            // the contributor parties.
            if (!string.IsNullOrWhiteSpace(receiverExternalEmail))
                parties.Add(RequisitionSharedHelper.CreateReceiverWithExternalEmail(receiverExternalEmail));

            // Add extra external recievers based on involved contributors
            if (externalEmails?.Count > 0)
            {
                parties.AddRange(externalEmails.Select(c => RequisitionSharedHelper.CreateReceiverWithExternalEmail(c)));
            }

            // CreateNotificationMail
            if (parties == null || parties.Count == 0)
                return;

            // The body is HTML-encoded before the text-to-HTML conversion, so characters in titles
            // or descriptions cannot turn into markup, while line breaks are still rendered; this
            // matches mailBodyIsHtml: true below.
            translatedMailBody = HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(translatedMailBody));

            // The mail dossier is placed under the requisition dossier's case only when that
            // dossier is on a case; otherwise it gets no parent.
            var parentId = (requisitionDossier.IsOnCase ? (long?)requisitionDossier.parentId : null);
            var newDossier = F2DossierHandler.CreateNewEmptyDossier(translatedMailSubject, parties, null, null,
                parentId,
                mailBody: translatedMailBody, mailBodyIsHtml: true,
                deliveryType: DossierOperations.DeliveryTypes.None);

            // Collects parties that are limited-access employees belonging to the current user's
            // authority; these need explicit access to the new mail dossier.
            var actualParties = new List<EsdhParty>();
            foreach (var contributorAsEmployees in EmployeeHandler.GetEmployees(parties))
            {
                if (contributorAsEmployees.Item2.LimitedUserAccess)
                {
                    // GetEmployees yields pairs of DocId and employee data, so the DocId is
                    // matched back to the party to read its AuthorityId.
                    var contributorParty = parties.FirstOrDefault(p => p.DocId == contributorAsEmployees.Item1);
                    if (contributorParty != null && contributorParty.AuthorityId == CurrentUserInfo.AuthorityId)
                        actualParties.Add(contributorParty);
                }
            }

            if (actualParties.Count > 0)
            {
                var dossier = newDossier.ToDossier();
                // The current authority's organization party is added to the access list as well,
                // so the organization keeps access next to the limited users.
                var distListParty = EsdhPartyHandler.GetOrganizationAsEsdhParty(CurrentUserInfo.AuthorityId.Value, CurrentUserInfo, true);

                var nodeAccesslist = NodeAccessHandler.ConvertPartyListToNodeAccesslist(newDossier, actualParties.Append(distListParty), true);

                // The dossier's security groups are extended using the access list built from the
                // selected parties; the dossier's AccessInherit setting is passed through and the
                // out result is discarded.
                F2DossierHandler.ApplySecurityGroupChanges(F2Dossier.SecurityGroupActions.ExtendCaseSecurityGroupsWithDossierSecurityGroups, nodeAccesslist, newDossier, dossier.AccessInherit, true, out var _, true, false);
            }

            // The new dossier is sent and closed in one step, flagged as just created.
            DossierService.SendDossier(new SendWithCheckArgs()
            {
                CloseDossier = true,
                DossierNodeId = newDossier,
                DossierWasJustCreated = true,
            });
        }

        /// <summary>
        /// Requires ReceiverDocId to have a value, since .Value is read without a check.
        /// </summary>
        private string GetReceiverExternalEmail(Requisition req)
        {
            var receiver = EsdhPartyHandler.GetPartyFromPartyRegistry(req.ReceiverDocId.Value, req.ReceiverMembershipId, CurrentUserInfo, true);
            return GetExternalEmail(receiver);
        }

        /// <summary>
        /// Lookup order: the party's own external address, then the organization's stored address
        /// for an organization party, then the address of the organization that the membership
        /// belongs to. Null is returned when none of these apply.
        /// </summary>
        private string GetExternalEmail(EsdhParty party)
        {
            if (!string.IsNullOrWhiteSpace(party.ExternalInfoEmailAddress))
                return party.ExternalInfoEmailAddress;

            else if (party.IsOrganization)
                return EsdhPartyHandler.GetExternalInfoEmailAddress(party.DocId.Value);

            else if (party.MembershipId != null)
            {
                // The organization id found by membership is used through .Value, so it must exist
                // for any membership handled here.
                var contributorOrgId = EsdhPartyHandler.GetOrganizationIdByMembershipId(party.MembershipId.Value);
                return EsdhPartyHandler.GetExternalInfoEmailAddress(contributorOrgId.Value);
            }

            return null;
        }

        /// <summary>
        /// Applies a requisition received through synchronization to the local requisition found by
        /// SyncRequisitionId. Nothing happens when no local requisition is found. All notifications
        /// compare the stored values with the incoming DTO, so they must run before
        /// requisition.Sync overwrites those values.
        /// </summary>
        private void SynchronizeRequisition(RequisitionDTO req)
        {
            Requisition requisition = RequisitionHandler.Get(req.SyncRequisitionId.Value, false);
            if (requisition != null)
            {
                // The full type set is replaced: existing types are deleted, then the incoming
                // ones are saved. A null list therefore leaves the requisition with no types.
                RequisitionTypeHandler.Delete(requisition.Id);

                if (req.RequisitionTypes != null)
                {
                    foreach (var r in req.RequisitionTypes)
                        RequisitionTypeHandler.Save(new RequisitionType(requisition.Id, r.EnumTypeItem_Id));
                }

                // Fires only on the change from not executed to executed, and only when the
                // creator asked to be told; a repeated sync with Executed already true sends
                // nothing.
                if (!requisition.Executed && req.Executed && requisition.NotifyCreatorOnExecuted)
                {
                    AddToInboxUnread(
                        CurrentUserInfo,
                        requisition.CreatedByDocId.Value,
                        requisition.CreatedByMembershipId,
                        requisition.NodeId,
                        CreatePushMessage(requisition.NodeId, message: _("Requisition synchronization received"), pushMessage: RequisitionNodeInfoMessages.GetRequisitionIsExecutedMessage()));

                    if (requisition.ReturnToDocId.HasValue)
                        AddToInboxUnread(
                            CurrentUserInfo,
                            requisition.ReturnToDocId.Value,
                            requisition.ReturnToMembershipId,
                            requisition.NodeId,
                            CreatePushMessage(requisition.NodeId, message: _("Requisition synchronization received"), pushMessage: RequisitionNodeInfoMessages.GetRequisitionIsExecutedMessage()));
                }

                // The deadline message is tried first, and the retraction message is used only
                // when the first expression yields null. When both the deadline and the retraction
                // changed, the deadline message is the one sent.
                var pushMessage =
                RequisitionNodeInfoMessages.GetRequisitionDeadlineChangedMessage().WhereOrNull(_ => !Nullable.Equals(requisition.Deadline, req.Deadline)) ??
                RequisitionNodeInfoMessages.GetRequisitionRetractedMessage().WhereOrNull(_ => requisition.Retracted != req.Retracted);

                // Nullable.Equals treats two missing deadlines as equal, so clearing an already
                // empty deadline does not notify anyone.
                if (!Nullable.Equals(requisition.Deadline, req.Deadline) || requisition.Retracted != req.Retracted)
                {
                    if (requisition.HasReceiver)
                        AddToInboxUnread(
                            CurrentUserInfo,
                            requisition.ReceiverDocId.Value,
                            requisition.ReceiverMembershipId,
                            requisition.NodeId,
                            CreatePushMessage(requisition.NodeId, message: _("Requisition synchronization received"), pushMessage: pushMessage));
                    if (requisition.ExecutorDocId.HasValue)
                        AddToInboxUnread(
                            CurrentUserInfo,
                            requisition.ExecutorDocId.Value,
                            requisition.ExecutorMembershipId,
                            requisition.NodeId,
                            CreatePushMessage(requisition.NodeId, message: _("Requisition synchronization received"), pushMessage: pushMessage));
                }
            
                // Sync happens only after every comparison above; it is then persisted and a
                // synchronization entry is logged.
                requisition.Sync(req);
                RequisitionHandler.Save(requisition);
                LogDB.WriteRequisitionSynchronizationReceived(CurrentUserInfo, requisition);
            }
        }

        /// <summary>
        /// The executor case uses the same check as the receiver, and the role passed is
        /// PartyType.Receiver in both cases.
        /// </summary>
        private DossierOperations.PartiesWithoutAccessResult CheckAccessRestrictionForExecutorOrReceiver(F2Dossier dossier, int? docId, int? membershipId, DossierOperations.PartiesWithoutAccessArgs partiesWithoutAccessArgs, out EsdhParty party)
        {
            return CheckSecurityGroupForParty(dossier, docId, membershipId, partiesWithoutAccessArgs, PartyType.Receiver, out party);
        }

        /// <summary>
        /// Collects access-restriction failures for the main receiver (role Receiver) and for each
        /// additional receiver (role Other). They are handed to HandlePartiesWithoutAccess in one
        /// batch, and null is returned when every party passes.
        /// </summary>
        private DossierOperations.PartiesWithoutAccessResult CheckAccessRestrictionForReceiverAndAdditionalReceivers(long dossierNodeId, EsdhParty receiver, List<int> additionalReceiverDocIds, DossierOperations.PartiesWithoutAccessArgs partiesWithoutAccessArgs)
        {
            var receiverErrors = new List<ServerAccessRestrictionError>();

            if (receiver != null)
            {
                // Validate receiver
                var receiverError = NodeAccessHandler.CheckAccessRestrictionAccessForUserOrUnit(
                    receiver,
                    dossierNodeId,
                    CurrentUserInfo,
                    message: "{0} is not included in the access restriction.");

                if (receiverError != null)
                    receiverErrors.Add(new ServerAccessRestrictionError(receiver, receiverError, PartyType.Receiver));
            }

            // Additional receivers are resolved with ActiveFilterType.All, so inactive parties are
            // checked too; teams are excluded.
            var additionalReceivers = EsdhPartyHandler.GetParties(additionalReceiverDocIds, CurrentUserInfo, ResultObjectType.AllButTeams, ActiveFilterType.All).ToList();

            // Validate additional receivers
            var additionalReceiversResult = NodeAccessHandler.CheckAccessRestrictionAccessForUsersAndUnits(
                additionalReceivers,
                dossierNodeId,
                CurrentUserInfo,
                message: "{0} is not included in the access restriction.");

            receiverErrors.AddRange(additionalReceiversResult.Select(pair => new ServerAccessRestrictionError(pair, PartyType.Other)));

            return receiverErrors.Count > 0 ? AccessRestrictionHelper.HandlePartiesWithoutAccess(partiesWithoutAccessArgs, dossierNodeId, receiverErrors, CurrentUserInfo) : null;
        }

        /// <summary>
        /// Opret et <see cref="ServerAccessRestrictionError"/> med sikkerhedsgruppe information for en <see cref="EsdhParty"/>.
        /// </summary>
        /// <param name="dossier">The dossier to apply the access restriction information to. Null results in skipping this check.</param>
        /// <param name="docId">The DocId of the party that is selected in the permission dialog.</param>
        /// <param name="membershipId">The MembershipId of the party that is selected.</param>
        /// <param name="partiesWithoutAccessArgs">The <see cref="DossierOperations.PartiesWithoutAccessArgs"/> that describes what actions was given to the user.</param>
        /// <param name="role"><see cref="PartyType"/> of the Party.</param>
        private DossierOperations.PartiesWithoutAccessResult CheckSecurityGroupForParty(F2Dossier dossier, int? docId, int? membershipId, DossierOperations.PartiesWithoutAccessArgs partiesWithoutAccessArgs, PartyType role, out EsdhParty party)
        {
            // With no DocId there is nothing to check, so the out party is null as well.
            if (!docId.HasValue)
            {
                party = null;
                return null;
            }

            // The party is resolved before the dossier null check, so callers still receive it in
            // the case-creation path where no dossier exists yet.
            party = EsdhPartyHandler.GetPartyFromPartyRegistry(docId.Value, membershipId, CurrentUserInfo, true);

            if (dossier == null)
                // Can happen if we create a new dossier and assign executor or receiver (CaseCreation)
                return null;

            if (party == null || !party.DocId.HasValue)
                // Receiver or executor has not been selected
                return null;

            string accessError = NodeAccessHandler.CheckAccessRestrictionAccessForUserOrUnit(
                party,
                dossier.NodeId,
                CurrentUserInfo,
                message: "{0} is not included in the access restriction.");

            // An empty or null message means the party passes the restriction, and null is
            // returned; otherwise this single-party error goes through the overload that also
            // takes the error text.
            if (!string.IsNullOrEmpty(accessError))
                return AccessRestrictionHelper.HandlePartiesWithoutAccess(
                    partiesWithoutAccessArgs,
                    accessError,
                    dossier.NodeId,
                    new List<ServerAccessRestrictionError> { new(party, accessError, role) },
                    CurrentUserInfo);

            return null;
        }

        /// <summary>
        /// Create requisition. This method will check if the operation is allowed before proceeding and handles writing of create message to LogDB.
        /// Any validation of the actual operation should be done in the <paramref name="createRequisitionFunction"/> method
        /// </summary>
        /// <typeparam name="TArgs"><see cref="ICreateRequisitionArgs"/> type</typeparam>
        /// <typeparam name="TResult">The result type of the <paramref name="createRequisitionFunction"/></typeparam>
        /// <param name="args">The argument of the create method</param>
        /// <param name="useLock">Whether to lock dossier when reading it in createRequisitionFunction</param>
        /// <param name="checkArgs">User action method. Should check the arguments of the opertion method and throw any errors.</param>
        /// <param name="verifyLicense">User action method. Should check the license and throw any errors.</param>
        /// <param name="createRequisitionFunction">User action method. Should do the actual creation of the requisition and throw any errors.</param>
        /// <param name="writeToLogDB">User action method. Should call the create message of the LogDB and always be called after the requisition is created successfully.</param>
        /// <param name="writeToLogEvent">User action method. Should call the create message of the LogEvent and always be called after the requisition is created successfully.</param>
        /// <returns>Any value. Should be the requisition node id in most cases.</returns>
        /// <exception cref="ValidationException">ValidationException error (in many cases thrown across a web service).</exception>
        /// <exception cref="AccessDeniedException">AccessDenied Exception error not logged.</exception>
        /// <exception cref="Exception">Unexpected error.</exception>
        private TResult CreateRequisition<TArgs, TResult>(TArgs args, bool useLock, Action checkArgs, Action verifyLicense, Func<F2Dossier, TResult> createRequisitionFunction, Action<TResult> writeToLogDB, Action<TResult> writeToLogEvent = null)
            where TArgs : ICreateRequisitionArgs
        {
            // The argument and license checks run before the dossier is read, so invalid calls
            // fail without touching the dossier or taking its lock.
            checkArgs();
            verifyLicense();

            // useLock decides whether the dossier is read with a lock for the creation function.
            var dossier = F2DossierHandler.Read(args.DossierNodeId, useLock);

            // A null read is taken as missing read access and reported as a ValidationException,
            // unlike ReadDossier below, which throws AccessDeniedException.
            if (dossier == null)
                throw new ValidationException(_("The requisition cannot be created because there is no read access to the dossier"));
            
            var canAddRequisition = dossier.CanAddRequisitionWithResult();
            if (!canAddRequisition.Can)
                throw new ValidationException(canAddRequisition.Message);

            // If the creation function throws, neither log callback runs; logging happens only
            // after a successful creation.
            var result = createRequisitionFunction(dossier);

            writeToLogDB(result);
            writeToLogEvent?.Invoke(result);

            return result;
        }

        /// <summary>
        /// The overload without a message uses the "cannot be updated" text, so it suits update
        /// paths and not creation paths.
        /// </summary>
        private F2Dossier ReadDossier(long dossierNodeId)
        {
            return ReadDossier(dossierNodeId, _("The requisition cannot be updated because there is no read access to the dossier"));
        }

        private F2Dossier ReadDossier(long dossierNodeId, string translatedErrorMsg)
        {
            var dossier = dossierNodeId.ToDossier();

            if (dossier == null)
                throw new AccessDeniedException(translatedErrorMsg);

            return dossier;
        }

        /// <summary>
        /// Clears the requisition marking: the external message type goes to None, the external
        /// requisition id is removed and the delivery type is reset. The dossier is then persisted.
        /// </summary>
        private void RemoveRequisitionDossierMarking(F2Dossier dossier)
        {
            dossier.ExternalMessageType = ExternalMessage.ExternalMessageTypes.None;
            dossier.ExternalRequisitionId = null;
            // The dossier is passed by ref, so Update receives whatever instance
            // SetNewDeliveryType leaves in the variable.
            new DeliveryOptionsService().SetNewDeliveryType(ref dossier, DossierOperations.DeliveryTypes.None);
            F2DossierHandler.Update(dossier, null, null, null);
        }

        /// <summary>
        /// A missing requisition is logged as a warning instead of throwing, and a requisition
        /// without a creator is skipped without logging.
        /// </summary>
        private void NotifyCreator(Maybe<F2Dossier> requisitionDossier, Maybe<Requisition> requisition)
        {
            if (requisition.HasNoValue)
            {
                Logger.Warn("Could not notify the requisition creator, because argument requisition = null");
                return;
            }

            var requisitionCreator = requisition.Value.Creator;
            if (requisitionCreator == null)
                return;

            NotifyRequisitionParty(requisitionDossier, requisition.Value.ToSurely(), requisitionCreator.Value);
        }

        /// <summary>
        /// The party to notify comes from GetReturnToOrFallback, so it may be a unit or a
        /// configured fallback unit instead of the return-to person.
        /// </summary>
        private void NotifyReturnTo(Maybe<F2Dossier> requisitionDossier, Maybe<Requisition> requisition)
        {
            if (requisition.HasNoValue)
            {
                Logger.Warn("Could not notify the requisition ReturnTo, because argument requisition = null");
                return;
            }

            var returnTo = GetReturnToOrFallback(requisition.Value.ToSurely());
            if (returnTo == null)
                return;

            NotifyRequisitionParty(requisitionDossier, requisition.Value.ToSurely(), returnTo.Value);
        }

        /// <summary>
        /// If no dossier is supplied, it is read while impersonating the party to be notified, so
        /// read access is judged for that party. A failed read or a missing dossier is logged, and
        /// then nothing is sent.
        /// </summary>
        private void NotifyRequisitionParty(Maybe<F2Dossier> requisitionDossier, Surely<Requisition> requisition, RequisitionParty partyToBeNotified)
        {
            if (requisitionDossier.HasNoValue)
            {
                try
                {
                    var userInfo = GetUserInfo(partyToBeNotified);
                    Session.Impersonate(userInfo, _ => requisitionDossier = requisition.Value.NodeId.ToDossier());
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Error reading the requisition dossier (NodeId: {requisition.Value.NodeId}).", ex);
                    return;
                }
            }

            if (requisitionDossier.HasNoValue)
            {
                Logger.Warn($"The requisition dossier (NodeId: {requisition.Value.NodeId}) could not be found.");
                return;
            }

            // The party is treated as a unit when the DocId does not belong to a user; this
            // decides how NotifyParty addresses it.
            var isUnitParty = !EsdhPartyHandler.IsPartyUser(partyToBeNotified .DocId);
            NotifyParty(CurrentUserInfo, RequisitionNodeInfoMessages.GetRequisitionExecutedMessage(), partyToBeNotified.DocId, isUnitParty, requisitionDossier.Value);
        }

        /// <summary>
        /// Returns null when the requisition has no return-to. Otherwise it tries, in order, the
        /// return-to party from the registry, the return-to unit (only when a membership id is
        /// set), and then the first party from the configured fallback search. Any of the fallbacks
        /// gives a RequisitionParty with only a DocId.
        /// </summary>
        private RequisitionParty? GetReturnToOrFallback(Surely<Requisition> requisition)
        {
            if (!requisition.Value.HasReturnTo)
                return null;

            // Try to get ReturnTo party via Req concrete ReturnTo properties
            var returnToParty = EsdhPartyHandler.GetPartyFromPartyRegistry(requisition.Value.ReturnToDocId.Value, requisition.Value.ReturnToMembershipId, CurrentUserInfo, true);

            // A null lookup here means the registry could not resolve the return-to DocId and
            // membership pair.
            if (returnToParty == null)
            {
                // Fallback: the ReturnTo unit
                var returnToUnitParty = requisition.Value.ReturnToMembershipId.HasValue
                    ? EsdhPartyHandler.GetPartyFromPartyRegistry(requisition.Value.ReturnToUnitDocId.Value, null, CurrentUserInfo, true)
                    : null;

                if (returnToUnitParty == null)
                {
                    // Fallback: the first unit found by the configured search
                    var fallbackUnitParty = EsdhPartyHandler.GetPartiesFromSearchIdHelper(RequisitionAppSettings.ReturnToFallbackUnitSearchId, null, CurrentUserInfo, true).FirstOrDefault();
                    // A fallback search result without a DocId counts as no result.
                    if (fallbackUnitParty == null || !fallbackUnitParty.DocId.HasValue)
                        return null;

                    return new RequisitionParty(fallbackUnitParty.DocId.Value);
                }

                return new RequisitionParty(returnToUnitParty.DocId.Value);
            }

            // Create RequisitionParty from req concrete ReturnTo properties
            if (requisition.Value.ReturnToDocId == null || requisition.Value.ReturnToMembershipId == null)
                return new RequisitionParty(requisition.Value.ReturnToDocId.Value);

            // With both the DocId and the membership id present, the return-to unit is carried
            // along as UnitId, which GetUserInfo later uses to pick the user's unit context.
            return new RequisitionParty(requisition.Value.ReturnToDocId.Value, requisition.Value.ReturnToUnitDocId);
        }

        /// <summary>
        /// Resolves the party as a user in its unit context, so impersonation in
        /// NotifyRequisitionParty runs under that user's access.
        /// </summary>
        private EsdhUserInfo GetUserInfo(RequisitionParty requisitionParty)
        {
            return UserService.GetUserAsEsdhUserInfo(requisitionParty.DocId, requisitionParty.UnitId);
        }

        /// <summary>
        /// CurrentUser is SystemUser and SystemUsers unit is the requisitions return-to's unit.
        /// </summary>
        private bool CurrentUserIsSystemUserInReturnTosUnit(Requisition requisition)
        {
            // All four conditions must hold: a system user with an organization that equals the
            // requisition's return-to unit; a missing organization or return-to unit gives false.
            return CurrentUserInfo.IsSystemUser
                && CurrentUserInfo.OrganizationId.HasValue
                && requisition.ReturnToUnitDocId.HasValue
                && CurrentUserInfo.OrganizationId.Value == requisition.ReturnToUnitDocId.Value;
        }
    }
}
