/*
 * Tracks which public disclosure documents are duplicates of a "mother" document, and prepares and
 * adds dossiers to a disclosure. GetAddDossiersToPublicDisclosureMetaData loads the disclosure,
 * its existing dossiers and the document infos of both existing and requested dossiers. It then
 * asks InitializeDuplicateRetrieval for a map from file extension plus MD5 to a mother node id,
 * and for the candidate mother documents. AddDossiersToPublicDisclosure hands that one metadata
 * object to AddDossierToPublicDisclosure for each dossier in turn, and
 * CopyPublicDisclosureElements links copied documents through the same map and list. The other
 * public methods clear, reassign or describe DuplicateOf links, or fill display date and
 * incoming-mail values into dossier merge data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Utility;
using DocumentFormat.OpenXml;
using log4net;
using PrivaVia.F2.UIRules;
using PdfSharp.Pdf.IO;
using CuttingEdge.Conditions;
using MergeFieldConstants=PrivaVia.Product.F2.Common.MergeFields.MergeFieldConstants;
using System.Security.Cryptography;
using PrivaVia.Product.F2.Common.PublicDisclosure;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    public partial class PublicDisclosureService
    {
        /// <summary>
        /// Saves pd with Reset(pdId) applied, then copies every document, requisition and
        /// endorsement that belonged to pd's original id. Each PDF is copied onto caseNodeId and
        /// the row is re-pointed at the saved dossier and the copied PDF. Documents also get their
        /// DuplicateOf set from motherGroupDuplicates and potentialMotherDocs, and this method
        /// extends both as it goes.
        /// </summary>
        private void CopyPublicDisclosureElements(
            long caseNodeId, 
            long pdId, 
            PublicDisclosureDossier pd,
            List<PublicDisclosureDocument> pddocs,
            List<PublicDisclosureRequisition> pdreqs, 
            List<PublicDisclosureEndorsement> pdends, 
            Dictionary<FileExtensionMD5, long> motherGroupDuplicates,
            List<PublicDisclosureDocument> potentialMotherDocs,
            List<Document> originalDocuments,
            List<Document> pdfDocuments)
        {
            // Kept before Reset so the three child filters below still match the source dossier's
            // id, whatever Reset does to pd.
            long originalDossierId = pd.Id;

            pd.Reset(pdId);
            var newpd = PublicDisclosureDossierHandler.Save(pd);

            foreach (var document in pddocs.Where(x => x.PublicDisclosureDossier_Id == originalDossierId))
            {
                var origdoc = originalDocuments.FirstOrDefault(d => d.NodeId == document.OriginalDocument_NodeId);
                // A null result means no mother is known yet for this file's extension and MD5,
                // and the document is saved as an original.
                var duplicateGroupMotherPDDocId = IdentifyDuplicateMotherPDDocId(motherGroupDuplicates, origdoc, potentialMotherDocs);

                // The copied file is the document whose parentId is the original document node,
                // not the original document itself.
                var pdf = pdfDocuments.FirstOrDefault(d => d.parentId == document.OriginalDocument_NodeId);
                var docId = DocHandler.CopyDocumentToNode(pdf, caseNodeId, CurrentUserInfo);
                
                document.Reset(newpd.Id, docId);
                document.DuplicateOf = duplicateGroupMotherPDDocId;

                var savedDoc = PublicDisclosureDocumentHandler.Save(document);

                // A document saved without a mother is registered as the mother for its hash.
                // Later documents with the same extension and MD5, in this dossier or in later
                // calls sharing the same collections, then link to it. Because of this, processing
                // order decides which copy becomes the original.
                if (duplicateGroupMotherPDDocId == null)
                {
                    AddDuplicateToPotentialMotherDocs(motherGroupDuplicates, origdoc, potentialMotherDocs, savedDoc);
                }
            }

            foreach (var req in pdreqs.Where(x => x.PublicDisclosureDossier_Id == originalDossierId))
            {
                // Requisitions and endorsements only get their PDF copied and re-pointed. They
                // take no part in duplicate linking here.
                var pdfD = DocHandler.GetDocumentInfo(req.PDF_NodeId, -1, CurrentUserInfo, noAccessMessage: "You do not have access to this document");
                var pdfDId = DocHandler.CopyDocumentToNode(pdfD, caseNodeId, CurrentUserInfo);

                req.Reset(newpd.Id, pdfDId);

                PublicDisclosureRequisitionHandler.Save(req);
            }

            foreach (var end in pdends.Where(x => x.PublicDisclosureDossier_Id == originalDossierId))
            {
                var pdfE = DocHandler.GetDocumentInfo(end.PDF_NodeId, -1, CurrentUserInfo, noAccessMessage: "You do not have access to this document");
                var pdfEId = DocHandler.CopyDocumentToNode(pdfE, caseNodeId, CurrentUserInfo);

                end.Reset(newpd.Id, pdfEId);

                PublicDisclosureEndorsementHandler.Save(end);
            }
        }

        /// <summary>
        /// Clears DuplicateOf on every document, requisition and endorsement of all dossiers in the
        /// case's disclosure. Only rows that had a link are saved. Each row is saved on its own, so
        /// a failure part way leaves earlier rows already cleared.
        /// </summary>
        public void ResetDuplicateOfBeforeFullDelete(long caseNodeId)
        {
            var pd = PublicDisclosureHandler.GetFromCaseNodeId(caseNodeId);

            var existingDossiersOnPD = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var existingDossiersOnPDIds = existingDossiersOnPD.Select(d => d.Id).ToList();

            var pdDocuments = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(existingDossiersOnPDIds);

            foreach (var duplicate in pdDocuments.Where(d => d.DuplicateOf != null))
            {
                duplicate.DuplicateOf = null;
                PublicDisclosureDocumentHandler.Save(duplicate);
            }

            var requisitions = PublicDisclosureRequisitionHandler.GetRequisitionsForPublicDisclosure(existingDossiersOnPDIds);
            foreach (var duplicate in requisitions.Where(d => d.DuplicateOf != null))
            {
                duplicate.DuplicateOf = null;
                PublicDisclosureRequisitionHandler.Save(duplicate);
            }

            var endorsements = PublicDisclosureEndorsementHandler.GetEndorsementsForPublicDisclosure(existingDossiersOnPDIds);
            foreach (var duplicate in endorsements.Where(d => d.DuplicateOf != null))
            {
                duplicate.DuplicateOf = null;
                PublicDisclosureEndorsementHandler.Save(duplicate);
            }
        }

        /// <summary>
        /// Touches and saves the disclosure's last-updated stamp first, then rewrites duplicate
        /// comments on all its documents and returns the refreshed full disclosure.
        /// </summary>
        public FullPublicDisclosureDTO RemoveDuplicateDocuments(RemoveDuplicateDocumentsArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);

            var now = DateTimeUtility.GetPrivaViaNow();
            var user = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
            pd.TouchLastUpdated(now, user);
            PublicDisclosureHandler.Save(pd);

            // Fetch data
            var existingDossiersOnPD = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var existingDossiersOnPDIds = existingDossiersOnPD.Select(d => d.Id).ToList();
            var pdDocuments = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(existingDossiersOnPDIds);

            // This only changes the in-memory documents. The changed rows are saved afterwards.
            RemoveDuplicateInformation(pdDocuments);
            // RemoveDuplicateInformation leaves DuplicateOf and NumberOfDuplicates as they were.
            // This filter therefore selects exactly the rows whose comments it changed.
            foreach (var changedDoc in pdDocuments.Where(d => d.DuplicateOf.HasValue || d.NumberOfDuplicates > 0))
                PublicDisclosureDocumentHandler.Save(changedDoc);
            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs { CaseNodeId = args.CaseNodeId });
        }

        /// <summary>
        /// Sets DuplicateComment on every linked duplicate and on every document with a positive
        /// NumberOfDuplicates, and passes each duplicate's existing Comment to Update(false, ...).
        /// Nothing is saved here; callers persist the changed rows.
        /// </summary>
        public void RemoveDuplicateInformation(List<PublicDisclosureDocument> documents)
        {
            bool addDossierAndCaseInformationOnDuplicateComments = PublicDisclosureAppSettings.AddDossierAndCaseInformationOnDuplicateComments;
            var duplicateDocs = documents.Where(doc => doc.DuplicateOf.HasValue).ToList();

            // Mothers are only searched within the passed list, as documents whose Id is some
            // duplicate's DuplicateOf. When the setting is off, both this list and the extra info
            // are null. The null-conditional lookups below then yield null and every comment stays
            // plain "Duplicate".
            List<PublicDisclosureDocument> motherDocs = addDossierAndCaseInformationOnDuplicateComments ? documents.Where(d => duplicateDocs.Select(dup => dup.DuplicateOf).Contains(d.Id)).ToList() : null;
            // Extra dossier and case information is fetched by the mothers' original document node
            // ids; the "d.nodeId" argument selects that lookup column.
            List<DocHandler.DocumentWithContent> extraInformationForMotherDocs = addDossierAndCaseInformationOnDuplicateComments ? GetDocumentWithExtraInfoFromIds(motherDocs.Select(d => d.OriginalDocument_NodeId).ToList(), "d.nodeId", addDossierAndCaseInformationOnDuplicateComments) : null;

            foreach (var duplicateDoc in duplicateDocs)
            {
                PublicDisclosureDocument motherDoc = motherDocs?.FirstOrDefault(md => md.Id == duplicateDoc.DuplicateOf);
                DocHandler.DocumentWithContent extraInfoMother = extraInformationForMotherDocs?.FirstOrDefault(d => d.Document.NodeId == motherDoc.OriginalDocument_NodeId);

                // Worked example: with the setting on and a mother in dossier 'Letters' numbered
                // 12 on case 'C-7', the comment becomes "Duplicate - original on dossier 'Letters
                // (dossier id: 12)' from case 'C-7'". The text is passed through _().
                string duplicateComment = _("Duplicate");
                if (extraInfoMother != null)
                {
                    duplicateComment += " - ";
                    // Without a case number, the case part is omitted and only the dossier title
                    // and number are shown.
                    if (extraInfoMother.F2CaseNumber != null)
                        duplicateComment += _("original on dossier '{0} (dossier id: {1})' from case '{2}'", extraInfoMother.DossierTitle, extraInfoMother.DossierDocumentNumber, extraInfoMother.F2CaseNumber);
                    else
                        duplicateComment += _("original on dossier '{0} (dossier id: {1})'", extraInfoMother.DossierTitle, extraInfoMother.DossierDocumentNumber);

                }
                duplicateDoc.Update(false, duplicateDoc.Comment);
                duplicateDoc.DuplicateComment = duplicateComment;
            }

            foreach (var nonDuplicate in documents.Where(doc => doc.NumberOfDuplicates > 0))
            {
                // For example, a mother with NumberOfDuplicates 3 gets "This document has 3
                // duplicates".
                nonDuplicate.DuplicateComment = _("This document has {0} duplicates", nonDuplicate.NumberOfDuplicates);
            }
        }

        /// <summary>
        /// Makes the chosen document the original for all other documents on the disclosure whose
        /// file has the same MD5. It clears the chosen document's own DuplicateOf and returns the
        /// refreshed disclosure.
        /// </summary>
        public FullPublicDisclosureDTO SetAsOriginalForDuplicates(SetAsOriginalForDuplicatesArgs args)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);

            var now = DateTimeUtility.GetPrivaViaNow();
            var user = UserHandler.GetUserId(CurrentUserInfo);

            var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);

            // Fetch data
            var existingDossiersOnPD = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(pd.Id);
            var existingDossiersOnPDIds = existingDossiersOnPD.Select(d => d.Id).ToList();
            var pdDocuments = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(existingDossiersOnPDIds);
            // Only used as a gate. It is the first document anywhere on the disclosure with a
            // positive NumberOfDuplicates, not necessarily the one in the same hash group.
            var mother = pdDocuments.FirstOrDefault(d => d.NumberOfDuplicates > 0);
            var newOriginal = pdDocuments.FirstOrDefault(d => d.Id == args.DocumentToBeSetAsOriginalId);
            var newOriginalDocInfo = DocHandler.GetDocumentInfo(newOriginal.OriginalDocument_NodeId, -1, CurrentUserInfo, noAccessMessage: "You do not have access to this document");
            // Matching here is by MD5 alone, with no file extension, and excludes the new
            // original's own node. A previous mother with the same content is therefore among the
            // duplicates and gets relinked too.
            var duplicateDocInfos = GetDocumentInfosFromPDDocuments(pdDocuments).Where(d => d.Md5 == newOriginalDocInfo.Md5 && d.NodeId != newOriginal.OriginalDocument_NodeId).ToList();
            var duplicates = pdDocuments.Where(d => duplicateDocInfos.Select(o => o.NodeId).Contains(d.OriginalDocument_NodeId)).ToList();

            // When no document on the disclosure reports duplicates, no links are changed and only
            // the chosen document's DuplicateOf is cleared.
            if (mother != null)
            {
                foreach (var duplicate in duplicates)
                {
                    duplicate.DuplicateOf = newOriginal.Id;
                    PublicDisclosureDocumentHandler.Save(duplicate);
                }
            }

            newOriginal.DuplicateOf = null;
            PublicDisclosureDocumentHandler.Save(newOriginal);

            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs { CaseNodeId = args.CaseNodeId });
        }

        /// <summary>
        /// Returns a map from extension plus MD5 to the node id of the first mother found for that
        /// key, together with the candidate mothers. Candidates are the disclosure documents for
        /// the given, non-hidden nodes that lie in an existing dossier and are not themselves
        /// duplicates.
        /// </summary>
        private Tuple<Dictionary<FileExtensionMD5, long>, List<PublicDisclosureDocument>> InitializeDuplicateRetrieval(
            List<Document> existingDocsOnPD, 
            List<Document> addedDocsOnPD,
            List<PublicDisclosureDossier> existingDossiersOnPD)
        {
            Dictionary<FileExtensionMD5, long> motherGroupDuplicates = new Dictionary<FileExtensionMD5, long>();
            Dictionary<long, List<DocHandler.DocumentWithContent>> extraDuplicateInfoForExisting = new Dictionary<long, List<DocHandler.DocumentWithContent>>();
            Dictionary<long, List<DocHandler.DocumentWithContent>> extraDuplicateInfoForAdded = new Dictionary<long, List<DocHandler.DocumentWithContent>>();

            var allDocs = existingDocsOnPD.Concat(addedDocsOnPD).ToList();
            var existingDossiersOnPDIds = existingDossiersOnPD.Select(pddos => pddos.Id).ToList();

            // Hidden documents are left out, so they can never seed a mother entry.
            var nodeIds = allDocs.Where(d => !d.IsHiddenDocument).Select(d => d.NodeId).ToList();
            // The lookup is by node id only and can return rows from other disclosures. The next
            // filter keeps rows in this disclosure's existing dossiers.
            var existingPDDocs = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosureByNodeIds(nodeIds);
            
            var potentialGroupMotherPDDocsNotChosenMother = existingPDDocs.Where(pdd => existingDossiersOnPDIds.Contains(pdd.PublicDisclosureDossier_Id)); 
                    
            var potentialMotherPDDocs = potentialGroupMotherPDDocsNotChosenMother.Where(pddoc => !pddoc.DuplicateOf.HasValue).ToList();

            foreach (var motherPDDoc in potentialMotherPDDocs)
            {
                var doc = allDocs.FirstOrDefault(d => d.NodeId == motherPDDoc.OriginalDocument_NodeId);
                // The first candidate wins for each key, so later candidates with the same
                // extension and MD5 are skipped. Candidates whose node is not in allDocs give doc
                // == null and are skipped.
                if (doc != null && !motherGroupDuplicates.ContainsKey(new FileExtensionMD5(doc)))
                    motherGroupDuplicates.Add(new FileExtensionMD5(doc), motherPDDoc.OriginalDocument_NodeId);
            }

            return new Tuple<Dictionary<FileExtensionMD5, long>, 
                List<PublicDisclosureDocument>>(motherGroupDuplicates, potentialMotherPDDocs);
        }

        /// <summary>
        /// Builds the metadata once, touching the disclosure's last-updated stamp. It then adds the
        /// dossiers one by one in args.Dossiers order with that shared metadata and returns the
        /// refreshed full disclosure.
        /// </summary>
        public FullPublicDisclosureDTO AddDossiersToPublicDisclosure(AddDossiersToPublicDisclosureArgs args, bool ignoreDeletedDocuments = false)
        {
            Condition.Requires(args, nameof(args));
            VerifyLicense();
            HasWriteAccessToCase(args.CaseNodeId);
            var metaData = GetAddDossiersToPublicDisclosureMetaData(args.CaseNodeId, args.Dossiers, ignoreDeletedDocuments);

            foreach (var dossierArgs in args.Dossiers)
                AddDossierToPublicDisclosure(dossierArgs, metaData, args.CaseNodeId, args.IsPersonalDataDisclosure, args.IncludedDocumentNodeIds);

            return GetFullPublicDisclosure(new GetFullPublicDisclosureArgs { CaseNodeId = args.CaseNodeId });
        }

        /// <summary>
        /// Checks the license and write access, stamps and saves the disclosure, then collects
        /// everything the per-dossier adds need. Documents are found by their parent being one of
        /// the dossier nodes ("n.parentId"), both for the dossiers already on the disclosure and
        /// for the requested ones.
        /// </summary>
        public AddDossiersToPublicDisclosureMetaData GetAddDossiersToPublicDisclosureMetaData(
            long caseNodeId, List<PublicDisclosureDossierArgs> dossiers, bool ignoreDeletedDocuments = false)
        {
            VerifyLicense();
            HasWriteAccessToCase(caseNodeId);

            var metaData = new AddDossiersToPublicDisclosureMetaData {
                ActionTime = DateTimeUtility.GetPrivaViaNow(),
                ActionUserId = UserHandler.GetUserId(CurrentUserInfo),
                CurrentPD = PublicDisclosureHandler.GetFromCaseNodeId(caseNodeId),
            };
            metaData.CurrentPD.TouchLastUpdated(metaData.ActionTime, metaData.ActionUserId);
            PublicDisclosureHandler.Save(metaData.CurrentPD);

            // Fetch data
            metaData.ExistingDossiersOnPD = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(metaData.CurrentPD.Id);
            metaData.Dossiers = F2DossierHandler.GetListOfDossiers(dossiers.Select(d => d.Dossier_NodeId).ToList());
            var existingDocsOnPD = GetDocumentInfosFromIds(metaData.ExistingDossiersOnPD.Select(d => d.Dossier_NodeId).ToList(), "n.parentId", ignoreDeletedDocuments: ignoreDeletedDocuments);
            metaData.AddedDocsForPD = GetDocumentInfosFromIds(dossiers.Select(d => d.Dossier_NodeId).ToList(), "n.parentId", ignoreDeletedDocuments: ignoreDeletedDocuments);

            // Both existing and newly added documents feed the hash lookup. Only documents already
            // on the disclosure can become mothers at this point.
            var initializeDuplicateRetrieval = InitializeDuplicateRetrieval(existingDocsOnPD, metaData.AddedDocsForPD, metaData.ExistingDossiersOnPD);
            metaData.DuplicateGroupMotherDocs = initializeDuplicateRetrieval.Item1;
            metaData.PotentialMotherPDDocs = initializeDuplicateRetrieval.Item2;

            return metaData;
        }

        public void AddDossierToPublicDisclosure(PublicDisclosureDossierArgs dossierArgs, AddDossiersToPublicDisclosureMetaData metaData, long caseNodeId, bool isPersonalDataDisclosure, HashSet<long> includedDocumentNodeIds)
        {
            // CustomTemplate is instance state. It is switched to the disclosure's template for
            // this add and restored in finally, even when the add throws.
            var oldCustomTemplate = CustomTemplate;
            CustomTemplate = metaData.CurrentPD.Template;
            try
            {
                AddDossierToPublicDisclosurePriv(dossierArgs, metaData, caseNodeId, isPersonalDataDisclosure, includedDocumentNodeIds);
            }
            finally
            {
                CustomTemplate = oldCustomTemplate;
            }
        }

        /// <summary>
        /// Dates are set before the mail flag, and both steps write into the same Hashtable, which
        /// is returned.
        /// </summary>
        public Hashtable SetDossierMailInformationAndDatesOnMergeData(F2Dossier dossier, Hashtable dossierMergeData)
        {
            dossierMergeData = SetDossierDatesOnMergeData(dossierMergeData);
            dossierMergeData = SetDossierMailInformationOnMergeData(dossier, dossierMergeData);
            return dossierMergeData;
        }

        /// <summary>
        /// Sets "displaydate" from the dossier letterdate entry when it is a DateTime or a
        /// non-blank string. In every other case, including a missing entry, it falls back to
        /// createddate. With TruncateDateMergeFields on, the value is stored as a string.
        /// </summary>
        public Hashtable SetDossierDatesOnMergeData(Hashtable dossierMergeData)
        {
            // This conversion runs before the switch. If it has turned letterdate into a string,
            // the string case is the one that applies.
            if (MergeFieldAppSettings.TruncateDateMergeFields)
                dossierMergeData = DocumentMergeHelper.AllDatesToShortDateString(dossierMergeData);

            var nowDossier = DateTime.Now;
            switch (dossierMergeData[MergeFieldConstants.Dossier + "letterdate"])
            {
                case DateTime dt:
                    nowDossier = dt;
                    dossierMergeData["displaydate"] = MergeFieldAppSettings.TruncateDateMergeFields ? nowDossier.ToString() : nowDossier;
                    break;
                case string strDate when !string.IsNullOrWhiteSpace(strDate):
                    dossierMergeData["displaydate"] = MergeFieldAppSettings.TruncateDateMergeFields ? dossierMergeData[MergeFieldConstants.Dossier + "letterdate"].ToString() : dossierMergeData[MergeFieldConstants.Dossier + "letterdate"];
                    break;
                default:
                    dossierMergeData["displaydate"] = MergeFieldAppSettings.TruncateDateMergeFields ? dossierMergeData[MergeFieldConstants.Dossier + "createddate"].ToString() : dossierMergeData[MergeFieldConstants.Dossier + "createddate"];
                    break;
            }

            return dossierMergeData;
        }

        public Hashtable SetDossierMailInformationOnMergeData(F2Dossier dossier, Hashtable dossierMergeData)
        {
            // True only for inbound dossiers that have a mail send date. An inbound dossier
            // without one gets false.
            dossierMergeData["isincomingmail"] = dossier.DocumentType == F2Dossier.DocumentTypes.Inbound &&
                               dossier.MailSendDate != null;

            return dossierMergeData;
        }
    }
}
