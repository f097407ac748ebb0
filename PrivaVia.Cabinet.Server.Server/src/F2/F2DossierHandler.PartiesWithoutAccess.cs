/*
 * Checks whether the people and units tied to a dossier are covered by its access restriction, and
 * either reports the gaps or adds them to the restriction. The overload taking UserInteractionArgs
 * loads the dossier's parties and passes them to the parameterised overload. That overload reads
 * the restriction once and hands the same set to every per-role check, then collects all errors
 * into one list. HandleAccessRestrictionErrors throws an AccessRestrictionException carrying an
 * MD5 checksum of the error messages. When a later call sends back that same checksum, it accepts
 * the errors and, in AddParties mode, writes the missing parties into the restriction. Helpers for
 * lock checks, value normalisation and reading senders and receivers sit alongside.
 */
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Utility;
using PrivaVia.CPR;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;
using PrivaVia.Product.F2.Common.UserInteraction;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;
namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// Dossier that be saved by handler
    /// </summary>
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        #region protected method

        /// <summary>
        /// Checks the security group access for sender and receivers.
        /// </summary>
        /// <param name="dossierNodeId">The dossier node id.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="receivers">The receivers.</param>
        /// <param name="ccReceivers">The cc receivers.</param>
        /// <param name="bccReceivers">The BCC receivers.</param>
        /// <param name="accessRestriction"></param>
        /// <param name="CheckPartiesWithNoReadAccessToDossier"></param>
        /// <returns></returns>
        public List<ServerAccessRestrictionError> CheckSecurityGroupAccessForSenderAndReceivers(long dossierNodeId, EsdhParty sender, List<EsdhParty> receivers, List<EsdhParty> ccReceivers,
            List<EsdhParty> bccReceivers, ICollection<NodeAccess> accessRestriction = null, bool CheckPartiesWithNoReadAccessToDossier = true)
        {
            // The three receiver lists must be non-null, though they may be empty; sender may be
            // null and is then simply not checked.
            Condition.Requires(receivers, "receivers").IsNotNull();
            Condition.Requires(ccReceivers, "ccReceivers").IsNotNull();
            Condition.Requires(bccReceivers, "bccReceivers").IsNotNull();

            // The capacity is only a starting size based on the counts before distribution lists
            // are expanded, so the list can still grow past it.
            var errors = new List<ServerAccessRestrictionError>(receivers.Count + ccReceivers.Count + bccReceivers.Count);

            // Direct callers may omit the restriction and it is loaded here without an inherit
            // flag. The overload below passes the set it already loaded, so the lookup is not
            // repeated.
            if (accessRestriction == null)
            {
                accessRestriction = NodeAccessHandler.GetSecurityGroups<HashSet<NodeAccess>>(dossierNodeId, CurrentUserInfo);
            }

            if (receivers.Count > 0)
            {
                var receiversResult = ExpandDistributionListsForRecipients(receivers);
                // When the flag is false, parties whose ReadAccessToNode is false are dropped. The
                // overload below passes aboutToSend as this flag, so every recipient is checked
                // before sending, but on an already-sent dossier only those who can read it are
                // checked.
                if (!CheckPartiesWithNoReadAccessToDossier)
                    receiversResult = receiversResult.Where(p => p.ReadAccessToNode).ToHashSet();
                // Distribution lists are expanded first, so each member is checked on its own. The
                // result maps each party lacking access to a message built from the format string,
                // with {0} for the party.
                var receiverErrorsByParty = NodeAccessHandler.CheckAccessRestrictionAccessForUsersAndUnits(receiversResult,
                    dossierNodeId,
                    CurrentUserInfo,
                    "Receiver {0} is not included in the access restriction.",
                    accessRestriction);
                // Each party/message pair becomes one error tagged with the receiver role, so the
                // caller can tell To, Cc and Bcc problems apart.
                errors.AddRange(receiverErrorsByParty
                .Select(pair => new ServerAccessRestrictionError(pair, PartyType.Receiver))
                .ToList());
            }

            if (ccReceivers.Count > 0)
            {
                var ccReceiversResult = ExpandDistributionListsForRecipients(ccReceivers);
                if (!CheckPartiesWithNoReadAccessToDossier)
                    ccReceiversResult = ccReceiversResult.Where(p => p.ReadAccessToNode).ToHashSet();
                var ccReceiverErrorsByParty = NodeAccessHandler.CheckAccessRestrictionAccessForUsersAndUnits(ccReceiversResult,
                    dossierNodeId,
                    CurrentUserInfo,
                    "CcReceiver {0} is not included in the access restriction.",
                    accessRestriction);
                errors.AddRange(ccReceiverErrorsByParty
                    .Select(pair => new ServerAccessRestrictionError(pair, PartyType.CopyTo))
                    .ToList());
            }

            if (bccReceivers.Count > 0)
            {
                var bccReceiversResults = ExpandDistributionListsForRecipients(bccReceivers);
                if (!CheckPartiesWithNoReadAccessToDossier)
                    bccReceiversResults = bccReceiversResults.Where(p => p.ReadAccessToNode).ToHashSet();
                var bccReceiverErrorsByParty = NodeAccessHandler.CheckAccessRestrictionAccessForUsersAndUnits(bccReceiversResults,
                    dossierNodeId,
                    CurrentUserInfo,
                    "BccReceiver {0} is not included in the access restriction.",
                    accessRestriction);
                errors.AddRange(bccReceiverErrorsByParty
                    .Select(pair => new ServerAccessRestrictionError(pair, PartyType.BCCReceiver))
                    .ToList());
            }
            // The sender is checked only when it is an individual with a DocId who is internal to
            // the current user's authority. External or organisational senders produce no error,
            // and the same read-access filter as for receivers applies.
            if (sender != null && !sender.IsOrganization && sender.DocId.HasValue && sender.IsInternalToAuthority(CurrentUserInfo.AuthorityId) && (CheckPartiesWithNoReadAccessToDossier || sender.ReadAccessToNode))
            {
                // Returns a message for a sender outside the restriction, or null when the sender
                // is covered.
                var senderError = NodeAccessHandler.CheckSecurityGroupAccessForUser(sender.DocId.Value, dossierNodeId,
                    CurrentUserInfo, accessRestriction,
                    "{0} is not included in the access restriction.");
                if (senderError != null)
                    errors.Add(new ServerAccessRestrictionError(sender, senderError, PartyType.Sender));
            }
            return errors;
        }
        /// <summary>
        /// Expands any distribution lists among the recipients into their members for the current
        /// authority, passing the three flags as false unchanged.
        /// </summary>
        private HashSet<EsdhParty> ExpandDistributionListsForRecipients(ICollection<EsdhParty> recipients)
        {
            return DistributionListService.ExpandDistributionLists(recipients, false, false, false, CurrentUserInfo.AuthorityId);
        }

        /// <summary>
        /// Checks the security group access for requisition executors.
        /// </summary>
        /// <param name="dossierNodeId">The dossier node id.</param>
        /// <param name="accessRestriction">The access restriction.</param>
        /// <returns></returns>
        private List<ServerAccessRestrictionError> CheckSecurityGroupAccessForRequisitionExecutors(long dossierNodeId, ICollection<NodeAccess> accessRestriction = null)
        {
            // Stays null when no executor lacks access, so callers test for null rather than for
            // an empty list.
            List<ServerAccessRestrictionError> errors = null;

            // Executors without a DocId are dropped before expansion and are never checked.
            List<EsdhParty> executors = EsdhPartyHandler.GetExecutors(dossierNodeId, CurrentUserInfo)
                .Where(party => party.DocId.HasValue).ToList();

            // Unlike the receiver checks, executors are not filtered on ReadAccessToNode.
            var executorsResult = DistributionListService.ExpandDistributionLists(executors, false, false, false, CurrentUserInfo.AuthorityId);

            Dictionary<EsdhParty, string> errorsByParty = NodeAccessHandler.CheckAccessRestrictionAccessForUsersAndUnits(executorsResult,
                dossierNodeId,
                CurrentUserInfo,
                "Requisition executor {0} is not included in the access restriction.",
                accessRestriction);

            if (errorsByParty.Count > 0)
                errors = errorsByParty
                    .Select(pair => new ServerAccessRestrictionError(pair, PartyType.Executor))
                    .ToList();

            return errors;
        }
        /// <summary>
        /// Checks the and handle parties without access.
        /// </summary>
        /// <param name="userInteractionArgs">The user interaction args.</param>
        /// <param name="dossier">The dossier.</param>
        /// <param name="responsibleChanged">if set to <c>true</c> [responsible changed].</param>
        private void CheckAndHandlePartiesWithoutAccess(
            UserInteractionArgs userInteractionArgs,
            F2Dossier dossier,
            bool responsibleChanged = false)
        {
            // The dossier is required, while userInteractionArgs may be null, which means the full
            // check runs.
            Condition.Requires(dossier, "dossier").IsNotNull();

            // Skipping the interaction, or choosing to ignore the restriction or skip the general
            // check, bypasses every check and leaves access unchanged.
            if (userInteractionArgs != null && (userInteractionArgs.Skip ||
                userInteractionArgs.PartiesWithoutAccessArgs?.Mode ==
                DossierOperations.PartiesWithoutAccessArgs.AccessHandlingModeType.IgnoreAccessRestriction ||
                userInteractionArgs.PartiesWithoutAccessArgs?.Mode ==
                DossierOperations.PartiesWithoutAccessArgs.AccessHandlingModeType.SkipGeneralAccessCheck))
                return;

            EsdhParty responsible = EsdhPartyHandler.GetResponsible(dossier.NodeId, CurrentUserInfo);

            var supplCaseWorkers = EsdhPartyHandler.GetAdditionalCaseWorkers(dossier.NodeId, CurrentUserInfo);

            var suppUnits = EsdhPartyHandler.GetAdditionalUnits(dossier.NodeId, CurrentUserInfo);

            var sendersAndReceivers = GetAllSendersAndReceivers(dossier.NodeId);

            // aboutToSend is passed as false, so senders and receivers are checked here only when
            // MailSendDate is set, meaning the dossier has already been sent.
            CheckAndHandlePartiesWithoutAccess(
                userInteractionArgs?.PartiesWithoutAccessArgs,
                dossier.NodeId,
                dossier.AccessInherit,
                responsible,
                responsibleChanged,
                supplCaseWorkers,
                suppUnits,
                false,
                sendersAndReceivers.Sender,
                sendersAndReceivers.ToReceivers,
                sendersAndReceivers.CcReceivers,
                sendersAndReceivers.BccReceivers,
                dossier.IsPrivate,
                dossier.MailSendDate.HasValue);
        }

        /// <summary>
        /// Checks the and handle parties without access.
        /// </summary>
        private void CheckAndHandlePartiesWithoutAccess(
            DossierOperations.PartiesWithoutAccessArgs partiesWithoutAccessArgs,
            long dossierNodeId,
            bool dossierAccessInherit,
            EsdhParty responsible,
            bool responsibleChanged,
            List<EsdhParty> supplCaseWorkers,
            ICollection<EsdhParty> supplUnits,
            bool aboutToSend,
            EsdhParty sender,
            List<EsdhParty> receivers,
            List<EsdhParty> ccReceivers,
            List<EsdhParty> bccReceivers,
            bool dossierIsPrivate,
            bool dossierIsSent)
        {
            // The same skip check repeats here because callers can reach this overload directly,
            // without the UserInteractionArgs filter above.
            if (partiesWithoutAccessArgs?.Mode == DossierOperations.PartiesWithoutAccessArgs.AccessHandlingModeType.SkipGeneralAccessCheck)
                return;

            // Unlike the lookup in the sender/receiver check, this one honours the dossier's
            // inherit flag. Every check below reuses this one set.
            var accessRestriction = NodeAccessHandler.GetSecurityGroups<HashSet<NodeAccess>>(dossierNodeId, dossierAccessInherit, CurrentUserInfo);
            var validationErrors = new List<ServerAccessRestrictionError>();
            // Errors are appended in a fixed order, and that order feeds the message concatenation
            // and its checksum. Reordering these steps would change the checksum and stop a
            // previously accepted set from matching.
            var responsibleError = CheckSecurityGroupAccessForResponsible(dossierNodeId, responsible, responsibleChanged, accessRestriction);

            if (responsibleError != null)
                validationErrors.Add(responsibleError);

            var caseWorkerErrors = CheckSecurityGroupAccessForSupplCaseWorkers(dossierNodeId, supplCaseWorkers, accessRestriction);

            if (caseWorkerErrors != null)
                validationErrors.AddRange(caseWorkerErrors);

            var supplUnitErrors = CheckAccessRestrictionForSupplUnits(
                dossierNodeId,
                supplUnits,
                accessRestriction);
            if (supplUnitErrors != null)
                validationErrors.AddRange(supplUnitErrors);

            var approvalErrors = CheckSecurityGroupAccessForApprovalProcess(dossierNodeId, accessRestriction);

            if (approvalErrors != null)
                validationErrors.AddRange(approvalErrors);

            // Receivers are checked only while sending a non-private dossier or once it has been
            // sent. For example, a private dossier that is about to be sent but not yet sent skips
            // this block.
            if ((aboutToSend && !dossierIsPrivate) || dossierIsSent)
            {
                var receiversErrorsByParty = CheckSecurityGroupAccessForSenderAndReceivers(
                    dossierNodeId, sender, receivers, ccReceivers, bccReceivers, accessRestriction, aboutToSend);

                if (receiversErrorsByParty != null)
                    validationErrors.AddRange(receiversErrorsByParty);
            }

            // Checks the creator, which appears to cover the case where the dossier has no
            // responsible party.
            var noResponsibleError = CheckSecurityGroupAccessForCreatorIfNoResponsible(
                dossierNodeId, responsible, accessRestriction);
            if (noResponsibleError != null)
                validationErrors.Add(noResponsibleError);

            var chatParticipantErrors = CheckSecurityGroupAccessForChatParticipants(dossierNodeId, accessRestriction);
            if (chatParticipantErrors != null)
                validationErrors.AddRange(chatParticipantErrors);

            var documentEditorErrors = CheckSecurityGroupAccessForDocumentEditors(dossierNodeId, accessRestriction);
            if (documentEditorErrors != null)
                validationErrors.AddRange(documentEditorErrors);

            var requisitionExecutorErrors = CheckSecurityGroupAccessForRequisitionExecutors(dossierNodeId, accessRestriction);
            if (requisitionExecutorErrors != null)
                validationErrors.AddRange(requisitionExecutorErrors);

            // Every gathered error, even an empty list, goes to the common handler, which does
            // nothing when the list is empty.
            HandleAccessRestrictionErrors(validationErrors, partiesWithoutAccessArgs, dossierNodeId, dossierAccessInherit);
        }

        /// <summary>
        /// errors must be non-null because its Count is read. existingDossierInherit is passed on
        /// to ApplySecurityGroupChanges when parties are added.
        /// </summary>
        public void HandleAccessRestrictionErrors(List<ServerAccessRestrictionError> errors, DossierOperations.PartiesWithoutAccessArgs partiesWithoutAccessArgs, long dossierNodeId, bool? existingDossierInherit)
        {
            if (partiesWithoutAccessArgs?.Mode == DossierOperations.PartiesWithoutAccessArgs.AccessHandlingModeType.SkipGeneralAccessCheck)
                return;

            if (errors.Count > 0)
            {
                // Messages are joined with no separator in list order, so the same errors in a
                // different order give a different checksum.
                string joinedMessages = "";
                foreach (var e in errors)
                    joinedMessages += e.Message;

                // The checksum identifies this exact set of errors so that a caller's earlier
                // acceptance can be matched against it.
                var checkSum = MD5.CalculateMD5String(joinedMessages);
                // skip if error is identical to accepted error
                if (partiesWithoutAccessArgs != null && checkSum == partiesWithoutAccessArgs.ErrorMd5Checksum)
                {
                    // With a matching checksum, only AddParties mode changes access. Any other
                    // mode lets the operation continue with the accepted gaps left as they are.
                    if (partiesWithoutAccessArgs.Mode == DossierOperations.PartiesWithoutAccessArgs.AccessHandlingModeType.AddParties)
                    {
                        // The current restriction is read without inheritance. Parties and
                        // impersonations from the errors are converted to node access entries and
                        // appended, and the combined list is applied as the dossier's security
                        // groups.
                        var existingAccess = NodeAccessHandler.GetSecurityGroups(dossierNodeId, false, CurrentUserInfo);
                        var accessToAdd = NodeAccessHandler.ConvertPartyListToNodeAccesslist(dossierNodeId, errors.Where(e => e.Party != null).Select(e => e.Party).ToList(), false);
                        accessToAdd.AddRange(NodeAccessHandler.ConvertImpersonationListToNodeAccesslist(
                            dossierNodeId, errors.Where(e => e.Impersonation != null).Select(e => e.Impersonation).ToList()));
                        existingAccess.AddRange(accessToAdd);
                        ApplySecurityGroupChanges(F2Dossier.SecurityGroupActions.ModifyDossierSecurityGroups,
                            existingAccess, dossierNodeId, existingDossierInherit, false, out var _, false, false);
                    }
                }
                else
                {
                    // The access cache is cleared before re-reading, so the read reflects the
                    // current state. A null result is reported to the caller as
                    // UserDoesNotHaveAccessToDossier.
                    AccessHandler.ClearCache();
                    var accessibleDossier = new F2SimpleDossierHandler().Read(dossierNodeId, false);
                    // data not accesible or not checked yet, conflict in user interaction
                    throw new AccessRestrictionException(errors.Cast<AccessRestrictionError>().ToList())
                    {
                        AccessRestrictionErrors = errors.Select(e => e.ToAccessRestrictionError()).ToList(),
                        ErrorCheckSum = checkSum,
                        UserDoesNotHaveAccessToDossier = accessibleDossier == null,
                        DossierTitle = accessibleDossier?.Title,
                        DocumentNumber = accessibleDossier?.DocumentNumber
                    };
                }
            }
        }

        /// <summary>
        /// Asserts that dossier is not locked.
        /// </summary>
        /// <param name="dossierNodeId">The dossier node id.</param>
        private void AssertDossierIsNotLocked(long dossierNodeId)
        {
            // Editors are looked up under the key "doc-" plus the node id. Any entry means the
            // dossier is locked, and the first editor's name and start time go into the message.
            List<F2ConcurrentEditorInfo> documentEditors = DocumentEditorsHandler.GetDocumentEditors("doc-" + dossierNodeId, CurrentUserInfo);
            if (documentEditors.Any())
            {
                var editor = documentEditors.First();
                throw new ValidationException(_("The dossier was locked by {0} at {1}", new object[] { editor.UserName, editor.StartTime.ToDefaultDateTimeString() }));
            }
        }

        /// <summary>
        /// A null dossier is ignored. Otherwise the CPR number is passed through AddCPRHyphen and
        /// the node info description is deserialised in place.
        /// </summary>
        private void FixDossierValues(F2Dossier dossier)
        {
            if (dossier == null)
            {
                return;
            }
            dossier.CprNumber = CPRUtility.AddCPRHyphen(dossier.CprNumber);
            DeserializeNodeInfoDescription(dossier);
        }

        public List<EsdhParty> GetAllReceivers(long dossierNodeId)
        {
            // Keeps only the combined receiver list and discards the split To, Cc and Bcc lists.
            return GetAllReceivers(dossierNodeId, out var _, out var _, out var _);
        }
        public DossierOperations.SenderAndReceivers GetAllSendersAndReceivers(long dossierNodeId)
        {
            var allRecipients = GetAllReceivers(dossierNodeId, out var recipients, out var cc, out var bcc);
            var sender = EsdhPartyHandler.GetSender(dossierNodeId, CurrentUserInfo);
            // The external-receiver flag is computed over the combined list of all receivers, not
            // per category.
            bool hasExternalReceiver = EsdhPartyHandler.HasExternalReceiver(allRecipients, CurrentUserInfo.AuthorityId, null, false, CurrentUserInfo);
            return new DossierOperations.SenderAndReceivers()
            {
                AllReceivers = allRecipients,
                BccReceivers = bcc,
                CcReceivers = cc,
                ToReceivers = recipients,
                Sender = sender,
                HasExternalReceiver = hasExternalReceiver
            };
        }
        #endregion

    }
}
