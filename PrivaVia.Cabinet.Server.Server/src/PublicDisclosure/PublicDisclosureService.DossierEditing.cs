/*
 * Adds a dossier to a case's public disclosure as PDF copies of its documents, requisitions and
 * endorsements, and lets users remove dossiers, comment on them and exclude them. Documents with
 * the same file extension and MD5 form a duplicate group: the first one saved becomes the
 * original, and later ones point to it through DuplicateOf. When a dossier holding an original is
 * removed or excluded, SelectNewOriginalDocumentsForDuplicates promotes a copy from another
 * dossier. Each public method checks the license and case write access, rejects stale edits
 * through VerifyLastUpdated, stamps the disclosure's LastUpdated and returns a freshly read
 * FullPublicDisclosureDTO.
 */
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Endorsement;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.GDPR;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.Templates;
using PrivaVia.CMail;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.OpenXml;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using PrivaVia.Windows.FileHandling;
using CuttingEdge.Conditions;
using Rebus.Bus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    /// <summary>
    /// PublicDisclosureService
    /// </summary>
    public partial class PublicDisclosureService
    {
        /// <summary>
        /// The caller's metaData is read and also changed here: DuplicateGroupMotherDocs and
        /// PotentialMotherPDDocs gain every new original. When several dossiers are added with the
        /// same metaData, a document in a later dossier can be linked as a duplicate of one saved
        /// for an earlier dossier. includedDocumentNodeIds is only consulted for personal-data
        /// disclosures.
        /// </summary>
        private void AddDossierToPublicDisclosurePriv(PublicDisclosureDossierArgs dossierArgs, AddDossiersToPublicDisclosureMetaData metaData, long caseNodeId, bool isPersonalDataDisclosure, HashSet<long> includedDocumentNodeIds)
        {
            VerifyLicense();
            HasWriteAccessToCase(caseNodeId);

            // Get dossier from metadata
            var dossier = metaData.Dossiers.Dossiers?.FirstOrDefault(d => d.NodeId == dossierArgs.Dossier_NodeId);
            // A dossier missing from the caller-supplied list gets the same access-denied message
            // whether it is hidden from the user or does not exist.
            if (dossier == null) throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            // Verify that the dossier does not already exist
            var dossiersAlreadyInPd = metaData.ExistingDossiersOnPD.Where(d => d.Dossier_NodeId == dossierArgs.Dossier_NodeId).ToList();
            if (dossiersAlreadyInPd.Count > 0)
            {
                // When unwanted content is being removed, the extra sentence explains why a
                // dossier already in the disclosure may not show up in the user's list.
                if (metaData.CurrentPD.RemoveUnwantedContent.GetValueOrDefault()) throw new ValidationException(_("The dossier '{0} - ({1})' cannot be added, it is already part of the public disclosure.\nNote that you have selected to remove unwanted content so the dossier may be hidden in the dossier list.", dossier.Title, dossier.DocumentNumber));
                throw new ValidationException(_("The dossier '{0} - ({1})' cannot be added, it is already part of the public disclosure", dossier.Title, dossier.DocumentNumber));
            }

            // The log entry is written before any record is created, so it remains even if a later
            // step throws.
            Log.LogDB.WriteDossierAddedToPublicDisclosure(CurrentUserInfo, caseNodeId, dossierArgs.Dossier_NodeId);

            // Extract merge data
            var mergeData = DossierMergeDataExtractor.ExtractMergeData(dossier, seeAllDocuments: DisableAccessChecksOnReads);

            // Set values that were unavailable, on the merge data, replace sender and receivers values, with whoever sent it and who it was sent to
            mergeData = SetDossierMailInformationAndDatesOnMergeData(dossier, mergeData);

            // Set default comment for items that are not included on GDPR public disclosure
            var defaultComment = isPersonalDataDisclosure && !dossierArgs.IsIncluded ? GetGDPRNotIncludedComment() : null;

            // Create PublicDisclosureDossier
            var newPdD = new PublicDisclosureDossier(metaData.CurrentPD.Id, dossierArgs.Dossier_NodeId, metaData.ActionTime, metaData.ActionUserId, dossier, dossierArgs.IsIncluded, defaultComment);
            // The dossier row is saved first because its Id is the foreign key for every document,
            // requisition and endorsement saved below. Its merge data is stored separately, in the
            // string form of the hashtable.
            var savedPdD = PublicDisclosureDossierHandler.Save(newPdD);
            var mergeDataString = PublicDisclosureDossier.FromHashTableToString(mergeData);
            PublicDisclosureDossierHandler.SaveDossierMergeData(savedPdD.Id, mergeDataString);

            // Get all added documents for the new dossier
            var newDocs = metaData.AddedDocsForPD.Where(d => d.parentId == dossierArgs.Dossier_NodeId).ToList();

            // Add to public disclosure document
            var excludedDocumentTypes = PublicDisclosureAppSettings.ExcludedDocumentTypes;
            // Documents of excluded types are filtered out here, and hidden documents are skipped
            // inside the loop, so neither gets a PDF copy or a disclosure record.
            foreach (var doc in newDocs.Where(d => !excludedDocumentTypes.Contains(d.F2DocumentType)))
            {
                // Skip hidden documents
                if (doc.IsHiddenDocument)
                    continue;

                long? newPdfDocId = null;
                // The comparison is ordinal and case-sensitive, so a ".PDF" extension takes the
                // conversion branch below.
                if (doc.FileExtension == ".pdf")
                {
                    var pdfDoc = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId)
                    {
                        Name = doc.Name,
                        FileExtension = ".pdf",
                        Size = doc.Size,
                        PdfPages = doc.PdfPages
                    };

                    // When content with this MD5 and extension is already stored, the document is
                    // created with no content and with PDF creation suppressed. Otherwise the
                    // bytes are read from the source document and passed in.
                    if (!new DocumentContentHandler().ContentExistsInDocumentContent(doc.Md5, doc.FileExtension))
                    {
                        var content = DocHandler.GetDocumentContent(doc.DocumentId, new DBHandler());
                        newPdfDocId = DocHandler.CreateDocument(pdfDoc, content, doc.Md5, caseNodeId, CurrentUserInfo, true, suppressOcrHandlingOnDocumentCreation: PublicDisclosureAppSettings.SuppressOcrHandlingOnDossierAddition);
                    }
                    else
                        newPdfDocId = DocHandler.CreateDocument(pdfDoc, null, doc.Md5, caseNodeId, CurrentUserInfo, true, suppressPdfCreation: true, suppressOcrHandlingOnDocumentCreation: PublicDisclosureAppSettings.SuppressOcrHandlingOnDossierAddition);
                }
                else
                {
                    // Non-PDF documents are rendered to PDF on the case node using the configured
                    // template directory.
                    newPdfDocId = DocHandler.CreatePdfOfDocumentOnNode(doc, caseNodeId, CurrentUserInfo, false, PublicDisclosureAppSettings.TemplateDir, DisableAccessChecksOnReads, suppressOcrHandlingOnDocumentCreation: PublicDisclosureAppSettings.SuppressOcrHandlingOnDossierAddition);
                }
                // For an ordinary disclosure every document is included. For a personal-data
                // disclosure with includedDocumentNodeIds {5, 7}, document node 7 is included,
                // while node 6 is excluded and gets the GDPR comment, if one is configured.
                var isIncluded = !isPersonalDataDisclosure || includedDocumentNodeIds.Contains(doc.NodeId);
                // The dossier's own comment was already passed to its constructor, so the variable
                // can be reused per item here.
                defaultComment = isPersonalDataDisclosure && !isIncluded ? GetGDPRNotIncludedComment() : null;

                // Check for duplicate motherdoc
                var dupMotherDocNodeId = IdentifyDuplicateMotherPDDocId(metaData.DuplicateGroupMotherDocs, doc, metaData.PotentialMotherPDDocs);

                // Every branch above assigns newPdfDocId, so .Value throws only if a creation call
                // returned null.
                var newPD = new PublicDisclosureDocument(newPdD.Id, newPdfDocId.Value, doc.FiledDate, doc.NodeId, doc.FileExtension, isIncluded, defaultComment, dupMotherDocNodeId, doc.Md5);

                // Save
                newPD = PublicDisclosureDocumentHandler.Save(newPD);

                // If this is a new mother document, point other documents towards this
                if (!dupMotherDocNodeId.HasValue)
                {
                    // The new record becomes the original for its extension+MD5 key, which
                    // overwrites any earlier key entry whose record was not found in
                    // PotentialMotherPDDocs.
                    AddDuplicateToPotentialMotherDocs(metaData.DuplicateGroupMotherDocs, doc, metaData.PotentialMotherPDDocs, newPD);
                }
            }

            // Get all requisitions and endorsements for the dossier
            if (!PublicDisclosureAppSettings.DisableRequisitionsAndEndorsements)
            {
                // Each requisition is rendered to a PDF and stored as a new document on the case,
                // and that document's node is linked from the disclosure record.
                var requisitions = RequisitionService.GetRequisitionsForDossier(dossierArgs.Dossier_NodeId, DisableAccessChecksOnReads).ToList();

                foreach (var requisition in requisitions)
                {
                    var requisitionPdf = RequisitionService.CreatePdfOfRequisition(requisition);
                    var md5 = Document.ContentMd5(requisitionPdf);
                    var requisitionDoc = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId)
                    {
                        Name = _("Requisition (id: {0})", requisition.Id),
                        FileExtension = ".pdf"
                    };
                    var docNodeId = DocHandler.CreateDocument(requisitionDoc, requisitionPdf, md5, caseNodeId, CurrentUserInfo, true);

                    // Set default comment for items that are not included on GDPR public disclosure
                    defaultComment = isPersonalDataDisclosure ? GetGDPRNotIncludedComment() : null;
                    var pdRequisition = new PublicDisclosureRequisition(newPdD.Id, docNodeId, requisition.LastUpdatedDateTime, requisition.Id, !isPersonalDataDisclosure, defaultComment, null);
                    PublicDisclosureRequisitionHandler.Save(pdRequisition);
                }

                var endorsements = EndorsementService.GetEndorsementsForNode(dossierArgs.Dossier_NodeId, DisableAccessChecksOnReads);

                foreach (var endorsement in endorsements)
                {
                    // Each endorsement is rendered as an included remark, with 0 and false as the
                    // remaining arguments and a fresh Indices. The merged HTML is then turned into
                    // a PDF temporary file.
                    var remarkArgs = new CreatePublicDisclosureRemarkArg() { Id = endorsement.Id, IsIncluded = true };
                    var mergeDataEndorsement = GetRemarkMergeData(remarkArgs, endorsement, 0, false);
                    SanitizeAndPrepareRemarkForRendering(mergeDataEndorsement);
                    var result = MergeRemark(mergeDataEndorsement, new Indices());

                    // The temporary file is disposed only after its bytes have been stored as a
                    // case document and the disclosure record has been saved.
                    using (var tf = ConvertHtmlToPdfFile(result.Html))
                    {
                        var pdfBytes = tf.ReadAllBytes();
                        var md5 = Document.ContentMd5(pdfBytes);
                        var endorsementDoc = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId)
                        {
                            Name = _("Endorsement (id: {0})", endorsement.Id),
                            FileExtension = ".pdf"
                        };
                        var docNodeId = DocHandler.CreateDocument(endorsementDoc, pdfBytes, md5, caseNodeId, CurrentUserInfo, true);

                        // Set default comment for items that are not included on GDPR public disclosure
                        defaultComment = isPersonalDataDisclosure ? GetGDPRNotIncludedComment() : null;
                        var pdEndorsement = new PublicDisclosureEndorsement(newPdD.Id, docNodeId, endorsement.LastUpdated, endorsement.Id, !isPersonalDataDisclosure, defaultComment, null);
                        PublicDisclosureEndorsementHandler.Save(pdEndorsement);
                    }
                }
            }
        }
        /// <summary>
        /// Two lookups are made: the extension+MD5 key gives the original's source node id, and
        /// that node id finds the original's disclosure record in potentialMotherPDDocs. The result
        /// is null when the key is unknown or no record matches, for example when the key maps to
        /// node 42 but no record has OriginalDocument_NodeId 42.
        /// </summary>
        private long? IdentifyDuplicateMotherPDDocId(Dictionary<FileExtensionMD5, long> duplicateGroupMotherDocs, Document doc, List<PublicDisclosureDocument> potentialMotherPDDocs)
        {
            var key = new FileExtensionMD5(doc);
            var dupMotherDocNodeId = duplicateGroupMotherDocs.ContainsKey(key) ? (long?)duplicateGroupMotherDocs[key] : null;
            return dupMotherDocNodeId.HasValue ? potentialMotherPDDocs.FirstOrDefault(pddoc => pddoc.OriginalDocument_NodeId == dupMotherDocNodeId.Value)?.Id : null;
        }
        /// <summary>
        /// The dictionary and the list are updated together, so a later
        /// IdentifyDuplicateMotherPDDocId for the same key finds newDoc.
        /// </summary>
        private void AddDuplicateToPotentialMotherDocs(Dictionary<FileExtensionMD5, long> duplicateGroupMotherDocs, Document doc, List<PublicDisclosureDocument> potentialMotherPDDocs, PublicDisclosureDocument newDoc)
        {
            duplicateGroupMotherDocs[new FileExtensionMD5(doc)] = doc.NodeId;
            potentialMotherPDDocs.Add(newDoc);
        }

        private string GetGDPRNotIncludedComment()
        {
            // A blank or whitespace-only setting yields null, so not-included items get no
            // comment.
            return !String.IsNullOrWhiteSpace(GDPRAppSettings.GDPRCommentForNotIncludedItemsInPublicDisclosure) ? GDPRAppSettings.GDPRCommentForNotIncludedItemsInPublicDisclosure : null;
        }

        /// <summary>
        /// This is an optimistic concurrency check: the client's timestamp must equal the stored
        /// one exactly. The error names the last editor when the party registry knows them, and
        /// otherwise uses the generic message.
        /// </summary>
        private void VerifyLastUpdated(PublicDisclosure currentPD, DateTime lastUpdated, string unknownUserMessage, string knownUserMessage)
        {
            if (currentPD.LastUpdated != lastUpdated)
            {
                EsdhParty lasteditby = EsdhPartyHandler.GetPartyFromPartyRegistry(currentPD.LastUpdatedBy_UserId, CurrentUserInfo);
                if (lasteditby == null)
                    throw new UpdatedByAnotherUserException(_(unknownUserMessage));
                else
                    throw new UpdatedByAnotherUserException(_(knownUserMessage, lasteditby.DisplayTitle));
            }
        }

        /// <summary> Removes the dossier from public disclosure </summary>
        /// <returns>FullPublicDisclosureDTO with the updated PD</returns>
        public FullPublicDisclosureDTO RemoveDossiersFromPublicDisclosure(RemoveDossiersFromPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);

            var actionTime = DateTimeUtility.GetPrivaViaNow();
            var actionUserId = UserHandler.GetUserId(CurrentUserInfo);

            var currentPD = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(currentPD, args.LastUpdated, "You cannot remove the dossier as the public disclosure has been altered by another user", "You cannot remove the dossier as the public disclosure has been altered by {0}");
            // The disclosure is stamped and saved before any dossier is deleted.
            currentPD.TouchLastUpdated(actionTime, actionUserId);
            PublicDisclosureHandler.Save(currentPD);

            // All dossiers of the disclosure and their documents, requisitions and endorsements
            // are loaded once and then filtered per dossier inside the loop.
            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(currentPD.Id);
            var documents = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(dossiers.Select(d => d.Id).ToList());
            var requisitions = PublicDisclosureRequisitionHandler.GetRequisitionsForPublicDisclosure(dossiers.Select(d => d.Id).ToList());
            var endorsements = PublicDisclosureEndorsementHandler.GetEndorsementsForPublicDisclosure(dossiers.Select(d => d.Id).ToList());

            // Originals are re-pointed before deletion, so duplicates in surviving dossiers are
            // not left referring to deleted records. keepOriginal is false because the old
            // original goes away.
            SelectNewOriginalDocumentsForDuplicates(documents, dossiers, args.DossierNodeIds, keepOriginal: false);

            foreach (var dossierNodeId in args.DossierNodeIds)
            {
                var currentDossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == dossierNodeId);

                // This throws in the middle of the loop, so dossiers listed earlier in
                // DossierNodeIds have already been deleted by then.
                if (currentDossier == null)
                {
                    var dossier = F2DossierHandler.Read(dossierNodeId);

                    if (dossier != null)
                        throw new ValidationException(_("The dossier '{0} - ({1})' cannot be removed, it is not part of the public disclosure", dossier.Title, dossier.DocumentNumber));
                    else
                        throw new ValidationException(_("The dossier cannot be removed, it is not part of the public disclosure"));
                }

                Log.LogDB.WriteDossierRemovedFromPublicDisclosure(CurrentUserInfo, args.CaseNodeId, dossierNodeId);

                // Remove documents
                foreach (var doc in documents.Where(d => d.PublicDisclosureDossier_Id == currentDossier.Id))
                {
                    // The PDF copy created on the case is deleted first, and then the disclosure
                    // record.
                    DocHandler.DeleteDocument(doc.PDF_NodeId, CurrentUserInfo);
                    // Then remove from database
                    PublicDisclosureDocumentHandler.DeletePublicDisclosureDocument(doc);
                }

                // Remove requisitions
                foreach (var req in requisitions.Where(d => d.PublicDisclosureDossier_Id == currentDossier.Id))
                {
                    DocHandler.DeleteDocument(req.PDF_NodeId, CurrentUserInfo);
                    // Then remove from database
                    PublicDisclosureRequisitionHandler.DeletePublicDisclosureRequisition(req);
                }

                // Remove endorsements
                foreach (var endorsement in endorsements.Where(d => d.PublicDisclosureDossier_Id == currentDossier.Id))
                {
                    DocHandler.DeleteDocument(endorsement.PDF_NodeId, CurrentUserInfo);
                    // Then remove from database
                    PublicDisclosureEndorsementHandler.DeletePublicDisclosureEndorsement(endorsement);
                }


                // Remove dossier
                PublicDisclosureDossierHandler.DeletePublicDisclosureDossier(currentDossier);
            }

            // The full disclosure is re-read, so the client receives the new LastUpdated for its
            // next edit.
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs { CaseNodeId = args.CaseNodeId });
        }

        /// <summary>
        /// For each listed dossier, each of its documents with NumberOfDuplicates &gt; 0 is treated
        /// as an original. The first document outside that dossier whose DuplicateOf points at it
        /// becomes the new original. Duplicates inside the same dossier are not re-pointed.
        /// </summary>
        private void SelectNewOriginalDocumentsForDuplicates(List<PublicDisclosureDocument> documents, List<PublicDisclosureDossier> dossiers, List<long> removingDossierNodeIds, bool keepOriginal)
        {
            foreach (var removingDossierNodeId in removingDossierNodeIds)
            {
                var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == removingDossierNodeId);
                // Dossier ids that are not in the disclosure are skipped here;
                // RemoveDossiersFromPublicDisclosure rejects them afterwards.
                if (dossier == null)
                {
                    continue;
                }
                // This query is deferred and is re-evaluated on each use in the loops below.
                var removingDossiersDocuments = documents.Where(d => d.PublicDisclosureDossier_Id == dossier.Id);
                var removingOriginalDocuments = removingDossiersDocuments.Where(d => d.NumberOfDuplicates > 0);
                foreach (var removingOriginalDocument in removingOriginalDocuments)
                {
                    var otherDossiersDocuments = documents.Where(d => d.DuplicateOf == removingOriginalDocument.Id && !removingDossiersDocuments.Any(r => r.Id == d.Id)).ToList();
                    var removingOriginalDocumentDuplicate = otherDossiersDocuments.FirstOrDefault();
                    // An original with no duplicates in other dossiers keeps its state.
                    if (removingOriginalDocumentDuplicate == null)
                    {
                        continue;
                    }

                    otherDossiersDocuments.Remove(removingOriginalDocumentDuplicate);
                    removingOriginalDocumentDuplicate.DuplicateOf = null;
                    // Take original A with duplicates B, C and D, where B is promoted and C and D
                    // remain. When excluding, B gets 2+2=4, counting A, B, C and D. When removing,
                    // B gets 2+1=3. With B alone, the values are 2 when excluding and 0 when
                    // removing.
                    removingOriginalDocumentDuplicate.NumberOfDuplicates = keepOriginal ? (otherDossiersDocuments.Count + 2) : ((otherDossiersDocuments.Any()) ? (otherDossiersDocuments.Count + 1) : 0);
                    PublicDisclosureDocumentHandler.Save(removingOriginalDocumentDuplicate);
                    // The old original becomes a duplicate of the new one. On removal it is saved
                    // this way and then deleted by the caller.
                    removingOriginalDocument.DuplicateOf = removingOriginalDocumentDuplicate.Id;
                    PublicDisclosureDocumentHandler.Save(removingOriginalDocument);

                    foreach (var otherOne in otherDossiersDocuments)
                    {
                        otherOne.DuplicateOf = removingOriginalDocumentDuplicate.Id;
                        PublicDisclosureDocumentHandler.Save(otherOne);
                    }
                }
            }
        }

        /// <summary> Adds a comment to a dossier in a PublicDisclosure </summary>
        /// <returns>FullPublicDisclosureDTO with the updated PD</returns>
        public FullPublicDisclosureDTO AddCommentToPublicDisclosureDossier(AddCommentToPublicDisclosureDossierArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);

            // The comment is logged before the concurrency and existence checks, so the entry is
            // written even when those checks throw.
            Log.LogDB.WriteCommentToPublicDisclosureDossierAdded(CurrentUserInfo, args.CaseNodeId, args.DossierNodeId, args.Comment);

            var actionTime = DateTimeUtility.GetPrivaViaNow();
            var actionUserId = UserHandler.GetUserId(CurrentUserInfo);

            var currentPD = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(currentPD, args.LastUpdated, "You cannot add a comment as the public disclosure has been altered by another user", "You cannot add a comment as the public disclosure has been altered by {0}");
            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(currentPD.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            if (dossier == null) throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            // An unchanged comment saves nothing and leaves LastUpdated as it is, so the client's
            // timestamp stays valid.
            if (dossier.Comment != args.Comment)
            {
                // The dossier's inclusion flag is kept, and only the comment changes.
                dossier.Update(dossier.IsIncluded, args.Comment);
                PublicDisclosureDossierHandler.Save(dossier);

                currentPD.TouchLastUpdated(actionTime, actionUserId);
                PublicDisclosureHandler.Save(currentPD);
            }

            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs { CaseNodeId = args.CaseNodeId });
        }

        /// <summary> Excludes the dossier from public disclosure </summary>
        /// <returns>FullPublicDisclosureDTO with the updated PD</returns>
        public FullPublicDisclosureDTO ExcludeDossierFromPublicDisclosure(ExcludeDossierFromPublicDisclosureArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);

            // The exclusion is logged before the checks, so it is recorded even if they throw.
            Log.LogDB.WritePublicDisclosureDossierExcluded(CurrentUserInfo, args.CaseNodeId, args.DossierNodeId);

            var actionTime = DateTimeUtility.GetPrivaViaNow();
            var actionUserId = UserHandler.GetUserId(CurrentUserInfo);

            var currentPD = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            VerifyLastUpdated(currentPD, args.LastUpdated, "You cannot exclude from the public disclosure as it has been altered by another user", "You cannot exclude from the public disclosure as it has been altered by {0}");
            var dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(currentPD.Id);
            var dossier = dossiers.FirstOrDefault(d => d.Dossier_NodeId == args.DossierNodeId);
            // A dossier that is not part of this disclosure gets the same access-denied message as
            // a missing one.
            if (dossier == null) throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"), false, true);

            // Excluding a dossier that is already excluded changes nothing and does not touch
            // LastUpdated.
            if (dossier.IsIncluded)
            {
                // Exclude the dossier
                dossier.Update(false, dossier.Comment);
                PublicDisclosureDossierHandler.Save(dossier);

                currentPD.TouchLastUpdated(actionTime, actionUserId);
                PublicDisclosureHandler.Save(currentPD);

                // The excluded dossier's documents stay in the disclosure, so keepOriginal is true
                // and the old original is still counted in the group.
                var documents = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(dossiers.Select(d => d.Id).ToList());
                SelectNewOriginalDocumentsForDuplicates(documents, dossiers, new List<long> { args.DossierNodeId }, keepOriginal: true);
            }

            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs { CaseNodeId = args.CaseNodeId });
        }
    }
}
