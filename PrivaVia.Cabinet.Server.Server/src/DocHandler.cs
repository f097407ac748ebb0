/*
 * Static helpers that read, store, version, copy, delete and template-merge documents held on tree
 * nodes. Reads run SQL over Documents joined to Node, map each row onto a Document by column name,
 * and then drop what the user may not read unless told to skip the check. Writes check access
 * first: admin rights on the parent for new documents, and write access plus node locks for
 * changes. Every new version passes through InsertVersion, which switches off the previous active
 * row and inserts the new one in one batch, then stores the content once per Md5 and extension.
 * After a write come domain events and PDF queue updates. Template merges write the template to a
 * temp file, merge it, and hand the result to CreateDocument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using log4net;
using PrivaVia.Cabinet.Server.Server.Documents.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.PdfGenerator.Server;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Documents on nodes: one Documents row per version of a document node (the active row is the
    /// current version), the content in DocumentContent (read through dbo.GetDocumentContent), and
    /// transformations (PDF and others) read through dbo.GetTransformedDocContent. Reads are
    /// gated by the node's read access, writes by its write access and node locks.
    /// </summary>
    public static class DocHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DocHandler));

        /// <summary> What a template merge does with merge errors. </summary>
        public enum TemplateMergeErrorHandlingType
        {
            Throw,
            Ignore
        }

        /// <summary> A document with its content, and the dossier and case it lies on when asked for. </summary>
        public class DocumentWithContent
        {
            public Document Document { get; set; }
            public byte[] Content { get; set; }
            /// <summary>
            /// Equals Document.Md5 when filled by GetDocumentsByWhereClause or MergedDocument.
            /// </summary>
            public string Md5 { get; set; }
            /// <summary>
            /// Null unless includeDossierInfo was asked for; likewise the number below, and the
            /// case number unless includeCaseInfo.
            /// </summary>
            public string DossierTitle { get; set; }
            public long? DossierDocumentNumber { get; set; }
            public string F2CaseNumber { get; set; }
        }

        // Documents.Deleted is a date; the Document object only tells whether it is set.
        private const string DocumentColumns = @"d.DocumentId, d.NodeId, n.name Name, n.parentid parentId, n.DisplayIndex, d.Title, d.Active, d.Version,
 d.ParentVersion, cast(case when d.Deleted is null then 0 else 1 end as bit) Deleted, d.Size, d.Md5, d.FileExtension, d.F2DocumentType,
 d.ContentDisposition, d.ContentId, d.Language, d.FiledBy, d.FiledDate, d.AuthorDate, d.AuthorTxt, d.ExternalId, d.CopiedFrom,
 d.CheckedOut, d.CheckedOutBy, d.OutputManagerTemplateType, d.ShowInCompatibilityMode, d.PdfStatus, d.PdfPages";

        /// <summary>
        /// Null values become DBNull.Value because a SqlParameter whose Value is null is not sent
        /// at all, and SQL Server then fails on the missing parameter.
        /// </summary>
        private static IEnumerable<SqlParameter> Params(params (string name, object value)[] values) =>
            values.Select(v => new SqlParameter(v.name, v.value ?? DBNull.Value));

        private static List<Document> ReadDocuments(string whereClause, IEnumerable<SqlParameter> parameters, string preSelect = null, string extraColumns = null, string extraJoin = null)
        {
            var db = new DBHandler();
            // preSelect lands before the select, so it can declare variables or a CTE that the
            // where clause uses; rows come ordered by DisplayIndex then Version, so a node's
            // lowest version comes first.
            var cmd = db.BuildCommand($@"{preSelect}
select {DocumentColumns}{extraColumns} from Documents d join Node n on n.id = d.NodeId {extraJoin}
where {whereClause}
order by n.DisplayIndex, d.Version");
            foreach (var p in parameters)
                cmd.Parameters.Add(p);
            // Each row is mapped by column name, which is why DocumentColumns aliases n.name as
            // Name and n.parentid as parentId.
            return db.SqlQuery(cmd).Tables[0].Rows.Cast<DataRow>().Select(GetBaseDocumentFromDataRow).ToList();
        }

        /// <summary> A document from a row that holds the Documents columns by their property names. </summary>
        public static Document GetBaseDocumentFromDataRow(DataRow row)
        {
            var document = new Document();
            GenericHandler<Document>.AddValuesToObject(document, row);
            return document;
        }

        /// <summary>
        /// Read access is checked per node, so the list methods call it once for each document they
        /// return.
        /// </summary>
        private static bool CanRead(long nodeId, UserInfo userInfo) => AccessHandler.AccessRightRead(nodeId, userInfo);

        private static void AssertWrite(long nodeId, UserInfo userInfo)
        {
            // Without write access this throws before the node lock is looked at.
            if (!AccessHandler.AccessRightWrite(nodeId, userInfo))
                throw new AccessDeniedException(FileLocalizer.Default.Localize("No permission to update {0}, staffid: {1}", nodeId, userInfo.StaffId));
            new NodeLock.NodeLockService().AssertNotLocked(nodeId);
        }

        #region Reading

        /// <summary>
        /// The document of the node in the given version (-1: the active version). Without read
        /// access it throws with noAccessMessage, or gives null when there is no message.
        /// </summary>
        public static Document GetDocumentInfo(long nodeId, short version, UserInfo userInfo, bool skipAccessCheck = false, string noAccessMessage = null, bool logClientAccess = true)
        {
            // A negative version selects the active row, and any other number selects that exact
            // version; @version is bound in both cases but unused in the first.
            var document = ReadDocuments(version < 0 ? "d.NodeId = @nodeId and d.Active = 1" : "d.NodeId = @nodeId and d.Version = @version",
                Params(("@nodeId", nodeId), ("@version", version))).FirstOrDefault();
            // A missing document returns null before any access check, so without noAccessMessage
            // a caller cannot tell a missing document from a refused one.
            if (document == null)
                return null;
            if (!skipAccessCheck && !CanRead(nodeId, userInfo))
            {
                if (noAccessMessage != null)
                    throw new AccessDeniedException(noAccessMessage);
                return null;
            }
            // The log line records the version actually read, which for -1 is the number of the
            // active version.
            if (logClientAccess)
                logger.InfoFormat("Document {0} version {1} read by staffid {2}", nodeId, document.Version, userInfo.StaffId);
            return document;
        }

        public static Document GetDocumentInfoByDocumentId(long documentId, UserInfo userInfo, bool skipAccessCheck = false)
        {
            // Resolves the node and exact version first, then reads that version without logging
            // the access.
            return DocumentIdInfo(documentId, out long nodeId, out short version)
                ? GetDocumentInfo(nodeId, version, userInfo, skipAccessCheck, null, false)
                : null;
        }

        /// <summary> The node and version of a document id; false when there is no such document. </summary>
        public static bool DocumentIdInfo(long documentId, out long nodeId, out short version)
        {
            var row = ReadDocuments("d.DocumentId = @documentId", Params(("@documentId", documentId))).FirstOrDefault();
            // With no row, both outs are 0 and the method returns false.
            nodeId = row?.NodeId ?? 0;
            version = row?.Version ?? 0;
            return row != null;
        }

        public static long? GetNodeIdFromDocumentId(long documentId) =>
            DocumentIdInfo(documentId, out long nodeId, out _) ? nodeId : (long?)null;

        /// <summary>
        /// Null when the node has no active version; access is not checked here.
        /// </summary>
        public static long? GetDocumentIdFromNodeId(long nodeId) =>
            ReadDocuments("d.NodeId = @nodeId and d.Active = 1", Params(("@nodeId", nodeId))).FirstOrDefault()?.DocumentId;

        /// <summary> The active version of the node that the document id belongs to. </summary>
        public static Document GetLatestDocumentVersion(long documentId, UserInfo userInfo)
        {
            var nodeId = GetNodeIdFromDocumentId(documentId);
            return nodeId == null ? null : GetDocumentInfo(nodeId.Value, -1, userInfo, false, "You do not have access to this document", false);
        }

        /// <summary>
        /// Deleted documents are skipped; when several active documents share an external id, the
        /// first in display order wins.
        /// </summary>
        public static long? GetDocumentNodeIdFromExternalId(string externalId) =>
            ReadDocuments("d.ExternalId = @externalId and d.Active = 1 and d.Deleted is null", Params(("@externalId", externalId))).FirstOrDefault()?.NodeId;

        /// <summary> A document template (a template document lying in a template location) by its external id. </summary>
        public static long? GetPublicTemplateNodeIdFromExternalId(string externalId) =>
            ReadDocuments("d.ExternalId = @externalId and d.Active = 1 and d.Deleted is null and exists (select 1 from Node p where p.id = n.parentid and p.nodetype = @templateLocation)",
                Params(("@externalId", externalId), ("@templateLocation", (int)NodeTypes.EsdhTemplateFolder))).FirstOrDefault()?.NodeId;

        /// <summary> The active documents under the node, those the user may read unless skipAccessCheck. </summary>
        public static Document[] GetChildrenDocuments(long parentNodeId, bool skipAccessCheck, bool includeDeleted, UserInfo userInfo) =>
            GetChildrenDocuments(parentNodeId, skipAccessCheck, includeDeleted, null, userInfo);

        /// <summary>
        /// orderBy recognizes only "title", in any case; any other value keeps the SQL order by
        /// DisplayIndex and Version.
        /// </summary>
        public static Document[] GetChildrenDocuments(long parentNodeId, bool skipAccessCheck, bool includeDeleted, string orderBy, UserInfo userInfo)
        {
            // Without includeDeleted, both the document row and its node must be undeleted.
            var documents = ReadDocuments("n.parentid = @parentNodeId and d.Active = 1" + (includeDeleted ? "" : " and d.Deleted is null and n.Deleted is null"),
                Params(("@parentNodeId", parentNodeId)));
            // Access is checked in memory after the query, so a folder with many children costs
            // one access check per child.
            if (!skipAccessCheck)
                documents = documents.Where(d => CanRead(d.NodeId, userInfo)).ToList();
            if (string.Equals(orderBy, "title", StringComparison.OrdinalIgnoreCase))
                documents = documents.OrderBy(d => d.Title, StringComparer.CurrentCultureIgnoreCase).ToList();
            return documents.ToArray();
        }

        /// <summary>
        /// Hidden or not is decided by Document.IsHiddenDocument; deleted documents are always
        /// excluded here and in the next method.
        /// </summary>
        public static Document[] GetNoneHiddenChildrenDocuments(long parentNodeId, bool skipAccessCheck, UserInfo userInfo) =>
            GetChildrenDocuments(parentNodeId, skipAccessCheck, false, userInfo).Where(d => !d.IsHiddenDocument).ToArray();

        public static Document[] GetHiddenChildrenDocuments(long parentNodeId, bool skipAccessCheck, UserInfo userInfo) =>
            GetChildrenDocuments(parentNodeId, skipAccessCheck, false, userInfo).Where(d => d.IsHiddenDocument).ToArray();

        /// <summary>
        /// The first readable active child of that type in display order, or null; deleted children
        /// are never considered.
        /// </summary>
        public static Document GetChildDocumentByF2DocumentType(long parentNodeId, F2DocumentType documentType, UserInfo userInfo, bool skipAccessCheck = false) =>
            GetChildrenDocuments(parentNodeId, skipAccessCheck, false, userInfo).FirstOrDefault(d => d.F2DocumentType == documentType);

        /// <summary>
        /// Documents picked by a where clause over the Documents row (alias d, also reachable as
        /// Documents), with their content and their dossier and case when asked for.
        /// </summary>
        public static List<DocumentWithContent> GetDocumentsByWhereClause(string whereClause, IEnumerable<SqlParameter> parameters, bool loadContent, bool skipAccessCheck,
            UserInfo userInfo, bool includeDeleted = false, bool onlyActive = true, string preSelect = null, bool includeDossierInfo = false, bool includeCaseInfo = false)
        {
            // The caller's clause runs in a subquery over Documents, and the outer filters follow;
            // with the defaults this adds Active = 1 and Deleted is null.
            var where = $"d.DocumentId in (select Documents.DocumentId from Documents where {whereClause})"
                        + (onlyActive ? " and d.Active = 1" : "") + (includeDeleted ? "" : " and d.Deleted is null");
            // The dossier is the document's parent node, joined on its active F2Dossier version
            // only; the left joins keep documents whose parent is no dossier, with null dossier
            // columns.
            var extraColumns = includeDossierInfo ? ", dossierBase.Title DossierTitle, dossier.DocumentNumber DossierDocumentNumber" : "";
            var extraJoin = includeDossierInfo ? "left join F2Dossier dossier on dossier.NodeId = n.parentid and dossier.ActiveVersion = 1 left join EsdhDossierBase dossierBase on dossierBase.NodeId = dossier.NodeId" : "";
            if (includeCaseInfo)
            {
                // The case is the parent node of the dossier's node.
                extraColumns += ", f2case.F2CaseNumber F2CaseNumber";
                extraJoin += " left join Node dossierNode on dossierNode.id = dossier.NodeId left join F2Case f2case on f2case.NodeId = dossierNode.parentid";
            }
            var db = new DBHandler();
            // Unlike ReadDocuments there is no order by, so rows come back in whatever order the
            // server returns them.
            var cmd = db.BuildCommand($@"{preSelect}
select {DocumentColumns}{extraColumns} from Documents d join Node n on n.id = d.NodeId {extraJoin} where {where}");
            foreach (var p in parameters)
                cmd.Parameters.Add(p);
            var result = new List<DocumentWithContent>();
            foreach (DataRow row in db.SqlQuery(cmd).Tables[0].Rows)
            {
                var document = GetBaseDocumentFromDataRow(row);
                // Rows the user may not read are dropped without an error, so the result can be
                // shorter than the query.
                if (!skipAccessCheck && !CanRead(document.NodeId, userInfo))
                    continue;
                // Content is loaded one document at a time with the same DBHandler, only when
                // loadContent; the dossier number reads as null when the column is DBNull.
                result.Add(new DocumentWithContent
                {
                    Document = document,
                    Md5 = document.Md5,
                    Content = loadContent ? GetDocumentContent(document.DocumentId, db) : null,
                    DossierTitle = includeDossierInfo ? row["DossierTitle"] as string : null,
                    DossierDocumentNumber = includeDossierInfo ? row["DossierDocumentNumber"] as long? : null,
                    F2CaseNumber = includeCaseInfo ? row["F2CaseNumber"] as string : null,
                });
            }
            return result;
        }

        /// <summary> The versions of the document node, newest first. </summary>
        public static DocumentVersionInfoDTO[] GetGetDocumentVersionInfos(long nodeId)
        {
            var db = new DBHandler();
            var cmd = db.BuildCommand(@"select d.Version, d.FiledDate, creator.Name CreatorName, retainer.Name RetainByUserName, bcm.Comment RetainComment, bcm.CreatedDate RetainDate
from Documents d
left join Employees creator on creator.StaffId = d.FiledBy
left join BCMDocumentVersion bcm on bcm.DocumentId = d.DocumentId
left join Employees retainer on retainer.StaffId = bcm.StaffId
where d.NodeId = @nodeId and d.Deleted is null
order by d.Version desc");
            cmd.Parameters.AddWithValue("@nodeId", nodeId);
            // A missing FiledDate becomes DateTime.MinValue, and the retention columns stay null
            // for versions that are not retained.
            return db.SqlQuery(cmd).Tables[0].Rows.Cast<DataRow>().Select(row => new DocumentVersionInfoDTO
            {
                VersionNumber = Convert.ToInt16(row["Version"]),
                CreatedDate = row["FiledDate"] as DateTime? ?? DateTime.MinValue,
                CreatorName = row["CreatorName"] as string,
                RetainByUserName = row["RetainByUserName"] as string,
                RetainComment = row["RetainComment"] as string,
                RetainDateTime = row["RetainDate"] as DateTime?,
            }).ToArray();
        }

        /// <summary> The documents most lately filed by the user, newest first. </summary>
        public static DocumentsSearchDTO GetLatestDocuments(UserInfo userInfo, int maxResults)
        {
            // All of the user's filed documents are read, filtered by access and sorted in memory,
            // and only then cut; example: 25 readable documents with maxResults 20 give 20 items
            // and MaxSearchExceed true.
            var documents = ReadDocuments("d.FiledBy = @staffId and d.Active = 1 and d.Deleted is null and n.Deleted is null", Params(("@staffId", userInfo.StaffId)))
                .Where(d => CanRead(d.NodeId, userInfo))
                .OrderByDescending(d => d.FiledDate).ToList();
            return new DocumentsSearchDTO
            {
                Items = documents.Take(maxResults).Select(d => new DocumentSearchDTO
                {
                    Title = d.Title,
                    FileExtension = d.FileExtension,
                    LastModifiedDate = d.FiledDate,
                    DocumentId = d.DocumentId,
                    NodeId = d.NodeId,
                    Version = d.Version,
                    ExternalId = d.ExternalId,
                    DossierNodeId = d.parentId,
                    ContentSize = d.Size,
                }).ToList(),
                MaxSearchExceed = documents.Count > maxResults
            };
        }

        #endregion

        #region Content

        public static byte[] GetDocumentContent(long documentId, DBHandler dbHandler) => PdfQueueHandler.GetDocContent(documentId, dbHandler);

        /// <summary> The document with its content, read without an access log entry. </summary>
        public static Document GetDocumentUnLogged(out byte[] content, out string fileExtension, long nodeId, short version, bool loadContent, UserInfo userInfo,
            bool isSystemProcess = false, string noAccessMessage = null, bool logClientAccess = false)
        {
            // isSystemProcess is passed as skipAccessCheck, so a system process reads any
            // document.
            var document = GetDocumentInfo(nodeId, version, userInfo, isSystemProcess, noAccessMessage, logClientAccess);
            // Content is read only when a document was found and loadContent is set; otherwise
            // content is null.
            content = document != null && loadContent ? GetDocumentContent(document.DocumentId, new DBHandler()) : null;
            fileExtension = document?.FileExtension;
            return document;
        }

        /// <summary> The document with its content; the read is logged. </summary>
        public static Document GetDocumentLogged(out byte[] content, out string fileExtension, long nodeId, short version, bool loadContent, UserInfo userInfo, bool isSystemProcess = false) =>
            GetDocumentUnLogged(out content, out fileExtension, nodeId, version, loadContent, userInfo, isSystemProcess, "You do not have access to this document", true);

        /// <summary> The active version's content as text. </summary>
        public static string GetDocumentContentLogged(long nodeId, UserInfo userInfo, bool logClientAccess = true)
        {
            GetDocumentUnLogged(out var content, out _, nodeId, -1, true, userInfo, false, "You do not have access to this document", logClientAccess);
            // Decoded as UTF-8, with a leading byte-order mark removed because decoding keeps it
            // as U+FEFF; a missing document gives null, and no access throws.
            return content == null ? null : Encoding.UTF8.GetString(content).TrimStart('\uFEFF');
        }

        /// <summary> A transformation of the document (PDF, ...); false when it has none or the user may not read it. </summary>
        public static bool GetTransformedDoc(out byte[] content, out string fileExtension, long documentId, Transform transform, UserInfo userInfo, bool skipAccessCheck)
        {
            content = null;
            fileExtension = null;
            // With skipAccessCheck the document id is not even looked up; otherwise an unknown id
            // or an unreadable node gives false with both outs null.
            if (!skipAccessCheck && (!DocumentIdInfo(documentId, out long nodeId, out _) || !CanRead(nodeId, userInfo)))
                return false;
            var db = new DBHandler();
            // The content through the transformation function (its DLM variant when DLM is installed), the converter from TransformedDocs.
            var contentFunc = DataLifecycleManagement.DLMStateHandler.GetIsDLMInstalled() ? "GetTransformedDocContentDLM" : "GetTransformedDocContent";
            var cmd = db.BuildCommand($@"select top 1 tdc.Content, t.ConverterSource from TransformedDocs t
cross apply (select content from dbo.{contentFunc}(t.DocumentId, t.Transformation)) tdc
where t.DocumentId = @documentId and t.Transformation = @transformation");
            cmd.Parameters.AddWithValue("@documentId", documentId);
            cmd.Parameters.AddWithValue("@transformation", (int)transform);
            var rows = db.SqlQuery(cmd).Tables[0].Rows;
            // False when there is no transformation row of that kind or its content is null.
            if (rows.Count == 0 || rows[0]["Content"] is DBNull)
                return false;
            content = (byte[])rows[0]["Content"];
            // ConverterSource is "converter:extension".
            var source = rows[0]["ConverterSource"] as string;
            // Only the part after the first colon is taken, so "x:.txt" gives ".txt"; a source
            // that is null or has no colon falls back to ".pdf".
            fileExtension = source != null && source.Contains(":") ? source.Split(':')[1] : ".pdf";
            return true;
        }

        public static bool GetTransformedDoc(out byte[] content, out Encoding encoding, out string mimeType, long documentId, Transform transform, UserInfo userInfo, bool skipAccessCheck)
        {
            var found = GetTransformedDoc(out content, out string fileExtension, documentId, transform, userInfo, skipAccessCheck);
            // The encoding is set to UTF-8 whether or not anything was found.
            encoding = Encoding.UTF8;
            // The MIME type is looked up from a made-up file name with the extension, so ".pdf"
            // gives the type for "file.pdf"; nothing found gives null.
            mimeType = found ? MimeMapping.GetMimeMapping("file" + fileExtension) : null;
            return found;
        }

        /// <summary> The PDF of the document, the manual one before the automatic one. </summary>
        public static bool GetPdfTransformation(out byte[] content, out string fileType, long documentId, UserInfo userInfo) =>
            GetTransformedDoc(out content, out fileType, documentId, Transform.ManualPdf, userInfo, false)
            || GetTransformedDoc(out content, out fileType, documentId, Transform.AutoPdf, userInfo, false);

        /// <summary>
        /// The node and version of the document beside documentNodeId (same parent) whose content
        /// id is cid, as a mail body refers to its inline parts.
        /// </summary>
        public static void GetDocumentNodeIdForContent(string cid, long documentNodeId, UserInfo userInfo, out long? nodeId, out short? version, out string documentPath)
        {
            // Only readable, active, undeleted siblings are searched; angle brackets are trimmed
            // from both ids and case is ignored, so "<Img1@x>" matches "img1@x".
            var parentNodeId = NodeHandler.ReadNodeParentId(documentNodeId);
            var document = GetChildrenDocuments(parentNodeId, false, false, userInfo)
                .FirstOrDefault(d => string.Equals(d.ContentId?.Trim('<', '>'), cid?.Trim('<', '>'), StringComparison.OrdinalIgnoreCase));
            nodeId = document?.NodeId;
            version = document?.Version;
            documentPath = document?.TitleWithFileExtension;
        }

        public static Document GetApprovalProcessDocument(long dossierNodeId, UserInfo userInfo) =>
            GetChildDocumentByF2DocumentType(dossierNodeId, F2DocumentType.ApprovalProcessDocument, userInfo);

        public static Document GetApprovalProcessDocument(long dossierNodeId, out byte[] content, out string fileExtension, UserInfo userInfo)
        {
            var document = GetApprovalProcessDocument(dossierNodeId, userInfo);
            // Content is loaded only for a document that the type lookup found readable.
            content = document == null ? null : GetDocumentContent(document.DocumentId, new DBHandler());
            fileExtension = document?.FileExtension;
            return document;
        }

        public static byte[] ReadUploadedContentFromGuid(byte[] fileGuid) => FileUtils.ReadUploadedContent(fileGuid, DocHandlerAppSettings.UploadDir);

        #endregion

        #region Writing

        /// <summary>
        /// Creates the document node under parentNodeId with its first version and content, and
        /// queues it for PDF generation with pdfPriority. The node stays checked out by the user
        /// when autoCheckIn is false. The flags after insertPosition up to doSetNodeAccesslookup
        /// keep the callers' argument order; the document needs nothing from them.
        /// </summary>
        public static long CreateDocument(Document document, byte[] content, string md5, long parentNodeId, EsdhUserInfo userInfo,
            bool skipAccessCheck = false, int pdfPriority = 0, bool autoCheckIn = true, bool IndexForCurrentNode = false,
            NodeHandler.DocumentInsertPosition? insertPosition = null, bool updateMailMessageIndexStatus = false, bool importmail = false,
            bool doSetNodeAccesslookup = true, bool CreateNewNodeVersion = false, bool suppressPdfCreation = false, bool suppressOcrHandlingOnDocumentCreation = false)
        {
            // Creating needs admin rights on the parent's subnodes rather than write access on a
            // document.
            if (!skipAccessCheck && !AccessHandler.AccessRightAdminSubnodes(parentNodeId, userInfo))
                throw new AccessDeniedException(FileLocalizer.Default.Localize("No permission to Create at {0}, staffid: {1}", parentNodeId, userInfo.StaffId));
            // The node name falls back to the title and is cleaned; the title then falls back to
            // the cleaned name. Example: empty Name and Title "Budget " give Name "Budget" and
            // keep the Title.
            document.Name = GetCleanedName(string.IsNullOrWhiteSpace(document.Name) ? document.Title : document.Name);
            if (string.IsNullOrWhiteSpace(document.Title))
                document.Title = document.Name;
            document.parentId = parentNodeId;
            // The node is created before the row because the Documents row needs its node id.
            document.NodeId = NodeHandler.CreateNode(parentNodeId, document.Name, NodeTypes.Document, null,
                insertPosition ?? DocHandlerAppSettings.InsertDocumentDefaultDisplayType, doSetNodeAccesslookup);
            document.Version = 1;
            document.ParentVersion = 0;
            document.Active = true;
            document.CheckedOut = !autoCheckIn;
            document.CheckedOutBy = autoCheckIn ? (int?)null : userInfo.StaffId;
            // InsertVersion fills DocumentId, which the PDF queue and the domain event below need.
            InsertVersion(document, content, md5, userInfo);
            // Only a document with content is queued, and only when PDF creation is not
            // suppressed.
            if (!suppressPdfCreation && content != null)
                PdfQueueHandler.QueueDocument(document.DocumentId, pdfPriority);
            PrivaVia.Utility.DomainEvents.Raise(new DocumentCreatedDomainEvent(userInfo, document, suppressOcrHandlingOnDocumentCreation));
            return document.NodeId;
        }

        private static void InsertVersion(Document document, byte[] content, string md5, UserInfo userInfo)
        {
            // An md5 passed in wins; otherwise it is computed from the content, and with no
            // content it stays null.
            document.Md5 = md5 ?? (content == null ? null : Document.ContentMd5(content));
            // Without content, the Size already set on the document is kept.
            document.Size = content?.Length ?? document.Size;
            // Only unset values are filled, so a copy that resets FiledBy and FiledDate is stamped
            // with the current user and time.
            if (document.FiledBy == 0) document.FiledBy = userInfo.StaffId;
            if (document.FiledDate == default(DateTime)) document.FiledDate = DateTime.Now;
            if (document.AuthorDate == default(DateTime)) document.AuthorDate = DateTime.Now;
            var db = new DBHandler();
            // The update and insert run as one batch: the old active row is switched off before
            // the new row goes in active, leaving the new row as the node's only active one;
            // SCOPE_IDENTITY is cast to bigint so the scalar unboxes to long.
            var cmd = db.BuildCommand(@"update Documents set Active = 0 where NodeId = @NodeId and Active = 1;
insert into Documents (NodeId, Version, ParentVersion, Active, Title, Md5, Size, FileExtension, F2DocumentType, ContentDisposition, ContentId, Language,
 FiledBy, FiledDate, AuthorDate, AuthorTxt, ExternalId, CopiedFrom, CheckedOut, CheckedOutBy, OutputManagerTemplateType, ShowInCompatibilityMode)
values (@NodeId, @Version, @ParentVersion, 1, @Title, @Md5, @Size, @FileExtension, @F2DocumentType, @ContentDisposition, @ContentId, @Language,
 @FiledBy, @FiledDate, @AuthorDate, @AuthorTxt, @ExternalId, @CopiedFrom, @CheckedOut, @CheckedOutBy, @OutputManagerTemplateType, @ShowInCompatibilityMode);
select cast(SCOPE_IDENTITY() as bigint)");
            foreach (var p in Params(("@NodeId", document.NodeId), ("@Version", document.Version), ("@ParentVersion", document.ParentVersion), ("@Title", document.Title),
                         ("@Md5", document.Md5), ("@Size", document.Size), ("@FileExtension", document.FileExtension), ("@F2DocumentType", (int)document.F2DocumentType),
                         ("@ContentDisposition", document.ContentDisposition), ("@ContentId", document.ContentId), ("@Language", document.Language),
                         ("@FiledBy", document.FiledBy), ("@FiledDate", document.FiledDate), ("@AuthorDate", document.AuthorDate), ("@AuthorTxt", document.AuthorTxt),
                         ("@ExternalId", document.ExternalId), ("@CopiedFrom", document.CopiedFrom), ("@CheckedOut", document.CheckedOut), ("@CheckedOutBy", document.CheckedOutBy),
                         ("@OutputManagerTemplateType", (int)document.OutputManagerTemplateType), ("@ShowInCompatibilityMode", document.ShowInCompatibilityMode)))
                cmd.Parameters.Add(p);
            document.DocumentId = (long)db.ExecuteScalar(cmd);
            // Content is stored once per Md5 and file extension and shared by the versions that have them.
            if (content != null && !new DocumentContentHandler().ContentExistsInDocumentContent(document.Md5, document.FileExtension))
                new GenericHandler<DocumentContent>().Create(new DocumentContent { Md5 = document.Md5, FileExtension = document.FileExtension, Content = content });
        }

        /// <summary>
        /// Whether the user may store a new version: write access, no lock, and the document not
        /// checked out by another user (unless skipOwnerCheck).
        /// </summary>
        public static bool IsCreateNewDocumentVersionPossible(Document document, UserInfo userInfo, bool skipOwnerCheck)
        {
            // A lock by anyone makes this false, and write access is checked before the lock.
            if (!AccessHandler.AccessRightWrite(document.NodeId, userInfo) || new NodeLock.NodeLockService().CheckLock(document.NodeId) != null)
                return false;
            var current = GetDocumentInfo(document.NodeId, -1, userInfo, true, null, false);
            // A node with no active version passes the check-out test.
            return current == null || skipOwnerCheck || !current.CheckedOut || current.CheckedOutBy == userInfo.StaffId;
        }

        /// <summary>
        /// Stores the content as the new active version of the document. The caller may raise
        /// document.Version beforehand; a version at or below the newest stored one becomes the
        /// next number. An inactive version is only stored over when allowInactiveVersionPromotion.
        /// </summary>
        public static bool CreateDocumentVersion(Document document, byte[] data, string md5, EsdhUserInfo userInfo, bool cSave = false, bool skipOwnerCheck = false,
            bool applyPostProcessingRule = false, bool allowInactiveVersionPromotion = false)
        {
            // A failed check throws rather than returning false; false is left for the
            // missing-active-version case below.
            if (!IsCreateNewDocumentVersionPossible(document, userInfo, skipOwnerCheck))
                throw new AccessDeniedException(FileLocalizer.Default.Localize("No permission to update {0}, staffid: {1}", document.NodeId, userInfo.StaffId));
            var versions = GetGetDocumentVersionInfos(document.NodeId);
            // The newest among undeleted versions, or 0 when there are none.
            var newest = versions.Length == 0 ? (short)0 : versions.Max(v => v.VersionNumber);
            var active = GetDocumentInfo(document.NodeId, -1, userInfo, true, null, false);
            if (active == null && !allowInactiveVersionPromotion)
                return false;
            // ParentVersion is the active version, or the newest stored one when none is active.
            document.ParentVersion = active?.Version ?? newest;
            // Example: newest stored 3 and document.Version 3 gives 4, while a caller that set 7
            // keeps 7.
            if (document.Version <= newest)
                document.Version = (short)(newest + 1);
            document.FiledBy = userInfo.StaffId;
            document.FiledDate = DateTime.Now;
            // Storing a version also checks the document in, whoever had it checked out.
            document.CheckedOut = false;
            document.CheckedOutBy = null;
            InsertVersion(document, data, md5, userInfo);
            PdfQueueHandler.QueueDocument(document.DocumentId, null, true);
            PrivaVia.Utility.DomainEvents.Raise(new DocumentUpdatedDomainEvent(userInfo, document));
            return true;
        }

        public static bool CreateUploadedDocumentVersion(Document document, byte[] fileGuid, string md5, EsdhUserInfo userInfo)
        {
            // A missing upload throws before any access check is made.
            var content = ReadUploadedContentFromGuid(fileGuid) ?? throw new MissingResourceException("Unable to find upload-file");
            return CreateDocumentVersion(document, content, md5, userInfo);
        }

        /// <summary> Stores the document's metadata on its active version and the node's name. </summary>
        public static void UpdateDocument(Document document, bool isTemplate, EsdhUserInfo userInfo)
        {
            // Only the active row's metadata changes; older versions keep theirs.
            AssertWrite(document.NodeId, userInfo);
            var db = new DBHandler();
            // Size, Md5 and content stay as they are, so this changes the metadata without
            // creating a version.
            var cmd = db.BuildCommand(@"update Documents set Title = @Title, FileExtension = @FileExtension, Language = @Language, ContentDisposition = @ContentDisposition,
 ContentId = @ContentId, ExternalId = @ExternalId, F2DocumentType = @F2DocumentType, ShowInCompatibilityMode = @ShowInCompatibilityMode, FiledBy = @FiledBy
where NodeId = @NodeId and Active = 1");
            foreach (var p in Params(("@Title", document.Title), ("@FileExtension", document.FileExtension), ("@Language", document.Language),
                         ("@ContentDisposition", document.ContentDisposition), ("@ContentId", document.ContentId), ("@ExternalId", document.ExternalId),
                         ("@F2DocumentType", (int)document.F2DocumentType), ("@ShowInCompatibilityMode", document.ShowInCompatibilityMode),
                         ("@FiledBy", document.FiledBy), ("@NodeId", document.NodeId)))
                cmd.Parameters.Add(p);
            db.ExecuteNonQuery(cmd);
            // The node is renamed only for a non-blank name, cleaned the same way as at creation.
            if (!string.IsNullOrWhiteSpace(document.Name))
                NodeHandler.UpdateNode(document.NodeId, GetCleanedName(document.Name), userInfo);
            // A template is no dossier document, so its change is no dossier change.
            if (!isTemplate)
                PrivaVia.Utility.DomainEvents.Raise(new DocumentUpdatedDomainEvent(userInfo, document));
        }

        public static void UpdateFiledBy(Document document, EsdhUserInfo userInfo, bool skipValidation)
        {
            if (!skipValidation)
                AssertWrite(document.NodeId, userInfo);
            var db = new DBHandler();
            // FiledDate takes the database server's time rather than the application's.
            var cmd = db.BuildCommand("update Documents set FiledBy = @FiledBy, FiledDate = getdate() where NodeId = @NodeId and Active = 1");
            cmd.Parameters.AddWithValue("@FiledBy", document.FiledBy);
            cmd.Parameters.AddWithValue("@NodeId", document.NodeId);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary> Sets the language of the dossier's active document of the given type. </summary>
        public static void SetLanguageForDocument(long dossierNodeId, string language, F2DocumentType documentType, EsdhUserInfo userInfo)
        {
            var document = GetChildDocumentByF2DocumentType(dossierNodeId, documentType, userInfo);
            // With no readable document of that type on the dossier, nothing happens.
            if (document == null)
                return;
            document.Language = language;
            UpdateDocument(document, false, userInfo);
        }

        /// <summary> Marks the version as retained (kept by the retention rules) by the current user. </summary>
        public static void RetainDocument(long nodeId, short version, string comment) =>
            SetRetained(nodeId, version, comment, ObjectContainerUser().StaffId);

        /// <summary>
        /// Releasing passes a null staff id, so SetRetained only deletes the retention row.
        /// </summary>
        public static void ReleaseDocument(long nodeId, short version) => SetRetained(nodeId, version, null, null);

        /// <summary>
        /// The current user comes from the container, because retention calls take no user
        /// parameter.
        /// </summary>
        private static UserInfo ObjectContainerUser() =>
            Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

        private static void SetRetained(long nodeId, short version, string comment, int? staffId)
        {
            // Write access is checked for the container's current user.
            AssertWrite(nodeId, ObjectContainerUser());
            var db = new DBHandler();
            // A retained version has its BCMDocumentVersion row; releasing removes it.
            var cmd = db.BuildCommand(@"delete from BCMDocumentVersion where DocumentId in (select DocumentId from Documents where NodeId = @nodeId and Version = @version);
if @staffId is not null insert into BCMDocumentVersion (DocumentId, StaffId, Comment, CreatedDate)
select DocumentId, @staffId, @comment, getdate() from Documents where NodeId = @nodeId and Version = @version");
            // The delete always runs first, so retaining an already retained version replaces its
            // comment, user and date; a null @staffId deletes only.
            foreach (var p in Params(("@staffId", staffId), ("@comment", comment), ("@nodeId", nodeId), ("@version", version)))
                cmd.Parameters.Add(p);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary> Moves the document node to the bin; false when the user may not. </summary>
        public static bool DeleteDocument(long nodeId, EsdhUserInfo userInfo)
        {
            // Read access is needed to find the active version; the soft delete of the node's tree
            // then decides, and a false result from either step stops before the queue and the
            // event.
            var document = GetDocumentInfo(nodeId, -1, userInfo, false, null, false);
            if (document == null || !TreeHandler.SoftDeleteTree(nodeId, true, userInfo))
                return false;
            // Removes the active version from the PDF queue once its node is in the bin.
            PdfQueueHandler.RemoveDocFromQueue(document.DocumentId);
            PrivaVia.Utility.DomainEvents.Raise(new DocumentDeletedDomainEvent(userInfo, document));
            return true;
        }

        /// <summary>
        /// Copies the active version of the document, content included, to a new document node
        /// under parentNodeId. With suppressException a failed copy gives 0 instead of throwing.
        /// </summary>
        public static long CopyDocumentToNodeInternal(Document document, long parentNodeId, bool skipWriteAccessCheck, bool suppressException, bool ignoreUpdateFromDispatch,
            EsdhUserInfo userInfo, NodeHandler.DocumentInsertPosition position, bool logDocCopied = false, bool setCopiedFrom = true)
        {
            try
            {
                // The content is read by the source's DocumentId and stored again under the
                // source's Md5, so InsertVersion finds it in DocumentContent when the extension
                // matches and adds no second copy.
                var content = GetDocumentContent(document.DocumentId, new DBHandler());
                // FiledBy 0 and a default FiledDate make InsertVersion stamp the copy with the
                // copying user and the current time; with setCopiedFrom false the source's own
                // CopiedFrom is kept.
                var copy = new Document(document) { CopiedFrom = setCopiedFrom ? document.DocumentId : document.CopiedFrom, FiledBy = 0, FiledDate = default(DateTime) };
                // skipWriteAccessCheck becomes CreateDocument's skipAccessCheck; the copy gets PDF
                // priority 0, is checked in, and is placed at the given position.
                var newNodeId = CreateDocument(copy, content, document.Md5, parentNodeId, userInfo, skipWriteAccessCheck, 0, true, false, position);
                if (logDocCopied)
                    logger.InfoFormat("Document {0} copied to {1} as {2} by staffid {3}", document.NodeId, parentNodeId, newNodeId, userInfo.StaffId);
                return newNodeId;
            }
            catch (Exception e) when (suppressException)
            {
                logger.Error($"Copy of document {document.NodeId} to {parentNodeId} failed", e);
                return 0;
            }
        }

        public static long CopyDocumentToNodeInternal(Document document, long parentNodeId, bool skipWriteAccessCheck, EsdhUserInfo userInfo,
            NodeHandler.DocumentInsertPosition position, bool logDocCopied = false) =>
            CopyDocumentToNodeInternal(document, parentNodeId, skipWriteAccessCheck, false, false, userInfo, position, logDocCopied);

        public static long CopyDocumentToNode(Document document, long parentNodeId, EsdhUserInfo userInfo)
        {
            // Copying needs read access on the source; CreateDocument checks the rights on the
            // target.
            if (!CanRead(document.NodeId, userInfo))
                throw new AccessDeniedException("You do not have access to this document");
            return CopyDocumentToNodeInternal(document, parentNodeId, false, userInfo, DocHandlerAppSettings.InsertDocumentDefaultDisplayType);
        }

        /// <summary> Stores a copy of the document's PDF as a new document under parentNodeId, or 0 when it has none. </summary>
        public static long CreatePdfOfDocumentOnNode(Document document, long parentNodeId, EsdhUserInfo userInfo, bool skipWriteAccessCheck, string templateDir = null,
            bool skipReadAccessCheck = false, bool suppressOcrHandlingOnDocumentCreation = false)
        {
            // The manual PDF is tried before the automatic one; 0 comes back when neither exists
            // or reading is refused.
            if (!GetTransformedDoc(out var pdf, out _, document.DocumentId, Transform.ManualPdf, userInfo, skipReadAccessCheck)
                && !GetTransformedDoc(out pdf, out _, document.DocumentId, Transform.AutoPdf, userInfo, skipReadAccessCheck))
                return 0;
            // The new document takes the source's name and title but always the .pdf extension,
            // and points back to the source.
            var pdfDocument = new Document(userInfo.Login, userInfo.StaffId) { Name = document.Name, Title = document.Title, FileExtension = ".pdf", CopiedFrom = document.DocumentId };
            return CreateDocument(pdfDocument, pdf, Document.ContentMd5(pdf), parentNodeId, userInfo, skipWriteAccessCheck,
                suppressOcrHandlingOnDocumentCreation: suppressOcrHandlingOnDocumentCreation);
        }

        /// <summary> Reads the file and stores it as a new document titled title under nodeId. </summary>
        public static long LoadFileAndAttachToNode(string filePath, string title, EsdhUserInfo userInfo, long nodeId)
        {
            // The whole file is read into memory before it is stored.
            var content = File.ReadAllBytes(filePath);
            var document = new Document(userInfo.Login, userInfo.StaffId) { Name = title, Title = title, FileExtension = Path.GetExtension(filePath), Size = content.Length };
            return CreateDocument(document, content, Document.ContentMd5(content), nodeId, userInfo);
        }

        /// <summary> The name with characters that a file name cannot hold removed, trimmed and cut to maxLength. </summary>
        public static string GetCleanedName(string name, int maxLength = 245)
        {
            // Null becomes empty. Example: with maxLength 10, "  Annual report 2 " trims to
            // "Annual report 2", is cut to "Annual rep", and any trailing space is trimmed.
            var cleaned = FileUtils.StripInvalidFileNameCharacters(name ?? "").Trim();
            return cleaned.Length > maxLength ? cleaned.Substring(0, maxLength).TrimEnd() : cleaned;
        }

        /// <summary>
        /// Checks an upload before its content is sent: it needs a file name that a file can
        /// have, an extension and some content.
        /// </summary>
        public static CheckUploadResult ValidateFileUpload(string fileName, string fileExtension, long size, string clientIPs, bool skipAccessCheck, UserInfo userInfo)
        {
            var errors = new List<string>();
            // Every check runs, so one upload can collect several messages; a refusal is logged
            // and returned, never thrown.
            if (string.IsNullOrWhiteSpace(fileName) || FileUtils.IsInvalidFileNameCharacters(fileName))
                errors.Add(FileLocalizer.Default.Localize("The file name '{0}' is not valid", fileName));
            if (string.IsNullOrWhiteSpace(fileExtension))
                errors.Add(FileLocalizer.Default.Localize("The file has no extension"));
            if (size <= 0)
                errors.Add(FileLocalizer.Default.Localize("The file is empty"));
            if (errors.Any())
                logger.WarnFormat("Upload of '{0}{1}' from {2} by staffid {3} refused: {4}", fileName, fileExtension, clientIPs, userInfo.StaffId, string.Join("; ", errors));
            // Error is true when any message was collected, and the warnings are always empty.
            return new CheckUploadResult { Error = errors.Any(), ErrorMessages = errors.ToArray(), WarningMessages = new string[0] };
        }

        #endregion

        #region Templates

        /// <summary> Builds the merge data of a dossier (and a record of its case when given). </summary>
        public static Func<F2Dossier, RecordScopeSpecifier, Hashtable> GetDefaultDocumentMergeDataBuilder(EsdhUserInfo userInfo, bool includeSearchTemplates = false) =>
            (dossier, recordScope) => dossier == null
                ? new Hashtable()
                : new DossierMergeDataExtractor().ExtractMergeData(dossier, recordScopeSpecifier: recordScope, includeSearchTemplateData: includeSearchTemplates);

        private static DocumentMergeHelper.MergeResult MergeTemplate(Document template, Hashtable mergeData, bool postponeMergeKeyWord, List<string> postponedMergePrefixes, bool replaceSignatures)
        {
            // A new Guid gives each merge its own temp file with the template's extension; the
            // finally block deletes it whether the merge succeeds or throws.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + template.FileExtension);
            try
            {
                File.WriteAllBytes(path, GetDocumentContent(template.DocumentId, new DBHandler()));
                // Templates without a set merge engine use the default engine.
                return new DocumentMergeHelper().Merge(path, mergeData, postponeMergeKeyWord, postponedMergePrefixes,
                    template.TemplateMergeEngine ?? TemplateMergeEngineType.Default, replaceSignatures);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Merges the template with the dossier's merge data (mergeData, else what
        /// preMergeFunctionNoThrow builds, else the dossier's default merge data) and stores the
        /// result as a new document on the dossier. Merge errors throw unless errorHandling is
        /// Ignore.
        /// </summary>
        public static long? CreateDocumentFromTemplate(long dossierNodeId, string title, long templateNodeId, EsdhUserInfo userInfo,
            NodeHandler.DocumentInsertPosition position = NodeHandler.DocumentInsertPosition.Bottom, Hashtable mergeData = null, string tagPrefix = null,
            bool refreshData = false, TemplateMergeErrorHandlingType errorHandling = TemplateMergeErrorHandlingType.Throw, RecordScopeSpecifier recordScope = null,
            Func<F2Dossier, RecordScopeSpecifier, Hashtable> preMergeFunctionNoThrow = null, List<string> postponedMergePrefixes = null, bool isApprovalDocument = false)
        {
            // Throws when the user cannot read the template.
            var template = GetDocumentInfo(templateNodeId, -1, userInfo, false, "You do not have access to this document", false);
            // Given merge data is used as it is; otherwise the dossier is read and the builder
            // (the caller's, or else the default) makes the data.
            if (mergeData == null)
            {
                var dossier = new F2DossierHandler().Read(dossierNodeId);
                mergeData = (preMergeFunctionNoThrow ?? GetDefaultDocumentMergeDataBuilder(userInfo))(dossier, recordScope);
            }
            // A tag prefix is added to a new list of postponed prefixes and turns postponing on;
            // the caller's list is left unchanged.
            if (tagPrefix != null)
                postponedMergePrefixes = (postponedMergePrefixes ?? new List<string>()).Concat(new[] { tagPrefix }).ToList();
            var merged = MergeTemplate(template, mergeData, tagPrefix != null, postponedMergePrefixes, false);
            // With Ignore, the errors are logged and the merged content is stored anyway.
            if (merged.HasError)
            {
                if (errorHandling == TemplateMergeErrorHandlingType.Throw)
                    throw new ValidationException(string.Join(Environment.NewLine, merged.ErrorMessages));
                logger.Warn($"Merge of template {templateNodeId} into dossier {dossierNodeId}: {string.Join("; ", merged.ErrorMessages)}");
            }
            // Only an approval document gets the approval process type; every other merge result
            // gets None.
            var document = new Document(userInfo.Login, userInfo.StaffId)
            {
                Name = title,
                Title = title,
                FileExtension = template.FileExtension,
                F2DocumentType = isApprovalDocument ? F2DocumentType.ApprovalProcessDocument : F2DocumentType.None,
                CopiedFrom = template.DocumentId,
            };
            // Stored with the access check on, PDF priority 0, checked in, at the given position.
            return CreateDocument(document, merged.Content, Document.ContentMd5(merged.Content), dossierNodeId, userInfo, false, 0, true, false, position);
        }

        /// <summary> Merges the template (with the party's data when a party is given) into a document that no dossier holds yet. </summary>
        public static DocumentWithContent CreateDocumentFromTemplateWithoutDossierConnection(string title, long templateNodeId, EsdhUserInfo userInfo, long? partyId,
            string mergePartyPrefix = null, bool postponeMergeKeyWord = true, bool replaceSignatures = false, List<string> globalPhraseVariantKeys = null)
        {
            var template = GetDocumentInfo(templateNodeId, -1, userInfo, false, "You do not have access to this document", false);
            var mergeData = new Hashtable();
            // Without a party, the template merges against empty data.
            if (partyId != null)
            {
                var party = EsdhPartyHandler.GetNodeParty(partyId.Value, userInfo);
                // A null prefix is merged as an empty one.
                new BaseMergeDataExtractor().AddPartyToMergeData(mergeData, party, mergePartyPrefix ?? "", false, true);
            }
            // Merge errors are not looked at here; the content is returned as merged.
            var merged = MergeTemplate(template, mergeData, postponeMergeKeyWord, mergePartyPrefix == null ? null : new List<string> { mergePartyPrefix }, replaceSignatures);
            return MergedDocument(template, title, merged.Content, userInfo);
        }

        /// <summary> A merged template's content as a new, unstored document copied from the template. </summary>
        private static DocumentWithContent MergedDocument(Document template, string title, byte[] content, EsdhUserInfo userInfo)
        {
            // Size and Md5 come from the merged content; nothing is stored, so DocumentId and
            // NodeId stay unset.
            var md5 = Document.ContentMd5(content);
            return new DocumentWithContent
            {
                Document = new Document(userInfo.Login, userInfo.StaffId)
                {
                    Name = title, Title = title, FileExtension = template.FileExtension, Md5 = md5, Size = content.Length, CopiedFrom = template.DocumentId,
                    FiledDate = DateTime.Now,
                },
                Content = content,
                Md5 = md5,
            };
        }

        /// <summary>
        /// Merges the template with the dossier's merge data as CreateDocumentFromTemplate does,
        /// but returns the merged document and its content instead of storing them. Every field is
        /// merged now; none is postponed.
        /// </summary>
        public static DocumentWithContent MergeDocumentFromTemplate(long dossierNodeId, string title, long templateNodeId, EsdhUserInfo userInfo,
            TemplateMergeErrorHandlingType errorHandling = TemplateMergeErrorHandlingType.Throw, RecordScopeSpecifier recordScope = null,
            Func<F2Dossier, RecordScopeSpecifier, Hashtable> preMergeFunctionNoThrow = null)
        {
            var template = GetDocumentInfo(templateNodeId, -1, userInfo, false, "You do not have access to this document", false);
            var dossier = new F2DossierHandler().Read(dossierNodeId);
            // Unlike CreateDocumentFromTemplate, no ready merge data can be passed in; the builder
            // always runs.
            var mergeData = (preMergeFunctionNoThrow ?? GetDefaultDocumentMergeDataBuilder(userInfo))(dossier, recordScope);
            // No keyword or prefix is postponed, and signatures are not replaced.
            var merged = MergeTemplate(template, mergeData, false, null, false);
            if (merged.HasError)
            {
                if (errorHandling == TemplateMergeErrorHandlingType.Throw)
                    throw new ValidationException(string.Join(Environment.NewLine, merged.ErrorMessages));
                logger.Warn($"Merge of template {templateNodeId} with dossier {dossierNodeId}: {string.Join("; ", merged.ErrorMessages)}");
            }
            // With Ignore, the content is returned even when the merge reported errors.
            return MergedDocument(template, title, merged.Content, userInfo);
        }

        #endregion
    }
}
