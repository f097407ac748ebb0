/*
 * Manages phrase definitions, each made of a metadata record kept by the definition handler and a
 * .docx document node whose content is cleaned before it is stored. Read operations check only the
 * licence. Every change first passes AssertCanModifyPhraseSetup, which checks licence, privilege
 * and the shared phrase-admin edit lock. A change then validates names and group ids, writes a new
 * document or document version, updates the metadata and raises PhraseDefinitionsChangedEvent.
 * Content edits and restores first save the current state as a stored version through SaveVersion,
 * passing the caller's LastUpdated value along. Import parses a phrase file with
 * PhraseImportDocumentRepository and sends each phrase through the same public create or edit
 * methods, so every phrase gets the full checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.OpenXml.Merge;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.License;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Product.F2.Common.Templates;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.ErrorHandling;
using PrivaVia.Database;
using CuttingEdge.Conditions;
using log4net;
using static PrivaVia.Castle.ObjectContainer;
using Document = PrivaVia.Product.F2.Common.Document;
using EnumTypeConstants = PrivaVia.Product.F2.Common.EnumType.EnumTypeConstants;
using MD5 = PrivaVia.Utility.MD5;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    /// <summary>
    /// Each instance builds its own handlers and reads the current user once in its constructor, so
    /// it acts for the user who was current when it was created.
    /// </summary>
    public class PhraseAdministrationService
    {
        /// <summary>
        /// Formats and localizes user-facing messages, filling placeholders such as {0} from the
        /// arguments that follow the format string.
        /// </summary>
        private static LocalizeFormatDelegate TC = FileLocalizer.Default.Localize;
        private PhraseDefinitionHandler definitionHandler;
        private PhraseDefinitionGroupHandler definitionGroupHandler;
        private PhraseDefinitionVersionHandler versionHandler;
        private PhraseDefinitionVersionGroupHandler versionGroupHandler;
        private RolePrivilegeHandler privilegeHandler;
        private ILicenseService licenseService;
        private PhraseDocumentCleaner cleaner;
        private EnumTypeItemsHandler enumTypeItemsHandler;
        /// <summary>
        /// Used for every document read, write and copy and for the lock check, so all document
        /// access runs as this user.
        /// </summary>
        private EsdhUserInfo currentUser { get; set; }
        private static readonly ILog logger = LogManager.GetLogger(typeof(PhraseAdministrationService));

        /// <summary>
        /// Resolves the licence service from the container; the other constructor lets the caller
        /// pass a licence service directly.
        /// </summary>
        public PhraseAdministrationService()
            : this(PrivaViaInstance.Resolve<ILicenseService>())
        {

        }

        /// <summary>
        /// Resolving ICurrentUserService here means the service can only be built where a
        /// current-user context is registered; the handlers are new objects per instance and are
        /// not shared between instances.
        /// </summary>
        public PhraseAdministrationService(ILicenseService licenseService)
        {
            currentUser = PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            this.licenseService = licenseService;
            definitionHandler = new PhraseDefinitionHandler();
            definitionGroupHandler = new PhraseDefinitionGroupHandler();
            versionHandler = new PhraseDefinitionVersionHandler();
            versionGroupHandler = new PhraseDefinitionVersionGroupHandler();
            privilegeHandler = new RolePrivilegeHandler();
            cleaner = new PhraseDocumentCleaner();
            enumTypeItemsHandler = new EnumTypeItemsHandler();
        }


        /// <summary>
        /// Read-only, so only the licence is checked; privilege and the edit lock are not needed.
        /// The count is logged before each definition is converted with ToDTO.
        /// </summary>
        public PhraseDefinitionListDTO GetPhraseDefinitions()
        {
            CheckLicense();
            logger.Debug("Reading phrase definitions");
            var phrases = definitionHandler.GetDefinitions();
            logger.Debug($"Found {phrases.Count} phrases");
            return new PhraseDefinitionListDTO(phrases.Select(p => p.ToDTO()).ToList());

        }

        /// <summary>
        /// An unknown id here is a ValidationException shown to the user. The result also carries
        /// every stored version of the phrase, fetched through ToDTOWithVersionInfo.
        /// </summary>
        public PhraseDefinitionWithVersionInfoDTO GetPhraseDefinition(GetPhraseDefinitionArgs args)
        {
            Condition.Requires(args).IsNotNull();
            CheckLicense();
            logger.Debug($"Reading phrase definition {args.PhraseId}");
          
            var phrase = definitionHandler.Get(args.PhraseId, false);
            if (phrase == null)
                throw new ValidationException(TC("Unable to find phrase (Id={0})", args.PhraseId));

            return ToDTOWithVersionInfo(phrase);
        }

        /// <summary>
        /// Only the null check happens here; licence, privilege, lock, name rules, the
        /// duplicate-name check and group validation all run inside CreatePhrase.
        /// </summary>
        public PhraseDefinitionDTO CreateNewPhrase(CreateNewPhraseArgs args)
        {
            Condition.Requires(args).IsNotNull();

            logger.Info("Creating phrase");
            return CreatePhrase(args.Name, args.Content, args.Description, args.GroupEnumIds);
        }

        /// <summary>
        /// The upload id is turned into bytes before any permission check, so a missing upload
        /// fails with ApplicationException even for a user without the privilege. No MD5 comparison
        /// is made on this path, unlike GetContent.
        /// </summary>
        public PhraseDefinitionDTO CreateNewPhraseFromUploadedFile(CreateNewPhraseFromUploadedFileArgs args)
        {
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.UploadFileId).IsNotNull();

            var content = DocHandler.ReadUploadedContentFromGuid(args.UploadFileId);
            if (content == null)
                throw new ApplicationException("Unable to find upload-file");

            logger.Info("Creating phrase from uploaded file");
            return CreatePhrase(args.Name, content, args.Description, args.GroupEnumIds);
        }

        /// <summary>
        /// Steps run in this order: permission checks, loading the phrase (which throws if it is
        /// missing), saving the current state as a version with the caller's LastUpdated, then
        /// writing the cleaned content. If SaveVersion rejects the request, no new content is
        /// written.
        /// </summary>
        public PhraseDefinitionDTO EditPhraseContent(EditPhraseContentArgs args)
        {
            Condition.Requires(args).IsNotNull();
            AssertCanModifyPhraseSetup();

            var phrase = GetPhraseDefinitionOrThrow(args.Id);
            logger.Info("Editing content of phrase " + phrase.Name);

            // Save current version information
            definitionHandler.SaveVersion(phrase, args.PreviousVersionLastUpdated, false);

            // Save content and update number of phrases
            byte[] cleanedContent = cleaner.CleanPhraseDefinitionBeforeSaving(args.Content);
            // The definition keeps its document node; the new content becomes an extra version of
            // that same document rather than a new document.
            UpdatePhraseDocument(phrase.PhraseDocumentNodeId, cleanedContent);

            PrivaVia.Utility.DomainEvents.Raise(new PhraseDefinitionsChangedEvent());

            // The phrase is re-read so the returned LastUpdated reflects this save; a following
            // edit must pass that value, as ImportPhrasesFromDocument does.
            return GetDTO(args.Id);
        }

        /// <summary>
        /// Changes only the description and groups; the name and the phrase document are left as
        /// they are, and no version is saved first.
        /// </summary>
        public PhraseDefinitionDTO EditPhraseMetadata(EditPhraseMetadataArgs args)
        {
            
            Condition.Requires(args).IsNotNull();
            AssertCanModifyPhraseSetup();

            var phrase = GetPhraseDefinitionOrThrow(args.Id);
            ValidateGroupEnumIds(args.GroupEnumIds);
            // The LastUpdated value supplied by the caller is passed along, so an update based on
            // stale data can be rejected by the handler.
            definitionHandler.UpdateMetadata(phrase.Id, args.Description, args.GroupEnumIds, args.PreviousVersionLastUpdated);

            PrivaVia.Utility.DomainEvents.Raise(new PhraseDefinitionsChangedEvent());

            return GetDTO(args.Id);
        }

        /// <summary>
        /// The copy gets the new name, description and groups from the arguments; only the document
        /// content is taken from the source phrase.
        /// </summary>
        public PhraseDefinitionDTO CopyPhrase(CopyPhraseArgs args)
        {
            Condition.Requires(args).IsNotNull();
            AssertCanModifyPhraseSetup();

            var phrase = GetPhraseDefinitionOrThrow(args.CopyPhraseId);
            ValidateGroupEnumIds(args.GroupEnumIds);

            var name = ValidatePhraseName(args.Name);
            if (definitionHandler.GetByName(name) != null)
                throw new ValidationException(TC("A phrase with the name {0} already exists", name));

            // The document is copied before the definition is created, because the new definition
            // must reference the node id of its own document rather than sharing the source
            // document.
            long phraseDocumentNodeId = CopyPhraseDocument(phrase.PhraseDocumentNodeId);

            // The new definition is tied to the copied document node, so later edits to either
            // phrase do not affect the other's document.
            var newPhrase = definitionHandler.Create(name, args.Description, args.GroupEnumIds, phraseDocumentNodeId);
            PrivaVia.Utility.DomainEvents.Raise(new PhraseDefinitionsChangedEvent());
            return GetDTO(newPhrase.Id);
        }

        /// <summary>
        /// Deletion checks permissions, loads the phrase, refuses if any template uses it, checks
        /// LastUpdated, then removes the versions and finally the definition.
        /// </summary>
        public void DeletePhrase(DeletePhraseArgs args)
        {
            Condition.Requires(args).IsNotNull();
            AssertCanModifyPhraseSetup();
            var phrase = GetPhraseDefinitionOrThrow(args.Id);

            // Deletion is refused while any template references the phrase by name; this check
            // runs before anything is removed.
            CheckPhraseNotInUse(phrase);

            // A stale request is refused before anything is removed. All stored versions are
            // deleted before the definition itself, so no version outlives its phrase.
            definitionHandler.CheckLastUpdated(phrase, args.PreviousVersionLastUpdated);
            // Each stored version is deleted separately through the version handler.
            versionHandler.GetVersions(phrase.Id).ForEach(v => versionHandler.DeleteVersion(v));

            // The caller's LastUpdated value is passed here as well as to CheckLastUpdated above.
            definitionHandler.DeletePhrase(phrase.Id, args.PreviousVersionLastUpdated);

            PrivaVia.Utility.DomainEvents.Raise(new PhraseDefinitionsChangedEvent());
        }

        /// <summary>
        /// The chosen version only supplies content, description and groups; the current phrase
        /// keeps its name and its document node. The current state is saved as a version first, so
        /// the restore can itself be reverted later.
        /// </summary>
        public PhraseDefinitionWithVersionInfoDTO RestorePreviousVersion(RestorePreviousVersionArgs args)
        {
            Condition.Requires(args).IsNotNull();
            AssertCanModifyPhraseSetup();

            var phraseVersion = versionHandler.GetVersion(args.PhraseVersionId);
            if (phraseVersion == null)
                throw new ValidationException(TC("Phrase version not found (Id={0})", args.PhraseVersionId));

            var phrase = GetPhraseDefinitionOrThrow(phraseVersion.PhraseId);
            logger.Info($"Restoring version {phraseVersion.Version} of phrase {phrase.Name}");

            // Save current version information
            definitionHandler.SaveVersion(phrase, args.PhraseLastUpdated, false);

            // Get current content of phrase document version   
            DocHandler.DocumentIdInfo(phraseVersion.PhraseDocumentId, out long nodeId, out short versionId);
            
            // Reads the bytes of the old version; the second output is discarded because only the
            // content is needed.
            DocHandler.GetDocumentUnLogged(
                out byte[] content,
                out string _,
                nodeId, 
                versionId, 
                true, 
                currentUser,
                false,
                "You do not have access to this document",
                false);

            if(content == null)
                throw new ApplicationException($"Unable to read content of phrase definition document with DocumentId {phraseVersion.PhraseDocumentId}. Phrase: {phrase.Name}");

            // Clean content before saving updated phrase-document
            byte[] cleanedContent = cleaner.CleanPhraseDefinitionBeforeSaving(content);
            UpdatePhraseDocument(phrase.PhraseDocumentNodeId, cleanedContent);
            // Resolve group-enum id validity
            int[] groupEnumIds = ResolveGroupEnumForRestoredVersion(phraseVersion);
            // Store metadata of version
            definitionHandler.UpdateMetadata(phrase.Id, phraseVersion.Description, groupEnumIds, phrase.LastUpdated);

            PrivaVia.Utility.DomainEvents.Raise(new PhraseDefinitionsChangedEvent());

            // The returned DTO includes the stored versions, among them the one saved at the start
            // of this restore.
            return GetDTOWithVersionInfo(phrase.Id);
        }

        /// <summary>
        /// A null args value is rejected inside GetContent, after the permission checks have
        /// already run.
        /// </summary>
        public FindPhraseDefinitionsInFileResult FindPhraseDefinitionsInFile(FindPhraseDefinitionsInFileArgs args)
        {
            AssertCanModifyPhraseSetup();

            logger.Info("Looking for phrases in uploaded file.");
            var content = GetContent(args);

            // Names are only classified here; nothing is created or changed, although the lock and
            // privilege are still required.
            var existing = new List<string>();
            var nonExisting = new List<string>();

            // The repository parses the uploaded file into phrases; each name is then looked up
            // separately by exact name.
            PhraseImportDocumentRepository repository = new PhraseImportDocumentRepository(content);
            var phrasesInFile = repository.Phrases;

            logger.Info($"Phrase-file contains {phrasesInFile.Count} phrases.");

            // The counter is used only for the progress log line.
            int i = 1;
            foreach (var phrase in phrasesInFile)
            {
                logger.Debug($"Looking for definition of phrase {phrase.Name} [{i} of {phrasesInFile.Count}]");
                if (definitionHandler.GetByName(phrase.Name) != null)
                    existing.Add(phrase.Name);
                else
                    nonExisting.Add(phrase.Name);
                ++i;
            }

            // Both lists are sorted with the default string comparer before they are returned.
            existing.Sort();
            nonExisting.Sort();

            return new FindPhraseDefinitionsInFileResult(existing, nonExisting);
        }

        /// <summary>
        /// The caller supplies the raw import bytes directly, so there is no upload lookup and no
        /// MD5 check; the uploaded-file variant below goes through GetContent and gets both.
        /// </summary>
        public ImportPhrasesResultDTO ImportPhrases(ImportPhrasesArgs args)
        {
            Condition.Requires(args).IsNotNull();
            return ImportPhrasesFromDocument(args.ImportDocumentContent);
        }

        public ImportPhrasesResultDTO ImportPhrasesFromUploadedFile(ImportPhrasesFromUploadedFileArgs args)
        {
            Condition.Requires(args).IsNotNull();
            return ImportPhrasesFromDocument(GetContent(args));
        }

        /// <summary>
        /// Export needs the licence and the privilege but not the edit lock; GetPhraseDefinitions
        /// checks the licence a second time.
        /// </summary>
        public ExportPhrasesResult ExportPhrases(ExportPhrasesArgs args)
        {
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.PhraseIds).IsNotNull();

            CheckLicense();
            CheckUserHasPrivilege();

            // All definitions are loaded; the exporter selects the requested ids from them.
            var allPhraseDefinitions = GetPhraseDefinitions();

            // The exporter gets every definition and the requested ids; the content it builds is
            // returned unchanged.
            var content = new PhraseExporter(allPhraseDefinitions).ExportPhrases(args.PhraseIds);

            return new ExportPhrasesResult { Content = content };
        }

        /// <summary>
        /// Called when a phrase definition is changed.
        /// </summary>
        public void HandlePhraseDefinitionDocumentChanged(long documentNodeId)
        {
            // A document that belongs to no phrase returns here, before any permission check, so
            // changes to other documents never require the phrase-admin lock.
            PhraseDefinition phrase = definitionHandler.GetByDocumentNodeId(documentNodeId);
            if (phrase == null)
                return;

            AssertCanModifyPhraseSetup();
            logger.Info("Content of phrase document for the phrase " + phrase.Name + " was changed. Updating phrase.");
            // Save new content
            definitionHandler.SaveVersion(phrase, phrase.LastUpdated, true);
            PrivaVia.Utility.DomainEvents.Raise(new PhraseDefinitionsChangedEvent());
        }

        #region Private methods
        #region Validation
        /// <summary>
        /// Returns the trimmed name, and callers must use that value. For example "  Intro_Text "
        /// becomes "Intro_Text", while "Intro Text" is rejected for its inner space.
        /// </summary>
        private string ValidatePhraseName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ValidationException(TC("Cannot create a phrase with empty name"));

            // The empty and all-whitespace case is rejected first, so after trimming the name is
            // never empty; only inner whitespace can remain, and that is rejected next.
            name = name.Trim();
            if (name.Any(Char.IsWhiteSpace))
                throw new ValidationException(TC("Whitespace is not allowed in phrase name"));

            // Letters, digits and underscore (\w), plus '%' and '-' are the only accepted
            // characters, and the whole name must consist of them. A name such as "Intro-Text_2"
            // passes; "Intro.Text" fails.
            Regex validNameCharacters = new Regex(@"^[\w%-]+$", RegexOptions.IgnoreCase);
            if (!validNameCharacters.IsMatch(name))
                throw new ValidationException(TC("Invalid character in name"));

            return name;
        }

        private void ValidateGroupEnumIds(int[] groupEnumIds)
        {
            // A null group list is treated as no groups. Each id must exist, be active and belong
            // to the phrase administration group enum type, otherwise the whole request fails
            // before anything is saved.
            foreach(var goupEnumId in groupEnumIds ?? Enumerable.Empty<int>())
            {
                GetActiveGroupEnumOrThrow(goupEnumId);
            }
        }
        #endregion

        private long GetParentNodeForPhraseDefinitionDocuments()
        {
            string sql = @"
        SELECT Id 
          FROM Node 
         WHERE Nodetype = @param1 
           AND ParentId IS NULL 
           AND [Name] = 'PhraseDefinitionDocuments'";

            // ExecuteScalar returns null when no row matches, which is turned into an exception.
            var dbUtil = new DBHandler();
            // The value 9 is bound to @param1 as the node type. The parent node is a root node (no
            // parent) named 'PhraseDefinitionDocuments'; without it no phrase document can be
            // created.
            long? nodeId = dbUtil.ExecuteScalarWithTypeCheck<long>(sql, 9);
            if (nodeId.HasValue == false)
                throw new ApplicationException("Unable to find Node for PhraseDefinitionDocuments");
            return nodeId.Value;
        }

        /// <summary>
        /// Returns the node id of the new document, which CreatePhrase stores on the definition as
        /// its PhraseDocumentNodeId.
        /// </summary>
        private long SavePhraseDocument(string name, byte[] content)
        {
            long parentNodeId = GetParentNodeForPhraseDefinitionDocuments();
            // The phrase name is truncated to 80 characters with "..." before the prefix is added,
            // so a long name yields a document name of at most 80 characters plus the
            // "PhraseDefinition-" prefix.
            var documentName = "PhraseDefinition-" + name.Truncate(80, "...");

            // The document records the current user's login and staff id, and AuthorDate uses the
            // server's local time.
            Document doc = new Document(currentUser.Login, currentUser.StaffId)
            {
                Name = documentName,
                Title = documentName,
                FileExtension = ".docx",
                AuthorDate = DateTime.Now
            };

            // Save document
            long documentByVersionNodeId = DocHandler.CreateDocument(
                doc,
                content,
                Document.ContentMd5(content),
                parentNodeId,
                currentUser,
                false,
                0,
                true,
                false,
                insertPosition: NodeHandler.DocumentInsertPosition.None);

            return documentByVersionNodeId;
        }

        /// <summary>
        /// Adds a new version to an existing phrase document: it reads the current document info,
        /// raises its version by one and stores the content with its MD5 under that version.
        /// </summary>
        private void UpdatePhraseDocument(long phraseDocumentNodeId, byte[] content)
        {
            var docInfo = DocHandler.GetDocumentInfo(phraseDocumentNodeId, -1, currentUser, false, "You do not have access to this document", false);
            // The hash is computed from the bytes passed in, which callers have already cleaned,
            // so it matches the stored content.
            string md5 = Document.ContentMd5(content);

            logger.Debug($"Saving new version of phrase document with NodeId={phraseDocumentNodeId}");

            // The new version number is one above the version returned for the -1 argument; for
            // example, a document at version 3 receives version 4.
            docInfo.Version++;
            DocHandler.CreateDocumentVersion(
                docInfo,
                content,
                md5,
                currentUser,
                false,
                false,
                false
                );
        }
        

        /// <summary>
        /// The copy goes under the same parent node as the source document, and the method returns
        /// the new node id. A source document that cannot be read gives an ApplicationException.
        /// </summary>
        private long CopyPhraseDocument(long phraseDocumentNodeId)
        {
            Document doc = DocHandler.GetDocumentInfo(phraseDocumentNodeId, -1, currentUser, false, "You do not have access to this document", false);
            if (doc == null)
                throw new ApplicationException($"Unable to find phrase document with NodeId={phraseDocumentNodeId}");

            logger.Debug($"Copying phrase document with NodeId {phraseDocumentNodeId} to new document");
            long newDocumentNodeId = DocHandler.CopyDocumentToNodeInternal(doc,
                doc.parentId,
                true,
                false,
                true,
                currentUser,
                NodeHandler.DocumentInsertPosition.Top,
                false,
                false);

            return newDocumentNodeId;
        }
        /// <summary>
        /// Re-reads the phrase after a write so the DTO reflects the stored values; a missing
        /// phrase here is an ApplicationException rather than a ValidationException.
        /// </summary>
        private PhraseDefinitionDTO GetDTO(int phraseId)
        {
            var phrase = definitionHandler.Get(phraseId, false);

            if (phrase == null)
                throw new ApplicationException($"Unable to find PhraseDefinition with id {phraseId}");

            return phrase.ToDTO();
        }

        /// <summary>
        /// Same lookup as GetDTO, but the returned DTO also lists the phrase's stored versions.
        /// </summary>
        private PhraseDefinitionWithVersionInfoDTO GetDTOWithVersionInfo(int phraseId)
        {
            var phrase = definitionHandler.Get(phraseId, false);
            if (phrase == null)
                throw new ApplicationException($"Unable to find PhraseDefinition with id {phraseId}");

            return ToDTOWithVersionInfo(phrase);
        }

        /// <summary>
        /// Combines the definition with all versions that the version handler holds for its id.
        /// </summary>
        private PhraseDefinitionWithVersionInfoDTO ToDTOWithVersionInfo(PhraseDefinition phrase)
        {
            var versions = versionHandler.GetVersions(phrase.Id);

            return phrase.ToDTOWithVersionInfo(versions);
        }

        #region Validation
        /// <summary>
        /// Order matters: licence, then privilege, then the edit lock. Every modifying operation
        /// goes through this.
        /// </summary>
        private void AssertCanModifyPhraseSetup()
        {
            CheckLicense();
            CheckUserHasPrivilege();
            CheckUserOwnsLock();
        }

        /// <summary>
        /// The privilege is checked for the user through privilegeHandler without passing
        /// currentUser; the message is already localized by TC, so localizeMsg is false.
        /// </summary>
        private void CheckUserHasPrivilege()
        {
            var requiredPrivilege = PrivilegeTypeType.PhraseAdministrator;
            bool hasPrivilege = privilegeHandler.HasUserPrivilege(requiredPrivilege);
            if (!hasPrivilege)
            {
                string message = TC("The user {0} is not allowed to create or edit phrases. Editing phrases requires the privilege '{1}'.", currentUser.Username, requiredPrivilege);
                throw new AccessDeniedException(message, localizeMsg: false, showMessageOnClient: true);
            }
        }

        /// <summary>
        /// The licence gate for every phrase feature; the read operations call only this check.
        /// </summary>
        private void CheckLicense()
        {
            if (licenseService.LicenseInformation.AdvancedDocumentProductionLicensed == false)
                throw new AccessDeniedException(TC("No license for advanced document production"), localizeMsg: false, showMessageOnClient: true);
        }

        /// <summary>
        /// The lock key is a single key for all of phrase administration, not one per phrase, so a
        /// user must hold it to change any phrase. Without it,
        /// DocumentLockTakenByAnotherUserException is thrown.
        /// </summary>
        private void CheckUserOwnsLock()
        {
            if (DocumentEditorsHandler.VerifyDocumentKeyIsOwnedByUser(TemplatesUtility.PhraseAdminLockEditorKey, currentUser) == false)
                throw new DocumentLockTakenByAnotherUserException();
        }
        #endregion

        /// <summary>
        /// Used with ids coming from the caller, so a missing phrase is a ValidationException shown
        /// to the user.
        /// </summary>
        private PhraseDefinition GetPhraseDefinitionOrThrow(int phraseId)
        {
            // The true argument differs from the false used when reading for a DTO.
            var phrase = definitionHandler.Get(phraseId, true);
            if (phrase == null)
                throw new ValidationException(TC("Unable to find phrase (Id={0})", phraseId));

            return phrase;
        }

        /// <summary>
        /// Three failures are checked in order: the id is unknown, the group is inactive, or it
        /// belongs to another enum type. ValidateGroupEnumIds uses this only as a check and ignores
        /// the returned item.
        /// </summary>
        private EnumTypeItem GetActiveGroupEnumOrThrow(int groupEnumId)
        {
            EnumTypeItem groupEnum = enumTypeItemsHandler.GetItemByIdLocalized(groupEnumId, false);
            if (groupEnum == null)
                throw new ValidationException(TC("Unable to find phrase administration group with id {0}", groupEnumId));
            if (groupEnum.Active == false)
                throw new ValidationException(TC("The group '{0}' cannot be used because it is inactive.", groupEnum.Title));
            // An id from another enum type gets the same "not found" message as a missing id.
            if (groupEnum.TypeId != EnumTypeConstants.PhraseAdministrationGroupsEnumTypeId)
                throw new ValidationException(TC("Unable to find phrase administration group with id {0}", groupEnumId));
            return groupEnum;
        }

        /// <summary>
        /// Applies the same three tests as GetActiveGroupEnumOrThrow, but ids that fail are logged
        /// and skipped. For example, a version with groups [4, 7], where 7 is now inactive,
        /// restores only [4]; a null list restores no groups.
        /// </summary>
        private int[] ResolveGroupEnumForRestoredVersion(PhraseDefinitionVersion version)
        {
            List<int> groupEnumIds = new List<int>();
            foreach (var enumId in version.GroupEnumIds ?? Enumerable.Empty<int>())
            {
                var enumTypeItem = enumTypeItemsHandler.GetItemByIdLocalized(enumId, false);
                if(enumTypeItem == null || enumTypeItem.Active == false || enumTypeItem.TypeId != EnumTypeConstants.PhraseAdministrationGroupsEnumTypeId)
                {
                    logger.Info($"Skipping group with EnumTypeItemId={enumId} when restoring previous version because the group-enum is unknown or no longer active.");
                    continue;
                }
                groupEnumIds.Add(enumId);
            }

            return groupEnumIds.ToArray();
        }

        /// <summary>
        /// Content is only checked for null, so a zero-length array passes this check. All
        /// validation runs before the document is saved.
        /// </summary>
        private PhraseDefinitionDTO CreatePhrase(string name, byte[] content, string description, int[] groupEnumIds)
        {
            AssertCanModifyPhraseSetup();

            name = ValidatePhraseName(name);

            if (content == null)
                throw new ValidationException(TC("Cannot create a phrase with empty content"));

            // The duplicate check uses the trimmed name returned by ValidatePhraseName, so "
            // Intro" clashes with an existing "Intro".
            if (definitionHandler.GetByName(name) != null)
                throw new ValidationException(TC("A phrase with the name {0} already exists", name));
            ValidateGroupEnumIds(groupEnumIds);

            logger.Info("Creating phrase " + name);
            // Clean content
            byte[] cleanedContent = cleaner.CleanPhraseDefinitionBeforeSaving(content);

            // Save document and get nodeId
            long phraseDocumentNodeId = SavePhraseDocument(name, cleanedContent);

            // Save metadata
            var phrase = definitionHandler.Create(
                name, 
                description,
                groupEnumIds,
                phraseDocumentNodeId);

            PrivaVia.Utility.DomainEvents.Raise(new PhraseDefinitionsChangedEvent());

            return GetDTO(phrase.Id);
        }

        /// <summary>
        /// Permissions are checked once here and again for each phrase inside the public methods
        /// called below.
        /// </summary>
        private ImportPhrasesResultDTO ImportPhrasesFromDocument(byte[] importFileContent)
        {
            AssertCanModifyPhraseSetup();

            logger.Info("Importing phrases");

            PhraseImportDocumentRepository repository = new PhraseImportDocumentRepository(importFileContent);

            var phrases = repository.Phrases;

            logger.Info($"Import-file contains {phrases.Count} phrases.");

            List<string> created = new List<string>();
            List<string> updated = new List<string>();
            int i = 1;
            foreach (var phrase in phrases)
            {
                logger.Debug($"Import: Handling phrase {phrase.Name} [{i} of {phrases.Count}]");
                // The lookup uses the name exactly as written in the file. A name that
                // CreateNewPhrase then rejects throws out of the loop and stops the import;
                // phrases handled before it stay created or updated.
                var existingPhrase = definitionHandler.GetByName(phrase.Name);

                string description = phrase.Description;
                // Unknown or inactive group titles are skipped silently instead of failing the
                // import.
                var groupIds = TranslateGroupTitlesToIds(phrase.GroupText).ToList();

                // A phrase name already present updates the existing phrase; otherwise a new one
                // is created. Each call goes through the public methods, so every phrase is
                // checked and raises its own change event.
                if (existingPhrase == null)
                {
                    var newPhrase = CreateNewPhrase(new CreateNewPhraseArgs
                    {
                        Name = phrase.Name,
                        Content = repository.GetPhraseDefinitionDocument(phrase),
                        Description = description,                        
                        GroupEnumIds = groupIds.ToArray()
                    });
                    // The recorded name is the stored, trimmed name from the returned DTO.
                    created.Add(newPhrase.Name);
                }
                else
                {
                    // Metadata is updated first, and its returned LastUpdated feeds the content
                    // edit; passing the old value would fail the concurrency check.
                    var updatedPhraseMetadata = EditPhraseMetadata(new EditPhraseMetadataArgs
                    {
                        Id = existingPhrase.Id,
                        PreviousVersionLastUpdated = existingPhrase.LastUpdated,
                        Description = description,
                        GroupEnumIds = groupIds.ToArray()
                    });

                    var updatedPhrase = EditPhraseContent(new EditPhraseContentArgs
                    {
                        Id = existingPhrase.Id,
                        PreviousVersionLastUpdated = updatedPhraseMetadata.LastUpdated,
                        Content = repository.GetPhraseDefinitionDocument(phrase)
                    });

                    updated.Add(updatedPhrase.Name);
                }

                ++i;
            }

            logger.Info($"Import finished. Created {created.Count} new phrases, updated {updated.Count} existing phrases.");
            // The count is the sum of both lists. A name that appears twice in the file is counted
            // twice: the first entry creates the phrase, and the second finds it by name and
            // updates it.
            return new ImportPhrasesResultDTO
            {
                NewPhrases = created,
                UpdatedPhrases = updated,
                NumberOfImportedPhrases = created.Count + updated.Count
            };
        }

        /// <summary>
        /// A lazy iterator, so the lookups run only when the result is enumerated; null or empty
        /// input yields no ids. Each trimmed title is looked up within the phrase administration
        /// group type.
        /// </summary>
        private IEnumerable<int> TranslateGroupTitlesToIds(string groupTitles)
        {
            if (!string.IsNullOrEmpty(groupTitles))
            {
                // Group titles may be separated by commas or semicolons; for example, "A; B,C"
                // gives the titles "A", "B" and "C".
                foreach (var groupTitle in groupTitles.Split(',', ';'))
                {
                    var trimmedTitle = groupTitle.Trim();
                    var groupEnum = enumTypeItemsHandler.GetItem(EnumTypeConstants.PhraseAdministrationGroupsEnumTypeId, trimmedTitle);
                    if(groupEnum == null || !groupEnum.Active)
                    {
                        logger.Info($"Skipping group {trimmedTitle} - unknown or inactive");
                        continue;
                    }
                    yield return groupEnum.Id;
                }
            }
        }

        /// <summary>
        /// Serves both FindPhraseDefinitionsInFile and ImportPhrasesFromUploadedFile, so an import
        /// can pass the hash of the file it inspected earlier.
        /// </summary>
        private byte[] GetContent(IUploadedFileInfo uploadFileInfo)
        {
            Condition.Requires(uploadFileInfo).IsNotNull();
            Condition.Requires(uploadFileInfo.UploadFileId).IsNotNull();

            var content = DocHandler.ReadUploadedContentFromGuid(uploadFileInfo.UploadFileId);
            if (content == null)
                throw new ApplicationException("Unable to find upload-file");

            // The hash check only runs when the caller supplied an MD5; a mismatch means the
            // uploaded file differs from the one that was inspected.
            if (uploadFileInfo.MD5 != null && MD5.CalculateByteArrayHash(content) != uploadFileInfo.MD5)
                throw new ValidationException(TC("The file was changed while importing phrases."));

            return content;
        }

        /// <summary>
        /// Templates are found by the phrase name, not by its id. No matching template means the
        /// method returns without throwing.
        /// </summary>
        private void CheckPhraseNotInUse(PhraseDefinition phrase)
        {
            logger.Debug("Check if phrase " + phrase.Name + " is in use");

            var templateService = new DocumentTemplateService();
            var templates = templateService.GetTemplateNodeIdsWherePhraseIsUsed(phrase.Name);

            // One template gives a single-line message; more give a list of at most 5 titles plus
            // the total count. For example, 7 templates list 5 titles and "used in 7 templates".
            if (templates.Count == 1)
            {
                var templateTitle = GetDocumentTemplateTitle(templates.First(), phrase.Name);
                throw new ValidationException(TC("The phrase {0} cannot be deleted because it is used in the document template '{1}'.", phrase.Name, templateTitle));
            }
            else if (templates.Count > 1)
            {
                var msg = new System.Text.StringBuilder();
                msg.AppendLine(TC("The phrase {0} cannot be deleted because it is used in the following document templates:", phrase.Name));
                // Each listed title is read with its own document lookup, so at most five lookups
                // are made however many templates use the phrase.
                foreach(var templateNodeId in templates.Take(5))
                {
                    msg.AppendLine(" - " + GetDocumentTemplateTitle(templateNodeId, phrase.Name));
                }

                if (templates.Count() > 5)
                {
                    msg.Append("(");
                    msg.Append(TC("The phrase is used in {0} templates", templates.Count()));
                    msg.Append(")");
                }
                throw new ValidationException(msg.ToString());
            }
        }

        private string GetDocumentTemplateTitle(long templateNodeId, string phraseName)
        {
            // A template named by the reference data that cannot be read is treated as an
            // inconsistency rather than skipped.
            var template = DocHandler.GetDocumentInfo(templateNodeId, -1, currentUser, true, "You do not have access to this document", false);
            if (template == null)
                throw new ApplicationException($"Unable to find template with NodeId {templateNodeId}. Data in DocumentTemplatePhraseReference claims it contains the phrase {phraseName}.");
            return template.Title;
        }
        #endregion
    }
}
