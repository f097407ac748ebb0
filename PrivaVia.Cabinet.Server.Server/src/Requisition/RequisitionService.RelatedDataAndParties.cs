/*
 * Saves a requisition together with its type, contributor and additional-recipient rows. It
 * rebuilds the requisition DTO by resolving every stored party reference through the party
 * registry for the current user. It registers receivers, executors and return-to parties as
 * executor node parties on a dossier and its answer dossier, and sends them notifications. It also
 * renders the requisition as a PDF by merging its data into an HTML template and converting the
 * result. The child save methods treat a null list as "leave the stored rows alone" and any other
 * list, even an empty one, as a full replacement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.Requisition.EventLog;
using PrivaVia.Localization;
using PrivaVia.Logging;
using PrivaVia.OpenXml;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Rebus;
using PrivaVia.Security;
using PrivaVia.Tasks;
using PrivaVia.Utility;
using PrivaVia.Windows.FileHandling;
using PushService.Common;
using PushService.Messages;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public partial class RequisitionService : PrivaVia.Product.F2.Common.SharedServices.IRequisitionService
        , PrivaVia.Cabinet.Server.Server.Dossier.DossierSend.ISendDossierService
    {
        /// <summary>
        /// The parent row is saved first because the id returned by RequisitionHandler.Save is the
        /// key for every child row written afterwards. Each child list that is null is skipped, so
        /// its existing rows stay unchanged.
        /// </summary>
        private long SaveRequisitionAndRelatedData(Requisition req, List<int> enumTypeItemIds, List<EsdhParty> contributors, List<UserReference> additionalRecipients = null)
        {
            // The check runs before anything is written, so a rejected requisition leaves no
            // partial data. A null RequisitionTypes passes, and only req.RequisitionTypes is
            // counted here.
            if (RequisitionAppSettings.LimitToSingleRequisitionType && req.RequisitionTypes != null && req.RequisitionTypes.Count > 1)
                throw new ArgumentException("Cannot have more than one requisition type when limited to single requisition type in the configuration file");
            var requisitionId = RequisitionHandler.Save(req);
            SaveRequisitionTypes(requisitionId, enumTypeItemIds);
            SaveContributors(requisitionId, contributors);
            SaveAdditionalRecipients(requisitionId, additionalRecipients);
            return requisitionId;
        }

        /// <summary>
        /// The DTO is built by reloading from the saved id rather than from the in-memory object,
        /// so it carries the related data as stored.
        /// </summary>
        private RequisitionDTO SaveRequisitionAndGetDTOWithReceiver(Requisition req)
        {
            return GetRequisitionDTOWithRelatedData(RequisitionHandler.Save(req));
        }

        /// <summary>
        /// Replaces the whole set of types with delete-then-insert. For example, [3, 7] leaves
        /// exactly two rows whatever was there before, and an empty list removes every type.
        /// </summary>
        protected void SaveRequisitionTypes(long requisitionId, List<int> enumTypeItemIds)
        {
            if (enumTypeItemIds == null)
                return;

            RequisitionTypeHandler.Delete(requisitionId);
            foreach (var reqTypeId in enumTypeItemIds)
                RequisitionTypeHandler.Save(new RequisitionType(requisitionId, reqTypeId));
        }

        /// <summary>
        /// Parties without a DocId are skipped without error, so the stored contributor set can be
        /// smaller than the input list. An empty list clears all contributors.
        /// </summary>
        protected void SaveContributors(long requisitionId, IEnumerable<EsdhParty> contributors)
        {
            if (contributors == null)
                return;

            ContributorHandler.Delete(requisitionId);
            foreach (var contributor in contributors)
            {
                if (contributor.DocId.HasValue)
                    ContributorHandler.Save(new Contributor(requisitionId, contributor.DocId.Value, contributor.MembershipId));
            }
        }

        /// <summary>
        /// Each new row is built with the given requisitionId and only the source contributor's
        /// DocId and MembershipId are copied, so the rows attach to this requisition.
        /// </summary>
        protected void SaveContributors(long requisitionId, IEnumerable<Contributor> contributors)
        {
            if (contributors == null)
                return;

            ContributorHandler.Delete(requisitionId);
            foreach (var contributor in contributors)
            {
                ContributorHandler.Save(new Contributor(requisitionId, contributor.DocId, contributor.MembershipId));
            }
        }

        /// <summary>
        /// Works the same way as the other child savers: null keeps the stored recipients, and an
        /// empty list deletes them all.
        /// </summary>
        protected void SaveAdditionalRecipients(long requisitionId, List<UserReference> additionalRecipients)
        {
            if (additionalRecipients == null)
                return;

            this.AdditionalRecipientHandler.Delete(requisitionId);
            additionalRecipients.ForEach(ar => AdditionalRecipientHandler.Save(new RequisitionAdditionalRecipient(requisitionId, ar.DocId, ar.MembershipId)));
        }

        protected RequisitionDTO GetRequisitionDTOWithRelatedData(long requisitionId)
        {
            // Loads the requisition with its related collections first, so the overload below can
            // resolve contributors and recipients from it.
            return GetRequisitionDTOWithRelatedData(GetRequisitionAndRelatedData(requisitionId));
        }

        private RequisitionDTO GetRequisitionDTOWithRelatedData(Requisition req)
        {
            // Each party is resolved separately through the party registry, so receiver,
            // return-to, executor and answer dossier can each be null in the DTO.
            return req.ToDTO(GetReceiver(req), GetReturnTo(req), GetExecutor(req), GetContributors(req), GetAnswerDossier(req), GetAdditionalRecipients(req), GetLogMessages(req.Id), GetNewRequisitionStatus(req.Id));
        }

        /// <summary>
        /// Every stored event log entry is converted first, and the dossier entries are enriched
        /// afterwards in one pass.
        /// </summary>
        private List<RequisitionLogMessageBaseDTO> GetLogMessages(long requisitionId)
        {
            var eventLogMessages = new List<RequisitionLogMessageBaseDTO>();

            foreach (var log in RequisitionEventLogInstanceHandler.GetAllLogs(requisitionId))
            {
                eventLogMessages.Add(log.ToDTO());
            }

            FillDossierInformationWhenHasReadAccess(eventLogMessages);

            return eventLogMessages;
        }

        /// <summary>
        /// The dictionary lives only for this call, so a dossier node referenced by many log
        /// entries is fetched once. When the lookup gives null, the entry's link is left unchanged.
        /// </summary>
        private void FillDossierInformationWhenHasReadAccess(List<RequisitionLogMessageBaseDTO> eventLogs)
        {
            var fetchedDossiers = new Dictionary<long, F2Dossier>();

            foreach (var log in eventLogs.OfType<RequisitionDossierLogMessageDTO>())
            {
                var dossier = GetDossier(fetchedDossiers, log.DossierLink.NodeId);
                if (dossier != null)
                    log.DossierLink.SetDossierInformation(dossier.Title, dossier.DocumentNumber);
            }
        }

        private F2Dossier GetDossier(Dictionary<long, F2Dossier> fetchedDossiers, long nodeId)
        {
            if (fetchedDossiers.ContainsKey(nodeId))
                return fetchedDossiers[nodeId];

            // The indexer assignment stores and returns the fetched value, and a null result is
            // cached too, so a missing node is not looked up again.
            return fetchedDossiers[nodeId] = nodeId.ToDossier();
        }

        /// <summary>
        /// Checks in order: the requisition's own answer dossier, then, if an answer was created
        /// and a sync requisition is linked, that requisition's answer dossier. Otherwise it
        /// returns null.
        /// </summary>
        private F2Dossier GetAnswerDossier(Requisition req)
        {
            if (req.AnswerDossierNodeId.HasValue)
                return F2DossierHandler.GetRequisitionAnswerDossierInfo(req.AnswerDossierNodeId.Value);

            if (req.AnswerCreated && req.SyncRequisitionId.HasValue)
            {
                var syncReq = RequisitionHandler.Get(req.SyncRequisitionId.Value);
                return syncReq.AnswerDossierNodeId.HasValue ? F2DossierHandler.GetRequisitionAnswerDossierInfo(syncReq.AnswerDossierNodeId.Value) : null;
            }

            return null;
        }

        private EsdhParty GetReceiver(Requisition req)
        {
            // Returns null when no receiver is set; the registry lookup itself can also return
            // null.
            return req.ReceiverDocId.HasValue ? EsdhPartyHandler.GetPartyFromPartyRegistry(req.ReceiverDocId.Value, req.ReceiverMembershipId, CurrentUserInfo) : null;
        }

        private EsdhParty GetReturnTo(Requisition req)
        {
            return req.ReturnToDocId.HasValue ? EsdhPartyHandler.GetPartyFromPartyRegistry(req.ReturnToDocId.Value, req.ReturnToMembershipId, CurrentUserInfo) : null;
        }

        private EsdhParty GetExecutor(Requisition req)
        {
            return req.ExecutorDocId.HasValue ? EsdhPartyHandler.GetPartyFromPartyRegistry(req.ExecutorDocId.Value, req.ExecutorMembershipId, CurrentUserInfo) : null;
        }

        private List<EsdhParty> GetContributors(Requisition req)
        {
            // Contributors the registry can't resolve are dropped, so the result can be shorter
            // than req.Contributors. Null gives an empty list.
            return req.Contributors == null
                ? new List<EsdhParty>(0)
                : req.Contributors.Select(c => GetContributor(req, c)).Where(c => c != null).ToList();
        }

        private EsdhParty GetContributor(Requisition req, Contributor contributor)
        {
            return EsdhPartyHandler.GetPartyFromPartyRegistry(contributor.DocId, contributor.MembershipId, CurrentUserInfo);
        }

        private List<EsdhParty> GetAdditionalRecipients(Requisition req)
        {
            // Works the same way as GetContributors: unresolved recipients are dropped, and null
            // gives an empty list.
            return req.AdditionalRecipients == null
                ? new List<EsdhParty>()
                : req.AdditionalRecipients.Select(ar => GetAdditionalRecipient(ar)).Where(ar => ar != null).ToList();
        }

        private EsdhParty GetAdditionalRecipient(RequisitionAdditionalRecipient additionalRecipient)
        {
            return EsdhPartyHandler.GetPartyFromPartyRegistry(additionalRecipient.DocId, additionalRecipient.MembershipId, CurrentUserInfo);
        }

        /// <summary>
        /// Makes the receiver an executor node party with read access on the dossier, and with
        /// write access on the answer dossier. With AssignedMemberAndApprover and a membership, the
        /// receiver's unit is added the same way. Presence is tested by DocId only, so an existing
        /// party with the same DocId but another membership counts as present. The result is the
        /// existing or newly created dossier party, and it is null when the registry gives no
        /// party.
        /// </summary>
        public EsdhParty AddReceiverAsNodePartyAndAddToInboxUnread(int receiverDocId, int? receiverMembershipId, int receiverUnitDocId, VisibleForTypes visibleFor, long dossierNodeId, long? answerNodeId, PushServiceDossierMessage pushMessage)
        {
            EsdhParty receiverParty = null;

            // Both party lists are read once, before any additions, so the unit checks further
            // down compare against the lists as they were on entry.
            var nodePartyList = EsdhPartyHandler.GetExecutors(dossierNodeId, CurrentUserInfo);
            List<EsdhParty> answerDossierParties = null;
            if (answerNodeId.HasValue)
                answerDossierParties = EsdhPartyHandler.GetExecutors(answerNodeId.Value, CurrentUserInfo);

            if (!nodePartyList.Select(p => p.DocId).Contains(receiverDocId))
            {
                var receiverPartyInfo = EsdhPartyHandler.GetPartyFromPartyRegistry(receiverDocId, receiverMembershipId, CurrentUserInfo);
                receiverParty = CreateExecutorNodePartyWithReadAccess(receiverPartyInfo, dossierNodeId, grantWriteAccess: false);
            }
            else
            {
                receiverParty = nodePartyList.First(p => p.DocId == receiverDocId);
            }

            if (pushMessage != null)
            {
                // The push notification is sent whether the receiver was just added or already
                // present.
                NotifyParty(CurrentUserInfo, receiverDocId, receiverMembershipId, dossierNodeId, pushMessage);
            }

            if (answerNodeId.HasValue)
            {
                // answerDossierParties is non-null here because it was fetched under the same
                // answerNodeId.HasValue condition.
                if (!answerDossierParties.Select(p => p.DocId).Contains(receiverDocId))
                {
                    var receiverPartyInfo = EsdhPartyHandler.GetPartyFromPartyRegistry(receiverDocId, receiverMembershipId, CurrentUserInfo);
                    CreateExecutorNodePartyWithReadAccess(receiverPartyInfo, answerNodeId.Value, grantWriteAccess: true);
                }
            }

            if (visibleFor == VisibleForTypes.AssignedMemberAndApprover && receiverMembershipId.HasValue)
            {
                if (!nodePartyList.Select(p => p.DocId).Contains(receiverUnitDocId))
                {
                    // The unit is looked up with a null membership, so it resolves as an
                    // organization party and not as a member.
                    var receiverPartyInfo = EsdhPartyHandler.GetPartyFromPartyRegistry(receiverUnitDocId, null, CurrentUserInfo);
                    CreateExecutorNodePartyWithReadAccess(receiverPartyInfo, dossierNodeId, grantWriteAccess: false);
                }

                if (answerNodeId.HasValue)
                {
                    if (!answerDossierParties.Select(p => p.DocId).Contains(receiverUnitDocId))
                    {
                        var receiverPartyInfo = EsdhPartyHandler.GetPartyFromPartyRegistry(receiverUnitDocId, null, CurrentUserInfo);
                        CreateExecutorNodePartyWithReadAccess(receiverPartyInfo, answerNodeId.Value, grantWriteAccess: true);
                    }
                }
            }

            return receiverParty;
        }

        /// <summary>
        /// Unlike the receiver variant, the party created on the dossier is the one given back
        /// through the out parameter of the access-restriction check. The answer dossier party is
        /// looked up fresh from the registry.
        /// </summary>
        private AddExecutorAsNodePartyAndAddToInboxUnreadResult AddExecutorAsNodePartyAndAddToInboxUnread(int executorDocId, int? executorMembershipId, F2Dossier dossier, long? answerNodeId, LazyLocalizedString notificationMessage, PartiesWithoutAccessArgs partiesWithoutAccessArgs)
        {
            var result = new AddExecutorAsNodePartyAndAddToInboxUnreadResult();
            EsdhParty executorParty;

            result.PartiesWithoutAccessResult = CheckAccessRestrictionForExecutorOrReceiver(dossier, executorDocId, executorMembershipId, partiesWithoutAccessArgs, out executorParty);

            var nodePartyList = EsdhPartyHandler.GetExecutors(dossier.NodeId, CurrentUserInfo);
            if (!nodePartyList.Select(p => p.DocId).Contains(executorDocId))
                result.NodeParty = CreateExecutorNodePartyWithReadAccess(executorParty, dossier.NodeId, grantWriteAccess: false);
            else
                result.NodeParty = nodePartyList.First(p => p.DocId == executorDocId);

            // Notifies on the dossier here and, when there is one, again on the answer node below,
            // so an executor can get two notifications.
            if (notificationMessage != null)
                NotifyParty(CurrentUserInfo, notificationMessage, executorDocId, executorMembershipId, dossier);

            if (answerNodeId.HasValue)
            {
                var answerDossierParties = EsdhPartyHandler.GetExecutors(answerNodeId.Value, CurrentUserInfo);
                if (!answerDossierParties.Select(p => p.DocId).Contains(executorDocId))
                {
                    var answerDossierParty = EsdhPartyHandler.GetPartyFromPartyRegistry(executorDocId, executorMembershipId, CurrentUserInfo);
                    CreateExecutorNodePartyWithReadAccess(answerDossierParty, answerNodeId.Value, grantWriteAccess: true);
                }

                if (notificationMessage != null)
                    NotifyParty(CurrentUserInfo, notificationMessage, executorDocId, executorMembershipId, answerNodeId.Value);
            }

            return result;
        }

        /// <summary>
        /// Does the same as the method above but skips the access-restriction check and returns
        /// nothing; the dossier party always comes straight from the registry.
        /// </summary>
        private void AddExecutorAsNodePartyAndAddToInboxUnreadNoAccessCheck(int executorDocId, int? executorMembershipId, F2Dossier dossier, long? answerNodeId, LazyLocalizedString notificationMessage)
        {
            var nodePartyList = EsdhPartyHandler.GetExecutors(dossier.NodeId, CurrentUserInfo);

            if (!nodePartyList.Select(p => p.DocId).Contains(executorDocId))
            {
                var executorParty = EsdhPartyHandler.GetPartyFromPartyRegistry(executorDocId, executorMembershipId, CurrentUserInfo);
                CreateExecutorNodePartyWithReadAccess(executorParty, dossier.NodeId, grantWriteAccess: false);
            }

            if (notificationMessage != null)
                NotifyParty(CurrentUserInfo, notificationMessage, executorDocId, executorMembershipId, dossier);

            if (answerNodeId.HasValue)
            {
                var answerDossierParties = EsdhPartyHandler.GetExecutors(answerNodeId.Value, CurrentUserInfo);
                if (!answerDossierParties.Select(p => p.DocId).Contains(executorDocId))
                {
                    var answerDossierParty = EsdhPartyHandler.GetPartyFromPartyRegistry(executorDocId, executorMembershipId, CurrentUserInfo);
                    CreateExecutorNodePartyWithReadAccess(answerDossierParty, answerNodeId.Value, grantWriteAccess: true);
                }

                if (notificationMessage != null)
                    NotifyParty(CurrentUserInfo, notificationMessage, executorDocId, executorMembershipId, answerNodeId.Value);
            }
        }

        /// <summary>
        /// Changes the passed party in place. Write access is only ever set to true and never
        /// cleared, so a party that already has write access keeps it when grantWriteAccess is
        /// false.
        /// </summary>
        private EsdhParty CreateExecutorNodePartyWithReadAccess(EsdhParty executor, long dossierNodeId, bool grantWriteAccess)
        {
            if (executor == null)
            {
                return null;
            }

            executor.Type = PartyType.Executor;
            executor.ReadAccessToNode = true;
            if (grantWriteAccess)
                executor.WriteAccessToNode = true;
            var nodeParties = EsdhPartyHandler.CreateAdditionalNodePartiesAndRemoveUnknown(dossierNodeId, new List<EsdhParty> { executor }, unknownparties: null, updateDossierNodeAccessAction: EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess);
            // Gives null when the handler returns no list or an empty one, so callers may get null
            // even for a non-null executor.
            return nodeParties?.FirstOrDefault();
        }

        /// <summary>
        /// Falls back only when the registry lookup fails. For example, a deactivated user with
        /// membership 42 resolves to the organization of membership 42. If that also fails, the
        /// unit configured by ReturnToFallbackUnitSearchId is used.
        /// </summary>
        private EsdhParty GetReturnToPartyAdjustedForDeactivation(int returnToDocId, int? returnToMembershipId)
        {
            var returnToParty = EsdhPartyHandler.GetPartyFromPartyRegistry(returnToDocId, returnToMembershipId, CurrentUserInfo);

            if (returnToParty == null)
            {
                if (returnToMembershipId.HasValue)
                {
                    returnToParty = EsdhPartyHandler.GetOrganizationByMembershipId(returnToMembershipId.Value, CurrentUserInfo);
                }

                if (returnToParty == null)
                {
                    returnToParty = EsdhPartyHandler.GetOrganizationBySearchId(RequisitionAppSettings.ReturnToFallbackUnitSearchId, CurrentUserInfo);
                }
            }

            return returnToParty;
        }

        private void AddReturnToAsNodeParty(int returnToDocId, int? returnToMembershipId, long nodeId, long? answerNodeId)
        {
            var nodePartyList = EsdhPartyHandler.GetExecutors(nodeId, CurrentUserInfo);

            // Nothing happens, not even the node info, when a party with this DocId is already on
            // the node.
            if (!nodePartyList.Select(p => p.DocId).Contains(returnToDocId))
            {
                var returnToParty = GetReturnToPartyAdjustedForDeactivation(returnToDocId, returnToMembershipId);
                returnToParty.Type = PartyType.Executor;
                returnToParty.ReadAccessToNode = true;
                EsdhPartyHandler.CreateAdditionalNodePartiesAndRemoveUnknown(nodeId, new List<EsdhParty> { returnToParty }, unknownparties: null, updateDossierNodeAccessAction: EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess);

                // No node info is created when the current user is the return-to party.
                if (CurrentUserId != returnToDocId)
                {
                    // A party without a membership is treated as a unit, and the node-info type
                    // and message are chosen to match.
                    NodeInfoTypes nodeInfoType = (returnToParty.MembershipId == null) ? NodeInfoTypes.HandleRequisitionReturnToUnit : NodeInfoTypes.HandleRequisitionReturnToUser;
                    var message = returnToParty.MembershipId == null ? __("The unit has been added as return to for a requsition on the dossier") : __("You have been added as return to for a requsition on the dossier");
                    // Note: No info for the user assigning the receiver, therefor we add the notification as being assigned by F2Client
                    var reqNodeInfo = new F2NodeInfo(nodeId, returnToDocId, nodeInfoType, "F2Client", message);
                    new F2NodeInfoHandler().CreateNewNodeInfo(reqNodeInfo);
                }
            }
        }

        /// <summary>
        /// Tries in order: the return-to party, the creator party, the creator's membership
        /// organization, then the configured fallback unit. The organization step is accepted only
        /// when PartyActive is true, while registry parties are returned as found.
        /// </summary>
        private EsdhParty GetReturnToOrFallbackParty(Requisition requisition)
        {
            // Try to get an active return to if it exists
            if (requisition.ReturnToDocId.HasValue)
            {
                var returnToParty = EsdhPartyHandler.GetPartyFromPartyRegistry(requisition.ReturnToDocId.Value, requisition.ReturnToMembershipId, CurrentUserInfo);
                if (returnToParty != null)
                    return returnToParty;
            }

            // If the return to is inactive or deleted, try it on the created by party.
            if (requisition.CreatedByDocId.HasValue)
            {
                var createdByParty = EsdhPartyHandler.GetPartyFromPartyRegistry(requisition.CreatedByDocId.Value, requisition.CreatedByMembershipId, CurrentUserInfo);
                if (createdByParty != null)
                    return createdByParty;
            }

            // If both return to and created by parties are missing, try with created by membershipId if it exists
            if (requisition.CreatedByMembershipId.HasValue)
            {
                var returnToUnit = EsdhPartyHandler.GetOrganizationByMembershipId(requisition.CreatedByMembershipId.Value, CurrentUserInfo);

                if (returnToUnit != null && returnToUnit.PartyActive)
                    return returnToUnit;
            }

            // If the created by is missing (for some strange reason, possibly old data issues) then we use a fallback
            return EsdhPartyHandler.GetOrganizationBySearchId(RequisitionAppSettings.ReturnToFallbackUnitSearchId, CurrentUserInfo);
        }

        private bool IsInUnit(int unitDocId)
        {
            // True when at least one of the current user's memberships has OrgId equal to
            // unitDocId.
            return CurrentUserInfo.Memberships.Where(m => m.OrgId == unitDocId).Count() > 0;
        }

        private void CreateAndAttachPdfOfRequisitionToDossier(Requisition requisition, long dossierNodeId)
        {
            // The PDF is fully rendered in memory before it is attached.
            AttachRequisitionPdfToDossier(CreatePdfOfRequisition(requisition), requisition.Id, dossierNodeId);
        }

        public byte[] CreatePdfOfRequisition(Requisition req)
        {
            // Blocks the calling thread until the async rendering has finished, for callers that
            // can't await.
            return TaskUtils.ExecuteSingleThreaded(() => CreatePdfOfRequisitionAsync(req));
        }

        public async Task<byte[]> CreatePdfOfRequisitionAsync(Requisition req)
        {
            // Event log merge data is gathered only for requisitions with the latest design; for
            // the others null is passed to the extractor.
            var eventLogMergeData = req.IsLatestDesign ? GetRequisitionEventLogMergeData(req.Id) : null;
            var reqMergeData = RequisitionMergeDataExtractor.ExtractMergeData(req, true, eventLogMergeData);

            // Add current user display title
            EsdhParty authority = null;
            // The flag is always set, to true or false, so the template can test it instead of
            // checking for a missing display title.
            if (CurrentUserInfo.AuthorityId.HasValue)
                authority = EsdhPartyHandler.GetOrganizationAsEsdhParty(CurrentUserInfo.AuthorityId.Value, CurrentUserInfo, true);
            if (authority != null)
            {
                reqMergeData["has_currentuser_authority_displaytitle"] = true;
                reqMergeData["currentuser_authority_displaytitle"] = authority.DisplayTitle;
            }
            else
            {
                reqMergeData["has_currentuser_authority_displaytitle"] = false;
            }

            var docHtml = HtmlMerge.Merge("r", reqMergeData, req.TemplateName, "RequisitionPage", TemplateDirectory);

            // Both the temporary PDF file and the stream are disposed once the bytes have been
            // read.
            using (var pdfFile = await HtmlToPdfConverter.ConvertHtmlToPdfTmpFileAsync(docHtml, TemplateDirectory, true))
            using (var fs = File.OpenRead(pdfFile.FilePath))
            {
                // The checked cast throws an OverflowException for a file larger than int.MaxValue
                // bytes, instead of wrapping to a negative array size.
                var content = new byte[checked((int)fs.Length)];
                await fs.ReadAsync(content, 0, content.Length);
                return content;
            }
        }
    }
}
