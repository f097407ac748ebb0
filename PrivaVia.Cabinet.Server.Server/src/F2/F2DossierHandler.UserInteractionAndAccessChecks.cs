/*
 * Finds and applies external requisition data attached to a dossier, runs the user-interaction
 * steps (case help, then the check for parties without access), and checks whether the dossier's
 * parties keep access under an access restriction. FindExternalRequisitionDataFile scans the
 * dossier's XML child documents for a RequisitionAndFriendsDTO root. HandleRequisitionAnswer reads
 * the requisition id from that root to pick the dossier as the requisition's answer. If the pick
 * is rejected, it tries to move the dossier into the requisition's case instead. The Check methods
 * turn results from NodeAccessHandler or the approval process service into
 * ServerAccessRestrictionError values tagged with a PartyType. Each of them accepts an optional
 * access restriction collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using PrivaVia;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.Chat;
using PrivaVia.Cabinet.Server.Server.MassOperationsStatus;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Utility;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.F2Chat;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.UserInteraction;
using CuttingEdge.Conditions;
using PushService.Common;
using PushService.Messages;
using System.Collections.Concurrent;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        /// <summary>
        /// Returns the root element of the first XML child document whose top-level element is
        /// RequisitionAndFriendsDTO, or null when no such document exists; documents that fail to
        /// parse are logged at debug level and skipped, so one bad file does not stop the search.
        /// </summary>
        private XElement FindExternalRequisitionDataFile(long dossierNodeId)
        {
            // The extension comparison is an exact, case-sensitive string match, so a document
            // stored as ".XML" is not considered.
            var xmlDocuments = DocHandler.GetChildrenDocuments(dossierNodeId, false, false, CurrentUserInfo).Where(d => d.FileExtension == ".xml");
            foreach (var xmlDocument in xmlDocuments)
            {
                DocHandler.GetDocumentUnLogged(out var docFileData, out var _, xmlDocument.NodeId, -1, true, CurrentUserInfo, isSystemProcess: false);
                var fileContents = PrivaVia.EncodingTools.EncodingUtility.GetString(docFileData, false);
                XDocument doc = null;

                try
                {
                    // A parse failure leaves doc null, and the null-conditional below turns that
                    // into a skip to the next document.
                    doc = XDocument.Parse(fileContents);
                }
                catch (XmlException ex)
                {
                    logger.Debug($"Xml document not parsed '{xmlDocument.Name}{xmlDocument.FileExtension}': {ex.Message}");
                }
                
                // XDocument.Element only looks at the document's root element, so a
                // RequisitionAndFriendsDTO nested deeper in another XML file is not matched.
                var root = doc?.Element("RequisitionAndFriendsDTO");
                if (root == null)
                    continue;

                logger.Info("Determined document '" + xmlDocument.Title + "' to be external requisition data file");
                return root;
            }

            return null;
        }

        /// <summary>
        /// Reads Requisition/Id under the given root; with a null root, a missing Id or a
        /// non-numeric Id nothing is picked and only an info line is logged. For example,
        /// &lt;Requisition&gt;&lt;Id&gt;42&lt;/Id&gt;&lt;/Requisition&gt; gives reqId 42.
        /// </summary>
        private void HandleRequisitionAnswer(F2Dossier dossier, XElement requisitionDataFileRootNode)
        {
            logger.Info("Begin handle requisition answer");
            RequisitionService serv = new RequisitionService();
            var reqElement = requisitionDataFileRootNode?.Element("Requisition");
            var reqIdElement = reqElement?.Element("Id");
            long reqId = -1;
            bool foundReqIdElement = reqIdElement != null && long.TryParse(reqIdElement.Value, out reqId);
            if (foundReqIdElement)
            {
                try
                {
                    serv.PickRequisitionAnswer(new PickRequisitionAnswerArgs { AnswerDossierNodeId = dossier.NodeId, RequisitionId = reqId, AutomaticPick = true });
                    logger.Info($"Associated as answer to requisition with id = '{reqId}'");
                }
                catch (PrivaVia.ErrorHandling.UIApplicationException ex)
                {
                    // When the automatic pick is rejected with a UIApplicationException, the
                    // reason is logged and posted as an anonymous chat entry on the dossier, so
                    // users see why the link failed; exceptions of any other type from the pick
                    // propagate.
                    var msg = _($"Attempted to automatically associate this dossier as the answer to requisition #{reqId}, but it failed for the following reason:\n\n{ex.Message}");
                    logger.Warn(msg, ex);
                    new ChatHandler().CreateChatWithSingleEntry(dossier.NodeId, F2ChatTypes.Anonymous, msg, new HashSet<int>(), true);
                    try
                    {
                        // The fallback copies the case number and parent from the requisition's
                        // dossier only when that case number is non-empty; otherwise the answer
                        // dossier is left as it was. MissingResourceException and
                        // UIApplicationException from this step are logged and swallowed.
                        var req = serv.GetRequisitionById(new GetRequisitionArgs { RequisitionId = reqId });
                        var reqDossier = this.Read(req.NodeId, false);
                        if (string.IsNullOrEmpty(reqDossier.F2CaseNumber) == false)
                        {
                            dossier.F2CaseNumber = reqDossier.F2CaseNumber;
                            dossier.parentId = reqDossier.parentId;
                            this.Update(dossier);
                        }
                    }
                    catch (PrivaVia.ErrorHandling.MissingResourceException ex3)
                    {
                        logger.Warn("Failed to associate answer to the requisition's case");
                        logger.Warn(ex3.Message, ex3);
                    }
                    catch (PrivaVia.ErrorHandling.UIApplicationException ex2)
                    {
                        logger.Warn("Failed to associate answer to the requisition's case");
                        logger.Warn(ex2.Message, ex2);
                    }
                }
            }
            else
            {
                logger.Info("Did not find the requisition id in the data file.");
            }
        }

        /// <summary>
        /// Reads the dossier and runs the user interaction only when the current user has write
        /// access to it; otherwise the call does nothing.
        /// </summary>
        public void HandleUserInteractionIfNeeded(long dossierNodeId, UserInteractionArgs args)
        {
            var dossier = this.Read(dossierNodeId, true);
            if (dossier.WriteAccessToDossier)
            {
                HandleUserInteraction(dossier, args);
            }
        }

        /// <summary>
        /// Case help is handled before the check for parties without access, and any dossier update
        /// that case help makes is saved before that check starts.
        /// </summary>
        public void HandleUserInteraction(F2Dossier dossier, UserInteractionArgs args)
        {
            HandleCaseHelp(dossier, args);
            CheckAndHandlePartiesWithoutAccess(args, dossier, false);
        }

        /// <summary>
        /// Saves only when the flag actually changes, so a dossier whose case help is already off
        /// causes no update.
        /// </summary>
        public void DisableCaseHelp(long dossierNodeId)
        {
            var dossier = ProtectedRead(dossierNodeId);
            if (dossier.CaseHelp)
            {
                dossier.CaseHelp = false;
                Update(dossier);
            }
        }

        /// <summary>
        /// Users with the MaintenanceSuper privilege skip case help entirely unless the arguments
        /// mark it as fully decided. Otherwise forced case help runs first, then the decision step
        /// when allowed, and the dossier is saved once if either step reports a change.
        /// </summary>
        private void HandleCaseHelp(F2Dossier dossier, UserInteractionArgs args)
        {
            var shouldUpdateDossier = false;

            if ((args == null || args.CaseHelpArgs?.FullyDecided != true)
                && CurrentUserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.MaintenanceSuper))
            {
                return;
            }

            shouldUpdateDossier = CaseHelpService.Value.ExecuteForcedCaseHelp(dossier);
            // For example, FullyDecided true gives true whatever the setting; null args or
            // FullyDecided false with DisableCaseHelpOnMainWindowActions true gives false, so only
            // forced case help runs.
            var shouldExecuteCaseHelpDecision = args?.CaseHelpArgs?.FullyDecided == true ? true : !MassOperationsAppSettings.DisableCaseHelpOnMainWindowActions;
            if(shouldExecuteCaseHelpDecision)
                shouldUpdateDossier |= CaseHelpService.Value.ValidateCaseHelpAndExecuteDecision(dossier, args);

            if (shouldUpdateDossier)
                Update(dossier);
        }

        /// <summary>
        /// Returns null when there is no responsible, the responsible has no DocId, or nothing is
        /// missing. The message depends on whether the responsible or the access restriction is
        /// being changed, and the party type is ResponsibleUnit for an organizational unit,
        /// CaseWorker otherwise.
        /// </summary>
        private ServerAccessRestrictionError CheckSecurityGroupAccessForResponsible(long dossierNodeId, EsdhParty responsible, bool responsibleChanged, ICollection<NodeAccess> accessRestriction = null)
        {
            if (responsible == null || !responsible.DocId.HasValue)
                return null;
            var missingAccessMsg = NodeAccessHandler.CheckAccessRestrictionAccessForUserOrUnit(responsible, dossierNodeId, CurrentUserInfo, "{0} is not included in the access restriction.", accessRestriction);
            if (missingAccessMsg == null)
                return null;

            string msg;
            if (responsibleChanged)
                msg = _("Cannot set responsible to {0} \n{1}", responsible.DisplayTitle, missingAccessMsg);
            else
                msg = _("Cannot change the access restriction to the specified, as it would remove the responsible {0}'s access to the dossier. \n{1}", responsible.DisplayTitle, missingAccessMsg);

            return new ServerAccessRestrictionError(responsible, msg, responsible.IsOrganizationalUnit ? PartyType.ResponsibleUnit : PartyType.CaseWorker);
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no supplementary case workers, so
        /// callers must handle both null and a list; a null collection fails the precondition.
        /// </summary>
        public List<ServerAccessRestrictionError> CheckSecurityGroupAccessForSupplCaseWorkers(long dossierNodeId, ICollection<EsdhParty> supplCaseWorkers, ICollection<NodeAccess> accessRestriction = null)
        {
            Condition.Requires(supplCaseWorkers, "supplCaseWorkers").IsNotNull();
            List<ServerAccessRestrictionError> errors = null;
            if (supplCaseWorkers.Count > 0)
            {
                var usersAccesses = NodeAccessHandler.CheckSecurityGroupAccessForUsers(supplCaseWorkers, dossierNodeId, CurrentUserInfo, "Supplementary case worker {0} is not included in the access restriction.", accessRestriction);
                errors = usersAccesses.Select(pair => new ServerAccessRestrictionError(pair, PartyType.AdditionalCaseWorker)).ToList();
            }
            return errors;
        }

        public List<ServerAccessRestrictionError> CheckAccessRestrictionForSupplUnits(long dossierNodeId, ICollection<EsdhParty> supplUnits, ICollection<NodeAccess> accessRestriction = null)
        {
            Condition.Requires(supplUnits, "supplUnits").IsNotNull();
            // Unlike the case-worker check, an empty input gives an empty list instead of null.
            if (supplUnits.Count == 0) return new List<ServerAccessRestrictionError>(0);
            var errors = NodeAccessHandler.CheckAccessRestrictionAccessForUnits(dossierNodeId, supplUnits, CurrentUserInfo, "Supplementary unit {0} is not included in the access restriction.", "Supplementary unit {0} is not included in the access restriction.", accessRestriction);
            return errors.Select(pair=> new ServerAccessRestrictionError(pair, PartyType.AdditionalUnit)).ToList();
        }

        /// <summary>
        /// Returns an empty list when no approval process has been started for the dossier.
        /// Otherwise it collects errors for the approvers first, then for the approval info
        /// recipients.
        /// </summary>
        private List<ServerAccessRestrictionError> CheckSecurityGroupAccessForApprovalProcess(long dossierNodeId, ICollection<NodeAccess> accessRestriction = null)
        {
            List<ServerAccessRestrictionError> errors = new List<ServerAccessRestrictionError>();
            if (this.ApprovalProcessService.HasApprovalProcessBeenStarted(dossierNodeId) == true)
            {
                if (accessRestriction == null)
                {
                    accessRestriction = NodeAccessHandler.GetSecurityGroups<HashSet<NodeAccess>>(dossierNodeId, this.CurrentUserInfo);
                }

                errors.AddRange(this.ApprovalProcessService.CheckAccessRestrictionForApprovers(
                     dossierNodeId, EsdhPartyHandler.GetApprovers(dossierNodeId, this.CurrentUserInfo)));
                errors.AddRange(this.ApprovalProcessService.CheckAccessRestrictionForInfoRecipients(
                   dossierNodeId, EsdhPartyHandler.GetApprovalInfoRecipients(dossierNodeId, this.CurrentUserInfo)));
            }
            return errors;
        }

        /// <summary>
        /// Only the creator is checked, and only when there is no responsible; a creator that is an
        /// organization or has no DocId is skipped. Returns null when no error applies.
        /// </summary>
        private ServerAccessRestrictionError CheckSecurityGroupAccessForCreatorIfNoResponsible(long dossierNodeId, EsdhParty responsible, ICollection<NodeAccess> accessRestriction = null)
        {
            if (responsible == null)
            {
                EsdhParty creator = EsdhPartyHandler.GetCreator(dossierNodeId, CurrentUserInfo);
                if (creator != null && !creator.IsOrganization && creator.DocId.HasValue)
                {
                    var missingAccessMsg = NodeAccessHandler.CheckSecurityGroupAccessForUser(creator.DocId.Value, dossierNodeId, CurrentUserInfo, accessRestriction, "{0} is not included in the access restriction.");
                    if (missingAccessMsg != null)
                        return new ServerAccessRestrictionError(creator, missingAccessMsg, PartyType.Creator);
                }
            }
            return null;
        }

        private List<ServerAccessRestrictionError> CheckSecurityGroupAccessForChatParticipants(long dossierNodeId, ICollection<NodeAccess> accessRestriction = null)
        {
            List<ServerAccessRestrictionError> errors = null;
            // Participants without a DocId are dropped before the check, so they never produce an
            // error.
            var chatParticipants = EsdhPartyHandler.GetChatParticipants(dossierNodeId, CurrentUserInfo).Where(party => party.DocId.HasValue).ToList();
            var unauthorizedUsers = NodeAccessHandler.CheckAccessRestrictionAccessForUsersAndUnits(chatParticipants, dossierNodeId, CurrentUserInfo, "Chat participant {0} is not included in the access restriction.", accessRestriction);
            // When every remaining participant passes, the method returns null, not an empty list.
            if (unauthorizedUsers.Count > 0)
                errors = unauthorizedUsers.Select(pair=>new ServerAccessRestrictionError(pair, PartyType.ChatParticipant)).ToList();

            return errors;
        }

        /// <summary>
        /// Builds parties from the distinct user ids of the dossier's active document editors, so a
        /// user editing several documents is checked and reported once. Returns null when no editor
        /// lacks access.
        /// </summary>
        private IList<ServerAccessRestrictionError> CheckSecurityGroupAccessForDocumentEditors(long dossierNodeId, ICollection<NodeAccess> accessRestriction = null)
        {
            List<ServerAccessRestrictionError> errors = null;

            var activeDocumentEditors = this.DocumentEditorsService.GetAllRelatedDocumentEditors(dossierNodeId);

            var documentEditors = new List<EsdhParty>();

            foreach (var editorId in activeDocumentEditors.Select(editor => editor.UserId).Distinct())
            {
                var user = EmployeeHandler.GetUserInfoBasic(editorId);
                // Each editor id is turned into basic user info and then into a user party
                // carrying that user's id and staff id, which the access check needs.
                documentEditors.Add(EsdhPartyHandler.GetUserAsEsdhParty(null, UserHandler.GetUserId(user), user.StaffId, false, false));
            }

            var unauthorizedDocumentEditors = NodeAccessHandler.CheckAccessRestrictionAccessForUsersAndUnits(documentEditors, dossierNodeId, CurrentUserInfo, "{0} is currently editing documents on the dossier and is not included in the access restriction.", accessRestriction);
            if (unauthorizedDocumentEditors.Count > 0)
                errors = unauthorizedDocumentEditors.Select(pair => new ServerAccessRestrictionError(pair, PartyType.ActiveDocumentEditor)).ToList();

            return errors;
        }
    }
}
