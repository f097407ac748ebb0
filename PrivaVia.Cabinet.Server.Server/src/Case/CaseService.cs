/*
 * Handles case-level work on the server: copying a dossier into a new one shaped for a party,
 * changing a case's task guide, creating cases, listing who holds locks on a case's dossiers, and
 * reading a case's navigation view. Helper handlers are created lazily and kept per CaseService
 * instance, so every method of one instance shares them. The current user, by contrast, is
 * resolved from the container on each access. Case creation runs in a fixed order: validate,
 * create the node, update it with responsibles and parties, attach the task guide, then reread.
 * The party merge first builds all new documents, then the dossier, then copies mail and format
 * options through a map from old to new document ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.ServiceModel;
using System.Collections;
using System;

using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.Cabinet.Server.Server.Members;
using static PrivaVia.PdfSharp.Utility;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.CaseTemplates;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using log4net;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.DossierOperations;
using CuttingEdge.Conditions;

using Encoding = System.Text.Encoding;

using Exception = System.Exception;

using Priority = log4net.Core.Level;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.Case
{
    public partial class CaseService
    {
        /// <summary>
        /// Resolved from the container on every access, so this instance keeps no user context; the
        /// two properties below chain through it and resolve again each time they are read.
        /// </summary>
        public ICurrentUserService CurrentUserService => PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private Product.F2.Common.CurrentUser.ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private Product.F2.Common.EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        #region Variables

        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private static readonly ILog logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing fields for the lazily created handlers below. Each stays null until its property
        /// is first read, and from then on that one instance is reused by every method of this
        /// CaseService.
        /// </summary>
        private CaseHandler _caseHandler;
        private SimpleCaseHandler _simpleCaseHandler;
        private NavigationSimpleCaseHandler _navigationSimpleCaseHandler;
        private PrivaVia.Cabinet.Server.Server.EnumType.EnumTypeItemsHandler _enumTypeItemsHandler;
        private PrivaVia.Cabinet.Server.Server.EnumType.EnumTypeItemDetailsHandler _enumTypeItemDetailsHandler;
        private RolePrivilegeHandler _rolePrivilegeHandler;
        private ProgressCodeHandler _progressCodeHandler;
        private PrivaVia.Cabinet.Server.Server.NodeLock.NodeLockService _nodeLockService;
        private CaseTemplatesService _caseTemplatesService;
        private TaskManagementService _taskManagementService;
        private F2DossierHandler _dossierHandler;
        private DossierMailOptionsHandler _dossierMailOptionsHandler;
        private DocumentFormatOptionsHandler _documentFormatOptionsHandler;

        #endregion

        #region Properties

        /// <summary>
        /// Created on first use and then always returned as the same object. CreateCase toggles
        /// access-check flags on this instance and later writes back the old values, which only
        /// works because both steps reach the same handler.
        /// </summary>
        private CaseHandler CaseHandler
        {
            get
            {
                if (_caseHandler == null)
                    _caseHandler = new CaseHandler();

                return _caseHandler;
            }
        }

        private SimpleCaseHandler SimpleCaseHandler
        {
            get
            {
                if (_simpleCaseHandler == null)
                    _simpleCaseHandler = new SimpleCaseHandler();

                return _simpleCaseHandler;
            }
        }

        private NavigationSimpleCaseHandler NavigationSimpleCaseHandler
        {
            get
            {
                if (_navigationSimpleCaseHandler == null)
                    _navigationSimpleCaseHandler = new NavigationSimpleCaseHandler();

                return _navigationSimpleCaseHandler;
            }
        }

        private PrivaVia.Cabinet.Server.Server.EnumType.EnumTypeItemsHandler EnumTypeItemsHandler
        {
            get
            {
                if (_enumTypeItemsHandler == null)
                {
                    _enumTypeItemsHandler = new PrivaVia.Cabinet.Server.Server.EnumType.EnumTypeItemsHandler();
                }
                return _enumTypeItemsHandler;
            }
        }

        private PrivaVia.Cabinet.Server.Server.EnumType.EnumTypeItemDetailsHandler EnumTypeItemDetailsHandler
        {
            get
            {
                if (_enumTypeItemDetailsHandler == null)
                {
                    _enumTypeItemDetailsHandler = new PrivaVia.Cabinet.Server.Server.EnumType.EnumTypeItemDetailsHandler();
                }
                return _enumTypeItemDetailsHandler;
            }
        }

        private RolePrivilegeHandler RolePrivilegeHandler
        {
            get
            {
                if (_rolePrivilegeHandler == null)
                    _rolePrivilegeHandler = new RolePrivilegeHandler();

                return _rolePrivilegeHandler;
            }
        }

        private ProgressCodeHandler ProgressCodeHandler
        {
            get
            {
                if (_progressCodeHandler == null)
                    _progressCodeHandler = new ProgressCodeHandler();

                return _progressCodeHandler;
            }
        }

        private PrivaVia.Cabinet.Server.Server.NodeLock.NodeLockService NodeLockService
        {
            get
            {
                if (_nodeLockService == null)
                    _nodeLockService = new PrivaVia.Cabinet.Server.Server.NodeLock.NodeLockService();

                return _nodeLockService;
            }
        }

        private CaseTemplatesService CaseTemplatesService
        {
            get
            {
                if (_caseTemplatesService == null)
                    _caseTemplatesService = new CaseTemplatesService();

                return _caseTemplatesService;
            }
        }

        private TaskManagementService TaskManagementService
        {
            get
            {
                if (_taskManagementService == null)
                    _taskManagementService = new TaskManagementService();

                return _taskManagementService;
            }
        }

        /// <summary>
        /// The shared dossier handler. GetCaseDossiersEditorInfo uses its own instance with read
        /// checks turned off, so this one's settings are not touched there.
        /// </summary>
        private F2DossierHandler DossierHandler
        {
            get
            {
                if (_dossierHandler == null)
                    _dossierHandler = new F2DossierHandler();

                return _dossierHandler;
            }
        }

        private DossierMailOptionsHandler DossierMailOptionsHandler
        {
            get
            {
                if (_dossierMailOptionsHandler == null)
                    _dossierMailOptionsHandler = new DossierMailOptionsHandler();

                return _dossierMailOptionsHandler;
            }
        }

        private DocumentFormatOptionsHandler DocumentFormatOptionsHandler
        {
            get
            {
                if (_documentFormatOptionsHandler == null)
                    _documentFormatOptionsHandler = new DocumentFormatOptionsHandler();

                return _documentFormatOptionsHandler;
            }
        }

        /// <summary>
        /// Both settings services are resolved from ObjectContainer.Instance on every access,
        /// whereas CurrentUserService goes through PrivaViaInstance.
        /// </summary>
        private IF2UserSettingsHandler F2UserSettings => PrivaVia.Castle.ObjectContainer.Instance.Resolve<IF2UserSettingsHandler>();
        private ISharedSettingsService SharedSettingsService => PrivaVia.Castle.ObjectContainer.Instance.Resolve<ISharedSettingsService>();

        #endregion

        /// <summary>
        /// Builds a new dossier in args.CaseNodeId from the documents of args.DossierNodeId,
        /// optionally tailored to one party. The order matters: document contents and titles are
        /// prepared first, then the empty dossier is created, then the documents are stored in it,
        /// then mail options and per-document format options are copied. Format options are copied
        /// using the map from original to new document ids filled in while storing. Party-specific
        /// steps are the title merge, the involved party and the receiver, and they run only when a
        /// party was found. The returned dossier comes from a final reread.
        /// </summary>
        public F2Dossier MergeDocumentWithParty(long? partyId, MergeDocumentsForPartiesArgs args, bool replaceSignatures, List<string> globalPhraseVariantKeys = null)
        {
            logger.DebugFormat("Entered MergeDocumentWithParty, dossier: {0}, partyId: {1}, user (staffid): {2}", args.DossierNodeId, partyId, CurrentUserInfo.StaffId);
            // A null partyId gives a null party, which turns off the dossier-title merge and the
            // involved-party and receiver steps further down.
            var party = partyId != null ? EsdhPartyHandler.GetNodeParty(partyId.Value, CurrentUserInfo) : null; // Access check is inkluded
            var f2Dossier = DossierHandler.Read(args.DossierNodeId, false);

            var subNodes = DossierHandler.GetSubNodesForF2Dossier(args.DossierNodeId);
            // With this flag set, documents not marked AutomaticallyMergable are left out
            // entirely; they get no copy and no id mapping.
            if (args.OnlyCopyAutomaticallyMergableDocuments)
                subNodes = subNodes.Where(d => d.IsDocument && d.Document.AutomaticallyMergable).ToList();

            var attachmentDocumentNodes = new Dictionary<long, string>();
            var mergeableDocuments = new Dictionary<long, string>();
            var nodeId2DocumentId = new Dictionary<long, long>();
            // Secure e-mail wrapper documents are never copied. Every other document is
            // sorted by file extension, compared case-insensitively, into exactly one of the two
            // dictionaries.
            foreach (var subDossierNode in subNodes.Where(s => s.IsDocument &&
                                                               s.Document.F2DocumentType !=
                                                               F2DocumentType.SecureEmailWrapper))
            {
                // The original DocumentId is recorded for every copied document, whatever its
                // extension, so CreateDocumentIdMapping can later pair it with the new id.
                nodeId2DocumentId[subDossierNode.Document.NodeId] = subDossierNode.Document.DocumentId;
                // The lookup ignores case: a document with extension ".PDF" lands in
                // attachmentDocumentNodes, while one with ".docx" lands in mergeableDocuments.
                // Because of the if/else, no node id is in both.
                if (fileExtensionsForMergePartyDocuments.Contains(subDossierNode.Document.FileExtension))
                    attachmentDocumentNodes[subDossierNode.Document.NodeId] = subDossierNode.Document.Title;
                else
                    mergeableDocuments[subDossierNode.Document.NodeId] = subDossierNode.Document.Title;
            }

            var dossierTitle = f2Dossier.Title;
            var mergeableDocumentTitles = new Dictionary<long, string>();
            Hashtable mergeData = new Hashtable();

            if (party != null)
            {
                new BaseMergeDataExtractor().AddPartyToMergeData(
                    mergeData,
                    party,
                    PartyAppSettings.MergePartyPrefix,
                    true, true);
                // Only the dossier title is merged here; with no party the original title is used
                // unchanged.
                dossierTitle = TextMerge.Merge(dossierTitle, mergeData);
            }

            // Only titles of documents in attachmentDocumentNodes are run through TextMerge.
            // Documents in mergeableDocuments keep their original title and are handled by the
            // second loop below.
            foreach (var mergeableDocument in attachmentDocumentNodes)
                mergeableDocumentTitles[mergeableDocument.Key] = TextMerge.Merge(mergeableDocument.Value, mergeData);

            var newDocuments = new Dictionary<long, DocHandler.DocumentWithContent>();
            var nodeId2NewDocumentId = new Dictionary<long, long>();
            // These documents get the party merge prefix, unless PostponeMergePartyKeyWord is set,
            // in which case null is passed. They also get replaceSignatures and the phrase variant
            // keys.
            foreach (var mergeableDocumentTitle in mergeableDocumentTitles)
                newDocuments[mergeableDocumentTitle.Key] = DocHandler.CreateDocumentFromTemplateWithoutDossierConnection(
                    mergeableDocumentTitle.Value, mergeableDocumentTitle.Key, CurrentUserInfo,
                    partyId, args.PostponeMergePartyKeyWord ? null : PartyAppSettings.MergePartyPrefix,
                    true, replaceSignatures,
                    globalPhraseVariantKeys: globalPhraseVariantKeys);

            // Other documents are created from their original title with only the user and
            // partyId. The keys never collide with the first loop, because each node id sits in
            // exactly one dictionary.
            foreach (var masterDocumentTitle in mergeableDocuments)
                newDocuments[masterDocumentTitle.Key] =
                    DocHandler.CreateDocumentFromTemplateWithoutDossierConnection(
                        masterDocumentTitle.Value, masterDocumentTitle.Key, CurrentUserInfo,
                        partyId);

            // When the party is to be a receiver, the delivery type comes from the original
            // dossier and a None value becomes Email. Otherwise the new dossier gets None.
            var newDossier = DossierHandler.CreateNewEmptyDossier(new NewEmptyDossierArgs
            {
                Title = dossierTitle,
                CaseNodeId = args.CaseNodeId,
                // If a reciever is set, the DeliveryType of the new dossier must not be Internal (fixes MPARTYDOCMERGE-33)
                DeliveryType = args.SetPartyAsReciever ? GetDeliveryTypeFromOriginalDossier(f2Dossier) : DeliveryTypes.None
            });

            PrivaVia.Product.F2.Common.EsdhParty newParty = null;
            if (party != null)
            {
                newParty = new PrivaVia.Product.F2.Common.EsdhParty(party);
                if (args.SetPartyAsInvolved)
                {
                    // args.PartyType may be null, which leaves the involved party without a
                    // dossier party type.
                    newParty.DossierPartyTypeId = args.PartyType?.Id;
                    EsdhPartyHandler.SetInvolvedParties(newDossier, [newParty], EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);
                }
            }

            foreach (var newDocument in newDocuments)
            {
                // Each prepared document is stored in the new dossier. If no document id can be
                // found for the new node, the document gets no mapping, so any format options it
                // had are not copied.
                var docNodeId = DocHandler.CreateDocument(newDocument.Value.Document, newDocument.Value.Content, newDocument.Value.Md5, newDossier.NodeId, CurrentUserInfo);
                var newDocNumber = DocHandler.GetDocumentIdFromNodeId(docNodeId);
                if (newDocNumber == null)
                    continue;
                CreateDocumentIdMapping(newDocument.Key, newDocNumber.Value, nodeId2DocumentId, nodeId2NewDocumentId);
            }

            // Read with the second argument true before the mail options are copied and the
            // reply-to and receivers are set on this instance.
            var newDossierWithDocumentsAndParties = DossierHandler.Read(newDossier.NodeId, true);
            // Mail options are read from the original dossier. Only SecureSend is carried over by
            // CopyMailOptions, and its new id links the copied format options.
            var mailOptions = DossierMailOptionsHandler.GetMailOptionsForDossier(f2Dossier.NodeId);
            var mailFormatOptionsList = DocumentFormatOptionsHandler.GetFormatOptionsForMailOptions(mailOptions.Id);
            var newMailOptionsId = CopyMailOptions(mailOptions, newDossierWithDocumentsAndParties.NodeId);
            CopyMailFormatOptions(newMailOptionsId, mailFormatOptionsList, nodeId2NewDocumentId);

            // Reply To
            newDossierWithDocumentsAndParties.ReplyToDossier = f2Dossier.ReplyToDossier;

            List<EsdhParty> newReceivers = null;
            // Receivers are set only when asked for and a party exists. Otherwise newReceivers
            // stays null and Update is called with null.
            if (args.SetPartyAsReciever && party != null)
            {
                newReceivers = [new PrivaVia.Product.F2.Common.EsdhParty(party)];
                EsdhPartyHandler.SetReceivers(newDossierWithDocumentsAndParties, newReceivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);
            }

            // Persists the reply-to dossier and receivers set on the in-memory dossier above.
            DossierHandler.Update(newDossierWithDocumentsAndParties, newReceivers, null, null);

            // A final read with false gives the caller the stored state after all updates.
            newDossierWithDocumentsAndParties = DossierHandler.Read(newDossier.NodeId, false);
            return newDossierWithDocumentsAndParties;
        }

        /// <summary>
        /// Saves a fresh mail options record for the given node, copying only SecureSend, and
        /// returns the id of that record.
        /// </summary>
        private long CopyMailOptions(DossierMailOptions mailOptions, long nodeId)
        {
            return DossierMailOptionsHandler.Save(nodeId, mailOptions.SecureSend);
        }

        /// <summary>
        /// For each format option of the original dossier, looks up the new document id by the
        /// option's original DocumentId and saves a copy. Example: an option for document 77, with
        /// mapping 77→90, is saved for document 90 under mailOptionsId. Options for documents that
        /// were filtered out or got no new id are skipped.
        /// </summary>
        private void CopyMailFormatOptions(long mailOptionsId, List<DocumentFormatOptions> mailFormatOptionsList, Dictionary<long, long> originalDocumentIdToNewDocumentIdMapping)
        {
            foreach (var existingMailFormatOption in mailFormatOptionsList)
            {
                if (!originalDocumentIdToNewDocumentIdMapping.ContainsKey(existingMailFormatOption.Documents_DocumentId))
                    continue;

                var newDocumentId = originalDocumentIdToNewDocumentIdMapping[existingMailFormatOption.Documents_DocumentId];
                // Fetched once per copied option. The default attachment format is passed to the
                // new option alongside the original option's own format.
                var documentAttachementFormat = F2UserSettings.GetSettingsForUser(0, null).DossierDefaultAttachementFormat;

                var newMailFormatOption = new DocumentFormatOptions(mailOptionsId, newDocumentId, existingMailFormatOption.DocumentAttachmentFormat, documentAttachementFormat);
                DocumentFormatOptionsHandler.Save(newMailFormatOption);
            }
        }

        /// <summary>
        /// Chains two maps. If node 10 had DocumentId 77 and its copy got DocumentId 90, then 77→90
        /// is stored. A node absent from the first map adds nothing.
        /// </summary>
        private void CreateDocumentIdMapping(long docNodeId, long newDocumentId, Dictionary<long, long> documentNodeIdToDocumentIdMapping, Dictionary<long, long> originalDocumentIdToNewDocumentIdMapping)
        {
            if (!documentNodeIdToDocumentIdMapping.ContainsKey(docNodeId))
                return;

            // The value stored is the original document value
            var originalDocumentId = documentNodeIdToDocumentIdMapping[docNodeId];
            originalDocumentIdToNewDocumentIdMapping[originalDocumentId] = newDocumentId;
        }

        /// <summary>
        /// A None delivery type on the original becomes Email; every other value is kept as it is.
        /// </summary>
        private DeliveryTypes GetDeliveryTypeFromOriginalDossier(F2Dossier originalDossier)
        {
            // MPARTYDOCMERGE-33. The new dossier cannot have DeliveryType Internal if a party is set as reciever
            if (originalDossier.DeliveryType == DeliveryTypes.None)
                return DeliveryTypes.Email;
            else
                return originalDossier.DeliveryType;
        }

        /// <summary>
        /// Changes the task guide for a case
        /// </summary>
        public IHavePendingTaskGuideScripts ChangeTaskGuide(EsdhUserInfo uinf, string taskGuideKey, long caseNodeId)
        {
            // The caller must hold the TaskGuideChanger privilege, and the case must not be
            // closed; either failure throws before any change.
            if (!uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.TaskGuideChanger))
                throw new MissingPrivilegeException(RolePrivilege.PrivilegeTypeType.TaskGuideChanger);

            var dbCase = ProtectedRead(caseNodeId, true);

            if (dbCase.Status == Product.F2.Common.CaseBase.CaseStatus.Closed)
                throw new PrivaVia.ErrorHandling.ValidationException(_("Case is closed"));

            // A null key with a guide present detaches it. A key with no guide attaches a new one
            // and returns its pending scripts. A key with a guide present switches to the new one.
            // A null key with no guide does nothing.
            if (taskGuideKey == null && TaskManagementService.HasTaskGuide(caseNodeId))
            {
                TaskManagementService.DetachTaskGuide(caseNodeId);
            }
            else if (taskGuideKey != null && !TaskManagementService.HasTaskGuide(caseNodeId))
            {
                return CreateTaskGuide(taskGuideKey, caseNodeId);
            }
            else if (taskGuideKey != null && TaskManagementService.HasTaskGuide(caseNodeId))
            {
                // Switching changes an existing guide in place and returns no pending scripts to
                // the caller.
                TaskGuideSwitcher g = TaskGuideSwitcher.Create(taskGuideKey, false);
                g.Switch(caseNodeId);
            }

            return null;
        }

        /// <summary>
        /// Creates a case. Notice that this method does not work from F2User as it requires elevated access rights.
        /// </summary>
        public F2Case CreateCase(CreateCaseArgs args)
        {
            // The task guide key must be null here, since this overload returns only the case and
            // has no way to hand back pending task guide scripts.
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.TaskGuideKey, "TaskGuideKey").IsNull();
            var createCaseResult = CreateCaseWithPendingTaskGuideScripts(args);
            return createCaseResult.Case;
        }

        /// <summary>
        /// Creates a case with the possibility to add what task guide scripts are pending after the case was created.
        /// Notice that CheckForPrivilege needs to be false to create case via MP messages.
        /// </summary>
        public CreateCaseWithPendingTaskGuideScriptsResult CreateCaseWithPendingTaskGuideScripts(CreateCaseArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            // Callers that set CheckForPrivilege to false skip the create privilege check
            // entirely.
            if (args.CheckForPrivilege)
                CheckPriviligeForCreate();

            // The restriction list is validated with the args and may later receive the current
            // user's id before it is passed to CreateCase.
            var accessRestrictionDocIds = ExtractAccessRestrictionDocIdsFromArgs(args);
            ValidateCreateCaseArgs(args, accessRestrictionDocIds);

            Product.F2.Common.F2Case newCase = new Product.F2.Common.F2Case();

            newCase.Title = args.Title;
            newCase.JournalPlanCode = args.JournalPlanCode;
            newCase.DisposalCode = args.DisposalCode;
            newCase.Deadline = args.Deadline;
            SetProgressCodeAndDeadline(newCase, args.ProgressCode, null);
            newCase.DocumentAccessType = args.DocumentAccessType;
            newCase.CprCvrNumber = args.CprCvrNumber;
            newCase.ExternalId = args.ExternalId;
            newCase.PreviousCaseNumber = args.PreviousCaseNumber;

            // Limited access users maf results in error when they create cases
            AddUserToAccesRestrictionIfRestrictedUser(accessRestrictionDocIds);
            // Creates the node with access checks off, so the creator can finish the setup even
            // before the access restriction is in place.
            long newCaseNodeId = CreateCase(
                newCase,
                accessRestrictionDocIds,
                args.Keywords,
                args.ExtensionData,
                GetActionCodeList(args.ActionCodes), disableNodeAccessChecks: true);

            // Responsibles must be set on update after creation since addCase requires Signed Information aka marked user
            // Involved Parties can be set in Update method
            var newSavedCase = Read(newCaseNodeId, false);
            // The update is built from the stored case and stamped with LastUpdated from the fresh
            // read. Responsibles, supplementary case workers and parties are only applied in this
            // second step.
            var updateCaseArgs = GetUpdateCaseArgs(newCaseNodeId);
            updateCaseArgs.Responsible = args.Responsible;
            updateCaseArgs.SupplementaryCaseWorkers = args.SupplementaryParties;
            updateCaseArgs.InvolvedParties = args.CaseParties;
            UpdateCase(newSavedCase.LastUpdated, updateCaseArgs, false);
            
            // A guide whose scripts are still pending leaves the case as read before the guide.
            // Otherwise the case is reread so that changes made by the guide appear in the result.
            var pendingTaskGuideScripts = CreateTaskGuide(args.TaskGuideKey, newCaseNodeId);
            var hasPendingTaskGuideScripts = pendingTaskGuideScripts != null && pendingTaskGuideScripts.GetPendingTaskGuideScripts().Any();
            if (!hasPendingTaskGuideScripts)
            {
                // Reread after task guide was attached (using args.TaskGuideKey above) to make sure any settings done by the task guide are included in the returned instance.
                newSavedCase = Read(newCaseNodeId, true);
            }

            return new CreateCaseWithPendingTaskGuideScriptsResult(hasPendingTaskGuideScripts, newSavedCase, pendingTaskGuideScripts);
        }

        /// <summary>
        /// Ensures the current user can read the new case even when he/she is a limited user and has set a case public, not previously seen in the case.
        /// </summary>
        private void AddUserToAccesRestrictionIfRestrictedUser(System.Collections.Generic.List<int> accessRestrictionDocIds)
        {
            // For a limited-access employee, the current user's id is appended if missing. For
            // example, [5, 8] with user 12 becomes [5, 8, 12]. The caller's list is changed in
            // place, so CreateCase sees the added id.
            var employee = EmployeeHandler.GetEmployee(CurrentUserInfo.StaffId);
            if (employee.LimitedUserAccess && !accessRestrictionDocIds.Contains(CurrentUserService.Context.CurrentUserId))
                accessRestrictionDocIds.Add(CurrentUserService.Context.CurrentUserId);
        }

        /// <summary>
        /// Retrieved updated user or lock information about documenteditors belonging to the given case.
        /// </summary>
        /// <param name="caseId">The id of a case</param>
        /// <returns>Information about lock usersnames and the dossiers they have locked (includes no more than 1000 dossiers)</returns>
        public CaseDossiersEditorInfo GetCaseDossiersEditorInfo(long caseId)
        {
            // The result starts with an empty list and the flag false. A search with no results
            // returns it in this state.
            var caseObjectDetails =
                new CaseDossiersEditorInfo
                {
                    Dossiers = new List<CaseDossierEditorInfo>(),
                    DossiersMaxLimitExceeded = false
                };

            // Retrieve all dossier id's
            var searchArgs = F2DossierSearchArguments.ConstructEmpty(StandardSearch.NoStandardSearch);
            // Searches only dossiers directly under the case, in any status.
            searchArgs.ParentId = caseId;
            searchArgs.Status = StatusTypesSearch.DontCare;
            searchArgs.StatusTypeSearch = BaseDocumentTypesSearch.Dossiers;

            // A separate handler with read access checks off, capped at 1000 dossiers; any beyond
            // that are not reported.
            var dossiersSearchResult =
                new F2DossierHandler { DisableAccessChecksOnReads = true }.Search(
                    searchArgs, 1000);

            if (dossiersSearchResult?.Dossiers != null)
            {
                foreach (var dossier in dossiersSearchResult.Dossiers)
                {
                    // Editors are looked up by the lock key of each dossier node. A dossier
                    // appears in the result only if it has at least one editor, and only the first
                    // editor is reported.
                    var documentEditors =
                        DocumentEditorsHandler.GetAllDocumentEditors(PrivaVia.Product.F2.Common.NodeBase.DocumentLockKey(dossier.NodeId),
                                                                     CurrentUserInfo);

                    // Append to the collection documentEditors only when there are some, otherwise no need to append
                    // Only the first lock user should be included.
                    if (documentEditors != null)
                        if (documentEditors.Count > 0)
                            caseObjectDetails.Dossiers.Add(new CaseDossierEditorInfo
                            {
                                Editor = documentEditors[0],
                                DossierNodeId = dossier.NodeId,
                                DossierTitle = dossier.Title
                            });
                }
            }

            return caseObjectDetails;
        }

        #region CRU methods

        /// <summary>
        /// Used from Proto, Montra and initital creation of Case in F2
        /// </summary>
        /// <returns> The Id of the new case created.</returns>
        public long CreateCase(F2Case newCase,
                               List<int> accessRestrictionDocIds = null,
                               List<KeyWord> keywords = null,
                               string extensionData = null,
                               IEnumerable<EnumTypeItem> actionCodes = null,
                               string preferredCaseNumber = null,
                               bool disableNodeAccessChecks = false)
        {
            // Needs a non-empty title and an authority id on the current user. The case is placed
            // under that authority's registration folder, and its Name is set from its Title.
            if (string.IsNullOrEmpty(newCase.Title))
                throw new PrivaVia.ErrorHandling.ValidationException(_("The case must have a title."));


            if (!CurrentUserInfo.AuthorityId.HasValue)
                throw new PrivaVia.ErrorHandling.ValidationException(_("Authority id is missing for the current user."));

            long parentId = EsdhOrganization.GetRegistrationOrganizationFolderNodeId(CurrentUserInfo.AuthorityId.Value);


            newCase.parentId = parentId;
            newCase.Name = newCase.Title;
            // The preferred number wins whenever it is not null, even if it is empty.
            // GetNextCaseNumber runs only when none is given.
            newCase.F2CaseNumber = preferredCaseNumber ?? GetNextCaseNumber(parentId);

            // Limit noget funktionalitet
            var licenseInformation = new LicenseService().LicenseInformation;
            // When document access is licensed and the case has no access type, the item with the
            // lowest priority of F2DocumentAccess is used.
            if (licenseInformation.DocumentAccessLicensed && newCase.DocumentAccessType == null)
                newCase.DocumentAccessType = DynamicEnumHandler.GetMinPriorityEnumTypeItemId("F2DocumentAccess");

            // Optionally disable access checks while the case is created
            bool origReadConf = CaseHandler.DisableNodeAccessChecksOnReads;
            bool origUpdateConf = CaseHandler.DisableNodeAccessOnUpdates;
            // The previous flag values are captured just before this, and are written back after
            // the create, update and restriction steps.
            if (disableNodeAccessChecks)
            {
                CaseHandler.DisableNodeAccessChecksOnReads = true;
                CaseHandler.DisableNodeAccessOnUpdates = true;
            }

            // Invoke
            long newCaseNodeId = CaseHandler.Create(newCase);

            // The second update runs only if at least one of keywords, extension data or action
            // codes was supplied.
            if (keywords != null || extensionData != null || actionCodes != null)
                CaseHandler.Update(newCase, keywords, extensionData, actionCodes, null);

            // Adding a user outside the groups is allowed exactly when access checks were disabled
            // for this call.
            if (accessRestrictionDocIds != null)
                AddAccessRestriction(newCaseNodeId, null, false, accessRestrictionDocIds, allowUserNotInGroups: disableNodeAccessChecks);

            // Restore the original access check settings
            if (disableNodeAccessChecks)
            {
                // Puts back the values that were in place before this call, so later calls on the
                // shared handler see their old settings.
                CaseHandler.DisableNodeAccessChecksOnReads = origReadConf;
                CaseHandler.DisableNodeAccessOnUpdates = origUpdateConf;
            }


            return newCaseNodeId;
        }

        /// <summary>
        /// Convenience method, to create a case using default values and subsequently return it immediately.
        /// </summary>
        public F2Case CreateNewCase(F2Case newCase,
                               List<int> accessRestrictionDocIds = null,
                               List<KeyWord> keywords = null,
                               string extensionData = null,
                               IEnumerable<EnumTypeItem> actionCodes = null,
                               string preferredCaseNumber = null,
                               bool disableNodeAccessChecks = false)
        {
            // Creates the case and returns it read back from storage, with the second argument of
            // Read set to true.
            long createdCaseNodeId = CreateCase(newCase, accessRestrictionDocIds, keywords, extensionData, actionCodes, preferredCaseNumber, disableNodeAccessChecks: disableNodeAccessChecks);
            return Read(createdCaseNodeId, true);
        }
        
        /// <summary>
        /// Convenience method, to create a case using default values and subsequently return it immediately.
        /// </summary>
        public F2Case CreateNewCase(string caseTitle,
                               List<int> accessRestrictionDocIds = null,
                               List<KeyWord> keywords = null,
                               string preferredCaseNumber = null,
                               bool disableNodeAccessChecks = false)
        {
            // Only the title is set; extension data and action codes are passed as null.
            var newCase = new F2Case() { Title = caseTitle };
            return CreateNewCase(newCase, accessRestrictionDocIds, keywords, null,
                null, preferredCaseNumber, disableNodeAccessChecks);
        }

        #endregion

        /// <summary>
        /// Extensions whose documents get the party title merge and party prefix in
        /// MergeDocumentWithParty; the ordinal comparison ignores case.
        /// </summary>
        private static HashSet<string> fileExtensionsForMergePartyDocuments = new HashSet<string>(new[]
        {
            ".pdf",
            ".png",
            ".jpg",
            ".jpeg"
        }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The navigation view of the case; throws access denied when the case cannot be read.
        /// </summary>
        public NavigationSimpleCase ReadNavigationSimpleCase(long caseNodeId)
        {
            // A null read result, whatever its cause, is routed to ThrowAccessDeniedException with
            // the requested node id.
            var navigationSimpleCase = NavigationSimpleCaseHandler.Read(caseNodeId);
            if (navigationSimpleCase == null)
                ThrowAccessDeniedException(caseNodeId);
            return navigationSimpleCase;
        }
    }
}
