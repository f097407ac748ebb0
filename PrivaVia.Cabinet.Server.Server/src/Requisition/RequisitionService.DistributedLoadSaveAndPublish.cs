/*
 * Loads, saves and announces distributed requisitions, which are requisitions exchanged with
 * another authority's system through bus messages. Reads go through DistributedRequisitionHandler
 * and are then filled in by GetRelatedData with types, foreign types, contributors and foreign
 * contributors. Most DTOs are built by ToDTOWithRelatedData from that result. Saves first check
 * the single-type setting, then replace the related rows. Publishing turns a saved requisition or
 * its DTO into a Rebus event, adds authorization and discharge tokens and the acting user's staff
 * id, and sends it synchronously. Helpers turn parties into user info and can attach a case from a
 * configured template to a dossier.
 */
using System;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.Requisition.DistributedRequisitionsConfigurations;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CaseHelp;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Product.F2.Common.UserInteraction;
using PrivaVia.Utility;
using PrivaVia.F2.Messages.DistributedRequisitions;
using Enumeration = PrivaVia.F2.Messages.DistributedRequisitions.Enumeration;
using Macaroons;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    using Party = PrivaVia.F2.Messages.DistributedRequisitions.Party;
    public partial class RequisitionService : IRequisitionService, ISendDossierService
    {
        #region Helpers

        /// <summary>
        /// Reads the dossier and asks CreateCaseFromConfiguredCaseTemplate for a new case. When a
        /// case id comes back, the case is linked to the dossier as the given user. Nothing happens
        /// when no template is configured or no case is created.
        /// </summary>
        private void AddDossierToCaseIfConfigured(long dossierNodeId, EsdhUserInfo userInfo)
        {
            var dossier = new F2DossierHandler().Read(dossierNodeId, true);
            // A null result covers both the missing template setting and a case creation that
            // returned nothing, so one check below handles both.
            var caseId = CreateCaseFromConfiguredCaseTemplate(dossier);
            if (!caseId.HasValue)
            {
                return;
            }

            try
            {
                // The DTO carries only the dossier node id; LinkCaseToDossier gets the case id as
                // its own argument.
                var linkCaseToDossierDto = new LinkCaseToDossierDTO { NodeId = dossierNodeId };
                // CaseHelpArgs.Skip makes the link run without the case-help user interaction
                // step, because this runs inside server-side processing.
                var userInteractionArgs = new UserInteractionArgs
                {
                    CaseHelpArgs = CaseHelpArgs.Skip,
                };
                this.F2DossierHandler.LinkCaseToDossier(linkCaseToDossierDto, caseId.Value, null, userInfo, userInteractionArgs);
            }
            catch (Exception e)
            {
                // A failed link is only logged as a warning and not rethrown, so the caller goes
                // on. The case created above stays in place without being linked.
                Logger.WarnFormat($"An error occured when trying to link case (nodeId = '{caseId}') to dossier (nodeId = '{dossierNodeId}'), message: {e.Message}");
            }
        }
        
        /// <summary>
        /// Returns the node id of a case built from the template named in the
        /// ExternalRequisitionCaseTemplate app setting and the given dossier. Returns null when the
        /// setting is empty or CaseService returns no case.
        /// </summary>
        private long? CreateCaseFromConfiguredCaseTemplate(F2Dossier dossier)
        {
            AppSetting<string, string> appsetting = RequisitionAppSettings.ExternalRequisitionCaseTemplate;

            if (!appsetting.HasValue)
            {
                return null;
            }

            var createdCase = new CaseService().CreateCaseFromCaseTemplateAndDossier(appsetting, dossier);

            // "is object" is a null test; a null case maps to a null long? instead of throwing.
            return createdCase is object ? createdCase.NodeId : (long?)null;
        }

        /// <summary>
        /// Maps a party to the user context that later calls act as. External parties are rejected
        /// with a ValidationException that uses partyType as the label. Organizations become the
        /// system user scoped to that unit. Anything else is looked up as an employee.
        /// </summary>
        private EsdhUserInfo GetUserInfoFromParty(EsdhParty p, string partyType)
        {
            if (p.IsExternal)
                throw new ValidationException(partyType + " must not be an external party");

            return p.IsOrganization ? GetUserInfoFromUnit(p) : GetUserInfoFromUser(p, partyType);
        }

        /// <summary>
        /// Both failure paths of the lookup, a null result and UnknownUserException, end as the
        /// same ValidationException text, "Unknown &lt;partyType&gt; '&lt;party&gt;'". Callers
        /// therefore see one exception type for an unknown user.
        /// </summary>
        private EsdhUserInfo GetUserInfoFromUser(EsdhParty p, string partyType)
        {
            try
            {
                var userInfo = EmployeeHandler.GetCompleteUserInfoFromParty(p);
                if (userInfo == null)
                    throw new ValidationException("Unknown {0} '{1}'.", partyType, p);

                return userInfo;
            }
            catch (UnknownUserException)
            {
                // Converting here keeps UnknownUserException from reaching callers, which only
                // expect ValidationException from party resolution.
                throw new ValidationException(string.Format("Unknown {0} '{1}'.", partyType, p));
            }
        }

        /// <summary>
        /// Takes the system user's info and overwrites its organization with the party's DocId and
        /// its authority with the party's AuthorityId. Actions done with it then run as the system
        /// user on behalf of that unit.
        /// </summary>
        private EsdhUserInfo GetUserInfoFromUnit(EsdhParty p)
        {
            EsdhUserInfo userInfo = EmployeeHandler.GetSystemUser();
            userInfo.OrganizationId = p.DocId;
            userInfo.AuthorityId = p.AuthorityId;

            return userInfo;
        }
        #endregion

        /// <summary>
        /// Given an id, return the DTO
        /// </summary>
        /// <param name="id"></param>
        /// <param name="useLock"></param>
        /// <returns></returns>
        public DistributedRequisitionDTO GetDistributedRequisitionDTOWithAccessCheck(long id, bool useLock)
        {
            // The requisition is loaded and filled before the access check, so a missing id raises
            // MissingResourceException and not the "No access" error.
            DistributedRequisition requisition = GetDistributedRequisitionAndRelatedData(id, false);

            // ReadDossier with the "No access" message is the access gate. The result is
            // discarded, because only reading the requisition's dossier as the current user
            // matters here.
            ReadDossier(requisition.NodeId, _("No access"));

            return ToDTOWithRelatedData(requisition);
        }

        /// <summary>
        /// Given an id, return the distributed requisition and related data, throw if not found
        /// </summary>
        /// <param name="requisitionId"></param>
        /// <param name="useLock"></param>
        /// <returns></returns>
        public DistributedRequisition GetDistributedRequisitionAndRelatedData(long requisitionId, bool useLock = false)
        {
            // GetNullable may return null. GetRelatedData then throws MissingResourceException, so
            // this public method never returns null.
            DistributedRequisition requisition = this.DistributedRequisitionHandler.GetNullable(requisitionId, useLock);

            return GetRelatedData(requisition);
        }

        /// <summary>
        /// Same as GetDistributedRequisitionAndRelatedData, except that a missing requisition
        /// yields null instead of an exception, because null is tested before GetRelatedData.
        /// </summary>
        private DistributedRequisition GetDistributedRequisitionAndRelatedDataNullable(long requisitionId, bool useLock)
        {
            DistributedRequisition requisition = this.DistributedRequisitionHandler.GetNullable(requisitionId, useLock);
            if (requisition == null)
                return null;

            return GetRelatedData(requisition);
        }

        /// <summary>
        /// Given an id, return the DTO and all of the related DTO manyToOne objects
        /// </summary>
        /// <param name="id"></param>
        /// <param name="useLock"></param>
        /// <returns></returns>
        public DistributedRequisitionDTO GetDistributedRequisitionDTOAndRelatedData(long id, bool useLock)
        {
            DistributedRequisition requisition = GetDistributedRequisitionAndRelatedData(id, false);

            return ToDTOWithRelatedData(requisition);
        }

        /// <summary>
        /// Chains the nullable loader into ToDTOWithRelatedData, passing null through unchanged.
        /// </summary>
        private DistributedRequisitionDTO GetDistributedRequisitionDTOAndRelatedDataNullable(long id, bool useLock)
        {
            DistributedRequisition requisition = GetDistributedRequisitionAndRelatedDataNullable(id, useLock);
            if (requisition == null)
                return null;

            return ToDTOWithRelatedData(requisition);
        }

        /// <summary>
        /// Given a dossierId, return the DTO and all of the related DTO manyToOne objects
        /// </summary>
        /// <param name="dossierNodeId"></param>
        /// <param name="useLock"></param>
        /// <returns></returns>
        public DistributedRequisitionDTO GetDistributedRequisitionDTOAndRelatedDataForDossier(long dossierNodeId, bool useLock)
        {
            // The dossier-based lookup returns null when no requisition belongs to the dossier,
            // and that null is passed on to the caller as-is.
            DistributedRequisition requisition = GetDistributedRequisitionAndRelatedDataForDossier(dossierNodeId,
                                                                                                   useLock);
            if (requisition == null)
                return null;

            return ToDTOWithRelatedData(requisition);
        }

        /// <summary>
        /// Given a dossierId, return the distributed requisition and related data, null if not found
        /// </summary>
        /// <param name="dossierNodeId"></param>
        /// <param name="useLock"></param>
        /// <returns></returns>
        public DistributedRequisition GetDistributedRequisitionAndRelatedDataForDossier(long dossierNodeId,
                                                                                        bool useLock)
        {
            DistributedRequisition requisition = this.DistributedRequisitionHandler.GetByDossierId(dossierNodeId, useLock);

            if (requisition == null)
                return null;

            return GetRelatedData(requisition);
        }

        /// <summary>
        /// Given a requisition number, find an unanswered external requisition and return it. Related data are not populated.
        /// </summary>
        /// <param name="requsitionNumber"></param>
        /// <returns></returns>
        public DistributedRequisition GetIncomingDistributedRequisitionByRequisitionNumber(long requsitionNumber)
        {
            return this.DistributedRequisitionHandler.GetIncomingDistributedRequisitionByRequisitionNumber(requsitionNumber);
        }

        /// <summary>
        /// Loads the plain requisition DTO first, and only when it is flagged as distributed loads
        /// it again through the distributed path with related data. For example, id 42 flagged
        /// distributed returns a DistributedRequisitionDTO; an ordinary requisition returns the
        /// first DTO.
        /// </summary>
        public RequisitionDTO GetRequisitionOrDistributedRequisitionDTOByIdNullable(long id)
        {
            RequisitionDTO dto = GetRequisitionByIdNullable(new GetRequisitionArgs { RequisitionId = id });

            if (dto == null)
                return null;

            if (dto.IsDistributedRequisition)
            {
                // A second read with the same id, through the nullable path, so a requisition that
                // is gone by then gives null and not an exception.
                return GetDistributedRequisitionDTOAndRelatedDataNullable(id, false); // Get additional related data for a distributed requisiton
            }
            else
            {
                return dto;
            }
        }

        /// <summary>
        /// Get all of the requisition related data, populate back on RequisitionDTO, and return that DTO
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        private DistributedRequisition GetRelatedData(DistributedRequisition req)
        {
            // Every loader that reaches this point relies on this throw to report "not found or no
            // access".
            if (req == null)
                throw new MissingResourceException(_("The Requisition could not be found or you do not have access to it"));

            // Requisition types
            req.RequisitionTypes = this.RequisitionTypeHandler.GetRequisitionTypesFromRequisitionId(req.Id);

            // Foreign requisition types and receiver assessment types
            req.ForeignRequisitionTypes = this.ForeignRequisitionEnumTypeItemHandler.Read(req.Id, ForeignRequisitionEnumType.RequisitionType);
            // Both foreign lists come from the same handler and the same requisition id; only the
            // ForeignRequisitionEnumType discriminator tells requisition types apart from receiver
            // assessment types.
            req.ReceiverAssessmentTypes = this.ForeignRequisitionEnumTypeItemHandler.Read(req.Id, ForeignRequisitionEnumType.ReceiverAssessmentType);

            // Internal contributors from this project (CC)
            req.Contributors = this.ContributorHandler.ReadAll(req.Id);

            // External contributors from another project (CC)
            req.ForeignContributors = this.ForeignRequisitionPartyHandler.Read(req.Id);

            return req;
        }

        /// <summary>
        /// Central save that every save overload goes through, so the single-type rule applies to
        /// all of them.
        /// </summary>
        private long SaveDistributedRequisition(DistributedRequisition req)
        {
            // With LimitToSingleRequisitionType on, a requisition with two types fails before
            // anything is written. Null or one type passes, for example.
            if (RequisitionAppSettings.LimitToSingleRequisitionType && req.RequisitionTypes != null && req.RequisitionTypes.Count > 1)
                throw new ArgumentException("Cannot have more than one requisition type when limited to single requisition type in the configuration file");

            return this.DistributedRequisitionHandler.Save(req);
        }

        /// <summary>
        /// Saves, then reloads by the returned id so the DTO shows what is stored, with all related
        /// data.
        /// </summary>
        private DistributedRequisitionDTO SaveDistributedRequisitionAndGetDTOWithRelatedData(DistributedRequisition req)
        {
            long id = SaveDistributedRequisition(req);

            return GetDistributedRequisitionDTOAndRelatedData(id, false);
        }

        /// <summary>
        /// Overload for local data: the requisition row is saved first so its id exists, then
        /// requisition types are stored by their EnumTypeItem ids, then contributors. A null type
        /// list is passed on as null.
        /// </summary>
        private long SaveDistributedRequisitionAndRelatedData(DistributedRequisition req,
                                                              IEnumerable<IRequisitionType> requisitionTypes,
                                                              IEnumerable<EsdhParty> contributors)
        {
            long id = SaveDistributedRequisition(req);

            SaveRequisitionTypes(id, requisitionTypes == null ? null : requisitionTypes.Select(t => t.EnumTypeItem_Id).ToList());
            SaveContributors(id, contributors);

            return id;
        }

        private long SaveDistributedRequisitionAndRelatedData(DistributedRequisition req,
            IEnumerable<ForeignRequisitionEnumTypeItem> requisitionTypes,
            IEnumerable<ForeignRequisitionParty> foreignContributors,
            IEnumerable<ForeignRequisitionEnumTypeItem> foreignReceiverAssessmentTypes)
        {
            // Overload for data received from a remote system. After the row is saved, foreign
            // requisition types, foreign contributors and foreign receiver assessment types are
            // each replaced under req.Id.
            long id = SaveDistributedRequisition(req);

            SaveForeignEnumTypes(req.Id, requisitionTypes, ForeignRequisitionEnumType.RequisitionType);
            SaveForeignContributors(req.Id, foreignContributors);
            SaveForeignEnumTypes(req.Id, foreignReceiverAssessmentTypes, ForeignRequisitionEnumType.ReceiverAssessmentType);

            return id;
        }

        /// <summary>
        /// Save followed by a reload with related data; contributors default to null when the
        /// caller has none.
        /// </summary>
        private DistributedRequisitionDTO SaveDistributedRequisitionAndRelatedDataGetDTOWithRelatedData(DistributedRequisition req,
                                                              IEnumerable<IRequisitionType> requisitionTypes,
                                                              IEnumerable<EsdhParty> contributors = null)
        {
            long id = SaveDistributedRequisitionAndRelatedData(req, requisitionTypes, contributors);

            return GetDistributedRequisitionDTOAndRelatedData(id, false);
        }

        /// <summary>
        /// Foreign counterpart of the overload above: saves the row and foreign data, then reloads
        /// the DTO by the returned id.
        /// </summary>
        private DistributedRequisitionDTO SaveDistributedRequisitionAndRelatedDataGetDTOWithRelatedData(DistributedRequisition req,
            IEnumerable<ForeignRequisitionEnumTypeItem> requisitionTypes,
            IEnumerable<ForeignRequisitionParty> foreignContributors,
            IEnumerable<ForeignRequisitionEnumTypeItem> foreignReceiverAssessmentTypes)
        {
            long id = SaveDistributedRequisitionAndRelatedData(req, requisitionTypes, foreignContributors, foreignReceiverAssessmentTypes);

            return GetDistributedRequisitionDTOAndRelatedData(id, false);
        }

        /// <summary>
        /// Replace semantics: all stored items of this one type for the requisition are deleted
        /// first, then the given items are saved. Items of the other ForeignRequisitionEnumType are
        /// kept. The given items are saved as they come, so their own requisition reference must
        /// already be set.
        /// </summary>
        private void SaveForeignEnumTypes(long requisitionId, IEnumerable<ForeignRequisitionEnumTypeItem> foreignEnumTypeItems, ForeignRequisitionEnumType type)
        {
            this.ForeignRequisitionEnumTypeItemHandler.Delete(requisitionId, type);
            // Deletion happens before this check, so passing null or an empty list clears the
            // stored items of that type.
            if (foreignEnumTypeItems == null)
                return;

            foreach (ForeignRequisitionEnumTypeItem f in foreignEnumTypeItems)
                this.ForeignRequisitionEnumTypeItemHandler.Save(f);
        }

        /// <summary>
        /// Replace semantics as in SaveForeignEnumTypes: existing foreign parties for the
        /// requisition are removed, then each given party is saved. A null list leaves the
        /// requisition with no foreign contributors.
        /// </summary>
        private void SaveForeignContributors(long requisitionId, IEnumerable<ForeignRequisitionParty> foreignContributors)
        {
            this.ForeignRequisitionPartyHandler.Delete(requisitionId);
            if (foreignContributors == null)
                return;

            foreach (ForeignRequisitionParty party in foreignContributors)
                this.ForeignRequisitionPartyHandler.Save(party);

        }

        /// <summary>
        /// Builds and publishes the event that sends a requisition to the receiving authority. It
        /// needs both the entity, for dates, ids, versions and the token, and the DTO, for resolved
        /// receiver, return-to, contributors and types. req.SentDate must already be set, since
        /// .Value is read below.
        /// </summary>
        private void PublishDistributedRequisitionSentEvent(DistributedRequisition req, DistributedRequisitionDTO dto)
        {
            var enumTypeItemsHandler = new EnumTypeItemsHandler();

            // The DTO holds only enum item ids; their titles are looked up so the receiver gets
            // readable type names.
            var requisitionTypes = enumTypeItemsHandler.GetItemsById(dto.RequisitionTypes.Select(r => (long)r.EnumTypeItem_Id).ToList());
            // All receiver assessment items of that enum type are sent, not only a selected one.
            // This gives the receiver the full set of codes it can choose from.
            var receiverAssessmentTypes = enumTypeItemsHandler.GetItemsByTypeIdUnlocalized("F2RequisitionReceiverAssessment", false);
            // The remote system is found from the receiver authority name; its authority name,
            // REST base URL and OAuth2 client data are copied into the event.
            RemoteSystem otherParty = this.DistributedRequisitionsService.LookupRemoteSystemFromAuthorityName(
                    req.ReceiverAuthorityName);

            // The requisition issues a macaroon, with this system's authority name as publicKey
            // and the other party's authority name as issuer. Its serialized form goes out as the
            // event's AuthorizationToken.
            var macaroon = req.GetAuthorizationToken(publicKey: this.DistributedRequisitionsService.Configuration.AuthorityName,
                       issuer: otherParty.AuthorityName,
                       identifier: null,
                       location: null);

            // The current user is turned into a party only to fill the From name and e-mail.
            var from = EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInfo.OrganizationId,
                                            UserHandler.GetUserId(CurrentUserInfo),
                                            CurrentUserInfo,
                                            false,
                                            false);

            var returnTo = dto.ReturnTo;

            // The bus is resolved from the Castle container on each publish, not injected.
            var bus = PrivaVia.Castle.ObjectContainer.Instance.Resolve<global::Rebus.Bus.IBus>();

            // RequisitionNumber reuses req.Id, so the receiver sees the sender's requisition id as
            // the number. AssessmentVisibility is a direct cast of the app setting value onto the
            // message enum, so the two enums must keep matching numeric values.
            var sentDistributedRequisition = new DistributedRequisitionSentEvent
                                                 {
                                                     RequisitionId = req.Id,
                                                     DossierNodeId = req.NodeId,
                                                     RequisitionNumber = req.Id,
                                                     AuthorityName = this.DistributedRequisitionsService.Configuration.AuthorityName,
                                                     Description = req.Description,
                                                     Deadline = req.Deadline,
                                                     CreatedDate = req.CreatedDate,
                                                     SentDate = req.SentDate.Value,
                                                     To = new Party(dto.Receiver.Name, dto.Receiver.EMail),
                                                     From = new Party(from.Name, from.EMail),
                                                     ReturnTo = new Party(returnTo.Name, returnTo.EMail),
                                                     Contributors = dto.Contributors.Select(c => new Party(c.Name, c.EMail)).ToArray(),
                                                     RequisitionTypes = requisitionTypes.Select(rt => rt.Title).ToArray(),
                                                     ReceiverAssessmentTypes = receiverAssessmentTypes.Select(c => new Enumeration { Code = c.Id, Title = c.Title }).ToArray(),
                                                     UpdateVersion = req.UpdateVersion,
                                                     AssessmentVisibility = (PrivaVia.F2.Messages.DistributedRequisitions.DistributedRequisitionSentEvent.AssessmentVisibilityType) RequisitionAppSettings.AssessmentLineVisibility.Value,
                                                     EnableReceiverAssessment = RequisitionAppSettings.UseReceiverAssessment,
                                                     FeatureSetVersion = req.FeatureSetVersion,
                                                     AuthorizationToken = macaroon.Serialize(),
                                                     ActingUserStaffId = CurrentUserInfo.StaffId,
                                                     RemoteF2RestBaseUrl = otherParty.F2RestBaseUrl,
                                                     RemoteClientId = otherParty.OAuth2ClientId,
                                                     RemoteClientSecret = otherParty.OAuth2ClientSecret,
                                                 };

            // SyncBus publishes synchronously, so the event is handed to the bus before this
            // method returns.
            bus.Advanced.SyncBus.Publish(sentDistributedRequisition);
        }

        /// <summary>
        /// Each of the four outgoing-update wrappers only picks the concrete event type; all field
        /// mapping is shared in PublishOutgoingUpdatedEvent.
        /// </summary>
        private void PublishDistributedRequisitionAcceptUpdatedEvent(DistributedRequisitionDTO dto)
        {
            PublishOutgoingUpdatedEvent(dto, new DistributedRequisitionAcceptUpdatedEvent());
        }

        private void PublishDistributedRequisitionForcedChangeDeadlineEvent(DistributedRequisitionDTO dto)
        {
            PublishOutgoingUpdatedEvent(dto, new DistributedRequisitionForcedChangeDeadlineEvent());
        }

        private void PublishDistributedRequisitionRetractedEvent(DistributedRequisitionDTO dto)
        {
            PublishOutgoingUpdatedEvent(dto, new DistributedRequisitionRetractedEvent());
        }

        private void PublishDistributedRequisitionAssessedEvent(DistributedRequisitionDTO dto)
        {
            PublishOutgoingUpdatedEvent(dto, new DistributedRequisitionAssessedEvent());
        }

        /// <summary>
        /// Copies the DTO's state into a message-side DistributedRequisition, adds tokens and the
        /// remote URL, and publishes the given event subclass. The sender side uses it to push
        /// changes to the receiver.
        /// </summary>
        private void PublishOutgoingUpdatedEvent(DistributedRequisitionDTO dto, DistributedRequisitionUpdatedEvent e)
        {
            var enumHandler = new EnumTypeItemsHandler();
            // Type titles are resolved from ids as in the sent event, so the receiver gets titles
            // and not local ids.
            var requisitionTypes = enumHandler.GetItemsById(dto.RequisitionTypes.Select(r => (long)r.EnumTypeItem_Id).ToList());

            // The DTO's SeenDate is sent as AcceptedDate; the other dates and comments map by
            // name.
            var requisition = new PrivaVia.F2.Messages.DistributedRequisitions.DistributedRequisition
            {
                Id = dto.Id,
                EditedAfterSentDate = dto.EditedAfterSentDate,
                RetractedDate = dto.RetractedDate,
                AcceptedDate = dto.SeenDate,
                ExecutedDate = dto.ExecutedDate,
                ExecutedComment = dto.ExecutedComment,
                AssessedDate = dto.AssessedDate,
                AssessedComment = dto.AssessedComment,
                Approved = dto.Approved,
                ReceiverAssessedDate = dto.ReceiverAssessedDate,
                ReceiverAssessedComment = dto.ReceiverAssessedComment,
                Deadline = dto.Deadline,
                AnswerCreated = dto.AnswerCreated,
                AnswerSent = dto.AnswerSent,
                AnswerSentDate = dto.AnswerSentDateTime,
                Description = dto.Description,
                LastUpdatedDateTime = dto.LastUpdatedDateTime,
                UpdateVersion = dto.UpdateVersion,
                SelectedRequisitionTypes = requisitionTypes.Select(rt => rt.Title).ToList(),
                SelectedReceiverAssessmentTypeId = dto.ReceiverAssessment,
                ReturnTo = new Party { Name = dto.ReturnTo.Name, EMail = dto.ReturnTo.EMail },
                DisplayTitle = dto.DisplayTitle,
            };
            // The selected assessment is optional; SelectedAssessment stays unset when the DTO has
            // none, and otherwise carries the localized item's id and title.
            if (dto.Assessment.HasValue)
            {
                var assessment = enumHandler.GetItemByIdLocalized(dto.Assessment.Value, false);
                requisition.SelectedAssessment = new Enumeration { Code = assessment.Id, Title = assessment.Title };
            }

            // Outgoing updates go to the receiver, so the discharge token is built with the
            // Receiver selector. The receiver-side events below use Sender.
            string dischargeToken = BuildDischargeToken(dto, AuthorityNameSelectorType.Receiver);

            e.Requisition = requisition;
            // OtherPartysToken is the token received from the remote side earlier and is passed
            // back as proof, together with the fresh discharge token.
            e.AuthorizationToken = dto.OtherPartysToken;
            e.DischargeToken = dischargeToken;
            e.RemoteRequisitionUrl = dto.OtherPartysUrl;
            e.ActingUserStaffId = CurrentUserInfo.StaffId;
            PrivaVia.Castle.ObjectContainer.Instance.Resolve<global::Rebus.Bus.IBus>().Advanced.SyncBus.Publish(e);
        }

        /// <summary>
        /// Sent by the receiving side after it assesses a requisition. dto.ReceiverAssessedDate
        /// must be set, since .Value is read. The assessment is identified by
        /// SelectedReceiverAssessmentForeignTypeId, which is the sender's code from the list it
        /// shipped in the sent event.
        /// </summary>
        private void PublishDistributedRequisitionReceiverAssessedEvent(DistributedRequisitionDTO dto, ReceiverAssessIncomingDistributedRequisitionArgs args)
        {
            // The message goes back to the sending authority, hence the Sender selector for the
            // discharge token.
            string dischargeToken = BuildDischargeToken(dto, AuthorityNameSelectorType.Sender);

            var bus = PrivaVia.Castle.ObjectContainer.Instance.Resolve<global::Rebus.Bus.IBus>();

            var distributedRequisitionAssessed = new DistributedRequisitionReceiverAssessedEvent
            {
                RequisitionId = dto.Id,
                Title = dto.DisplayTitle,
                DossierNodeId = dto.NodeId,
                AssessedDate = dto.ReceiverAssessedDate.Value,
                AssessedComment = dto.ReceiverAssessedComment,
                AssessmentEnumTypeId = dto.SelectedReceiverAssessmentForeignTypeId,
                AuthorizationToken = dto.OtherPartysToken,
                DischargeToken = dischargeToken,
                RemoteRequisitionUrl = dto.OtherPartysUrl,
                UpdateVersion = dto.UpdateVersion,
                ActingUserStaffId = CurrentUserInfo.StaffId,
            };
            bus.Advanced.SyncBus.Publish(distributedRequisitionAssessed);
        }


        /// <summary>
        /// Receiver-side notice that the requisition was accepted. dto.SeenDate must be set and is
        /// sent as AcceptedDate. It is addressed to the sender through OtherPartysUrl, with the
        /// Sender discharge token.
        /// </summary>
        private void PublishDistributedRequisitionAcceptedEvent(DistributedRequisitionDTO dto)
        {
            string dischargeToken = BuildDischargeToken(dto, AuthorityNameSelectorType.Sender);

            var bus = PrivaVia.Castle.ObjectContainer.Instance.Resolve<global::Rebus.Bus.IBus>();

            var distributedRequisitionAccepted = new DistributedRequisitionAcceptedEvent
            {
                RequisitionId = dto.Id,
                Title = dto.DisplayTitle,
                DossierNodeId = dto.NodeId,
                AcceptedDate = dto.SeenDate.Value,
                AuthorizationToken = dto.OtherPartysToken,
                DischargeToken = dischargeToken,
                RemoteRequisitionUrl = dto.OtherPartysUrl,
                UpdateVersion = dto.UpdateVersion,
                ActingUserStaffId = CurrentUserInfo.StaffId,
            };
            bus.Advanced.SyncBus.Publish(distributedRequisitionAccepted);
        }

        private void PublishDistributedRequisitionExecutorChangedEvent(DistributedRequisition req)
        {
        }
    }
}
