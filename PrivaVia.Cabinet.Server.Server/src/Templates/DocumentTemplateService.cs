/*
 * Manages document templates for the current user: creating them from uploaded content, replacing
 * their content with a new version, searching, deleting, and recording which phrases and merge
 * fields each template refers to. The constructor resolves the user once and gives it to both
 * reference handlers, and each operation passes that user to the document and template handlers.
 * Create and replace read the uploaded bytes by upload guid, store a document or a version, then
 * extract references from those bytes and save them for the template node. Delete removes the
 * document, raises the static change event and clears the stored references. Search gathers hits
 * from one location, from all templates, or from every location in the user's organization tree,
 * then keeps one entry per node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Linq;
using PrivaVia.OpenXml.Merge;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.Templates;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using CuttingEdge.Conditions;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    /// <summary>
    /// The user is captured once in the constructor and held in a readonly field, so an instance
    /// acts for that same user for its whole life.
    /// </summary>
    public class DocumentTemplateService
    {
        /// <summary>
        /// Localizer used for every user-facing validation and access message; placeholders such as
        /// {0} are filled from the extra arguments.
        /// </summary>
        private static LocalizeFormatDelegate @_ = FileLocalizer.Default.Localize;
        private static readonly ILog logger = LogManager.GetLogger(typeof(DocumentTemplateService));

        private readonly EsdhUserInfo CurrentUser;
        private readonly DocumentTemplatePhraseReferenceHandler PhraseReferenceHandler;
        private readonly DocumentTemplateFieldReferenceHandler FieldReferenceHandler;

        public DocumentTemplateService()
        {
            // Both reference handlers below get this same user, so reference reads and saves run
            // in the same user context as the rest of the service.
            this.CurrentUser = ObjectContainer.PrivaViaInstance.Resolve<Product.F2.Common.CurrentUser.ICurrentUserService>().Context.CurrentUserInfo;
            PhraseReferenceHandler = new DocumentTemplatePhraseReferenceHandler(this.CurrentUser);
            FieldReferenceHandler = new DocumentTemplateFieldReferenceHandler(this.CurrentUser);
        }

        /// <summary>
        /// Static, so it is shared by all instances and subscribers stay attached until removed; in
        /// this class only template deletion raises it.
        /// </summary>
        public static event TemplateDocsChangedEventHandler TemplateDocumentChanged;

        public Document CreateDocumentTemplate(CreateDocumentTemplateArgs args)
        {
            // Title and file extension are checked next, before any lookup or upload read, so bad
            // input fails without touching storage.
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.UploadGuid).IsNotNull();
            Condition.Requires(args.ContentMD5).IsNotNull();
            Condition.Requires(args.Location).IsNotNull();

            ValidateTitle(args.Title);
            ValidateFileExtension(args.FileExtension);

            // A null result means the node given as location is not a template location that can
            // be resolved for this user.
            TemplateLocation location = DocumentTemplateHandler.GetTemplateLocation(args.Location.NodeId, CurrentUser);
            if (location == null)
            {
                logger.Error($"Unknown template location, NodeId={args.Location.NodeId}");
                throw new ValidationException(@_("Unable to create new document template: unknown template location"));
            }

            AssertCanCreateTemplate(location);

            // The title is validated before trimming, then trimmed and capped at 255 characters;
            // e.g. "  Offer  " is stored as "Offer". The name is derived from that title with
            // characters invalid in file names removed.
            string title = args.Title.Trim().Truncate(255, "");
            string name = FileUtils.StripInvalidFileNameCharacters(title);
            logger.Info($"Creating new document template '{title}' in location '{location}'");
            Document document = new Document(CurrentUser.Username, CurrentUser.StaffId)
                {
                    Title = title,
                    Name = name,
                    FileExtension = args.FileExtension,
                    TemplateMergeEngine = args.MergeEngine
                };

            byte[] content = FileUtils.ReadUploadedContent(args.UploadGuid, DocHandlerAppSettings.UploadDir);
            // The returned node id is used to read the stored document back at the end.
            long nodeId = DocHandler.CreateDocument(document, content, args.ContentMD5, location.NodeId, CurrentUser, false, 0);

            // Runs only after the document is stored; extraction errors are logged inside and not
            // rethrown, so a template whose references cannot be read is still created.
            SaveTemplateReferencesInformation(document, content);

            // Returns a fresh read of the stored document, not the object built above.
            return DocHandler.GetDocumentInfo(nodeId, -1, CurrentUser, false, "You do not have access to this document");
        }

        /// <summary>
        /// The three search modes take precedence in order: a given location node, then all
        /// templates, then every location in the user's organization. If none applies because the
        /// user has no organization, the result is an empty list.
        /// </summary>
        public SearchForDocumentTemplatesResult SearchForDocumentTemplates(SearchForDocumentTemplatesArgs args)
        {
            var result = new SearchForDocumentTemplatesResult();

            var allDocuments = new List<FoundTemplateResult>();

            if (args.TemplateNodeIdToSearchIn.HasValue)
            {
                SearchForDocumentsUnderTemplateLocation(args.SearchText, args.TemplateNodeIdToSearchIn.Value, allDocuments);
            }
            else if (args.SearchInAllTemplates)
            {
                allDocuments.AddRange(DocumentTemplateHandler.SearchAmongstAllDocumentTemplatesWithAccessCheck(args.SearchText, CurrentUser));
            }
            else if (CurrentUser.OrganizationId.HasValue)
            {
                // Each location in the tree is searched on its own and all hits go into one list;
                // duplicates for the same node are collapsed afterwards.
                List<TemplateLocation> allTemplateLocations = DocumentTemplateHandler.GetTemplateLocationsTree(CurrentUser.OrganizationId.Value, true, CurrentUser);
                foreach (TemplateLocation templateLocation in allTemplateLocations)
                {
                    SearchForDocumentsUnderTemplateLocation(args.SearchText, templateLocation.NodeId, allDocuments);
                }
            }

            List<FoundTemplateResult> filteredDocuments = RemoveOldDocumentVersions(allDocuments);

            result.FoundTemplates = filteredDocuments;
            return result;
        }

        private void SearchForDocumentsUnderTemplateLocation(string searchText, long templateLocationNodeId,
            List<FoundTemplateResult> allDocuments)
        {
            allDocuments.AddRange(DocumentTemplateHandler.SearchForDocumentsUnderTemplateLocation(searchText,
                templateLocationNodeId, CurrentUser));
        }

        /// <summary>
        /// Will return the latest versions of the documents
        /// </summary>
        /// <param name="allDocuments"></param>
        /// <returns></returns>
        private static List<FoundTemplateResult> RemoveOldDocumentVersions(
            IEnumerable<FoundTemplateResult> allDocuments)
        {
            // Groups hits by node id and keeps the one with the highest version; e.g. hits (node
            // 7, v1), (node 7, v3), (node 9, v2) give (7, v3) and (9, v2). Groups come out in the
            // order their first hit appeared.
            return allDocuments.GroupBy(d => d.Document.NodeId)
                .Select(g => g.MaxBy((d1, d2) => d1.Document.Version.CompareTo(d2.Document.Version))).ToList();
        }

        /// <summary>
        /// Unlike the batch method, any failure here propagates to the caller.
        /// </summary>
        public void DeleteDocumentTemplate(DeleteDocumentTemplateArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.TemplateNodeId).IsGreaterThan(0);

            DeleteDocumentTemplate(args.TemplateNodeId);
        }

        /// <summary>
        /// Each id is tried on its own, so one failure does not stop the rest. Access failures
        /// report their user-facing message and other exceptions their raw message; the messages
        /// are not paired with the ids that caused them.
        /// </summary>
        public DeleteDocumentTemplatesResult DeleteDocumentTemplates(DeleteDocumentTemplatesArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.TemplateNodeIds).IsNotNull();

            var deletedTemplateNodeIds = new List<long>();
            var errorMessagesFromDeletingTemplates = new List<string>();

            foreach (long templateNodeId in args.TemplateNodeIds)
            {
                try
                {
                    DeleteDocumentTemplate(templateNodeId);
                    deletedTemplateNodeIds.Add(templateNodeId);
                }
                catch (AccessDeniedException ex)
                {
                    errorMessagesFromDeletingTemplates.Add(ex.MessageForUsers);
                }
                catch (Exception ex)
                {
                    errorMessagesFromDeletingTemplates.Add(ex.Message);
                }
            }

            return new DeleteDocumentTemplatesResult(deletedTemplateNodeIds, errorMessagesFromDeletingTemplates);
        }

        /// <summary>
        /// Adds a new version of an existing template; the title is not revalidated, only the file
        /// extension.
        /// </summary>
        public Document ReplaceDocumentTemplateContent(ReplaceDocumentTemplateContentArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.UploadGuid).IsNotNull();
            Condition.Requires(args.ContentMD5).IsNotNull();

            ValidateFileExtension(args.FileExtension);

            Document document = DocHandler.GetDocumentInfo(args.TemplateNodeId, -1, CurrentUser, false, "You do not have access to this document");
            if (document == null)
            {
                throw new ApplicationException($"Template with NodeId={args.TemplateNodeId} not found");
            }

            // The location is looked up from the template's own node, and the access check below
            // needs both the template and its location.
            TemplateLocation location = DocumentTemplateHandler.GetTemplateLocation(document.NodeId, CurrentUser);
            if (location == null)
            {
                throw new ApplicationException($"Unable to find template location for document template '{document.Title}' with NodeId={document.NodeId}");
            }

            logger.Info($"Replacing content of document template '{document.Title}' with NodeId={document.NodeId}");

            AssertCanReplaceTemplateContent(document, location);

            byte[] content = FileUtils.ReadUploadedContent(args.UploadGuid, DocHandlerAppSettings.UploadDir);

            // Author and filer become the current user with local time. The old version number
            // becomes the parent and the version is raised by one; e.g. version 3 becomes version
            // 4 with ParentVersion 3.
            document.AuthorTxt = this.CurrentUser.Username;
            document.AuthorDate = DateTime.Now;
            document.FiledBy = this.CurrentUser.StaffId;
            document.FiledDate = DateTime.Now;
            document.FileExtension = args.FileExtension;
            document.ParentVersion = document.Version;
            document.Version++;
            DocHandler.CreateDocumentVersion(document, content, args.ContentMD5, CurrentUser, false);

            // Overwrites the stored references with those found in the new content.
            SaveTemplateReferencesInformation(document, content);

            // Read back by node id to return the document with its new version.
            return DocHandler.GetDocumentInfo(args.TemplateNodeId, -1, CurrentUser, false, "You do not have access to this document");
        }

        public static void RaiseTemplateDocumentChanged()
        {
            // Raised with a null sender and empty arguments; does nothing when no handler is
            // attached.
            TemplateDocumentChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the references stored for the template, not ones extracted from its current
        /// content. The template is loaded first so a missing or inaccessible template raises an
        /// error instead of returning empty lists.
        /// </summary>
        public TemplateReferences GetTemplateReferences(long templateNodeId)
        {
            Condition.Requires(templateNodeId).IsGreaterThan(0);

            logger.Debug($"Reading reference-information for template with NodeId={templateNodeId}");

            Document document = DocHandler.GetDocumentInfo(templateNodeId, -1, CurrentUser, false, "You do not have access to this document");
            if (document == null)
            {
                throw new ApplicationException($"Template with NodeId={templateNodeId} not found");
            }

            var phrases = PhraseReferenceHandler.GetReferences(document.NodeId);
            var mergeFields = FieldReferenceHandler.GetReferences(document.NodeId);

            return new TemplateReferences(
                phraseNames: phrases.Select(p => p.PhraseName),
                mergeFieldNames: mergeFields.Select(f => f.MergeFieldName));
        }

        public bool IsPhraseUsedInDocumentTemplate(string phraseName)
        {
            Condition.Requires(phraseName).IsNotNullOrWhiteSpace();

            // The phrase name must be non-blank; the lookup is left to the phrase handler.
            return PhraseReferenceHandler.IsPhraseInUse(phraseName);
        }

        public List<long> GetTemplateNodeIdsWherePhraseIsUsed(string phraseName)
        {
            Condition.Requires(phraseName).IsNotNullOrWhiteSpace();

            return PhraseReferenceHandler.GetTemplateNodeIdsWherePhraseIsUsed(phraseName);
        }

        private void ValidateTitle(string title)
        {
            // Whitespace-only titles are rejected here, since trimming happens only after
            // validation.
            if (string.IsNullOrWhiteSpace(title))
            {
                throw new ValidationException(@_("The template must have a title."));
            }
            if (title.Contains("/"))
            {
                throw new ValidationException(@_("Forward slashes are not allowed in title"));
            }
        }

        private void ValidateFileExtension(string fileextension)
        {
            if (string.IsNullOrWhiteSpace(fileextension))
            {
                throw new ValidationException(@_("Please specify a filetype for the document template."));
            }
        }

        /// <summary>
        /// Decision order: a location marked not allowed refuses everyone, including template
        /// administrators; otherwise administrators may always change; otherwise Standard locations
        /// are refused, Personal locations allowed, and any other type needs the user to be in the
        /// location's organization.
        /// </summary>
        private bool AllowChangeAction(TemplateLocation location)
        {
            bool permitted = false;

            if (!location.Allowed)
            {
                permitted = false;
            }
            else if (this.CurrentUser.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.TemplateAdministrator))
            {
                permitted = true;
            }
            else
            {
                if (location.Type == TemplateLocation.LocationType.Standard)
                {
                    permitted = false;
                }
                else if (location.Type == TemplateLocation.LocationType.Personal)
                {
                    permitted = true;
                }
                else
                { // Unit
                    // Every location type other than Standard and Personal is handled as a unit
                    // location.
                    permitted = CurrentUser.IsInUnit(location.OrganizationId);
                }
            }

            return permitted;
        }

        /// <summary>
        /// Creation checks only the location, since no template document exists yet to check write
        /// access on.
        /// </summary>
        private void AssertCanCreateTemplate(TemplateLocation location)
        {
            if (!AllowChangeAction(location))
            {
                string message = @_("User with staffId {0} is not allowed to create a new template in the template location {1}, TemplateLocationNodeId={2}", CurrentUser.StaffId, location, location.NodeId);
                string userMessage = @_("You are not allowed to create a new template in the location {0}", location.ToString());
                // Two texts are built: a detailed one with staff id and node ids, and a shorter
                // one meant for the user, which the batch delete passes back.
                throw new AccessDeniedException(message, userMessage, false);
            }
        }

        private void AssertCanDeleteTemplate(Document template, TemplateLocation location)
        {
            // Requires write access on the template node and change permission on its location; if
            // write access fails, the location rule is not evaluated.
            if (!AccessHandler.AccessRightWrite(template.NodeId, CurrentUser) || !AllowChangeAction(location))
            {
                string message = @_("User with staffId {0} is not allowed to delete the template '{1}' from template location '{2}', TemplateNodeId={3}, TemplateLocationNodeId={4}", CurrentUser.StaffId, template.Title, location.ToString(), template.NodeId, location.NodeId);
                string userMessage = @_("You are not allowed to delete the template '{0}'", template.Title);
                throw new AccessDeniedException(message, userMessage, false);
            }
        }

        private void AssertCanReplaceTemplateContent(Document template, TemplateLocation location)
        {
            // Same rule as deletion, with messages worded for changing the template.
            if (!AccessHandler.AccessRightWrite(template.NodeId, CurrentUser) || !AllowChangeAction(location))
            {
                string message = @_("User with staffId {0} is not allowed to change the template '{1}' from template location '{2}', TemplateNodeId={3}, TemplateLocationNodeId={4}", CurrentUser.StaffId, template.Title, location.ToString(), template.NodeId, location.NodeId);
                string userMessage = @_("You are not allowed to change the template '{0}'", template.Title);
                throw new AccessDeniedException(message, userMessage, false);
            }
        }

        /// <summary>
        /// When the file type is not supported or extraction throws, both name lists stay null and
        /// are saved as such, the same call RemoveTemplateReferencesInformation makes, so
        /// references from an earlier version are not kept.
        /// </summary>
        private void SaveTemplateReferencesInformation(Document template, byte[] content)
        {
            IEnumerable<string> phraseNames = null;
            IEnumerable<string> mergeFieldNames = null;

            var templateExtractor = new WordTemplateReferenceExtractor();
            if (templateExtractor.IsFileTypeSupported(template.FileExtension))
            {
                try
                {
                    TemplateReferences refs = templateExtractor.GetReferences(content);
                    phraseNames = refs.PhraseNames;
                    mergeFieldNames = refs.MergeFieldNames;
                }
                catch (Exception ex)
                {
                    // Even if saving to template failed we don't want to fail because of that
                    logger.Error("Error when extracting info from template '" + template.Title + "'", ex);
                }
            }

            PhraseReferenceHandler.SaveReferences(template.NodeId, phraseNames);
            FieldReferenceHandler.SaveReferences(template.NodeId, mergeFieldNames);
        }

        private void DeleteDocumentTemplate(long templateNodeId)
        {
            // Order matters: load, find location, check access, delete, notify, clear references.
            // If any step throws, the later ones do not run.
            logger.Debug($"Deleting document template with NodeId={templateNodeId}");

            Document document = DocHandler.GetDocumentInfo(templateNodeId, -1, CurrentUser, false, "You do not have access to this document");
            if (document == null)
            {
                throw new ApplicationException($"Template with NodeId={templateNodeId} not found");
            }

            TemplateLocation location = DocumentTemplateHandler.GetTemplateLocation(document.NodeId, CurrentUser);
            if (location == null)
            {
                throw new ApplicationException($"Unable to find template location for document template '{document.Title}' with NodeId={document.NodeId}");
            }

            AssertCanDeleteTemplate(document, location);

            DocHandler.DeleteDocument(document.NodeId, CurrentUser);

            // The event fires before the references are cleared, so listeners run while the stored
            // references still exist.
            RaiseTemplateDocumentChanged();
            RemoveTemplateReferencesInformation(document.NodeId);
        }

        /// <summary>
        /// Saving null for both kinds is how this class drops a template's stored references.
        /// </summary>
        private void RemoveTemplateReferencesInformation(long templateNodeId)
        {
            PhraseReferenceHandler.SaveReferences(templateNodeId, null);
            FieldReferenceHandler.SaveReferences(templateNodeId, null);
        }
    }
}
