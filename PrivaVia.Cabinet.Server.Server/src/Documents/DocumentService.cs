/*
 * Serves document operations for the signed-in user: listing recent documents and dossier
 * attachments, opening Office Online (WOPI) view and edit sessions, building external links,
 * retaining or releasing versions, queueing PDF generation and merging data into existing
 * documents as new versions. The current user and the helper services are resolved again on every
 * property access, so no per-request state is kept on the instance. An Office edit request checks
 * write access, the dossier lock and current editors, and makes sure a working copy exists. Both
 * view and edit then pass the license, configuration, per-client and file-extension checks before
 * a WOPI action URL and token are built. Each public merge method hands a content-producing
 * delegate to one shared routine, which checks access and edit rights and then stores the result
 * as the next version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Product.F2.Common.TaskManagement;
using CuttingEdge.Conditions;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.Locking;
using PrivaVia.Cabinet.Server.Server.Preview;
using PrivaVia.Cabinet.Server.Server.Signatures;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Product.F2.Common.Localization;
using PrivaVia.Client;
using PrivaVia.OfficeOnline.Wopi;
using PrivaVia.OfficeOnline.Wopi.Models;
using PrivaVia.OfficeOnline.Wopi.Repositories;
using PrivaVia.OfficeOnline.Wopi.Utility;
using PrivaVia.PdfGenerator.Server;
using PrivaVia.PublicF2Service;
using PrivaVia.PublicF2Service.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.Documents
{
    public class DocumentService
    {
        /// <summary>
        /// One logger is shared by every instance; it records the technical reason behind the
        /// generic messages shown to users.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DocumentService));

        /// <summary>
        /// Localization delegate: a call such as _("text {0}", value) returns the localized,
        /// formatted string used in user-facing messages.
        /// </summary>
        private static LocalizeFormatDelegate _ =
            new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        /// <summary>
        /// Backing field for the lazily created discovery repository, shared by all instances once
        /// it has been built.
        /// </summary>
        private static DiscoveryRepository _discoveryRepository;

        private static DiscoveryRepository DiscoveryRepository
        {
            // Built on first use and then reused. The discovery URL is passed as a lambda, so the
            // setting is read whenever the repository invokes it, not when the repository is
            // constructed.
            get { return _discoveryRepository ?? ( _discoveryRepository = new DiscoveryRepository(
                    () => PreviewAppSettings.WopiDiscoveryUrl.Value, true)); }
        }

        protected ICurrentUserService CurrentUserService
        {
            // Resolved from the container on every access, not cached.
            get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); }
        }

        protected DossierService DossierService
        {
            // A new instance is returned on every access, so no state carries over between calls.
            get { return new DossierService(); }
        }

        protected WorkingDocumentHandler WorkingDocumentHandler
        {
            get { return new WorkingDocumentHandler(); }
        }

        protected LockEditorsService LockEditorService
        {
            get { return new LockEditorsService(); }
        }

        /// <summary>
        /// CurrentUser goes through this property to the resolved service, so every use of
        /// CurrentUser re-resolves the service and reads its context.
        /// </summary>
        protected ICurrentUserInformation CurrentUserInformation
        {
            get { return CurrentUserService.Context; }
        }

        private EsdhUserInfo CurrentUser
        {
            get { return CurrentUserInformation.CurrentUserInfo; }
        }

        /// <summary>
        /// Gets the documents side by side with an indicator if the current user has read them.
        /// </summary>
        /// <param name="args">The <see cref="LatestDocumentsSearchArgs" /> (see remarks).</param>
        /// <returns>
        /// The latest documents, each with a flag indicating if the current user has read them.
        /// </returns>
        public DocumentsSearchDTO GetLatestDocuments(LatestDocumentsSearchArgs args)
        {
            // A null args makes CuttingEdge.Conditions throw ArgumentNullException before any
            // lookup takes place.
            Condition.Requires(args, "args").IsNotNull();

            var documents = DocHandler.GetLatestDocuments(CurrentUser, args.MaxResults);
            return documents;
        }

        public List<DocHandler.DocumentWithContent> GetDossierAttachmentsOfType(long dossierNodeId, string fileExtension)
        {
            // Zero or a negative id throws ArgumentOutOfRangeException. The file extension is not
            // validated and must match the stored value exactly.
            Condition.Requires(dossierNodeId, "dossierNodeId")
                      .IsGreaterThan(0L);
            // Selects active documents whose node is a direct child of the dossier node and whose
            // extension equals the given one. Both values are bound as SQL parameters and are not
            // concatenated into the query text.
            var documents = DocHandler.GetDocumentsByWhereClause(@"[DocumentId] IN
(
  SELECT [Documents].[DocumentId]
    FROM [Documents]
    JOIN [Node]
      ON [Documents].[NodeId] = [Node].Id
    WHERE [Node].[parentid] = @dossierNodeId
      AND [Documents].[Active] = 1
      AND [Documents].[FileExtension] = @fileExtension
)", new[] { new SqlParameter("@dossierNodeId", dossierNodeId), new SqlParameter("@fileExtension", fileExtension) },
                true, false, CurrentUser);
            return documents;
        }

        public List<DocHandler.DocumentWithContent> GetXmlAttachments(long dossierNodeId)
        {
            // The extension includes the leading dot because it is compared as-is with the
            // FileExtension column.
            return GetDossierAttachmentsOfType(dossierNodeId, ".xml");
        }

        public GetOfficeFileResult GetOfficeFilePreview(GetOfficeFilePreviewArgs args)
        {
            // Viewing only runs the shared Office validations; unlike editing, there is no
            // write-access, dossier-lock or editor check.
            return GetOfficeFileHelper(args, WopiAction.View);
        }

        public GetOfficeFileResult GetOfficeFileForEdit(GetOfficeFileForEditArgs args)
        {
            // Write access is checked first, so a user without it never reaches the lock check or
            // working-copy creation.
            if (!AccessHandler.AccessRightWrite(args.DocumentNodeId, CurrentUser))
                throw new AccessDeniedException(
                    $"The user with staffId: '{CurrentUser.StaffId}' does not have write access to the document with nodeId: '{args.DocumentNodeId}'.",
                    "You do not have write access to the document.");

            var doc = DocHandler.GetDocumentInfo(args.DocumentNodeId, -1, CurrentUser, false,
                "You do not have access to this document");
            // The document's parent node is read as its dossier; if the dossier has its documents
            // locked, editing is refused.
            var dossier = new F2DossierHandler().Read(doc.parentId, false);
            if (dossier.DocumentsLocked)
                throw new AccessDeniedException(
                    $"The documents on the dossier with node id: '{dossier.NodeId}' is locked and can not be edited.",
                    "The documents on the dossier is locked and can not be edited.");

            // A non-null result is treated as a conflict. The first editor's name and start time
            // go into the log and the user message, and no working copy is created.
            var editors = LockEditorService.TryOfficeBeginEditFromNodeId(args.DocumentNodeId);
            if (editors != null)
            {
                var editor = editors.First();
                Logger.Error(
                    $"The document is being edited by '{editor.UserName} ({editor.UserId})' who started editing at '{editor.StartTime}'");

                throw new AccessDeniedException(_("The document is being edited by '{0}', who started editing on '{1}'.",
                        editor.UserName, editor.StartTime), false, true);
            }
            
            // The document read above is passed along, so the helper does not read it again. This
            // ensures a working copy exists before the edit URL is returned.
            CreateOfficeWorkingDocumentIfMissing(args.DocumentNodeId, doc);

            return GetOfficeFileHelper(args, WopiAction.Edit);
        }


        /// <summary>
        /// Returns the latest working document for the node that carries the WOPI host name. If
        /// there is none, a new one is created from the stored document content. The optional
        /// document parameter saves a second read when the caller already has it.
        /// </summary>
        public WorkingDocumentInfo CreateOfficeWorkingDocumentIfMissing(long documentNodeId, Document document = null)
        {
            var workingDocument = WorkingDocumentHandler.GetLastWorkingDocumentWithHostName(documentNodeId,
                WopiHelper.WopiWorkingDocumentHostName);
            if (workingDocument == null)
            {
                Logger.Debug(
                    $"We could not find a Working document with nodeId: {documentNodeId} and HostName: {WopiHelper.WopiWorkingDocumentHostName}, a new one will be created instead.");

                // If no document was supplied, it is read with an access check, and a user without
                // access gets the given message.
                var doc = document ?? DocHandler.GetDocumentInfo(documentNodeId, -1, CurrentUser, false, "You do not have access to this document");
                var content = DocHandler.GetDocumentContent(doc.DocumentId, new DBHandler());

                // The new working copy takes the title with extension, the MD5, the WOPI host
                // name, the current time, the node id, the version and the current content.
                workingDocument = WorkingDocumentHandler.Create(doc.TitleWithFileExtension, null, doc.Md5,
                    WopiHelper.WopiWorkingDocumentHostName, DateTimeUtility.GetPrivaViaNow(), doc.NodeId,
                    doc.Version, content);
            }

            return workingDocument;
        }

        /// <summary>
        /// Failed dossier-access and dossier-match checks are reported through ErrorMessage on the
        /// result rather than thrown, and Link stays unset.
        /// </summary>
        public GetExternalDocumentLinkResult GetExternalDocumentLink(GetExternalDocumentLinkArgs args)
        {
            var result = new GetExternalDocumentLinkResult();
            var accessResult = DossierService.VerifyExternalDocumentLinkAccessToDossier(args.DossierNodeId);
            if (!accessResult.Can)
            {
                result.ErrorMessage = accessResult.Message;
                return result;
            }
            var doc = DocHandler.GetDocumentInfo(args.DocumentNodeId, -1, CurrentUser, false,
                "You do not have access to this document");
            var dossier = new F2DossierHandler().Read(doc.parentId, false);
            // The document must sit directly under the requested dossier. For example, a document
            // under dossier 10 requested with DossierNodeId 11 returns an error and no link. A
            // missing dossier is rejected the same way.
            if (dossier == null || dossier.NodeId != args.DossierNodeId)
            {
                result.ErrorMessage = _("The document chosen does not correspond to the dossier");
                return result;
            }
            // The link is built from the public service URL, the document node id, the document
            // API URL and the token secret setting.
            result.Link = PublicF2ServiceUtility.CreateExternalLink(
                PublicF2ServiceAppSettings.PublicF2ServiceURL.Value,
                args.DocumentNodeId,
                PublicF2ServiceAppSettings.PublicF2ServiceDocumentApiURL.Value,
                PublicF2ServiceAppSettings.ExternalDocumentLinkTokenSecret.Value);
            return result;
        }

        /// <summary>
        /// Gets the versions of a document
        /// </summary>
        public GetDocumentVersionInfosResult GetGetDocumentVersionInfos(GetDocumentVersionInfosArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            // The method and handler names are used as declared; the result wraps the version list
            // of the document node.
            var result = new GetDocumentVersionInfosResult(DocHandler.GetGetDocumentVersionInfos(args.DocumentNodeId));
            return result;
        }

        public GetDocumentVersionInfosResult RetainDocumentVersion(RetainDocumentVersionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            // The version list is read again after retaining, so the caller gets the state after
            // the change. Release below follows the same pattern.
            DocHandler.RetainDocument(args.DocumentNodeId, args.Version, args.Comment);

            var result = new GetDocumentVersionInfosResult(DocHandler.GetGetDocumentVersionInfos(args.DocumentNodeId));
            return result;
        }
        public GetDocumentVersionInfosResult ReleaseDocumentVersion(ReleaseDocumentVersionArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            DocHandler.ReleaseDocument(args.DocumentNodeId, args.Version);

            var result = new GetDocumentVersionInfosResult(DocHandler.GetGetDocumentVersionInfos(args.DocumentNodeId));
            return result;
        }

        public void QueueDossierDocumentForPDFGeneration(long dossierNodeId, int priority = 0, bool forceNewTransformation = false)
        {
            // If the dossier has no dossier document, nothing is queued and no error is raised.
            var document = GetDossierDocument(dossierNodeId);
            if (document != null)
                QueueDocumentForPDFGeneration(document.DocumentId, priority, forceNewTransformation);
        }
        
        public void QueueDocumentForPDFGeneration(long documentId, int priority = 0, bool forceNewTransformation = false)
        {
            // Priority and the force flag are passed straight through to the queue handler.
            PdfQueueHandler.QueueDocument(documentId, priority, forceNewtransformation: forceNewTransformation);
        }

        public Document GetDossierDocument(long dossierNodeId)
        {
            return GetDocumentByType(dossierNodeId, F2DocumentType.DossierDocument);
        }

        public Document GetDocumentByType(long dossierNodeId, F2DocumentType documentType)
        {
            // The dossier node id is used as the parent; the child document of the requested F2
            // type is returned for the current user.
            return DocHandler.GetChildDocumentByF2DocumentType(dossierNodeId, documentType, CurrentUser);
        }

        public void UpdateShowInCompatibilityMode(UpdateShowInCompatibilityModeArgs args)
        {
            // Lookup by DocumentId only yields the node id. The document is then read again by
            // node id with the access check, and that second copy is the one that gets updated.
            var document = DocHandler.GetDocumentInfoByDocumentId(args.DocumentId,  CurrentUser);

            if (document == null)
                throw new MissingResourceException();

            document = DocHandler.GetDocumentInfo(document.NodeId, -1, CurrentUser, false,
                "You do not have access to this document");
            if (document == null)
                throw new MissingResourceException();

            // Only the compatibility-mode flag is changed before the reloaded document is saved.
            document.ShowInCompatibilityMode = args.ShowInCompatibilityMode;
            DocHandler.UpdateDocument(document, false, CurrentUser);
        }
        
        /// <summary>
        /// Shared merge routine. It checks read access on the dossier, refuses while anyone is
        /// editing, builds the new content through the delegate, and confirms the document belongs
        /// to the dossier and that the dossier allows edits. Only then is a new version written.
        /// The delegate runs before the dossier-match and edit-right checks, so its work is done
        /// even when those checks later throw.
        /// </summary>
        private void MergeExistingDocument(long documentNodeId, long dossierNodeId, Func<Document, DocHandler.DocumentWithContent> documentCreator)
        {
            if (!AccessHandler.AccessRightRead(dossierNodeId, CurrentUser.StaffId))
                throw new AccessDeniedException("No access to the document's dossier");

            if (new DocumentEditorsService().GetAllDocumentEditors(documentNodeId).Any())
                throw new ValidationException("The document is currently being edited");

            var document = DocHandler.GetDocumentInfo(documentNodeId, -1, CurrentUser, false,
                "You do not have access to this document");

            var documentWithContent = documentCreator(document);

            var dossier = new F2DossierHandler().Read(document.parentId);

            if (dossier.NodeId != dossierNodeId)
                throw new ValidationException("The document chosen does not correspond to the dossier");

            var accessResult = new ServerDossierBusinessLogic(dossier).CanEditDocumentsWithResult(false);
            accessResult.ThrowIfCannot();

            // Filing data and the MD5 come from the generated document. The version is then
            // bumped, so version 3 becomes ParentVersion 3 and Version 4.
            document.FiledBy = documentWithContent.Document.FiledBy;
            document.FiledDate = documentWithContent.Document.FiledDate;
            document.ParentVersion = document.Version;
            document.Version++;
            document.Md5 = documentWithContent.Document.Md5;
            DocHandler.CreateDocumentVersion(document, documentWithContent.Content, documentWithContent.Md5, CurrentUser);
        }

        public void MergeSignaturesInExistingDocument(long documentNodeId, long dossierNodeId)
        {
            // The license and the setting are checked before any document work. A missing license
            // throws ApplicationException, and a disabled setting throws ValidationException.
            var licenseInformation = ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>().LicenseInformation;
            if (!licenseInformation.SignatureMergingLicensed)
                throw new ApplicationException("No F2 license for signature merging");
            if (SignatureAppSettings.DisableManualSignatureMerging.Value)
                throw new ValidationException("Manual signature merging has been disabled");

            // New content is created from the existing document used as a template, with no
            // dossier connection.
            MergeExistingDocument(documentNodeId, dossierNodeId,
                existingDocument => DocHandler.CreateDocumentFromTemplateWithoutDossierConnection(existingDocument.Title,
                    existingDocument.NodeId, CurrentUser, null));
        }

        public void PostMergeAllExistingDocumentsOnDossier(long dossierNodeId)
        {
            var documentMergeHelper = new DocumentMergeHelper();
            var subnodes = new F2DossierHandler().GetSubNodesForF2Dossier(dossierNodeId, false);
            // Only document subnodes whose extension the default merge engine supports are
            // selected.
            var documents = subnodes.Where(
                s => s.IsDocument && documentMergeHelper.FileExtensionSupported(s.Document.FileExtension, TemplateMergeEngineType.Default));

            foreach (var document in documents)
            {
                // Each document goes through the full checks of PostMergeExistingDocument. If one
                // throws, the remaining documents are not processed.
                PostMergeExistingDocument(document.Document.NodeId, dossierNodeId);
            }
        }

        public void PostMergeExistingDocument(long documentNodeId, long dossierNodeId)
        {
            // Builds the merge data: every key from the dossier extractor gets the post-merge
            // prefix. With prefix "post_", the key "Title" becomes "post_Title". If the dossier is
            // null, only the prefixed "today" entry is returned.
            Func<F2Dossier, RecordScopeSpecifier, Hashtable> mergeInfo = (dossier, recordScopeSpecifier) =>
            {
                var mergeData = new Hashtable();

                if (dossier != null)
                {
                    mergeData = new DossierMergeDataExtractor().ExtractMergeData(dossier,
                        includeDocumentsMergeData: true,
                        recordScopeSpecifier: recordScopeSpecifier);
                }

                var data = new Hashtable();

                foreach (var key in mergeData.Keys)
                {
                    data[MergeFieldAppSettings.PostMergePrefix.Value + key] = mergeData[key];
                }

                // The prefixed "today" entry holds today's date with no time part.
                data[MergeFieldAppSettings.PostMergePrefix.Value + "today"] = DateTime.Today;

                return data;
            };

            // Merge errors in the template are ignored through the chosen error-handling mode, so
            // the routine still saves a version.
            MergeExistingDocument(documentNodeId, dossierNodeId,
                existingDocument => DocHandler.MergeDocumentFromTemplate(dossierNodeId, existingDocument.Title, existingDocument.NodeId,
                    CurrentUser, preMergeFunctionNoThrow: mergeInfo,
                    errorHandling: DocHandler.TemplateMergeErrorHandlingType.Ignore));
        }

        private GetOfficeFileResult GetOfficeFileHelper(GetOfficeFileArgs args, WopiAction action)
        {
            // Client and configuration checks run before the document is read. The extension check
            // needs the document, so it comes after the read.
            ValidateOfficeUse(args.Client, action);

            var doc = DocHandler.GetDocumentInfo(args.DocumentNodeId, args.Version, CurrentUser, false, "You do not have access to this document");

            ValidateOfficeSupportedExtensions(doc.FileExtension, action);

            return ConstructOfficeFileResult(action, doc.NodeId, doc.FileExtensionWithoutDot);
        }

        private void ValidateOfficeUse(ClientEnum client, WopiAction action)
        {
            // Every configuration failure shows this same message to the user; only the log says
            // which check failed.
            var errorMsg = _("Office documents can not be used in the client, since it has not been setup correctly.");
            if (!new LicenseService().LicenseInformation.OfficeOnlineIntegrationLicensed)
            {
                Logger.Error("The office online integration license is missing.");
                throw new ValidationException(errorMsg);
            }

            if (!PreviewAppSettings.AssertValidWopiConfiguration())
                throw new ValidationException(errorMsg);

            // Clients other than Desktop and F2D2 skip the per-client setting checks and need only
            // the license and WOPI configuration.
            if (client.Equals(ClientEnum.Desktop))
                ValidateOfficeInDesktop(action, errorMsg);
            else if (client.Equals(ClientEnum.F2D2))
                ValidateOfficeInF2D2(action, errorMsg);
        }

        private void ValidateOfficeInDesktop(WopiAction action, string errorMsg)
        {
            // Each client has its own setting for each action, so editing can be turned off while
            // preview stays enabled.
            if (action == WopiAction.Edit && !DocumentsAppSettings.OfficeOnlineToEditDocumentsInDesktopEnabled.Value)
                ThrowDBAppSettingNotEnabledException(
                    DocumentsAppSettings.OfficeOnlineToEditDocumentsInDesktopEnabled.AppSettingKey, errorMsg);
            if (action == WopiAction.View && !DocumentsAppSettings.OfficeOnlineForPreviewInDesktopEnabled.Value)
                ThrowDBAppSettingNotEnabledException(
                    DocumentsAppSettings.OfficeOnlineForPreviewInDesktopEnabled.AppSettingKey, errorMsg);
        }

        private void ValidateOfficeInF2D2(WopiAction action, string errorMsg)
        {
            if (action == WopiAction.Edit && !DocumentsAppSettings.OfficeOnlineToEditDocumentsInF2D2Enabled.Value)
                ThrowDBAppSettingNotEnabledException(
                    DocumentsAppSettings.OfficeOnlineToEditDocumentsInF2D2Enabled.AppSettingKey, errorMsg);
            if (action == WopiAction.View && !DocumentsAppSettings.OfficeOnlineForPreviewInF2D2Enabled.Value)
                ThrowDBAppSettingNotEnabledException(DocumentsAppSettings.OfficeOnlineForPreviewInF2D2Enabled.AppSettingKey,
                    errorMsg);
        }

        /// <summary>
        /// The setting key is written to the log, while the user sees only the generic message.
        /// </summary>
        private void ThrowDBAppSettingNotEnabledException(string appSettingKey, string errorMsg)
        {
            Logger.Error("The DBAppSetting with name: '" + appSettingKey + "' needs to be enabled.");
            throw new ValidationException(errorMsg);
        }

        /// <summary>
        /// View and edit check separate extension lists, so an extension can be previewable but not
        /// editable.
        /// </summary>
        private void ValidateOfficeSupportedExtensions(string fileExtension, WopiAction action)
        {
            if (action == WopiAction.View && !PreviewAppSettings.WebViewAsOfficePreviewSupportedExtensions.Value.Contains(fileExtension))
            {
                Logger.Error($"The file extension: '{fileExtension}' is not specified in DBAppSetting with name: '{PreviewAppSettings.WebViewAsOfficePreviewSupportedExtensions.AppSettingKey}'");
                throw new ValidationException(_("Documents with file extension: '{0}' can not be shown.", fileExtension));
            }

            if (action == WopiAction.Edit && !DocumentsAppSettings.OfficeOnlineToEditDocumentsSupportedExtensions.Value.Contains(fileExtension))
            {
                Logger.Error($"The file extension: '{fileExtension}' is not specified in DBAppSetting with name: '{DocumentsAppSettings.OfficeOnlineToEditDocumentsSupportedExtensions.AppSettingKey}'");
                throw new ValidationException(_("Documents with file extension: '{0}' can not be edited.", fileExtension));
            }
        }

        private GetOfficeFileResult ConstructOfficeFileResult(WopiAction action, long documentNodeId, string fileExtensionWithoutDot)
        {
            // Discovery uses the extension without a dot, for example "docx".
            var discoveryUrls = DiscoveryRepository.LookupExtension(fileExtensionWithoutDot);
            // The model is built from the discovery URLs, node id, user login, token key, action
            // and token lifetime in minutes.
            var model = WopiViewer.GetWopiModel(discoveryUrls, documentNodeId, CurrentUser.Login,
                PreviewAppSettings.WopiCommunicationTokenKey.Value, action, PreviewAppSettings.WopiCommunicationTokenLifetimeMinutes.Value, 
                PreviewAppSettings.WopiHostBaseUrlFixTrailingSlash);

            // Only the action URL, the access token and its time-to-live are returned to the
            // client.
            return new GetOfficeFileResult(model.ActionUrl, model.AccessToken, model.AccessTokenTtl);
        }

        #region Simple document search

        public List<SimpleDocument> SimpleDocumentSearch(string searchtext, int numbersToFetch)
        {
            // A new handler is created for each search; the text and the result count are passed
            // through unchanged.
            var documentHandler = new DocumentsHandler();
            var documents = documentHandler.SimpleDocumentSearch(searchtext, numbersToFetch);
            return documents;
        }

        #endregion
    }
}
