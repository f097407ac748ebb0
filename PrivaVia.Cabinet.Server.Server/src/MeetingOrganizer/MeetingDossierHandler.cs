/*
 * Manages meeting dossiers, which are rows in the MeetingDossier table that link a dossier node to
 * a meeting-dossiers bucket, along with the dossier's selected documents kept by
 * MeetingDossierDocumentHandler. Create, update, delete, move and copy keep each row and its
 * document records in step. The generic handler does row operations, and DBHandler runs direct SQL
 * for bucket changes and lookups. Reading builds each dossier's attachment list from its current
 * documents, swaps in decoupled copies where they exist and marks the stored selections. A further
 * path renders an agenda item's documents and attached dossiers to temporary PDF files with
 * per-appendix headers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Windows.FileHandling;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.F2.SignalRMessages;
using PrivaVia.Utility;
using log4net;
using PrivaVia.Product.F2.Common.CurrentUser;

using static PrivaVia.Product.F2.Common.MeetingOrganizer.CopyAgendaItemToMeetingArgs;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// Passes itself to the generic handler in the constructor as the notification receiver.
    /// </summary>
    public class MeetingDossierHandler : NotificationReceiver
    {
        private GenericHandler<MeetingDossier> _meetingDossierHandler;
        private MeetingDossierDocumentHandler _meetingDossierDocumentHandler;
        /// <summary>
        /// Used only for the hand-written SQL in IsDossierOnMeeting, MoveMeetingDossierToBucket and
        /// UpdateMeetingDossiersBucket.
        /// </summary>
        private DBHandler db;
        /// <summary>
        /// Resolved from the container on every access and not cached, so the chained properties
        /// below read the current user context each time they are used.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        public MeetingDossierHandler()
        {
            _meetingDossierDocumentHandler = new MeetingDossierDocumentHandler();
            string relationName = GenericHandler<MeetingDossier>.GetRelationName(typeof(MeetingDossier));
            // The logging provider is named after the MeetingDossier relation and is given the
            // user info read once, at construction.
            _meetingDossierHandler = new GenericHandler<MeetingDossier>(this, LoggingProviderFactory.Construct(relationName, CurrentUserInfo));
            db = new DBHandler();
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(MeetingDossierHandler));
        /// <summary>
        /// The localizer serves both format templates and fixed keys such as the header labels and
        /// "DossierDocument".
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// The id returned by the generic create is written back into the passed object before the
        /// documents are registered, because the document records reference it. Only attachments
        /// that are DocumentDTO and IsSelected are registered, by NodeId.
        /// </summary>
        public MeetingDossier Create(MeetingDossier meetingDossier)
        {
            meetingDossier.Id = (long)_meetingDossierHandler.Create(meetingDossier);
            var selectedDocumentNodeIds = meetingDossier.Attachments.Where(a => a is DocumentDTO).Cast<DocumentDTO>().Where(d => d.IsSelected).Select(d => d.NodeId).ToList();
            _meetingDossierDocumentHandler.AddMeetingDossierDocuments(selectedDocumentNodeIds, meetingDossier.Id);
            logger.Debug("New meeting dossier created");
            return meetingDossier;
        }


        /// <summary>
        /// When selectedDocumentsUpdated is false, only the row is saved and the stored document
        /// selections stay as they were.
        /// </summary>
        public void Update(MeetingDossier meetingDossier, bool selectedDocumentsUpdated)
        {
            _meetingDossierHandler.Update(meetingDossier);
            if (selectedDocumentsUpdated)
                UpdateSelectedDocuments(meetingDossier);
        }

        public void Delete(List<long> dossierIds)
        {
            foreach (var dId in dossierIds)
                Delete(dId);
        }

        /// <summary>
        /// Document records are removed before the row, so no record is left pointing at a deleted
        /// meeting dossier.
        /// </summary>
        public void Delete(long meetingDossierId)
        {
            _meetingDossierDocumentHandler.DeleteMeetingDossierDocuments(meetingDossierId);
            _meetingDossierHandler.Delete("Id = @param1", meetingDossierId);
            logger.Debug("Meeting dossier deleted");
        }

        /// <summary>
        /// Returns true when any MeetingDossier row references the dossier node. ISNULL turns an
        /// empty TOP 1 result into a false bit, so the scalar always casts to bool.
        /// </summary>
        public bool IsDossierOnMeeting(long dossierId)
        {
            var query =
            "SELECT ISNULL((SELECT TOP 1 CAST(1 AS BIT) FROM MeetingDossier WHERE F2Dossier_NodeId = @dossierId), CAST(0 AS BIT))";

            SqlCommand command = db.BuildCommand(query);
            command.Parameters.AddWithValue("@dossierId", dossierId);

            return (bool)db.ExecuteScalar(command);
        }

        /// <summary>
        /// Dossiers for which F2DossierHandler returns null are dropped. missingDossiers counts
        /// them and missingDocuments sums their stored document ids. Example: a bucket holds 3
        /// meeting dossiers and one is unreadable with 2 stored documents; the method returns 2
        /// dossiers, with missingDossiers 1 and missingDocuments 2.
        /// </summary>
        public List<MeetingDossier> GetMeetingDossiers(long bucketId, out int missingDossiers, out int missingDocuments)
        {
            missingDocuments = 0;
            var meetingDossiers = _meetingDossierHandler.Read("MeetingDossiersBucket_Id = @param1", bucketId);
            List<MeetingDossier> filteredMeetingDossiers = new List<MeetingDossier>();
            foreach (var meetingDossier in meetingDossiers)
            {
                F2Dossier dossier = new F2DossierHandler().Read(meetingDossier.DossierId, false);
                if (dossier == null)
                {
                    logger.Debug("Dossier is null. It may have been deleted or access has been refused.");
                    missingDocuments = missingDocuments + _meetingDossierDocumentHandler.GetOriginalDocumentNodeIds(meetingDossier.Id).Count();
                    continue;
                }

                meetingDossier.Dossier = dossier;

                // Stored ids are original document node ids. They are matched against
                // OrginalDocumentNodeId, which for a decoupled copy holds the original's id and
                // not the copy's NodeId.
                List<long> originalDocumentNodeIds = _meetingDossierDocumentHandler.GetOriginalDocumentNodeIds(meetingDossier.Id);
                meetingDossier.Attachments = GetMeetingDossierDocuments(dossier, meetingDossier.Id);
                foreach (var nodeId in originalDocumentNodeIds)
                {
                    var document = meetingDossier.Attachments.Where(a => a is DocumentDTO).Cast<DocumentDTO>().Where(d => d.OrginalDocumentNodeId == nodeId).FirstOrDefault();
                    if (document != null)
                        document.IsSelected = true;
                    else
                    {
                        var docInSubDossier = meetingDossier.Attachments.Where(a => a is AttachedDossierDTO).Cast<AttachedDossierDTO>().SelectMany(ad => ad.Attachments).Where(at => at is DocumentDTO).Cast<DocumentDTO>().Where(d => d.OrginalDocumentNodeId == nodeId).FirstOrDefault();
                        if (docInSubDossier != null)
                            docInSubDossier.IsSelected = true;
                    }
                }

                filteredMeetingDossiers.Add(meetingDossier);
            }

            // Computed by difference, so it equals the number of rows skipped in the loop above.
            missingDossiers = meetingDossiers.Count() - filteredMeetingDossiers.Count();
            return filteredMeetingDossiers;
        }

        /// <summary>
        /// Brings the stored selections in line with the IsSelected flags. Each selected id is
        /// removed from the stored list as it is seen, so whatever remains afterwards was
        /// deselected and is deleted. Example: stored {10, 11}, selected {11, 12}; 12 is added, 11
        /// is removed from the list, and 10 remains and is deleted.
        /// </summary>
        public void UpdateSelectedDocuments(MeetingDossier meetingDossier)
        {
            var selectedOriginalDocumentIds = _meetingDossierDocumentHandler.GetOriginalDocumentNodeIds(meetingDossier.Id);
            foreach (var attachmentDTO in meetingDossier.Attachments.Where(a => a.IsSelected))
            {
                // Selected attachments must be DocumentDTO, because the direct cast throws
                // otherwise. Matching uses the original node id, not NodeId.
                var attachmentDocumentDTO = (DocumentDTO)attachmentDTO;
                if (!selectedOriginalDocumentIds.Contains(attachmentDocumentDTO.OrginalDocumentNodeId))
                    _meetingDossierDocumentHandler.AddSelectedDocument(meetingDossier.Id, attachmentDocumentDTO.OrginalDocumentNodeId);

                selectedOriginalDocumentIds.Remove(attachmentDocumentDTO.OrginalDocumentNodeId);
            }

            foreach (var originalNodeId in selectedOriginalDocumentIds)
                _meetingDossierDocumentHandler.RemoveSelectedDocumentByOriginalNodeId(meetingDossier.Id, originalNodeId);
        }

        /// <summary>
        /// Moves dossiers one at a time, and each move discards that dossier's document records.
        /// </summary>
        public void MoveMeetingDossiersToBucket(List<long> meetingDossierIds, long newBucketId)
        {
            foreach (var meetingDossierId in meetingDossierIds)
            {
                MoveMeetingDossierToBucket(meetingDossierId, newBucketId);
            }
        }
        /// <summary>
        /// The copy keeps the adder, date and dossier id but is placed in the destination bucket.
        /// UsersDontHaveAccess is copied into a new list, so the two objects do not share it.
        /// Create must run before the document copy, because the copy needs the new Id.
        /// </summary>
        public void CopyMeetingDossierAndAddToAgendaItemBucket(MeetingDossier src, CopyMode copyMode, long dstBucketId, long dstShadowDossierNodeId)
        {
            // In the list overload, a null entry stops the loop, and any copies already made
            // remain.
            if (src == null)
                throw new ApplicationException("Supplied MeetingDossier argument must be non-null");

            string addingCommentPrefix = BuildAddingCommentPrefix(copyMode);

            MeetingDossier dstMeetingDossier = new MeetingDossier
            {
                AddedByMembershipId = src.AddedByMembershipId,
                AddedByName = src.AddedByName,
                AddedOn = src.AddedOn,
                AddingComment = addingCommentPrefix + src.AddingComment,
                DossierId = src.DossierId,
                MeetingDossierBucketId = dstBucketId,
                UsersDontHaveAccess = new List<string>(src.UsersDontHaveAccess)
            };

            Create(dstMeetingDossier);

            //Create/copy the documents
            _meetingDossierDocumentHandler.CopyMeetingDossierDocuments(src.Id, dstMeetingDossier.Id, dstShadowDossierNodeId);
        }
        /// <summary>
        /// Only CopyMode.copy gets a prefix. Any other mode, or a null template, returns an empty
        /// string, so the comment is copied unchanged.
        /// </summary>
        private static string BuildAddingCommentPrefix(PrivaVia.Product.F2.Common.MeetingOrganizer.CopyAgendaItemToMeetingArgs.CopyMode copyMode)
        {
            string addingCommentPrefix = "";
            if (copyMode == CopyAgendaItemToMeetingArgs.CopyMode.copy)
            {
                string copyInfo = AgendaAppSettings.MeetingDossierCopyInfoTemplate;
                if (copyInfo != null)
                {
                    // A template containing "{0}" is formatted with the current local time as a
                    // string; any other template is used verbatim. The trailing space separates it
                    // from the copied comment, as in "Copied <time> original comment".
                    if (copyInfo.ToString().Contains("{0}"))
                        addingCommentPrefix = _(copyInfo, DateTime.Now.ToString());
                    else
                        addingCommentPrefix = copyInfo;

                    addingCommentPrefix += " ";
                }
            }

            return addingCommentPrefix;
        }

        /// <summary>
        /// Processed in list order with no rollback if a later copy fails.
        /// </summary>
        public void CopyMeetingDossiersAndAddToAgendaItemBucket(List<MeetingDossier> srcMeetingDossiers, CopyMode copyMode, long dstBucketId, long dstShadowDossierNodeId)
        {
            foreach (MeetingDossier mDossierSrc in srcMeetingDossiers)
                CopyMeetingDossierAndAddToAgendaItemBucket(mDossierSrc, copyMode, dstBucketId, dstShadowDossierNodeId);
        }

        /// <summary>
        /// Document records are deleted before the bucket changes, so a moved dossier arrives with
        /// no selected documents while keeping its Id.
        /// </summary>
        public void MoveMeetingDossierToBucket(long meetingDossierId, long newMeetingDossiersBucketId)
        {
            logger.Debug("Moving meeting dossiers");
            _meetingDossierDocumentHandler.DeleteMeetingDossierDocuments(meetingDossierId);
            var query = "UPDATE MeetingDossier \r\n" +
                        "                        SET MeetingDossiersBucket_Id = @newBucketId\r\n" +
                        "                      WHERE Id = @meetingDossierId";

            SqlCommand command = db.BuildCommand(query);

            command.Parameters.AddWithValue("@meetingDossierId", meetingDossierId);
            command.Parameters.AddWithValue("@newBucketId", newMeetingDossiersBucketId);

            db.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Reassigns every row of the old bucket in one statement and, unlike
        /// MoveMeetingDossierToBucket, leaves document records untouched.
        /// </summary>
        public void UpdateMeetingDossiersBucket(long oldBucketId, long newBucketId)
        {
            logger.Debug("Updating meeting dossiers bucket");
            var query = "UPDATE MeetingDossier \r\n" +
                        "                        SET MeetingDossiersBucket_Id = @newBucketId\r\n" +
                        "                      WHERE MeetingDossiersBucket_Id = @oldBucketId";

            SqlCommand command = db.BuildCommand(query);

            command.Parameters.AddWithValue("@oldBucketId", oldBucketId);
            command.Parameters.AddWithValue("@newBucketId", newBucketId);

            db.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Leaves out hidden documents, and leaves out approval-process documents when the
        /// dossier's approval process is cancelled. The case node id is the dossier's parentId, and
        /// only when the dossier is on a case. The result is sorted by the original documents'
        /// DisplayIndex, not DecoupledDisplayIndex.
        /// </summary>
        public List<AttachmentDTO> GetMeetingDossierDocuments(F2Dossier dossier, long meetingDossierId)
        {
            var attachments = new List<AttachmentDTO>();
            var children = DocHandler.GetChildrenDocuments(dossier.NodeId, false, false, CurrentUserInfo);
            long? caseNodeId = dossier.IsOnCase ? dossier.parentId : default(long?);
            var docs = children.Where(d => !d.IsHiddenDocument && !(d.F2DocumentType == F2DocumentType.ApprovalProcessDocument && dossier.ApprovalProcessCancelled));
            foreach (Document doc in docs)
            {
                var documentDTO = ConstructDocumentDTO(meetingDossierId, caseNodeId, doc);
                // Null means access to a decoupled copy was denied, so the document is left out of
                // the list.
                if (documentDTO != null)
                    attachments.Add(documentDTO);
            }

            var attachmentsOrdered = attachments.OrderBy(a => a.DisplayIndex).ToList();
            return attachmentsOrdered;
        }

        /// <summary>
        /// Starts from the original document. When a decoupled record with a DecoupledDate exists,
        /// NodeId and Title switch to the copy while OriginalTitle keeps the original's title.
        /// </summary>
        private DocumentDTO ConstructDocumentDTO(long meetingDossierId, long? caseNodeId, Document doc)
        {
            MeetingDossierDocument decoupledDoc = _meetingDossierDocumentHandler.GetByDocumentOrginalDocumentNodeId(meetingDossierId, doc.NodeId);

            DocumentDTO documentDTO = new DocumentDTO()
            {
                DocumentId = doc.DocumentId,
                NodeId = doc.NodeId,
                Extension = doc.FileExtension,
                IsDossierDocument = doc.F2DocumentType == F2DocumentType.DossierDocument,
                Title = GetDocumentTitle(doc),
                OriginalTitle = GetDocumentTitle(doc),
                DisplayIndex = doc.DisplayIndex,
                IsOriginalDocument = true,
                OrginalDocumentNodeId = doc.NodeId
            };

            if (decoupledDoc != null && decoupledDoc.DecoupledDate != null)
            {
                try
                {
                    var decoupledCaseDocument = DocHandler.GetDocumentInfo(decoupledDoc.DocumentNodeId, -1, CurrentUserInfo);
                    documentDTO.NodeId = decoupledDoc.DocumentNodeId;
                    documentDTO.Title = decoupledCaseDocument.Title;
                    documentDTO.DecoupledDisplayIndex = decoupledDoc.DisplayIndex;
                    documentDTO.IsOriginalDocument = false;
                    // True when the original's current DocumentId differs from the one recorded at
                    // decoupling; for example, 500 recorded against 512 now gives true.
                    documentDTO.IsNewerVersionAvailable = !(doc.DocumentId == decoupledDoc.OriginalDocumentId);
                    documentDTO.OrginalDocumentId = decoupledDoc.OriginalDocumentId;
                    documentDTO.OrginalDocumentNodeId = decoupledDoc.OriginalDocumentNodeId;
                    documentDTO.CopiedToMeetingDateTime = decoupledDoc.DecoupledDocLastUpdated;
                    var usedByParty = EsdhPartyHandler.GetParties(new List<int>() { decoupledDoc.DecoupledDocLastUpdatedBy.Value }, CurrentUserInfo, EsdhPartySearchArguments.ResultObjectType.Users).FirstOrDefault();
                    // The name is empty when no matching party is found.
                    documentDTO.CopiedToMeetingBy = usedByParty == null ? "" : usedByParty.Name;
                }
                catch (AccessToDocumentDeniedException)
                {
                    return null;
                }
            }

            // Only originals keep the case node id; decoupled copies get null.
            documentDTO.CaseNodeIdIfOriginalDocument = documentDTO.IsOriginalDocument ? caseNodeId : default(long?);

            return documentDTO;
        }

        private static string GetDocumentTitle(Document doc)
        {
            // Dossier documents show a fixed localized title instead of their own.
            return doc.F2DocumentType == F2DocumentType.DossierDocument ? _("DossierDocument") : doc.Title;
        }


        /// <summary>
        /// Walks the agenda item's documents in order. PDF documents are fetched as they are, other
        /// documents are transformed to PDF, and attached dossiers are rendered from their child
        /// documents. pdfFiles and headersForDocuments grow together, so they line up by index.
        /// Documents denied by access are logged and appear in neither title list.
        /// </summary>
        public List<string> GetMeetingDossierDocumentsPdf(string meetingTitle, AgendaItem agendaItem, out List<string> titlesForDocumentsWithPDF, out List<string> titlesForDocsWithoutPDF, out List<string> headersForDocuments)
        {
            List<string> pdfFiles = new List<string>();
            List<DocumentDTO> docs = new List<DocumentDTO>();
            titlesForDocsWithoutPDF = new List<string>();
            titlesForDocumentsWithPDF = new List<string>();
            headersForDocuments = new List<string>();
            // content is shared across iterations and is not reset. A node that is neither a
            // document nor an attached dossier, or an attached dossier that could not be read,
            // is skipped.
            byte[] content = null;
            // Incremented only when a file is added, so numbering has no gaps; if the second node
            // fails, the third becomes appendix 2.
            int currentAppendix = 0;

            var agendaItemDocumentsOrdered = new AgendaItemHandler().GetAgendaItemDocumentsOrdered(agendaItem).Select(d => d.NodeId);
            foreach (var nodeId in agendaItemDocumentsOrdered)
            {
                var nodeType = NodeHandler.ReadNodeType(nodeId);
                if (nodeType == NodeTypes.Document)
                {
                    string fileName;
                    try
                    {
                        var doc = DocHandler.GetDocumentInfo(nodeId, 0, CurrentUserInfo);
                        // The extension test is an exact, case-sensitive match on ".pdf".
                        if (doc.FileExtension == ".pdf")
                            DocHandler.GetDocumentUnLogged(out content, out fileName, doc.NodeId, -1, true, CurrentUserInfo);
                        else
                        {
                            string extension;
                            DocHandler.GetPdfTransformation(out content, out extension, doc.DocumentId, CurrentUserInfo);
                        }

                        if (content == null)
                        {
                            logger.Error(string.Format("Unable to extract content of document with id: {0}", nodeId));
                            titlesForDocsWithoutPDF.Add(doc.Title);
                            continue;
                        }
                        else
                        {
                            titlesForDocumentsWithPDF.Add(doc.Title);
                        }
                    }
                    catch (AccessToDocumentDeniedException)
                    {
                        logger.Error(string.Format("Unable to read document id: {0} accessdenied", nodeId));
                        continue;
                    }
                }
                else if (nodeType == NodeTypes.AttachedDossier)
                {
                    var attachedDossier = new AttachedDossierHandler().ReadAttachedDossier(nodeId);
                    if (attachedDossier != null)
                    {
                        // An attached dossier counts as having a PDF as soon as it is read, and
                        // its PDF covers all of its child documents.
                        titlesForDocumentsWithPDF.Add(attachedDossier.DisplayTitle);
                        Document[] children = DocHandler.GetChildrenDocuments(attachedDossier.AttachedDossierNodeId.Value, false, false, CurrentUserInfo);
                        content = new F2DossierHandler().CreateDossierPdf(attachedDossier.AttachedDossierNodeId.Value,
                                                                          children.Select(cDoc => new DossierPdfDocumentInfoDTO { NodeId = cDoc.NodeId }).ToList(),
                                                                          true, true, F2HtmlTemplateHandler.MetadataTemplateType.DossierPdf, false, false);
                    }
                    else
                        continue;
                }
                else
                    continue;
                // A new temporary file is created for each appendix, and its path is returned to
                // the caller.
                TemporaryFile tempFile = new TemporaryFile(F2GeneralServerAppSettings.TmpDir, "");
                tempFile.WriteAllBytes(content);

                pdfFiles.Add(tempFile.FilePath);

                // Builds, for example, "== MEETING Board == AGENDAITEM 3 Budget == APPENDIX 1 "
                // with localized labels. The pre-increment makes the first appendix 1.
                string header = "== " + _("MEETING") + " " + meetingTitle + " == " + _("AGENDAITEM") + " " + agendaItem.Number + " " + agendaItem.Title + " == " + _("APPENDIX") + " " + ++currentAppendix + " ";
                headersForDocuments.Add(header);

            }

            return pdfFiles;
        }
        public MeetingDossier GetMeetingDossier(long id)
        {
            // Reads a single meeting dossier by its Id through the generic handler.
            return _meetingDossierHandler.Get<long>(id, true);
        }
    }
}
