using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// Creates, updates and deletes documents for the current user. Each public action runs its
    /// checks first and returns a result object; it throws none of the access exceptions it
    /// catches. Passing preview=true runs the same checks without writing anything.
    /// </summary>
    public class F2DocumentHandlingFactory
    {
        private static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger(typeof(F2DocumentHandlingFactory));

        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Resolved from the container on every access, so the user context is read afresh for each
        /// request.
        /// </summary>
        public ICurrentUserService CurrentUserService => PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation
        {
            get { return CurrentUserService.Context; }
        }

        private EsdhUserInfo CurrentUserInfo
        {
            get { return CurrentUserInformation.CurrentUserInfo; }
        }

        protected F2DossierHandler F2DossierHandler { get; set; }

        public F2DocumentHandlingFactory()

        {
            this.F2DossierHandler = new F2DossierHandler();
        }

        private class DocumentLockedResult
        {
            public bool Error { get; private set; }
            public string ErrorMessage { get; private set; }

            public DocumentLockedResult(string errorMessage)
            {
                Error = true;
                ErrorMessage = errorMessage;
            }

            public DocumentLockedResult() { }
        }

        /// <summary>
        /// Returns an error result if any concurrent editor is registered under the key "doc-" +
        /// nodeId, and the message names the first editor and the start time. With no editors,
        /// Error stays false and ErrorMessage stays null. The key is built from whatever node id is
        /// passed in, and the callers pass a dossier node id.
        /// </summary>
        private DocumentLockedResult DossierLocked(long nodeId, string potentialErrorMessage)
        {
            List<F2ConcurrentEditorInfo> editors = DocumentEditorsHandler.GetDocumentEditors("doc-" + nodeId, CurrentUserInfo);
            if (editors.Count > 0)
                return new DocumentLockedResult(_(potentialErrorMessage, editors[0].UserName, editors[0].StartTime.ToDefaultDateTimeString()));
            return new DocumentLockedResult();
        }

        /// <summary>
        /// Provides information on the result of executing a document action
        /// </summary>
        public class DocumentActionResultBase
        {
            /// <summary>
            /// Flag set to true if the action results in an error
            /// </summary>
            public bool Error { get; set; }
            /// <summary>
            /// Flag set to true if NewVersionWarningConfirmaionRequired could be real
            /// </summary>
            public bool NewVersionWarningConfirmationRequired { get; set; }
            /// <summary>
            /// Help flag to determine if the user should be prompted with a newVersionWarningConfirmaionRequired. This is set when you batch update documents on the technical level
            /// </summary>
            public bool NewVersionRequired { get; set; }
            /// <summary>
            /// Potential error messages
            /// </summary>
            public string[] ErrorMessages { get; set; }
            /// <summary>
            /// Potential warning message
            /// </summary>
            public string NewVersionWarningMessage { get; set; }
            /// <summary>
            /// A flag telling us wether a new dossier version was created or not
            /// </summary>
            public bool NewDossierVersionCreated { get; set; }
        }

        /// <summary>
        /// Provides information on the result of executing a document action
        /// </summary>
        public class DocumentActionResult: DocumentActionResultBase
        {
            /// <summary>
            /// Flag set to true if the invalid file warning response could be real
            /// </summary>
            public bool FileValidationWarningConfirmationRequired { get; set; }
            /// <summary>
            /// Potential invalid file warning messages
            /// </summary>
            public string[] FileValidationWarningMessages { get; set; }
        }

        public class CreateDocumentResult : DocumentActionResult
        {
            /// <summary>
            /// Flag set to true if the action resulted in a document being created
            /// </summary>
            public bool DocumentCreated { get; set; }

            /// <summary>
            /// The created documents (if any) NodeId
            /// </summary>
            public long DocumentNodeId { get; set; }
        }

        public class UpdateDocumentResult : DocumentActionResult
        {
            /// <summary>
            /// Flag set to true if the action resulted in a document being updated
            /// </summary>
            public bool DocumentUpdated { get; set; }
        }

        public class DeleteDocumentResult : DocumentActionResultBase
        {
            /// <summary>
            /// Flag set to true if the action resulted in a document being deleted
            /// </summary>
            public bool DocumentDeleted { get; set; }
        }

        /// <summary>
        /// Builds the document record and stores it below parentNode. Title starts out equal to
        /// name. The argument order must match DocHandler.CreateDocument, so edit the positional
        /// bool flags only against that signature.
        /// </summary>
        private long CreateDocument(string name, string fileExtension, byte[] content, string md5,
            long parentNode, OutputManagerTemplateType outputManagerTemplateType, NodeHandler.DocumentInsertPosition documentInsertPosition, string contentDispotition, string contentId,
            string documentDescription)
        {
            string title = name;
            Document document = new Document
            {
                Name = name,
                Title = title,
                FileExtension = fileExtension,
                parentId = parentNode,
                AuthorDate = DateTime.Now,
                AuthorTxt = CurrentUserInfo.Username,
                OutputManagerTemplateType = outputManagerTemplateType,
                ContentDisposition = contentDispotition,
                ContentId = contentId,
                DocumentDescription = documentDescription
            };

            return DocHandler.CreateDocument(document, content, md5, parentNode, CurrentUserInfo, false, 0, true, false, documentInsertPosition, false, false, true, false);
        }

        /// <summary>
        /// Changes the passed document in place before it is saved, so the caller's instance keeps
        /// the new values even if the save fails. For example, Version 3 becomes 4 and
        /// ParentVersion becomes 3. The short cast wraps around if Version is already
        /// short.MaxValue.
        /// </summary>
        public bool CreateDocumentVersion(Document document, string fileExtension, string md5, string fileName, long size, byte[] content)
        {
            document.AuthorDate = DateTime.Now;
            document.AuthorTxt = CurrentUserInfo.Username;
            document.FiledBy = CurrentUserInfo.StaffId;
            document.FiledDate = DateTime.Now;
            document.FileExtension = fileExtension;
            document.Md5 = md5;
            document.Title = fileName;
            document.Size = size;
            // ParentVersion must be set before Version is incremented, so it records the old
            // number.
            document.ParentVersion = document.Version;
            document.Version = (short)(document.Version + 1);

            return DocHandler.CreateDocumentVersion(document, content, md5, CurrentUserInfo, false, false, false);
        }

        /// <summary>
        /// Checks if we can create a document before actual data upload
        /// </summary>
        /// <param name="fileName">Name of file that will be uploaded</param>
        /// <param name="fileExtension">Name of file that will be uploaded, null if easily accessible via fileName. Kept for compatibility reasons.</param>
        /// <param name="size">Size of the file that will be uploaded</param>
        /// <param name="clientIPs"></param>
        /// <param name="parentNode">NodeId of the node that the document should be added to</param>
        /// <returns></returns>
        public CreateDocumentResult CanCreateDocument(string fileName, string fileExtension, long size, string clientIPs, long? parentNode)
        {
            // If we have not been provided with a file extension, resolve it (kept for compatibility). Strange that it is done here and not later.
            fileExtension = fileExtension == null ? Path.GetExtension(fileName) : fileExtension;
		    
            // Runs in preview, so no content, md5 or write is needed. parentNode may be null here,
            // and then only file validation runs.
            return CreateDocument(fileName, fileExtension, size, null, null, parentNode, clientIPs, true, false, false, false, true, OutputManagerTemplateType.None, NodeHandler.DocumentInsertPosition.Top,
                 null, null, null);
        }

        /// <summary>
        /// All checks are gathered into one result rather than stopping at the first failure, so
        /// the caller sees every error at once. A document is created only when it is not a
        /// preview, there is no error and no confirmation is pending.
        /// </summary>
        public CreateDocumentResult CreateDocument(string fileName, string fileExtension, long size, byte[] content, string md5, long? parentNode, string clientIPs, bool preview = false,
            bool createNewDossierVersion = false, bool newVersionWarningConfirmed = false, bool fileValidationWarningConfirmed = false, bool stripExtensionFromFilename = true,
            OutputManagerTemplateType outputManagerTemplateType = OutputManagerTemplateType.None, NodeHandler.DocumentInsertPosition documentInsertPosition = NodeHandler.DocumentInsertPosition.Top,
            string contentDisposition = null,
            string contentId = null,
            string documentDescription = null)
        {
            // Outside preview, a missing extension, content, md5 or parent fails at once. These
            // messages are not localized.
            if (!preview && string.IsNullOrWhiteSpace(fileExtension))
            {
                return new CreateDocumentResult { Error = true, ErrorMessages = new[] { "CreateDocument should not be called without file extension when not in preview" } };
            }
            if (!preview && content == null)
            {
                return new CreateDocumentResult { Error = true, ErrorMessages = new[] { "CreateDocument should not be called without content when not in preview" } };
            }
            if (!preview && string.IsNullOrWhiteSpace(md5))
            {
                return new CreateDocumentResult { Error = true, ErrorMessages = new[] { "CreateDocument should not be called without md5 when not in preview" } };
            }
            if (!preview && !parentNode.HasValue)
            {
                return new CreateDocumentResult { Error = true, ErrorMessages = new[] { "CreateDocument should only be called without parentNode when in preview" } };
            }
            // -1 appears in the log only; it stands for "no parent" in preview.
            logger.DebugFormat("Create document {0} below {1}", fileName, parentNode.HasValue ? parentNode.Value : -1);

            // With stripExtensionFromFilename, "report.pdf" becomes the name "report".
            string name = stripExtensionFromFilename ? Path.GetFileNameWithoutExtension(fileName) : fileName;

            // Create return object
            CreateDocumentResult res = new CreateDocumentResult();

            // Used to hold all potential error messages
            List<string> errorMessages = new List<string>();

            // Parent node should usually be present. If not, we are only previewing
            if (parentNode.HasValue)
            {
                // The lock check and the access check both run, so both messages can be returned
                // together.
                var dossierLockedResult = DossierLocked(parentNode.Value, "You can not add a document to this dossier, the dossier har been locked by {0} at {1}");
                if (dossierLockedResult.Error)
                {
                    res.Error = true;
                    errorMessages.Add(dossierLockedResult.ErrorMessage);
                }

                if (!AccessHandler.AccessRightAdminSubnodes(parentNode.Value, CurrentUserInfo, null))
                {
                    res.Error = true;
                    errorMessages.Add(_("You do not have access rights to create this document"));
                }
            }

            // Check if the file is ok
            var checkUploadResult = DocHandler.ValidateFileUpload(fileName, fileExtension, size, clientIPs, false, CurrentUserInfo);
            if (checkUploadResult.Error)
            {
                res.Error = true;
                errorMessages.AddRange(checkUploadResult.ErrorMessages);
            }

            // The warning is reported even if errors were also found, so the client can show both.
            if (!fileValidationWarningConfirmed && checkUploadResult.Warning)
            {
                res.FileValidationWarningConfirmationRequired = true;
                res.FileValidationWarningMessages = checkUploadResult.WarningMessages;
            }

            // Parent node should usually be present. If not, we are only previewing
            if (parentNode.HasValue)
            {
                // Only AccessDeniedException is caught here. Any other exception from reading the
                // dossier or creating the document reaches the caller.
                try
                {
                    // NOTE!!! We are using ProtectedRead as opposed to just Read in the code below. Is ANY other access to the dossier required?
                    // Also in case the dossier is used to create the document below - should it really be CanEdit? maybe CanRead or something should be used
                    F2Dossier dossier = this.F2DossierHandler.ProtectedRead(parentNode.Value, true);

                    // A new-version decision is considered only when the dossier is editable.
                    // Otherwise creation goes down the else branch without a version prompt.
                    if (dossier.CanEdit() && (createNewDossierVersion || dossier.CreateNewVersionOnDocumentChanged(UserHandler.GetUserId(CurrentUserInfo), CurrentUserInfo.StaffId, CurrentUserInfo.StaffId)))
                    {
                        // What are the chances that a user has concurrent accesses to the same dossier from multiple browser sessions?
                        // Shouldn't we always create new versions in this case? Or even better, not at all since we are doing nothing wrong?
                        if (!newVersionWarningConfirmed)
                        {
                            // This branch sets NewVersionWarningConfirmationRequired itself, so
                            // nothing is created on this call. The client must call again with
                            // newVersionWarningConfirmed=true.
                            res.NewVersionWarningConfirmationRequired = true;
                            res.NewVersionWarningMessage =
                                _("You are uploading the document {0}, which will belong to the dossier '{1}'.\nAs the most recent change to the dossier was made by another user, do you want a new version of the dossier to be created prior to saving your changes?",
                                    fileName, dossier.Title);
                        }
                        else
                        {
                            // Here NewVersionWarningConfirmationRequired is always false, but a
                            // pending file-validation warning still blocks creation.
                            if (!preview && !res.Error && !res.FileValidationWarningConfirmationRequired && !res.NewVersionWarningConfirmationRequired)
                            {
                                // A new dossier version is made only when the caller asked for it
                                // explicitly. Having just confirmed the warning, without that
                                // request, creates the document in the current version.
                                if (createNewDossierVersion)
                                {
                                    // The dossier version is made before the document, so if
                                    // document creation then throws, the new version remains.
                                    this.F2DossierHandler.NewDossierVersionBeforeDocumentUpdate(parentNode.Value);
                                    res.NewDossierVersionCreated = true;
                                }

                                long nodeId = CreateDocument(name, fileExtension, content, md5, parentNode.Value, outputManagerTemplateType, documentInsertPosition,
                                    contentDisposition, contentId, documentDescription);
                                res.DocumentNodeId = nodeId;
                                res.DocumentCreated = true;
                            }
                        }
                    }
                    else
                    {
                        if (!preview && !res.Error && !res.FileValidationWarningConfirmationRequired && !res.NewVersionWarningConfirmationRequired)
                        {
                            long nodeId = CreateDocument(name, fileExtension, content, md5, parentNode.Value, outputManagerTemplateType, documentInsertPosition,
                                contentDisposition, contentId, documentDescription);
                            res.DocumentNodeId = nodeId;
                            res.DocumentCreated = true;
                        }
                    }
                }
                catch (AccessDeniedException ade)
                {
                    res.Error = true;
                    errorMessages.Add(ade.Message);
                }
            }

            res.ErrorMessages = errorMessages.ToArray();
            return res;
        }

        /// <summary>
        /// Checks if we can update documents before actual data upload
        /// </summary>
        /// <param name="documentNodeId">The NodeId of the document to update</param>
        /// <param name="fileName">Name of file that will be uploaded</param>
        /// <param name="size">Size of the file that will be uploaded</param>
        /// <param name="clientIPs"></param>
        /// <returns>The result of trying to update the document</returns>
        public UpdateDocumentResult CanUpdateDocument(long documentNodeId, string fileName, long size, string clientIPs)
        {
            // The preview passes a null extension, so the file is validated with no extension and
            // is not derived from fileName as CanCreateDocument does.
            return UpdateDocument(documentNodeId, fileName, null, size, null, null, clientIPs, true, false, false, false);
        }

        /// <summary>
        /// Updates an existing document
        /// </summary>
        /// <param name="documentNodeId">The NodeId of the document to update</param>
        /// <param name="fileName">Name of file that will be uploaded</param>
        /// <param name="fileExtension">The filename extenstion of the file that will be uploaded, null if accessible via fileName</param>
        /// <param name="size">Size of the file that will be uploaded</param>
        /// <param name="content">Content of the file that will be uploaded</param>
        /// <param name="md5"></param>
        /// <param name="clientIPs"></param>
        /// <param name="preview">Is the user currently just asking for initial incude one time warning</param>
        /// <returns>The result of trying to update the document</returns>
        public UpdateDocumentResult UpdateDocument(long documentNodeId, string fileName, string fileExtension, long size, byte[] content, string md5, string clientIPs, bool preview = false,
            bool createNewDossierVersion = false, bool newVersionWarningConfirmed = false, bool fileValidationWarningConfirmed = false)
        {
            if (!preview && string.IsNullOrWhiteSpace(fileExtension))
            {
                return new UpdateDocumentResult { Error = true, ErrorMessages = new[] { "UpdateDocument should not be called without file extension when not in preview" } };
            }
            if (!preview && content == null)
            {
                return new UpdateDocumentResult { Error = true, ErrorMessages = new[] { "UpdateDocument should not be called without content when not in preview" } };
            }
            if (!preview && string.IsNullOrWhiteSpace(md5))
            {
                return new UpdateDocumentResult { Error = true, ErrorMessages = new[] { "UpdateDocument should not be called without md5 when not in preview" } };
            }
            logger.DebugFormat("Update document {0} with NodeId {1}", fileName, documentNodeId);

            // Unlike creation, the extension is always stripped from the stored title. For
            // example, "memo.docx" becomes "memo".
            string name = Path.GetFileNameWithoutExtension(fileName);

            // Create return object
            UpdateDocumentResult res = new UpdateDocumentResult();

            // Used to hold all potential error messages
            List<string> errorMessages = new List<string>();

            // Check access rights on the document to be updated
            if (!AccessHandler.AccessRightWrite(documentNodeId, CurrentUserInfo, null))
            {
                res.Error = true;
                errorMessages.Add(_("You do not have permissions to update the document"));
            }

            // Check if the file is ok
            var checkUploadResult = DocHandler.ValidateFileUpload(fileName, fileExtension, size, clientIPs, false, CurrentUserInfo);
            if (checkUploadResult.Error)
            {
                res.Error = true;
                errorMessages.AddRange(checkUploadResult.ErrorMessages);
            }

            if (!fileValidationWarningConfirmed && checkUploadResult.Warning)
            {
                res.FileValidationWarningConfirmationRequired = true;
                res.FileValidationWarningMessages = checkUploadResult.WarningMessages;
            }

            try
            {
                // Get ahold of the document to be updated
                Document docToBeUpdated = DocHandler.GetDocumentInfo(documentNodeId, -1, CurrentUserInfo, false, "You do not have access to this document");

                // A null result counts as "not found". An access failure instead arrives as one of
                // the caught exceptions.
                if (docToBeUpdated != null)
                {
                    // Get ahold of the dossier to wich the document belongs
                    var dossier = this.F2DossierHandler.ProtectedReadParentDossierForDocument(documentNodeId);
                    var dossierLockedResult = DossierLocked(dossier.NodeId, "You can not edit a document on this dossier, the dossier has been locked by {0} at {1}");
                    if (dossierLockedResult.Error)
                    {
                        res.Error = true;
                        errorMessages.Add(dossierLockedResult.ErrorMessage);
                    }

                    // This compares against the FiledBy value of the document being updated, where
                    // creation passes the current staff id.
                    if (createNewDossierVersion || dossier.CreateNewVersionOnDocumentChanged(UserHandler.GetUserId(CurrentUserInfo), CurrentUserInfo.StaffId, docToBeUpdated.FiledBy))
                    {
                        // What are the chances that a user has concurrent accesses to the same dossier from multiple browser sessions?
                        // Shouldn't we always create new versions in this case? Or even better, not at all since we are doing nothing wrong?
                        if (!newVersionWarningConfirmed)
                        {
                            res.NewVersionWarningConfirmationRequired = true;
                            res.NewVersionWarningMessage =
                                _("You are updating the document {0} belonging to the dossier '{1}'.\nAs the most recent change to the dossier was made by another user, do you want a new version of the dossier to be created prior to saving your changes?",
                                    fileName, dossier.Title);
                        }
                        else
                        {
                            if (!preview && !res.Error && !res.FileValidationWarningConfirmationRequired && !res.NewVersionWarningConfirmationRequired)
                            {
                                if (createNewDossierVersion)
                                {
                                    this.F2DossierHandler.NewDossierVersionBeforeDocumentUpdate(dossier.NodeId);
                                    res.NewDossierVersionCreated = true;
                                }

                                // CreateDocumentVersion changes docToBeUpdated even when it
                                // returns false.
                                if (CreateDocumentVersion(docToBeUpdated, fileExtension, md5, name, size, content))
                                    res.DocumentUpdated = true;
                                else
                                {
                                    res.Error = true;
                                    errorMessages.Add("The document could not be updated due to an unexpected error");
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!preview && !res.Error && !res.FileValidationWarningConfirmationRequired && !res.NewVersionWarningConfirmationRequired)
                        {
                            if (CreateDocumentVersion(docToBeUpdated, fileExtension, md5, name, size, content))
                                res.DocumentUpdated = true;
                            else
                            {
                                res.Error = true;
                                errorMessages.Add("The document could not be updated due to an unexpected error");
                            }
                        }
                    }
                }
                else
                {
                    res.Error = true;
                    errorMessages.Add(_("Could not find the document that should be updated"));
                }
            }
            catch (AccessToDocumentDeniedException atde)
            {
                res.Error = true;
                errorMessages.Add(atde.Message);
            }
            catch (AccessDeniedException ade)
            {
                res.Error = true;
                errorMessages.Add(ade.Message);
            }

            res.ErrorMessages = errorMessages.ToArray();
            return res;
        }

        /// <summary>
        /// Checks if we can delete a document
        /// </summary>
        /// <param name="documentNodeId">The NodeId of the document to delete</param>
        /// <param name="isAttachedDossier">Is the document an attached dossier</param>
        /// <returns>The result of trying to delete the document</returns>
        public DeleteDocumentResult CanDeleteDocument(long documentNodeId, bool isAttachedDossier)
        {
            // Runs in preview, so only the checks run and nothing is deleted.
            return DeleteDocument(documentNodeId, isAttachedDossier, true, false, false);
        }

        /// <summary>
        /// Deletes a document
        /// </summary>
        /// <param name="documentNodeId">The NodeId of the document to delete</param>
        /// <param name="isAttachedDossier">Is the document an attached dossier</param>
        /// <param name="preview">Will the action only be previewed?</param>
        /// <param name="createNewVersion"></param>
        /// <param name="newVersionWarningConfirmed"></param>
        /// <returns>The result of trying to delete the document</returns>
        public DeleteDocumentResult DeleteDocument(long documentNodeId, bool isAttachedDossier, bool preview = false, bool createNewVersion = false, bool newVersionWarningConfirmed = false)
        {
            // Create return object
            DeleteDocumentResult res = new DeleteDocumentResult();

            // Used to hold all potential error messages
            List<string> errorMessages = new List<string>();

            // Attached dossiers return from inside this block and never reach the new-version
            // logic below, so createNewVersion and newVersionWarningConfirmed have no effect here.
            if (isAttachedDossier)
            {
                try
                {
                    // Read parent dossier
                    F2Dossier dossier = this.F2DossierHandler.ProtectedReadParentDossierForDocument(documentNodeId);

                    //check locking
                    var dossierLockedResult = DossierLocked(dossier.NodeId, "You cannot delete a document on this dossier, it has been locked by {0} at {1}.");
                    if (dossierLockedResult.Error)
                    {
                        res.Error = true;
                        errorMessages.Add(dossierLockedResult.ErrorMessage);
                    }

                    // Cannot delete a document from a sent dossier
                    if (dossier.MailSendDate != null)
                    {
                        res.Error = true;
                        errorMessages.Add(_("You cannot delete a document from the current dossier because it has been sent."));
                    }

                    // The document is an attached dossier...
                    AttachedDossier attDoc = new AttachedDossierHandler().ReadAttachedDossier(documentNodeId);
                    if (attDoc != null)
                    {
                        // The edit rights checked are those of the dossier the attachment lies
                        // under, not the dossier that was read above.
                        F2Dossier attDossier = this.F2DossierHandler.Read(attDoc.parentId); //Dokumentet vi sletter ligger under attDossier
                        // If attDossier is null, nothing is deleted and no error is added, so the
                        // result shows neither Error nor DocumentDeleted.
                        if (attDossier != null)
                        {
                            var businessLogic =
                                new ServerDossierBusinessLogic(attDossier, new ServerContextInformation(CurrentUserInfo));
                            var canResult = businessLogic.CanEditDocumentsWithResult();
                            if (!canResult.Can)
                            {
                                res.Error = true;
                                errorMessages.Add(canResult.Message);
                            }
                            else
                            {
                                // NewVersionWarningConfirmationRequired is never set on this path.
                                // The deletion is blocked only by earlier errors or by preview.
                                if (!preview && !res.Error && !res.NewVersionWarningConfirmationRequired)
                                {
                                    // Delete the attached dossier
                                    if (!new AttachedDossierHandler().Delete(documentNodeId))
                                    {
                                        res.Error = true;
                                        errorMessages.Add(_("The attached dossier could not be deleted"));
                                    }
                                    else
                                        res.DocumentDeleted = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        res.Error = true;
                        errorMessages.Add(_("Could not find the attached dossier"));
                    }
                }
                catch (AccessDeniedException ade)
                {
                    res.Error = true;
                    errorMessages.Add(ade.Message);
                }

                res.ErrorMessages = errorMessages.ToArray();
                return res;
            }

            try
            {
                // Get ahold of the document to be deleted with a minimum amount of fields
                Document docToBeDeleted = DocHandler.GetDocumentInfo(documentNodeId, -1, CurrentUserInfo, false, "You do not have access to this document");

                if (docToBeDeleted != null)
                {
                    // Get ahold of the dossier to wich the document belongs
                    F2Dossier dossier = this.F2DossierHandler.ProtectedReadParentDossierForDocument(documentNodeId);
                    var dossierLockedResult = DossierLocked(dossier.NodeId, "You cannot delete a document on this dossier, it has been locked by {0} at {1}.");
                    if (dossierLockedResult.Error)
                    {
                        res.Error = true;
                        errorMessages.Add(dossierLockedResult.ErrorMessage);
                    }

                    // Cannot delete a document from a sent dossier
                    if (dossier.MailSendDate != null)
                    {
                        res.Error = true;
                        errorMessages.Add(_("You cannot delete a document from the current dossier because it has been sent."));
                    }

                    // The edit-rights check for documents runs only after the new-version warning
                    // has been confirmed. A first call that stops at the warning does not report
                    // missing edit rights.
                    if (createNewVersion || dossier.CreateNewVersionOnDocumentChanged(UserHandler.GetUserId(CurrentUserInfo), CurrentUserInfo.StaffId, docToBeDeleted.FiledBy))
                    {
                        // What are the chances that a user has concurrent accesses to the same dossier from multiple browser sessions?
                        // Shouldn't we always create new versions in this case? Or even better, not at all since we are doing nothing wrong?
                        if (!newVersionWarningConfirmed)
                        {
                            res.NewVersionWarningConfirmationRequired = true;
                            res.NewVersionWarningMessage = _("You are deleting the document {0} belonging to the dossier '{1}'.\nAs the most recent change to the dossier was made by another user, do you want a new version of the dossier to be created prior to saving your changes?",
                                docToBeDeleted.Title, dossier.Title);
                        }
                        else
                        {
                            var businessLogic =
                                new ServerDossierBusinessLogic(dossier, new ServerContextInformation(CurrentUserInfo));
                            var canResult = businessLogic.CanEditDocumentsWithResult();
                            if (!canResult.Can)
                            {
                                res.Error = true;
                                errorMessages.Add(canResult.Message);
                            }
                            else
                            {
                                if (!preview && !res.Error && !res.NewVersionWarningConfirmationRequired)
                                {
                                    if (createNewVersion)
                                    {
                                        // The version is made before the deletion, so if the
                                        // deletion is refused, the new dossier version remains.
                                        this.F2DossierHandler.NewDossierVersionBeforeDocumentUpdate(dossier.NodeId);
                                        res.NewDossierVersionCreated = true;
                                    }

                                    // .Result blocks until the asynchronous delete finishes. Any
                                    // failure inside it arrives wrapped in an AggregateException,
                                    // which these catch blocks do not handle.
                                    var result = this.F2DossierHandler.DeleteDocument(dossier.NodeId, documentNodeId).Result;
                                    if (result.Can)
                                        res.DocumentDeleted = true;
                                    else
                                    {
                                        res.Error = true;
                                        // result.Message is passed through the localizer as a
                                        // format string, so any braces in it are read as
                                        // placeholders.
                                        errorMessages.Add(_(result.Message));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        var businessLogic =
                         new ServerDossierBusinessLogic(dossier, new ServerContextInformation(CurrentUserInfo));
                        var canResult = businessLogic.CanEditDocumentsWithResult();
                        if (!canResult.Can)
                        {
                            res.Error = true;
                            errorMessages.Add(canResult.Message);
                        }
                        else
                        {
                            if (!preview && !res.Error && !res.NewVersionWarningConfirmationRequired)
                            {
                                var result = this.F2DossierHandler.DeleteDocument(dossier.NodeId, documentNodeId).Result;
                                if (result.Can)
                                    res.DocumentDeleted = true;
                                else
                                {
                                    res.Error = true;
                                    errorMessages.Add(_(result.Message));
                                }
                            }
                        }
                    }
                }
                else
                {
                    res.Error = true;
                    errorMessages.Add(_("Could not find the document"));
                }
            }
            catch (AccessToDocumentDeniedException atde)
            {
                res.Error = true;
                errorMessages.Add(atde.Message);
            }
            catch (AccessDeniedException ade)
            {
                res.Error = true;
                errorMessages.Add(ade.Message);
            }

            res.ErrorMessages = errorMessages.ToArray();
            return res;
        }

        /// <summary>
        /// Gets a list of DocIds of updated documents belonging to a F2 case
        /// </summary>
        /// <param name="f2caseNodeid">The nodeid of the F2 case</param>
        /// <param name="extraWhereClause">An extra where clause. Example: "DocId NOT IN (18307)"</param>
        /// <param name="updatedSince">The date that should be used as the "updatedSince" date. Will get all documents updated (filed) AFTER this date</param>
        /// <returns>A list of DocIds</returns>
        public List<long> GetDocumentsUpdatedOnCaseSince(int f2caseNodeid, string extraWhereClause, DateTime updatedSince)
        {
            DBHandler db = new DBHandler();
            string sql = @"   select 
			                    Documents.DocumentId
		                    from
			                    Documents join
			                    Node documentnode on documentnode.id = Documents.NodeId join
			                    Node dossiernode on dossiernode.id = documentnode.parentid
		                    where
                             dossiernode.parentId = @f2caseNodeid and
			                    fileddate > @updatedSince";

            if (!string.IsNullOrEmpty(extraWhereClause))
                sql += string.Format(" and {0}", extraWhereClause);
            System.Data.SqlClient.SqlCommand cmd = db.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@updatedSince", updatedSince);
            cmd.Parameters.AddWithValue("@f2caseNodeid", f2caseNodeid);
            System.Data.DataSet ds = db.SqlQuery(cmd);
            List<long> list = new List<long>();
            foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                list.Add((long)row[0]);
            return list;
        }

        /// <summary>
        /// Gets a list of DocIds of updated documents belonging to a dossier
        /// </summary>
        /// <param name="dossierNodeid">The nodeid of the dossier</param>
        /// <param name="extraWhereClause">An extra where clause. Example: "DocId NOT IN (18307)"</param>
        /// <param name="updatedSince">The date that should be used as the "updatedSince" date. Will get all documents updated (filed) AFTER this date</param>
        /// <returns>A list of DocIds</returns>
        public List<long> GetTransferedDocumentsUpdatedOnDossierSince(int dossierNodeid, string extraWhereClause, DateTime updatedSince)
        {
            DBHandler db = new DBHandler();
            string sql = @"   select 
                             Documents.DocumentId
                          from
                              Documents join
                              TransformedDocs on TransformedDocs.DocumentId = Documents.DocumentId join
                              node on node.id = Documents.NodeId
                          where
                              node.ParentId = @dossierNodeid and
                              TransformedDocs.ConversionTime > @updatedSince";

            if (!string.IsNullOrEmpty(extraWhereClause))
                sql += string.Format(" and {0}", extraWhereClause);
            System.Data.SqlClient.SqlCommand cmd = db.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@updatedSince", updatedSince);
            cmd.Parameters.AddWithValue("@dossierNodeid", dossierNodeid);
            System.Data.DataSet ds = db.SqlQuery(cmd);
            List<long> list = new List<long>();
            foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                list.Add((long)row[0]);
            return list;
        }
    }
}
