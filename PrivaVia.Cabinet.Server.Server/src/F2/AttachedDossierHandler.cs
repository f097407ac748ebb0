/*
 * Attaches one dossier to another in one of two ways. With onlyDossierPdf, the source dossier is
 * rendered to a single PDF and stored as a document directly in the destination dossier. Otherwise
 * an AttachedDossier node is created under the destination, the source's documents are copied
 * under that node, a metadata PDF is added to it, and a created event is raised. AttachedDossier
 * records are read, created and copied through a GenericHandler built in the constructor, while
 * document work goes through DocHandler and deletion goes through TreeHandler. Create and Copy can
 * fill a caller-supplied dictionary that maps old document ids to new ones.
 */
using System;
using PrivaVia.Cabinet.Server.LoggingProvider;
using log4net;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Cabinet.Server.Server.AttachedDossiers.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class AttachedDossierHandler : NodeBaseHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AttachedDossierHandler));
        private static LocalizeFormatDelegate Localizer = FileLocalizer.Default.Localize;
        /// <summary>
        /// Generic data access for AttachedDossier records, built once per instance and used by
        /// Read, ReadAttachedDossier, Create and Copy.
        /// </summary>
        private GenericHandler<AttachedDossier> handler;

        public override void AfterCreate(object obj)
        {
            base.AfterCreate(obj);
        }

        public AttachedDossierHandler()
        {
            var relationName = GenericHandler<AttachedDossier>.GetRelationName(typeof(AttachedDossier));
            // The logging provider is tied to the relation name of AttachedDossier and to the
            // CurrentUserInfo available at construction.
            handler = new GenericHandler<AttachedDossier>(this, LoggingProviderFactory.Construct(relationName, this.CurrentUserInfo));
        }

        public List<AttachedDossier> Read(long parentNodeId)
        {
            var eventParameters = new Dictionary<string, object> { { "@parentNodeId", parentNodeId } };
            // Raw SQL filter over the node table: it returns only attached dossiers that are not
            // deleted and whose parent node is parentNodeId.
            return handler.Read("node.deleted is null and node.parentId = @parentNodeId", eventParameters);
        }

        public AttachedDossier ReadAttachedDossier(long nodeId)
        {
            // Lookup by key: a stub that carries only NodeId is passed to the generic handler, and
            // Delete treats a null result as not found.
            var dossier = new AttachedDossier { NodeId = nodeId };
            return handler.Read(dossier);
        }

        /// <summary>
        /// Main entry point for attaching one dossier to another. If onlyDossierPdf is used, the destination node must be a dossier as well.
        /// Otherwise the resulting AttachedDossier will point both to the source and destination dossier.
        /// </summary>
        /// <param name="sourceDossierNodeId"></param>
        /// <param name="destinationDossierNodeId"></param>
        /// <param name="onlyDossierPdf"></param>
        /// <param name="copyFormatOptionsToAttachedDossiersDocuments"></param>
        /// <param name="documentIdMapping"></param>
        /// <returns>NodeId of the attached dossier</returns>
        /// <exception cref="MissingResourceException"></exception>
        public long Create(long sourceDossierNodeId, long destinationDossierNodeId, bool onlyDossierPdf,
            NodeHandler.DocumentInsertPosition documentInsertPosition = NodeHandler.DocumentInsertPosition.Top,
            bool copyFormatOptionsToAttachedDossiersDocuments = false,
            Dictionary<long, long> documentIdMapping = null)
        {
            // Placeholder; each branch below assigns result before it is returned.
            var result = -1L;

            var dossierHandler = new F2DossierHandler();
            var sourceDossier = dossierHandler.Read(sourceDossierNodeId);
            // The destination is read with an extra true flag, unlike the source; if either
            // dossier is missing, a MissingResourceException is thrown before anything is written.
            var destinationDossier = dossierHandler.Read(destinationDossierNodeId, true);
            var approvalProcessHandler = new ApprovalProcessHandler();

            if (sourceDossier == null)
                throw new MissingResourceException(Localizer("Source dossier not found. NodeId: {0}", sourceDossierNodeId));

            if (destinationDossier == null)
                throw new MissingResourceException(Localizer("Destination dossier not found. NodeId: {0}", destinationDossierNodeId));

            var templateHandler = new F2HtmlTemplateHandler(dossierHandler);

            var approvalProcess = approvalProcessHandler.GetApprovalProcessByNodeId(sourceDossier.NodeId);
            // The approval process document is included only when the source has an approval
            // process that was not cancelled; this flag feeds both the PDF build and the document
            // copy loop.
            var includeApprovalProcessDocument = approvalProcess != null && !approvalProcess.CancelledDate.HasValue;

            if (onlyDossierPdf)
            {
                // Renders the source dossier to a temporary PDF file through the callback; that
                // file is deleted once its bytes have been stored.
                var dossierPdfHandle = templateHandler.WriteDossierPdfToFile(sourceDossier.NodeId,
                    (dossier, destinationpath, documentsInfo, passwordProtectedDocIds) => templateHandler.BuildPdfForAttachDossierAsPdf(dossier, destinationpath, includeApprovalProcessDocument, passwordProtectedDocIds),
                    null, true, true, includeApprovalProcessDocument, false);

                var document = new Document(dossierPdfHandle.FullName, CurrentUserInfo.Login, CurrentUserInfo.StaffId)
                {
                    Title = Localizer("Dossier attachement, id nb {0}: {1}", sourceDossier.DocumentNumber, FileUtils.StripInvalidFileNameCharacters(sourceDossier.Title)),
                };
                // The name mirrors the localized title, which holds the source's document number
                // and its title with characters invalid in file names stripped out.
                document.Name = document.Title;
                document.F2DocumentType = F2DocumentType.AttachedDossierDocument;

                var content = File.ReadAllBytes(dossierPdfHandle.FullName);

                // The PDF becomes an ordinary document of the destination dossier at the requested
                // position, and CreateDocument's return value becomes result; no AttachedDossier
                // node is created in this branch.
                result = DocHandler.CreateDocument(document, content, Document.ContentMd5(content), destinationDossierNodeId, CurrentUserInfo, true, 0, true, false, documentInsertPosition, false);
                dossierPdfHandle.Delete();
            }
            else
            {
                // The new node points both ways: parentId places it under the destination, and
                // AttachedDossierNodeId refers to the source dossier.
                var attachedDossier = new AttachedDossier()
                {
                    parentId = destinationDossierNodeId,
                    AttachedDossierNodeId = sourceDossierNodeId,
                    Name = $"Attached {sourceDossier.DocumentNumber} to {destinationDossier.DocumentNumber}"
                };

                // Bottom asks the tree handler for an index under the parent, Top takes index 1,
                // and any other position leaves DisplayIndex as the object was constructed.
                if (documentInsertPosition == NodeHandler.DocumentInsertPosition.Bottom)
                {
                    attachedDossier.DisplayIndex = EsdhTreeHandler.AllocateDisplayIndex(attachedDossier.parentId);
                }
                else if (documentInsertPosition == NodeHandler.DocumentInsertPosition.Top)
                {
                    // The siblings are shifted before the insert so that the new node, at index 1,
                    // is not shifted itself; for example, siblings at 1, 2 and 3 become 2, 3 and
                    // 4. UPDLOCK and HOLDLOCK hold the affected rows during the update.
                    attachedDossier.DisplayIndex = 1;
                    var dbHandler = new DBHandler();
                    var increaseIndicesCmd = dbHandler.BuildCommand("update node WITH (UPDLOCK, HOLDLOCK) set displayIndex = displayIndex + 1 where parentid = @parentId and deleted is null");
                    // A parentId of 0 is sent as DBNull, and under standard ANSI null comparison
                    // parentid = NULL matches no rows, so no sibling is shifted in that case.
                    increaseIndicesCmd.Parameters.Add("@parentId", System.Data.SqlDbType.BigInt).Value = attachedDossier.parentId == 0 ? DBNull.Value : (object)attachedDossier.parentId;
                    dbHandler.ExecuteNonQuery(increaseIndicesCmd);
                }

                handler.Create(attachedDossier);
                // NodeId is read back from the object after Create and becomes the parent of the
                // copied documents and of the metadata PDF.
                result = attachedDossier.NodeId;

                var title = Localizer("Metadata for id nr. {0}", sourceDossier.DocumentNumber.ToString());

                // The source documents are copied, each at the Bottom position, before the
                // metadata PDF is inserted at Top.
                CopyDocumentsFromSourceDossier(sourceDossier, copyFormatOptionsToAttachedDossiersDocuments, includeApprovalProcessDocument, result, documentIdMapping);

                // A random file name with a .pdf extension in the temp folder; it is removed after
                // its content has been stored.
                var tmpFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
                templateHandler.BuilPdfForAttachDossier(sourceDossier, tmpFilePath, null);

                var dossierMetadataAttachment = new Document(tmpFilePath, CurrentUserInfo.Login, CurrentUserInfo.StaffId)
                {
                    Name = title,
                    Title = title,
                    F2DocumentType = F2DocumentType.AttachedDossierDocument
                };
                var content = File.ReadAllBytes(tmpFilePath);
                var contentMd5 = Document.ContentMd5(content);
                // The metadata PDF is stored under the new attached-dossier node, not under the
                // destination, with the type that GetAttachedDossierDocument looks up.
                DocHandler.CreateDocument(dossierMetadataAttachment, content, contentMd5, result, CurrentUserInfo,
                    false, 0, true, false, NodeHandler.DocumentInsertPosition.Top, false);
                File.Delete(tmpFilePath);

                // we raise an event here so the F2UI can set the "Information" node to read-only right away.
                attachedDossier = ReadAttachedDossier(result);
                PrivaVia.Utility.DomainEvents.Raise(new AttachedDossierCreatedDomainEvent(CurrentUserInfo, attachedDossier));
            }

            return result;
        }

        /// <summary>
        /// Looks for the first ApprovalProcessDocument in the list. If one exists and a
        /// DossierDocument is also present, that document's type is set to None in the in-memory
        /// list before copying. If either type is missing, the list is left untouched.
        /// </summary>
        private static void EnsureOnlyOneAttachedDossierDocument(List<Document> documents)
        {
            var attachedDossierDocument =
                documents.Find(document =>
                    document.F2DocumentType == F2DocumentType.ApprovalProcessDocument);

            if (attachedDossierDocument == null)
            {
                return;
            }

            var mainDocument =
                documents.Find(document =>
                    document.F2DocumentType == F2DocumentType.DossierDocument);

            if (mainDocument == null)
            {
                return;
            }
            attachedDossierDocument.F2DocumentType = F2DocumentType.None;
        }

        private void CopyDocumentsFromSourceDossier(F2Dossier sourceDossier,
            bool copyFormatOptionsToAttachedDossiersDocuments, bool includeApprovalProcessDocument, long newNodeId,
            Dictionary<long, long> documentIdMapping)
        {
            var sourceDossierDocuments =
                new List<Document>(
                    DocHandler.GetChildrenDocuments(sourceDossier.NodeId, false, false, CurrentUserInfo));

            // Old and new ids are recorded only when the format-option flag is set and a
            // dictionary was supplied.
            var useDocumentIdMapping =
                copyFormatOptionsToAttachedDossiersDocuments && documentIdMapping != null;

            EnsureOnlyOneAttachedDossierDocument(sourceDossierDocuments);

            foreach (var document in sourceDossierDocuments)
            {
                if (!includeApprovalProcessDocument && document.F2DocumentType == F2DocumentType.ApprovalProcessDocument)
                    continue;

                // The old id is captured first, because document.DocumentId is read again after
                // the copy call as the new document's id.
                var oldDocumentId = document.DocumentId;

                DocHandler.CopyDocumentToNodeInternal(document, newNodeId, true, true, false, CurrentUserInfo, NodeHandler.DocumentInsertPosition.Bottom);

                if (useDocumentIdMapping)
                {
                    // Dictionary.Add throws ArgumentException on an old id that is already
                    // present, for example when the list-based Create is given the same source
                    // dossier twice with one shared mapping.
                    documentIdMapping.Add(oldDocumentId, document.DocumentId);
                }
            }
        }

        /// <summary>
        /// Attach multiple dossiers to another.
        /// </summary>
        /// <param name="dossiersToAttach"></param>
        /// <param name="attachToDossierNodeId"></param>
        /// <param name="onlyMetadataPdf">If set to true, nothing is actually "attached", instead we just generate a pdf with the metadata and add that document to the dossier.</param>
        /// <exception cref="MissingResourceException"></exception>
        public List<long> Create(List<long> dossiersToAttach, long attachToDossierNodeId, bool onlyMetadataPdf,
            NodeHandler.DocumentInsertPosition documentInsertPosition = NodeHandler.DocumentInsertPosition.Top,
            bool copyFormatOptionsToAttachedDossiersDocuments = false,
            Dictionary<long, long> documentIdMapping = null)
        {
            // Each id goes through the single-dossier Create in list order, with the same options
            // and the same mapping dictionary, giving one result per input in the same order. An
            // exception stops the loop, and attachments made earlier are not undone here.
            var attachedDossierNodeIds = new List<long>();

            foreach (long id in dossiersToAttach)
                attachedDossierNodeIds.Add(Create(id, attachToDossierNodeId, onlyMetadataPdf, documentInsertPosition, copyFormatOptionsToAttachedDossiersDocuments, documentIdMapping));

            return attachedDossierNodeIds;
        }

        public bool Delete(long nodeId)
        {
            // Returns false when the record or its parent dossier is missing, or when the user may
            // not edit documents in the parent; otherwise it returns the result of SoftDeleteTree.
            bool result = false;
            AttachedDossier attachedDossier = ReadAttachedDossier(nodeId);
            if (attachedDossier != null)
            {
                var handler = new F2DossierHandler();

                // The parent dossier is read with the false flag, unlike the destination read in
                // Create.
                F2Dossier dossier = handler.Read(attachedDossier.parentId, false);

                if (dossier != null)
                {
                    var dossierBl = new ServerDossierBusinessLogic(dossier, new ServerContextInformation(CurrentUserInfo));
                    if (!dossierBl.CanEditDocuments().Can)
                        return false;
                    // since the document is hardlinked to another dossier (like a queue) we should delete right away and not move it to deleted first. 
                    result = TreeHandler.SoftDeleteTree(nodeId, true, CurrentUserInfo);

                    // The deleted event is raised only when the tree delete reports success.
                    if (result)
                        PrivaVia.Utility.DomainEvents.Raise(new AttachedDossierDeletedDomainEvent(CurrentUserInfo, attachedDossier));
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Copies attached dossier node to new location
        /// </summary>
        /// <param name="attachedDossier">Original attached dossier, will serialize and insert this as new record to the database</param>
        /// <param name="destinationNodeId">The target location for this attached dossier</param>
        public void Copy(AttachedDossier attachedDossier, long destinationNodeId, Dictionary<long, long> documentIdMapping = null)
        {
            // Copying requires read access to the source attached-dossier node and subnode admin
            // rights on the destination; each denial is logged as a warning and then thrown.
            if (!AccessHandler.AccessRightRead(attachedDossier.NodeId, CurrentUserInfo, AccessHandler.GetAccessDimension(CurrentUserInfo)))
            {
                var error = new AccessToDocumentDeniedException(CurrentUserInfo.StaffId, attachedDossier.NodeId);
                logger.Warn("Copy AttachedDossier Error:", error);
                throw error;
            }

            if (!AccessHandler.AccessRightAdminSubnodes(destinationNodeId, CurrentUserInfo))
            {
                var error = new AccessToDocumentDeniedException(CurrentUserInfo.StaffId, destinationNodeId);
                logger.Warn("Copy AttachedDossier Error:", error);
                throw error;
            }

            // Changes the caller's object, which is then inserted as a new record under the
            // destination.
            attachedDossier.parentId = destinationNodeId;

            // Captured before Create because the same object is inserted, so its documents are
            // still read from the old node afterwards.
            var oldNodeId = attachedDossier.NodeId;

            // The cast expects Create to return a boxed long.
            var newAttachedDossierNodeId = (long)handler.Create(attachedDossier);

            CopyDocumentsFromAttachedDossierToNode(oldNodeId, newAttachedDossierNodeId, documentIdMapping);
        }

        private void CopyDocumentsFromAttachedDossierToNode(long originalNodeId, long newNodeId, Dictionary<long, long> documentIdMapping)
        {
            var documentsToCopy = DocHandler.GetChildrenDocuments(originalNodeId, true, false, CurrentUserInfo);

            foreach (var document in documentsToCopy)
            {
                var oldDocumentId = document.DocumentId;
                // Copies each document to the bottom of the new node with different flags from
                // those in Create; the new id is read back from the same object.
                DocHandler.CopyDocumentToNodeInternal(document, newNodeId, true, false, true, CurrentUserInfo, NodeHandler.DocumentInsertPosition.Bottom);

                // Unlike CopyDocumentsFromSourceDossier, the mapping is filled whenever a
                // dictionary is given, with no extra flag.
                if (documentIdMapping != null)
                    documentIdMapping.Add(oldDocumentId, document.DocumentId);
            }
        }

        public Document GetAttachedDossierDocument(long attachedDossierNodeId)
        {
            // Returns the child document of type AttachedDossierDocument, such as the metadata PDF
            // that Create adds in its node-based branch.
            return DocHandler.GetChildDocumentByF2DocumentType(attachedDossierNodeId, F2DocumentType.AttachedDossierDocument, CurrentUserInfo);
        }
    }
}
