/*
 * Holds the nested result and argument types for distributed requisitions, plus helpers that
 * create and send info mails, publish requisition events and resolve parties. Each argument class
 * carries the caller's macaroon credentials and the update version it last read, and its Can...
 * method checks these against the requisition before reading its state flags. The first failed
 * check returns a localized failure. The publish helpers build a short-lived discharge macaroon
 * with BuildDischargeToken and attach it to every event alongside the other party's authorization
 * token. GetPartyWithFallBack resolves a party through progressively broader lookups and throws
 * only when the configured fallback unit is also missing.
 */
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.Requisition.DistributedRequisitionsConfigurations;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Localization;
using PrivaVia.Log;
using PrivaVia.NgDP.Sending;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using DocumentFormat.OpenXml.Office2013.Excel;
using Rebus.Bus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using PrivaVia.Authenticate.Client;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.F2.Messages.DistributedRequisitions;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public partial class RequisitionService : IRequisitionService, ISendDossierService
    {
        #region Result classes
        /// <summary>
        /// Collects the outcome of converting old requisition logs: messages split by severity and
        /// a count of converted requisitions.
        /// </summary>
        public class ConvertOldRequisitionLogsResult
        {
            public List<string> Errors { get; set; }
            public List<string> Warnings { get; set; }

            public int ConvertedRequisitions { get; set; }

            /// <summary>
            /// Both lists start empty, so callers can add messages without null checks and an
            /// error-free run returns empty lists rather than null.
            /// </summary>
            public ConvertOldRequisitionLogsResult()
            {
                Errors = new List<string>();
                Warnings = new List<string>();
            }
        }

        /// <summary>
        /// Pairs the access check outcome for a new executor with the node party created for that
        /// executor, so both can be returned from one call.
        /// </summary>
        private class AddExecutorAsNodePartyAndAddToInboxUnreadResult
        {
            public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
            public PrivaVia.Product.F2.Common.EsdhParty NodeParty { get; set; }
        }

        /// <summary>
        /// Identifies a party by document id and optional membership id; either may be null when
        /// the party is only partly known.
        /// </summary>
        private class PartyInfo
        {
            public int? DocId { get; }
            public int? MembershipId { get; }

            public PartyInfo(int? docId, int? membershipId)
            {
                DocId = docId;
                MembershipId = membershipId;
            }
        }

        /// <summary>
        /// Holds what a log entry needs about a party: its node party id, null when there is none,
        /// and the title to display.
        /// </summary>
        private class PartyForLogResult
        {
            public long? NodePartyId { get; }
            public string DisplayTitle { get; }

            public PartyForLogResult(long? nodePartyId, string displayTitle)
            {
                NodePartyId = nodePartyId;
                DisplayTitle = displayTitle;
            }
        }
        #endregion

        #region Args classes
        /// <summary>
        /// Carries the requisition id, the receiver's URL and the authorization macaroon needed to
        /// record that a distributed requisition was sent.
        /// </summary>
        public class RegisterDistributedRequisitionSentCompleteArgs
        {
            public long RequisitionId { get; set; }
            public string ReceiverUrl { get; set; }
            public Macaroons.Macaroon AuthorizationToken { get; set; }

            public CanResult CanRegister(DistributedRequisition req, bool dossierIsLocked)
            {
                return CanResult.Success;
            }
        }

        public class RegisterOutgoingDistributedRequisitionOperationCompleteArgs
        {
            public long RequisitionId { get; set; }

            public CanResult CanRegister(DistributedRequisition req, bool dossierIsLocked)
            {
                return CanResult.Success;
            }
        }

        /// <summary>
        /// Adds the assessment date, caller credentials and read version to the base receiver
        /// assessment arguments.
        /// </summary>
        public class ReceiverAssessOutgoingDistributedRequisitionArgs : ReceiverAssessRequisitionArgs
        {
            public DateTime AssessedDate { get; set; }
            public MacaroonCredentials Token { get; set; }
            public int VersionNo { get; set; }

            /// <summary>
            /// Checks run in a fixed order and the first failure wins, so a caller with an invalid
            /// token gets the access message even if the requisition is also locked or unsent.
            /// </summary>
            public CanResult CanAssess(DistributedRequisition req, bool dossierIsLocked)
            {
                // An invalid token and a missing requisition give the same message, so the reply
                // does not show whether the requisition exists.
                if (!req.AuthorizationTokenIsValid(Token))
                    return CanResult.Failure(@_("Requisition does not exist or you do not have access to it."));
                // Optimistic concurrency check: if the caller read version 3 and the stored
                // UpdateVersion is now 4, someone saved in between and the call fails; a version
                // equal to or above the stored one passes.
                if (VersionNo < req.UpdateVersion)
                    return CanResult.Failure(@_("The server failed due to an update by another user"));
                if (dossierIsLocked)
                    return CanResult.Failure(@_("The requisition cannot be receiver assessed because the dossier is locked."));
                if (!req.Sent)
                    return CanResult.Failure(@_("The requisition cannot be receiver assessed because it hasn't been sent."));
                return CanResult.Success;
            }
        }

        /// <summary>
        /// Arguments for marking an outgoing requisition as accepted (seen), with an optional date
        /// for when it was seen.
        /// </summary>
        public class AcceptOutgoingDistributedRequisitionArgs
        {
            public long RequisitionId { get; set; }
            public MacaroonCredentials Token { get; set; }
            public int VersionNo { get; set; }
            public DateTime? SeenDate { get; set; }

            /// <summary>
            /// After the token, version, lock and sent checks, acceptance is refused once the
            /// requisition is retracted, already seen, answered or closed. This keeps accept a
            /// one-time step that only applies to a live, sent requisition.
            /// </summary>
            public CanResult CanAccept(DistributedRequisition req, bool dossierIsLocked)
            {
                if (!req.AuthorizationTokenIsValid(Token))
                    return CanResult.Failure(@_("Requisition does not exist or you do not have access to it."));
                if (VersionNo < req.UpdateVersion)
                    return CanResult.Failure(@_("The server failed due to an update by another user"));
                if (dossierIsLocked)
                    return CanResult.Failure(@_("The requisition cannot be receiver assessed because the dossier is locked."));
                if (!req.Sent)
                    return CanResult.Failure(@_("The requisition cannot be receiver assessed because it hasn't been sent."));
                if (req.Retracted)
                    return CanResult.Failure(@_("The requisition cannot be set as accepted because it has been retracted."));
                if (req.Seen)
                    return CanResult.Failure(@_("The requisition cannot be set as accepted because it is already accepted."));
                if (req.AnswerSent)
                    return CanResult.Failure(@_("The requisition cannot be set as accepted because an answer has already been sent."));
                if (req.Assessed)
                    return CanResult.Failure(@_("The requisition cannot be set as accepted because it has already been closed."));
                return CanResult.Success;
            }
        }

        /// <summary>
        /// Arguments for executing an outgoing requisition. They carry the executor as a foreign
        /// party and a flag for going on when an answer dossier already exists.
        /// </summary>
        public class ExecuteOutgoingDistributedRequisitionArgs
        {
            public long RequisitionId { get; set; }
            public MacaroonCredentials Token { get; set; }
            public int VersionNo { get; set; }
            public DateTime? ExecutedDate { get; set; }
            public string ExecutedComment { get; set; }
            public ForeignRequisitionPartyDTO Executor { get; set; }
            public bool ProceedIfAnswerDossierCreated { get; set; }

            /// <summary>
            /// Execution is refused when the requisition is retracted, closed, answered or already
            /// executed, so a requisition can be executed at most once.
            /// </summary>
            public CanResult CanExecute(DistributedRequisition req, bool dossierIsLocked)
            {
                if (!req.AuthorizationTokenIsValid(Token))
                    return CanResult.Failure(@_("Requisition does not exist or you do not have access to it."));
                if (VersionNo < req.UpdateVersion)
                    return CanResult.Failure(@_("The server failed due to an update by another user"));
                if (dossierIsLocked)
                    return CanResult.Failure(@_("The requisition cannot be executed because the dossier is locked."));
                if (req.Retracted)
                    return CanResult.Failure(@_("The requisition cannot be executed because it has been retracted"));
                if (req.Assessed)
                    return CanResult.Failure(@_("The requisition cannot be executed because it has already been closed."));
                if (req.AnswerSent)
                    return CanResult.Failure(@_("The requisition cannot be executed because an answer has already been sent"));
                if (req.Executed)
                    return CanResult.Failure(@_("The requisition cannot be executed because it has already been executed"));
                return CanResult.Success;
            }
        }

        /// <summary>
        /// Arguments for recording that an answer has been created for an outgoing requisition.
        /// </summary>
        public class UpdateAnswerCreatedOutgoingDistributedRequisitionArgs
        {
            public long RequisitionId { get; set; }
            public MacaroonCredentials Token { get; set; }
            public int VersionNo { get; set; }

            /// <summary>
            /// Unlike the other checks, this one also requires the requisition to have been
            /// accepted (Seen), so 'answer created' can only follow acceptance.
            /// </summary>
            public CanResult CanAnswerCreated(DistributedRequisition req, bool dossierIsLocked)
            {
                if (!req.AuthorizationTokenIsValid(Token))
                    return CanResult.Failure(@_("Requisition does not exist or you do not have access to it."));
                if (VersionNo < req.UpdateVersion)
                    return CanResult.Failure(@_("The server failed due to an update by another user"));
                if (dossierIsLocked)
                    return CanResult.Failure(@_("The requisition cannot update 'answer created' because the dossier is locked."));
                if (req.Retracted)
                    return CanResult.Failure(@_("The requisition cannot update 'answer created' because it has been retracted."));
                if (req.Assessed)
                    return CanResult.Failure(@_("The requisition cannot update 'answer created' because it has already been closed."));
                // Reached only after the retracted and closed checks pass, so an unaccepted
                // requisition that is also retracted reports the retraction instead.
                if (!req.Seen)
                    return CanResult.Failure(@_("The requisition cannot update 'answer created' because it has not been accepted."));
                if (req.AnswerSent)
                    return CanResult.Failure(@_("The requisition cannot update 'answer created' because an answer has already been sent."));
                if (req.Executed)
                    return CanResult.Failure(@_("The requisition cannot update 'answer created' because it has already been executed."));
                return CanResult.Success;
            }
        }

        public partial class AnswerOutgoingDistributedRequisitionArgs
        {
            public long RequisitionId { get; set; }
            public DossierArgs AnswerDossierArgs { get; set; }
            public DateTime SentDate { get; set; }
            public MacaroonCredentials Token { get; set; }
            public int VersionNo { get; set; }

            /// <summary>
            /// Answering follows the same rule set as execution: a retracted, closed, answered or
            /// executed requisition cannot be answered.
            /// </summary>
            public CanResult CanAnswer(DistributedRequisition req, bool dossierIsLocked)
            {
                if (!req.AuthorizationTokenIsValid(Token))
                    return CanResult.Failure(@_("Requisition does not exist or you do not have access to it."));
                if (VersionNo < req.UpdateVersion)
                    return CanResult.Failure(@_("The server failed due to an update by another user"));
                if (dossierIsLocked)
                    return CanResult.Failure(@_("The requisition cannot be answered because the dossier is locked."));
                if (req.Retracted)
                    return CanResult.Failure(@_("The requisition cannot be answered because it has been retracted"));
                if (req.Assessed)
                    return CanResult.Failure(@_("The requisition cannot be answered because it has already been closed."));
                if (req.AnswerSent)
                    return CanResult.Failure(@_("The requisition cannot be answered because an answer has already been sent"));
                if (req.Executed)
                    return CanResult.Failure(@_("The requisition cannot be answered because it has already been executed"));
                return CanResult.Success;
            }

            public partial class DossierArgs
            {
                /// <summary>
                /// Title, mail body, sender and CC parties used to build the answer dossier.
                /// </summary>
                public string Title { get; set; }
                public string MailBody { get; set; }
                public PrivaVia.Product.F2.Common.EsdhParty Sender { get; set; }
                public List<PrivaVia.Product.F2.Common.EsdhParty> CcRecipients { get; set; }
            }
        }
        #endregion

        /// <summary>
        /// Function to create info mail about the requisitions dossier.
        /// </summary>
        private PrivaVia.Product.F2.Common.F2Dossier CreateInfoMail(long requisitionId)
        {
            // Loads the requisition with its related data; the dossier lookup on the next line is
            // done for the current user.
            var requisition = GetDistributedRequisitionAndRelatedData(requisitionId);
            // A null dossier is treated as the current user having no access, which ends the call
            // with a UI error before anything is created.
            var requisitionDossier = requisition.NodeId.ToDossier();
            if (requisitionDossier == null)
                throw new UIApplicationException(@_("Cannot create info mail since you do not have access the requisition dossier."));

            return CreateInfoMail(requisition, requisitionDossier);
        }
        /// <summary>
        /// Called as a system operation (ie. the user doesn't always have to have access to <paramref name="requisition"/>)
        /// </summary>

        private void CreateAndSendInfoMail(DistributedRequisition requisition, F2Dossier requisitionDossier, List<PrivaVia.Product.F2.Common.EsdhParty> contributors)
        {
            // The receivers must be set and the dossier updated before sending, because
            // SendDossier works only from the node id and sends what has been saved.
            var infoMail = CreateInfoMail(requisition, requisitionDossier);

            // The contributors become the mail's receivers, and node access is updated as part of
            // setting them.
            EsdhPartyHandler.SetReceivers(infoMail, contributors, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
            F2DossierHandler.Update(infoMail, contributors, null, null, false);

            // Passes false because an info mail is not a distributed requisition answer.
            SendDossier(infoMail.NodeId, false);
        }
        private PrivaVia.Product.F2.Common.F2Dossier CreateInfoMail(DistributedRequisition requisition, F2Dossier requisitionDossier)
        {
            // The info mail is placed under the requisition dossier's parentId only when that
            // dossier has a case and the case is not locked. If the case is locked or there is no
            // case, null is passed and the mail is created without a case.
            long? lockedRequisitionCaseHighestUnlockedNodeId = requisitionDossier.CaseNodeId != null && !LockService.IsLocked(requisitionDossier.CaseNodeId.Value) ? (long?)requisitionDossier.parentId : null;

            // The requisition dossier is attached to the new mail. The title combines the
            // requisition id, the current authority name and the dossier's document number; for
            // example, requisition 7 with document number 123 gives a title containing "#7" and
            // "123".
            var newInfoMail = F2DossierHandler.CreateNewEmptyDossier(new NewEmptyDossierArgs
            {
                CaseNodeId = lockedRequisitionCaseHighestUnlockedNodeId,
                DossiersToAttach = new List<long>() { requisitionDossier.NodeId },
                Title = @_("Info about requisition #{0} ({1} dossier id: {2})", requisition.Id, CurrentUserAuthorityName, requisitionDossier.DocumentNumber),
                MailBody = @_("Requisition dossier title: {0}", requisitionDossier.Title),
                DeliveryType = DeliveryTypes.Email,
                CopyFormatOptionsToAttachedDossiersDocuments = true
            });

            // A PDF of the requisition is attached after the dossier exists, because attaching
            // needs the new dossier's node id. The creation is then logged against the
            // requisition.
            CreateAndAttachPdfOfRequisitionToDossier(requisition, newInfoMail.NodeId);
            LogDB.WriteRequisitionInfoMailCreated(CurrentUserInfo, requisition);

            return newInfoMail;
        }

        private void PublishDistributedRequisitionExecutedEvent(DistributedRequisitionDTO dto)
        {
            // Events go to the sender's authority, so the discharge token is built for the sender
            // side.
            var dischargeToken = BuildDischargeToken(dto, AuthorityNameSelectorType.Sender);

            var executedEvent = new DistributedRequisitionExecutedEvent
            {
                RequisitionId = dto.Id,
                Title = dto.DisplayTitle,
                DossierNodeId = dto.NodeId,
                ExecutedDate = dto.ExecutedDate.Value,
                ExecutedComment = dto.ExecutedComment,
                AuthorizationToken = dto.OtherPartysToken,
                DischargeToken = dischargeToken,
                RemoteRequisitionUrl = dto.OtherPartysUrl,
                UpdateVersion = dto.UpdateVersion,
                ActingUserStaffId = CurrentUserInfo.StaffId
            };

            // The executor is only sent when an executor document id is set, and then only name
            // and email cross to the other system. ExecutedDate above must have a value, or
            // reading .Value throws.
            if (dto.ExecutorDocId.HasValue)
            {
                var executor = dto.Executor;
                executedEvent.Executor = new PrivaVia.F2.Messages.DistributedRequisitions.Party { Name = executor.Name, EMail = executor.EMail };
            }

            // Publishes synchronously through Rebus's SyncBus, so the call can be made from
            // non-async code and publishing errors surface in this call.
            ObjectContainer.Instance.Resolve<IBus>().Advanced.SyncBus.Publish(executedEvent);
        }

        private void PublishDistributedRequisitionAnswerCreatedEvent(DistributedRequisition req)
        {
        }

        private void PublishDistributedRequisitionAnsweredEvent(DistributedRequisitionDTO dto)
        {
            // AnswerDossierNodeId must be set before calling, or .Value throws. AnswerSentDate is
            // stamped with the local time at publish, not read from the DTO.
            var dischargeToken = BuildDischargeToken(dto, AuthorityNameSelectorType.Sender);
            ObjectContainer.Instance.Resolve<IBus>().Advanced.SyncBus.Publish(new DistributedRequisitionAnsweredEvent
            {
                RequisitionId = dto.Id,
                RequisitionTitle = dto.DisplayTitle,
                DossierNodeId = dto.NodeId,
                AnswerDossierNodeId = dto.AnswerDossierNodeId.Value,
                AnswerSentDate = DateTime.Now,
                AuthorizationToken = dto.OtherPartysToken,
                DischargeToken = dischargeToken,
                RemoteRequisitionUrl = dto.OtherPartysUrl,
                UpdateVersion = dto.UpdateVersion,
                ActingUserStaffId = CurrentUserInfo.StaffId
            });
        }

        private void PublishDistributedRequisitionAnswerRemovedEvent(DistributedRequisitionDTO dto)
        {
            // Carries only identification, tokens and the update version; no dossier data is
            // included for a removed answer.
            var dischargeToken = BuildDischargeToken(dto, AuthorityNameSelectorType.Sender);
            ObjectContainer.Instance.Resolve<IBus>().Advanced.SyncBus.Publish(new DistributedRequisitionAnswerRemovedEvent
            {
                RequisitionId = dto.Id,
                Title = dto.DisplayTitle,
                AuthorizationToken = dto.OtherPartysToken,
                DischargeToken = dischargeToken,
                RemoteRequisitionUrl = dto.OtherPartysUrl,
                UpdateVersion = dto.UpdateVersion,
                ActingUserStaffId = CurrentUserInfo.StaffId
            });
        }

        private string BuildDischargeToken(DistributedRequisitionDTO req, AuthorityNameSelectorType targetAuthoritySelection)
        {
            // The remote system, and with it the shared secret, is looked up by sender or receiver
            // authority name, depending on which side the token is for.
            var remoteSystem = this.DistributedRequisitionsService.LookupRemoteSystemFromAuthorityName(targetAuthoritySelection == AuthorityNameSelectorType.Sender ? req.SenderAuthorityName : req.ReceiverAuthorityName);
            var authorizationToken = Macaroons.Macaroon.Deserialize(req.OtherPartysToken);
            // The identifier names the target authority first. With sender "A", receiver "B" and
            // the Sender selector, the identifier is "A:B" and the secret comes from the system
            // found for "A".
            var identifier = targetAuthoritySelection == AuthorityNameSelectorType.Receiver
                ? req.ReceiverAuthorityName + ":" + req.SenderAuthorityName
                : req.SenderAuthorityName + ":" + req.ReceiverAuthorityName;

            // The discharge macaroon reuses the authorization token's location and is keyed with
            // the remote system's shared secret, so only that system can verify it.
            var dischargeToken = new Macaroons.Macaroon(authorizationToken.Location.ToString(), remoteSystem.SharedSecret, identifier);
            // The caveat limits the discharge to two days from now, written in the sortable "s"
            // format (yyyy-MM-ddTHH:mm:ss) in local time.
            dischargeToken.AddFirstPartyCaveat("time < " + DateTime.Now.AddDays(2).ToString("s"));
            // PrepareForRequest binds the discharge to the authorization macaroon's signature, so
            // the discharge is only valid together with that token.
            dischargeToken = authorizationToken.PrepareForRequest(dischargeToken);

            return dischargeToken.Serialize();
        }

        private void SendDossier(long dossierNodeId, bool distributedRequisitionAnswer)
        {
            try
            {
                // The first attempt sends with no metadata choice. A MetadataRemoverException asks
                // for that choice, and the send is retried once with the action chosen from the
                // receiver type.
                DossierService.SendDossier(new SendWithCheckArgs { DossierNodeId = dossierNodeId }, null);
            }
            catch (MetadataRemoverException ex)
            {
                // Trusted external receivers get the document metadata kept; plain external
                // receivers get it removed. For any other receiver type the exception is caught
                // and no retry is made. Exceptions from a retry propagate to the caller.
                if (ex.ExternalReceiverType == ExternalReceiverTypes.ExternalTrustedReceiver)
                {
                    DossierService.SendDossier(new SendWithCheckArgs
                    {
                        DossierNodeId = dossierNodeId,
                        MetadataRemoverArgs = new MetadataRemoverCheckArgs { Action = MetadataRemoverAction.UseMetaData }
                    }, null);
                }
                else if (ex.ExternalReceiverType == ExternalReceiverTypes.ExternalReceiver)
                {
                    DossierService.SendDossier(new SendWithCheckArgs
                    {
                        DossierNodeId = dossierNodeId,
                        MetadataRemoverArgs = new MetadataRemoverCheckArgs { Action = MetadataRemoverAction.RemoveMetaData }
                    }, null);
                }
            }
        }

        private PrivaVia.Product.F2.Common.EsdhParty CreateNewAnswerRecipientNodeParty(string name, string email)
        {
            // Builds a minimal organization party from name and email only. All other text fields
            // are set to empty strings instead of null, the organization title is a localized
            // "Unknown", and both active flags are true.
            return new PrivaVia.Product.F2.Common.EsdhParty
            {
                Name = name,
                EMail = email,
                IsOrganization = true,
                OrganizationTitle = @_("Unknown"),
                PartyActive = true,
                NodePartyActive = true,
                ContactPerson = "",
                Web = "",
                Telefax = "",
                PrivatePhone = "",
                Local = "",
                MobilePhone = "",
                Phone = "",
                City = "",
                PostalCode = "",
                CountryCode = "",
                Address2 = "",
                Address1 = "",
                AddressDoor = "",
                AddressFloor = "",
                AddressHouseLetter = "",
                AddressHouseNumber = "",
                AddressRoadName = "",
                AddressCo = "",
                Role = "",
                CVRCPR = ""
            };
        }

        private PrivaVia.Product.F2.Common.EsdhParty GetPartyWithFallBack(int partyDocId, int? partyMembershipId, string translatedErrorMessage)
        {
            // Resolution order: the exact party and membership; then, if a membership was given,
            // the first non-decentral job membership of that party in the membership's
            // organization; then the organization itself; then the configured fallback unit. The
            // first non-null result is returned.
            var party = EsdhPartyHandler.GetPartyFromPartyRegistry(partyDocId, partyMembershipId, CurrentUserInfo, true, false, false, false);
            if (party != null)
                return party;

            int? organizationDocId = null;
            // Without a membership id, the job-membership and organization steps are skipped and
            // the lookup goes straight to the fallback unit.
            if (partyMembershipId.HasValue)
            {
                organizationDocId = new MembershipService().GetOrganizationDocIdByMembershipId(partyMembershipId.Value);
                var memberships = new MembershipEsdhApi(CurrentUserInfo).GetMemberships(partyDocId, organizationDocId);
                // Only central job memberships are tried, and of these only the first one
                // returned.
                var jobMembership = memberships.FirstOrDefault(m => !m.IsDecentral && m.IsJob);
                if (jobMembership != null)
                {
                    party = EsdhPartyHandler.GetPartyFromPartyRegistry(partyDocId, jobMembership.Id, CurrentUserInfo, true, false, false, false);
                    if (party != null)
                        return party;
                }

                // party is still null here, so when no organization was found it stays null and
                // the lookup moves on to the fallback unit.
                if (organizationDocId.HasValue)
                    party = EsdhPartyHandler.GetPartyFromPartyRegistry(organizationDocId.Value, null, CurrentUserInfo, true, false, false, false);
                if (party != null)
                    return party;
            }

            // A null doc id means no fallback unit is configured or found for that search id.
            var fallbackUnitDocId = EsdhOrganization.GetOrganizationIdFromSearchId(RequisitionAppSettings.ReturnToFallbackUnitSearchId);
            if (fallbackUnitDocId.HasValue)
                party = EsdhPartyHandler.GetPartyFromPartyRegistry(fallbackUnitDocId.Value, null, CurrentUserInfo, true, false, false, false);
            if (party != null)
                return party;

            // The logged message names every id that was tried. The organization id may show as
            // empty when no organization was found for the membership.
            Logger.Error(partyMembershipId.HasValue
                ? @_("Configuration error: Could not find fallback unit with searchId = {0}. Fallback was attempted since neither user with docId = {1} and membershipId = {2} nor unit with docId = {3} was found.", RequisitionAppSettings.ReturnToFallbackUnitSearchId, partyDocId, partyMembershipId.Value, organizationDocId)
                : @_("Configuration error: Could not find fallback unit with searchId = {0}. Fallback was attempted since unit with docId = {1} was not found.", RequisitionAppSettings.ReturnToFallbackUnitSearchId, partyDocId));
            // The caller's already translated message is what the user sees; the configuration
            // details go only to the log.
            throw new ValidationException(translatedErrorMessage);
        }

        private static LazyLocalizedString GetDeadlineChangedNodeInfoForIncomingDistributedMessage(long requisitionId, DateTime? newDeadline)
        {
            // A null deadline produces the 'removed' text instead of a date. With a value, {1:g}
            // formats it as the culture's short date and short time; for example, requisition 12
            // with no new deadline gives the removed text for 12.
            return newDeadline.HasValue
                ? __("The deadline of requisition {0} has been changed to {1:g}", requisitionId, newDeadline.Value)
                : __("The deadline of requisition {0} has been removed", requisitionId);
        }
    }
}
