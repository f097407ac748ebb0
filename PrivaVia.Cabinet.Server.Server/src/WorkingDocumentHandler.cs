/*
 * Manages per-user working copies of documents in the WorkingDocuments table and turns them into
 * document versions or new dossiers. A save either passes content directly or reads an uploaded
 * file by GUID and verifies its MD5. It then writes the row through the generic handler, writes
 * the content with a separate SQL update, and rereads the row. Promotion either adds a version to
 * the linked document, drops the working copy as a duplicate, or creates a dossier from the
 * content. Most reads and deletes filter on the current user's staff id; the WithoutStaffId and
 * host-name methods do not. GetCustomReadSql extends the read SQL with joins to the document's
 * node and dossier tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.History;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.OfficeOnline.Wopi.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Templates;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using log4net;
using File = System.IO.File;
using Path = System.IO.Path;
using PrivaVia.F2;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Derives from NotificationReceiver and overrides its GetCustomReadSql to add joins for
    /// working-document reads.
    /// </summary>
    public class WorkingDocumentHandler : NotificationReceiver
    {
        /// <summary>
        /// User whose StaffId is stamped on new rows, used as the filter for "my" lookups and
        /// deletes, and compared against when checking ownership.
        /// </summary>
        protected UserInfo _userInfo;
        /// <summary>
        /// Row-level create, read, update and delete of WorkingDocumentInfo go through this; the
        /// binary content column is read and written with DBHandler instead.
        /// </summary>
        private GenericHandler<WorkingDocumentInfo> _handler;
        /// <summary>
        /// Returns a new ApprovalProcessService on every access.
        /// </summary>
        protected ApprovalProcessService ApprovalProcessService { get { return new ApprovalProcessService(); } }

        protected static readonly ILog Logger = LogManager.GetLogger(typeof(WorkingDocumentHandler));
        /// <summary>
        /// Localizing formatter; GetNewDossierTitle uses it to build titles with a {0} placeholder.
        /// </summary>
        protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        
        /// <summary>
        /// Takes the user from the container's current-user context.
        /// </summary>
        public WorkingDocumentHandler()
            : this(ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        { }
        /// <summary>
        /// Creates the generic handler with this instance, tying row access to this user context.
        /// </summary>
        public WorkingDocumentHandler(UserInfo userInfo)
        {
            _userInfo = userInfo;
            _handler = new GenericHandler<WorkingDocumentInfo>(this);
        }

        /// <summary>
        /// Creates or updates the current user's working copy for a node and version. Content comes
        /// in directly, so no upload read or MD5 check takes place and the MD5 is stored as given.
        /// </summary>
        public WorkingDocumentInfo SaveDocumentInWorkingDocs(long documentNodeId, short documentVersion, string filename, string MD5, string hostName, DateTime lastModified, byte[] content)
        {
            // The lookup is limited to the current user, so another user's working copy of the
            // same version is left alone and a separate row is created.
            var wd = GetMyWorkingDocumentInfo(documentNodeId, documentVersion); // update existing
            if (wd == null) // save new
            {
                return Create(filename, null, MD5, hostName, lastModified, documentNodeId, documentVersion, content);
            }

            return UpdateWorkingDoc(wd.Id, filename, null, MD5, lastModified, content);
        }

        /// <summary>
        /// Finds the row by id, version and host name without a staff filter, overwrites its
        /// StaffId with the given staffId, and leaves FileName unchanged.
        /// </summary>
        public WorkingDocumentInfo SaveOfficeOnlineDocumentInWorkingDocs(int staffId, long workingDocumentId, short documentVersion, string MD5, DateTime lastModified, byte[] content, string hostName)
        {
            var wd = GetWorkingDocumentInfo(workingDocumentId, documentVersion, hostName);
            wd.ContentSize = content.Length;
            wd.LastModified = lastModified;
            wd.Md5 = MD5;
            wd.StaffId = staffId;

            _handler.Update(wd);

            // Content is stored after the row update in its own SQL statement; the returned object
            // is reread so it carries the stored values.
            SaveContent(wd.Id, content);
            return GetWorkingDocumentInfo(wd.Id);
        }

        /// <summary>
        /// Same create-or-update rule as the byte-array overload, but content is read from the
        /// upload directory by FileGuid and must match args.MD5 or an exception is thrown before
        /// anything is written.
        /// </summary>
        public WorkingDocumentInfo SaveDocumentInWorkingDocs(SaveDocumentInWorkingDocsArgs args)
        {
            var wd = GetMyWorkingDocumentInfo(args.DocumentNodeId, args.DocumentVersion); // update existing
            if (wd == null) // save new
            {
                Logger.Debug("Creating working doc with MD5: " + args.MD5);
                return Create(args.FileName, args.FileGuid, args.MD5, args.HostName, args.LastModified, args.DocumentNodeId, args.DocumentVersion);
            }

            return UpdateWorkingDoc(wd.Id, args.FileName, args.FileGuid, args.MD5, args.LastModified);
        }

        public WorkingDocumentInfo CreateNewWorkingDoc(CreateNewWorkingDocArgs args)
        {
            // Null node and version create a working document that is not tied to any existing
            // document.
            return Create(args.FileName, args.FileGuid, args.Md5, args.HostName, args.LastModified, null, null);
        }

        /// <summary>
        /// Sets LastModified to now on every working copy of the node, for all users. A non-null
        /// hostName narrows this to that host; each row is updated separately.
        /// </summary>
        public void TouchLastUpdated(long documentNodeId, string hostName = null)
        {
            var workingDocs = GetWorkingDocuments(documentNodeId, hostName);

            foreach (var wd in workingDocs)
            {
                wd.LastModified = DateTimeUtility.GetPrivaViaNow();
                _handler.Update(wd);
            }
        }

        /// <summary>
        /// Checks existence and ownership before writing. A missing row throws
        /// DocumentUpdateConflictException. A row of another staff throws
        /// LockedByAnotherUserException, which works because GetWorkingDocumentInfo still returns
        /// Id and StaffId for such rows.
        /// </summary>
        public WorkingDocumentInfo UpdateWorkingDoc(int workingDocumentId, string filename, byte[] fileGUID, string MD5, DateTime lastModified, byte[] documentContent = null)
        {
            WorkingDocumentInfo wd = GetWorkingDocumentInfo(workingDocumentId);
            Logger.Debug("Updating working document - old Md5: " + wd?.Md5 + " - new Md5: " + MD5);

            if (wd == null)
                throw new DocumentUpdateConflictException();
            if (wd.StaffId != _userInfo.StaffId)
                throw new LockedByAnotherUserException();

            
            // Passed-in bytes take precedence; otherwise the upload is read and its MD5 must equal
            // the given one.
            byte[] content = documentContent ?? ReadUploadedContent(fileGUID, MD5);

            wd.ContentSize = content.Length;
            wd.LastModified = lastModified;
            wd.Md5 = MD5;
            // The stored name is normalized and capped at 255 characters by FixFilename.
            wd.FileName = FixFilename(filename);

            _handler.Update(wd);

            SaveContent(workingDocumentId, content);
            return GetWorkingDocumentInfo(workingDocumentId);
        }

        /// <summary>
        /// Detaches the working copy from its document by clearing node, version and dossier
        /// document number. Only the owner may do this. The updated in-memory object is returned
        /// without a reread.
        /// </summary>
        public WorkingDocumentInfo ChangeToNewDocument(int workingDocumentId)
        {
            WorkingDocumentInfo wd = GetWorkingDocumentInfo(workingDocumentId);
            if (wd.StaffId != _userInfo.StaffId)
            {
                throw new AccessDeniedException();
            }
            wd.DocumentNodeId = null;
            wd.DocumentVersion = null;
            wd.DossierDocumentNumber = null;
            _handler.Update(wd);
            return wd;
        }


        /// <summary>
        /// New rows always belong to the current user. ContentSize is taken from the content array,
        /// so the content must be non-null by this point.
        /// </summary>
        public WorkingDocumentInfo Create(string fileName, byte[] fileGuid, string md5, string hostName, DateTime lastModified, long? documentNodeId, short? version, byte[] documentContent = null)
        {
            byte[] content = documentContent ?? ReadUploadedContent(fileGuid, md5);

            WorkingDocumentInfo wd = new WorkingDocumentInfo
                                         {
                                             ContentSize = content.Length,
                                             DocumentNodeId = documentNodeId,
                                             DocumentVersion = version,
                                             FileName = FixFilename(fileName),
                                             HostName = hostName,
                                             LastModified = lastModified,
                                             Md5 = md5,
                                             StaffId = _userInfo.StaffId,
                                         };
            _handler.Create(wd);

            // wd.Id is used right after _handler.Create, so the id set on the object by the create
            // is what links the content to the row.
            SaveContent(wd.Id, content);
            return GetWorkingDocumentInfo(wd.Id);
        }

        private static string FixFilename(string filename)
        {
            // Null becomes an empty string before FixPath. Names of 255 characters or fewer are
            // returned as FixPath produced them.
            string fixFilename = StringUtility.Utility.FixPath(filename ?? "");
            if (fixFilename.Length <= 255)
                return fixFilename;

            // Truncate
            string filenameWithoutExtension = Path.GetFileNameWithoutExtension(fixFilename);
            string extension = Path.GetExtension(fixFilename);

            // Keeps the extension and shortens the part before it. For example, a 300-character
            // name ending in ".docx" has its 295-character stem cut to 250, giving 255 in total.
            return filenameWithoutExtension.Truncate(255 - extension.Length) + extension;
        }

        private static byte[] ReadUploadedContent(byte[] fileGuid, string md5)
        {
            // Loads the uploaded file identified by fileGuid from the configured upload directory
            // and hashes it with the same ContentMd5 used for documents.
            byte[] contentFromFileSystem = FileUtils.ReadUploadedContent(fileGuid, DocHandlerAppSettings.UploadDir);
            var contentMd5 = PrivaVia.Product.F2.Common.Document.ContentMd5(contentFromFileSystem);

            // Plain string comparison, so a hash that differs only in letter case still counts as
            // a mismatch.
            if (md5 != contentMd5)
                throw new ApplicationException("MD5 mismatch");

            return contentFromFileSystem;
        }

        private bool IsTemplateFileExtension(string fileExtension)
        {
            // Exact, case-sensitive match including the leading dot, so ".DOTX" or "dotx" return
            // false.
            switch (fileExtension)
            {
                case ".dot":
                case ".dotx":
                case ".dotm":
                case ".pot":
                case ".potx":
                case ".potm":
                case ".xlt":
                case ".xltx":
                case ".xltm":
                case ".ott":
                case ".ots":
                case ".otp":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Promote a document and do nothing with it afterwards. 
        /// Must not be used if you need the document as a node after promotion!
        /// </summary>
        public long? PromoteWorkingDocument(long documentNodeId, short documentVersion, bool allowInactiveVersionPromotion = false)
        {
            // Only the current user's working copy is considered. When none exists, the null is
            // passed on and the main overload throws MissingResourceException.
            var wd = GetMyWorkingDocumentInfo(documentNodeId, documentVersion);

            return PromoteWorkingDocument(wd, allowInactiveVersionPromotion: allowInactiveVersionPromotion);
        }

        private bool WorkingDocumentMD5MatchesDocumentMD5(WorkingDocumentInfo workingDocumentInfo, Document document)
        {
            // True only when both the extension and the MD5 are equal, since promotion may reach
            // this point with differing extensions for template documents.
            return
                workingDocumentInfo.Extension == document.FileExtension &&
                workingDocumentInfo.Md5 == document.Md5;
        }

        /// <summary>
        /// Promote a list of documents. 
        /// Must not be used if you need the documents as a nodes after promotion!
        /// </summary>      
        public void PromoteWorkingDocuments(List<int> workingDocumentIdList)
        {          
            // A null list does nothing. Ids are promoted one after another, so an exception from
            // one id ends the loop with the remaining ids unprocessed.
            if (workingDocumentIdList == null)
                return;

            foreach (var workingDocumentId in workingDocumentIdList)
            {
                PromoteWorkingDocument(workingDocumentId);
            }
        }


        /// <summary>
        /// Promote a document and do nothing with it afterwards. 
        /// Must not be used if you need the document as a node after promotion!
        /// </summary>
        public long? PromoteWorkingDocument(int workingDocumentId, bool allowInactiveVersionPromotion = false)
        {
            // For a row owned by someone else, GetWorkingDocumentInfo returns only Id and StaffId,
            // and that reduced object is what gets promoted.
            WorkingDocumentInfo workingDocument = GetWorkingDocumentInfo(workingDocumentId);
            return PromoteWorkingDocument(workingDocument, allowInactiveVersionPromotion: allowInactiveVersionPromotion);
        }

        /// <summary>
        /// Promote a working document when it only has a HostName as identifier. Never from a server or users normal working directory
        /// </summary>
        /// <param name="workingDocumentId">The id from the WorkingDocument table</param>
        /// <param name="hostName">The hostname used to identify the working document</param>
        /// <returns>An id for the document that was promoted or null if no other document was affected.</returns>
        public long? PromoteOfficeOnlineWorkingDocument(int workingDocumentId, short documentVersion, string hostName)
        {
            // The row is matched by id, version and host name with no staff filter. Promotion then
            // skips owner checks and allows promotion onto an inactive version.
            WorkingDocumentInfo workingDocument = GetWorkingDocumentInfo(workingDocumentId, documentVersion, hostName);
            return PromoteWorkingDocument(workingDocument, true, true);
        }

        public long? PromoteWorkingDocument(WorkingDocumentInfo workingDocument, bool skipOwnerCheck = false, bool allowInactiveVersionPromotion = false)
        {
            if (workingDocument == null)
            {
                // Null here means no working row matched the caller's identifiers.
                throw new MissingResourceException("The arguments did not match a working document.");
            }

            // If the document is existing and has the same file extension or the new file has a template extension, then we add a version
            if (workingDocument.IsExistingDocument)
            {
                // Without access to the document the access check throws with the message below.
                Document oldDoc = DocHandler.GetDocumentInfo((long)workingDocument.DocumentNodeId, (short)workingDocument.DocumentVersion, _userInfo, 
                    false, "You do not have access to this document", false);

                // Returns null after updating an existing document or discarding an identical
                // copy, and returns the new dossier's node id otherwise.
                Logger.Debug($"Found existing document to promote - nodeid: {oldDoc.NodeId} - existing MD5: {oldDoc.Md5} - working MD5: {workingDocument.Md5}");
               
                // The version path is taken when the extensions are equal or the existing document
                // has a template extension. For example, an existing .dotx can receive .docx
                // content as a new version, while an existing .docx with a .pdf working copy falls
                // through to creating a new dossier.
                if (workingDocument.Extension == oldDoc.FileExtension || IsTemplateFileExtension(oldDoc.FileExtension))
                {
                    // An identical copy is deleted without creating a version, and null is
                    // returned.
                    if (WorkingDocumentMD5MatchesDocumentMD5(workingDocument, oldDoc))
                    {
                        // The working and existing documents are the same, delete the working document
                        Logger.DebugFormat($"Working document MD5 matches existing documents MD5 - nodeid: {oldDoc.NodeId}");

                        // Delete filters on the current staff id and would leave another user's
                        // row in place, so the owner-skipping path uses the unfiltered delete.
                        if (skipOwnerCheck)
                            DeleteWithoutStaffIdCheck(workingDocument.Id);
                        else
                            Delete(workingDocument.Id);
                       
                        return null;
                    }

                    // Approval-process documents get strict dossier validation and an additional
                    // immutability check.
                    bool isThisAnApprovalProcessDocument = oldDoc.F2DocumentType == F2DocumentType.ApprovalProcessDocument;
                    // The dossier is read by the old document's parent id. When none is found, the
                    // edit-rights check is skipped.
                    var dossier = new F2DossierHandler().Read(oldDoc.parentId);
                    if (dossier != null)
                    {
                        var strictValidation = isThisAnApprovalProcessDocument;
                        // ThrowIfCannot aborts here, before any version is written or the working
                        // copy is removed.
                        new Cabinet.Server.Server.Dossier.ServerDossierBusinessLogic(dossier)
                            .CanEditDocumentsWithResult(strictValidation)
                            .ThrowIfCannot();
                    }

                    if (isThisAnApprovalProcessDocument)
                    {
                        // Passes the parent dossier's node id to the approval process service's
                        // immutability assertion.
                        AssertApprovalProcessIsNotImmutable(oldDoc.parentId);
                    }

                    // The version is created and the working copy deleted first. If that throws,
                    // no history entry is written and no event is raised.
                    UpdateDocumentFromWorkingDocument(workingDocument, oldDoc, skipOwnerCheck, allowInactiveVersionPromotion);
                    new HistoryHandler(_userInfo).AddEntry((long)workingDocument.DocumentNodeId, HistoryEvent.Update);
                    
                    // The event carries the working-document object whose row has already been
                    // deleted at this point.
                    PrivaVia.Utility.DomainEvents.Raise(new WorkingDocumentPromotedEvent(workingDocument));
                    return null;
                }
            }

            // Reached when the working copy is not an existing document or the extensions differ
            // without a template; false sends the content through the file-based dossier creation.
            return CreateDossierFromWorkingDocument(workingDocument, false);
        }

        private void AssertApprovalProcessIsNotImmutable(long dossierNodeId)
        {
            ApprovalProcessService.AssertApprovalProcessIsNotImmutableThrows(dossierNodeId);
        }

        /// <summary>
        /// Builds a new dossier from the working copy, then deletes the working row and records a
        /// Create history entry for the dossier. Content is read with the current-user filter.
        /// </summary>
        public long CreateDossierFromWorkingDocument(WorkingDocumentInfo workingDocument, bool useDossierDocument)
        {
            // Create new dossier with the working documents content and filename
            byte[] content = ReadContent(workingDocument.Id);
            long newDossierNodeId;
            // Only with useDossierDocument set and a dossier or approval-process document type is
            // a basic dossier created; every other case creates the dossier from the file name and
            // content.
            if (useDossierDocument && 
                (workingDocument.F2DocumentType == F2DocumentType.DossierDocument 
                 || workingDocument.F2DocumentType == F2DocumentType.ApprovalProcessDocument))
            {
                string newDossierTitle = GetNewDossierTitle(workingDocument);
                // The content bytes are decoded to text and become the new dossier's description.
                string description = EncodingUtility.GetString(content);
                newDossierNodeId = new F2DossierHandler().CreateBasicDossier(
                    _userInfo,
                    newDossierTitle,
                    description);
            }
            else
            {
                F2Dossier newDossier = new DossierService().CreateNewDossierFromFileContent(workingDocument.FileName, content, false, false);
                newDossierNodeId = newDossier.NodeId;
            }

            // Staff-filtered delete, so a working row owned by another user remains.
            Delete(workingDocument.Id);
            new HistoryHandler(_userInfo).AddEntry(newDossierNodeId, HistoryEvent.Create);

            return newDossierNodeId;
        }

        private string GetNewDossierTitle(WorkingDocumentInfo workingDoc)
        {
            // Dossier and approval-process documents get a localized "Copy of ..." title
            // containing the dossier title. Other types use the file name without its last
            // extension; for example, "Report.final.docx" gives "Report.final".
            switch (workingDoc.F2DocumentType)
            {
                case F2DocumentType.DossierDocument:
                    return _("Copy of dossier document on '{0}'", workingDoc.DossierTitle);
                case F2DocumentType.ApprovalProcessDocument:
                    return _("Copy of approval process document on '{0}'", workingDoc.DossierTitle);
                default:
                    return Path.GetFileNameWithoutExtension(workingDoc.FileName);
            }
        }

        /// <summary>
        /// Copies the working copy's metadata onto the existing document and creates the next
        /// version, then removes the working row.
        /// </summary>
        private void UpdateDocumentFromWorkingDocument(WorkingDocumentInfo workingDocInfo, Document existingDocument, bool skipOwnerCheck, bool allowInactiveVersionPromotion = false)
        {
            Logger.Debug("Updating document properties from working document");

            // With skipOwnerCheck, content is read by id alone; otherwise the row must belong to
            // the current user.
            byte[] content = skipOwnerCheck
                                 ? ReadContentWithoutStaffId(workingDocInfo.Id)
                                 : ReadContent(workingDocInfo.Id);

            existingDocument.AuthorDate = workingDocInfo.LastModified;
            existingDocument.AuthorTxt = _userInfo.Username;
            existingDocument.FiledBy = _userInfo.StaffId;
            existingDocument.FiledDate = DateTime.Now;
            existingDocument.FileExtension = workingDocInfo.Extension;
            existingDocument.Md5 = workingDocInfo.Md5;
            existingDocument.Size = workingDocInfo.ContentSize;
            // The new version number is the working copy's base version plus one; for example, a
            // working copy made from version 3 becomes version 4.
            existingDocument.Version = (short)(workingDocInfo.DocumentVersion + 1);
            // skipOwnerCheck and allowInactiveVersionPromotion are forwarded, so the document
            // layer applies the same relaxations as the caller requested.
            DocHandler.CreateDocumentVersion(existingDocument, content, workingDocInfo.Md5, new EsdhUserInfo(_userInfo, RolePrivilegeHandler.HasPrivilege), false, skipOwnerCheck, allowInactiveVersionPromotion: allowInactiveVersionPromotion);

            // The working row is deleted only after CreateDocumentVersion returns, so a failure
            // there keeps the working copy.
            if (skipOwnerCheck)
                DeleteWithoutStaffIdCheck(workingDocInfo.Id);
            else
                Delete(workingDocInfo.Id);
        }

        #region parameters

        /// <summary>
        /// Hit workingdocument if it exists for current user
        /// </summary>
        public WorkingDocumentInfo GetWorkingDocumentInfo(int workingDocumentId)
        {
            // Reads by id with no staff filter; returns null when no row has this id.
            var result = _handler.Read(new WorkingDocumentInfo() { Id = workingDocumentId });

            // Do not expose info about the document. Only enough details to notify the client
            if (result != null && result.StaffId != _userInfo.StaffId)
            {
                // For another user's row, only Id and StaffId are returned, which is enough for
                // callers to detect and report foreign ownership.
                return new WorkingDocumentInfo()
                {
                    Id = result.Id,
                    StaffId = result.StaffId
                };
            }

            return result;
        }

        /// <summary>
        /// Returns the current user's working copy of one node version, or null if there is none.
        /// </summary>
        public WorkingDocumentInfo GetMyWorkingDocumentInfo(long nodeId, short version)
        {
            var parameterList = new Dictionary<string, object>
                {
                    { "@documentNodeId", nodeId }, 
                    { "@documentVersion", version }, 
                    { "@staffId", _userInfo.StaffId }
                };

            // This is a WHERE fragment passed to the generic handler, with values bound from the
            // named parameters.
            string selectString = @"
documentNodeId = @documentNodeId 
and documentVersion = @documentVersion
and staffId = @staffId
";
            return _handler.Read(selectString, parameterList).FirstOrDefault();
        }

        /// <summary>
        /// Matches on id, version and host name with no staff filter; used by the Office Online
        /// save and promote paths.
        /// </summary>
        public WorkingDocumentInfo GetWorkingDocumentInfo(long workingDocumentId, short version, string hostName)
        {
            var parameterList = new Dictionary<string, object>
                {
                    { "@workingDocumentId", workingDocumentId },
                    { "@documentVersion", version }, 
                    { "@hostName", hostName }
                };

            return _handler.Read("WorkingDocuments.Id = @workingDocumentId AND documentVersion = @documentVersion AND HostName = @hostName", parameterList).FirstOrDefault();
        }

        public WorkingDocumentInfo GetLastWorkingDocumentWithHostName(long nodeId, string hostName)
        {
            // Takes the last row in the order the handler's Read returns them, or null when there
            // are none.
            return GetWorkingDocuments(nodeId, hostName).LastOrDefault();
        }

        /// <summary>
        /// Neither form filters by staff. Without hostName, rows from all hosts are returned.
        /// </summary>
        public List<WorkingDocumentInfo> GetWorkingDocuments(long nodeId, string hostName = null)
        {
            if (hostName != null)
                return _handler.Read("documentNodeId = @param1 AND HostName = @param2", nodeId, hostName);

            return _handler.Read("documentNodeId = @param1", nodeId);
        }


        /// <summary>
        /// Returns rows of all users with this host name.
        /// </summary>
        public List<WorkingDocumentInfo> GetWorkingDocumentsWithHostName(string hostName)
        {
            return _handler.Read("HostName = @param1", hostName);
        }

        /// <summary>
        /// Returns the working documents for the current user and includes HostNames
        /// </summary>
        public List<WorkingDocumentInfo> GetMyWorkingDocuments()
        {
            // Excludes rows with the WOPI working-document host name. HostName IS NULL is needed
            // because the <> comparison alone drops NULL host names in SQL.
            return _handler.Read("staffId = @param1 AND (HostName IS NULL OR HostName <> @param2)", _userInfo.StaffId, WopiHelper.WopiWorkingDocumentHostName);
        }

        #endregion


        /// <summary>
        /// True only when a row with this id has exactly this MD5 and file name and belongs to the
        /// current user. The name is compared as passed, so a name shortened by FixFilename when
        /// saved does not match the untruncated original.
        /// </summary>
        public bool WorkingDocumentIsUpToDate(int workingDocumentId, string fileName, string md5)
        {
            const string sqlString = @"
    id       = @id
and md5      = @md5
and fileName = @fileName
and staffId  = @staffId
";
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>
            {
                { "id", workingDocumentId },
                { "md5", md5 },
                { "fileName", fileName },
                { "staffId", _userInfo.StaffId }
            };
            return _handler.ExistsWhere(sqlString, sqlParameters, false) > 0;
        }

        /// <summary>
        /// Resolves each node and version to the current user's working copy and deletes it by id.
        /// </summary>
        public void Delete(List<WorkingDocumentIdentificationInfo> workingDocumentIdentificationList)
        {
            if (workingDocumentIdentificationList == null)
                return;

            foreach (var workingDocumentIdentificationInfo in workingDocumentIdentificationList)
            {
                var wd = GetMyWorkingDocumentInfo(workingDocumentIdentificationInfo.DocumentNodeId, workingDocumentIdentificationInfo.DocumentVersion);

                if (wd == null)
                    return;

                Delete(wd.Id);
            }
        }

        /// <summary>
        /// A null list does nothing; each id goes through the staff-filtered delete.
        /// </summary>
        public void Delete(List<int> workingDocumentIdList)
        {
            if (workingDocumentIdList == null)
                return;

            foreach (var workingDocumentId in workingDocumentIdList)
            {
                Delete(workingDocumentId);
            }
        }

        /// <summary>
        /// Deletes only when the row belongs to the current user; a foreign or unknown id removes
        /// nothing and raises no error.
        /// </summary>
        public void Delete(int workingDocumentId)
        {
            var parameterList = new Dictionary<string, object>
                {
                    { "@id", workingDocumentId }, 
                    { "@staffId", _userInfo.StaffId }
                };
            _handler.Delete("id = @id and staffId = @staffId", parameterList);
        }

        /// <summary>
        /// Deletes by id alone; used where promotion skips owner checks.
        /// </summary>
        public void DeleteWithoutStaffIdCheck(int workingDocumentId)
        {
            _handler.Delete("id = @param1", workingDocumentId);
        }

        /// <summary>
        /// Removes every working copy of the node owned by the current user, across all versions.
        /// </summary>
        public void DeleteByDocumentNodeId(long documentNodeId)
        {
            var parameterList = new Dictionary<string, object>
                {
                    { "@documentNodeId", documentNodeId }, 
                    { "@staffId", _userInfo.StaffId }
                };
            _handler.Delete("documentNodeId = @documentNodeId AND staffId = @staffId", parameterList);
        }

        /// <summary>
        /// Writes the content column by id with no staff filter, so callers do their ownership
        /// checks before calling it. Null content is stored as SQL NULL.
        /// </summary>
        private void SaveContent(int workingDocumentId, byte[] content)
        {
            DBHandler dbHandler = new DBHandler();
            const string strSql = @"
update WorkingDocuments set
  content = @content
where
  id = @id
";
            SqlCommand cmd = dbHandler.BuildCommand(strSql);
            cmd.Parameters.AddWithValue("@id", workingDocumentId);
            cmd.Parameters.AddWithValue("@content", content != null ? (SqlBinary)content : SqlBinary.Null);
            dbHandler.ExecuteNonQuery(cmd);
        }

        public byte[] ReadContent(int workingDocumentId)
        {
            DBHandler dbHandler = new DBHandler();
            const string strSql = @"
select content 
from WorkingDocuments 
where
  id = @param1
  and staffId = @param2
";
            // Filtered on the current staff id, so another user's content is not returned by this
            // method.
            return (byte[])dbHandler.ExecuteScalar(strSql, workingDocumentId, _userInfo.StaffId);
        }

        public byte[] ReadContentWithoutStaffId(int workingDocumentId)
        {
            var dbHandler = new DBHandler();
            const string strSql = @"
select content 
from WorkingDocuments 
where
  id = @param1
";
            // Reads content by id alone, for the owner-skipping promotion path.
            return (byte[])dbHandler.ExecuteScalar(strSql, workingDocumentId);
        }

        public override void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect)
        {
            // Base joins and conditions are kept, and the extra joins are appended after them.
            base.GetCustomReadSql(ref joinSql, ref whereClause, ref cmdParams, ref preSelect);
            // Left outer joins keep working documents that have no document node. The first joins
            // reach the dossier tables of the document's parent node. The aliased joins handle a
            // parent of node type 25 by joining the F2Dossier and EsdhDossierBase rows of that
            // parent's own parent.
            joinSql += @"
                  left outer join Node as documentNode
                    on documentNode.id = WorkingDocuments.documentNodeId
                  left outer join EsdhDossierBase
                    on EsdhDossierBase.nodeId = documentNode.parentId
                  left outer join F2Dossier
                    on F2Dossier.nodeId = documentNode.parentId
                  left outer join node as attatchedF2DossierNode
                    on attatchedF2DossierNode.Id = documentNode.parentId and attatchedF2DossierNode.nodetype=25
                  left outer join F2Dossier as attachedF2Dossier
                    on attachedF2Dossier.nodeId = attatchedF2DossierNode.parentId
                  left outer join EsdhDossierBase attachedEsdhDossierBase
                    on attachedEsdhDossierBase.nodeId = attatchedF2DossierNode.parentId
                    ";
        }
    }

    /// <summary>
    /// Raised after a working copy has been promoted into a new version of an existing document.
    /// </summary>
    public class WorkingDocumentPromotedEvent : IDomainEvent
    {
        public WorkingDocumentInfo PromotedDocument { get; private set; }

        public WorkingDocumentPromotedEvent(WorkingDocumentInfo documentInfo)
        {
            this.PromotedDocument = documentInfo;
        }

    }
}
