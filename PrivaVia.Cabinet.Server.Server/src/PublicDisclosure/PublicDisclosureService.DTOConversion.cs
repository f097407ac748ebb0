/*
 * Turns stored public-disclosure records into what callers see: the front-page HTML of one
 * dossier, and DTOs for dossiers, documents, requisitions and endorsements.
 * GetPublicDisclosureDossiersDTO loads every dossier of a disclosure. It then fetches their
 * documents, requisitions and endorsements in one batched call each, keyed by the dossier ids.
 * These shared lists, plus document info for both original and PDF nodes, go to
 * FromPublicDisclosureDossierToDTO for each dossier. Document lookups go through
 * GetDocumentWithExtraInfoFromIds, which passes the ids to DocHandler as an XML parameter.
 * PopulateDossierItems attaches items to their dossiers by dossier id.
 */
using Antlr4.StringTemplate;
using PrivaVia.Cabinet.Server.Server.Endorsement;
using PrivaVia.Cabinet.Server.Server.IgnoreFilter;
using PrivaVia.Cabinet.Server.Server.PublicDisclosure;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Castle;
using PrivaVia.CMail;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Utility;
using Castle.Windsor;
using CPort.Domain;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PushService.Common;
using PushService.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Xml;
using File = System.IO.File;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    public partial class PublicDisclosureService
    {
        /// <summary>
        /// Rebuilds the dossier's front page from the stored merge data and dossier XML, plus the
        /// item choices saved for this one disclosure dossier, then renders it through the
        /// "DossierFrontPageContent" template.
        /// </summary>
        private string GetPublicDisclosureDossierHtmlPriv(PublicDisclosureDossier d)
        {
            // The merge data and dossier are stored as text and are parsed back into a Hashtable
            // and a dossier object before merging.
            string mergeDataString = PublicDisclosureDossierHandler.GetMergeData(d.Id);
            Hashtable mergeData = PublicDisclosureDossier.FromStringToHashTable(mergeDataString);
            string dossierXml = PublicDisclosureDossierHandler.GetDossierXML(d.Id);
            var dossier = PublicDisclosureDossier.FromStringToDossier(dossierXml);

            // The batch handlers take a list of dossier ids, so a one-element list fetches only
            // this dossier's items.
            var documentsForPublicDisclosure = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(new List<long> { d.Id });
            var requisitionsForPublicDisclosure = PublicDisclosureRequisitionHandler.GetRequisitionsForPublicDisclosure(new List<long> { d.Id });
            var endorsementsForPublicDisclosure = PublicDisclosureEndorsementHandler.GetEndorsementsForPublicDisclosure(new List<long> { d.Id });

            // Keyed by the original document node id; if two records share that id, the later one
            // in the list overwrites the earlier. IsDuplicate is set when DuplicateOf has a value,
            // and IsOriginalDocument when at least one duplicate points to the document.
            Dictionary<long, CreatePublicDisclosureDocumentArg> docIdsToInclude = new Dictionary<long, CreatePublicDisclosureDocumentArg>();
            foreach (PublicDisclosureDocument doc in documentsForPublicDisclosure)
            {
                docIdsToInclude[doc.OriginalDocument_NodeId] = new CreatePublicDisclosureDocumentArg
                {
                    NodeId = doc.PDF_NodeId,
                    Comment = doc.Comment,
                    DuplicateComment = doc.DuplicateComment,
                    IsDuplicate = doc.DuplicateOf != null,
                    IsOriginalDocument = doc.NumberOfDuplicates > 0,
                    IsIncluded = doc.IsIncluded
                };
            }

            Dictionary<long, CreatePublicDisclosureRequisitionArg> requisitionIdsToInclude = new();
            foreach (PublicDisclosureRequisition req in requisitionsForPublicDisclosure)
            {
                requisitionIdsToInclude[req.OriginalRequisition_Id] = new CreatePublicDisclosureRequisitionArg
                {
                    Id = req.OriginalRequisition_Id,
                    Comment = req.Comment,
                    IsIncluded = req.IsIncluded
                };
            }

            Dictionary<long, CreatePublicDisclosureRemarkArg> endorsementIdsToInclude = new();
            foreach (PublicDisclosureEndorsement en in endorsementsForPublicDisclosure)
            {
                endorsementIdsToInclude[en.OriginalEndorsement_Id] = new CreatePublicDisclosureRemarkArg
                {
                    Id = en.OriginalEndorsement_Id,
                    Comment = en.Comment,
                    IsIncluded = en.IsIncluded
                };
            }

            // Uses the node id from the parsed XML, falling back to the stored Dossier_NodeId when
            // no dossier could be parsed.
            PublicDisclosureMergeData.Dossier mergeDossier = GetDossierMergeData(new CreatePublicDisclosureDossierArg
            {
                NodeId = dossier?.NodeId ?? d.Dossier_NodeId,
                Dossier = dossier,
                IsIncluded = d.IsIncluded,
                Comment = d.Comment
            }, docIdsToInclude, requisitionIdsToInclude, endorsementIdsToInclude, mergeData);
            // A null merge result is reported as no access or a missing dossier, shown as a
            // minimal HTML page with the translated message.
            if (mergeDossier == null)
                return string.Format("<html><body>{0}</body></html>", _("You do not have access to the dossier or it does not exist"));
            // Sanitising runs before MergeDossier so that only cleaned content and merge keys
            // reach the template; a fresh Indices starts numbering from its initial state for this
            // single page.
            SanitizeAndPrepareDossierForRendering(mergeDossier);
            mergeDossier.MergeData = SanitizeKeysAndValues(mergeDossier.MergeData);
            return MergeDossier(mergeDossier, new Indices(), "DossierFrontPageContent").FrontPageHtml;
        }

        /// <summary>
        /// Returns null, meaning the item is skipped, when the original document is missing, when
        /// its F2 type is listed in ExcludedDocumentTypes, or when removeUnwantedContent is set and
        /// an ignore filter matches it. pdf_doc must not be null, and any DuplicateOf value must be
        /// a key in dossierDocumentNumbersForMotherDocs, because the indexer throws on a missing
        /// key.
        /// </summary>
        private FullPublicDisclosureDocumentDTO FromPublicDisclosureDocumentToDTO(PublicDisclosureDocument d, Document originalDoc, Document pdf_doc, long dossierNodeId, string f2CaseNumber, int index, bool removeUnwantedContent, Dictionary<long, long?> dossierDocumentNumbersForMotherDocs)
        {
            if (originalDoc == null ||
                PublicDisclosureAppSettings.ExcludedDocumentTypes.Contains(originalDoc.F2DocumentType) ||
                (removeUnwantedContent && ignoreFilters != null && ignoreFilters.IsDocumentIgnored(originalDoc)))
            {
                return null;
            }

            // The original counts as altered when it is binned, deleted, or its FiledDate differs
            // from the LastUpdated stored when it was added. The PDF counts as altered once its
            // version exceeds 1: version 1 is unchanged, version 2 means it was edited.
            return new FullPublicDisclosureDocumentDTO
            {
                Id = d.Id,
                Index = index,
                OriginalDossierNodeId = dossierNodeId,
                OriginalF2CaseNumber = f2CaseNumber,
                OriginalF2DocumentType = originalDoc.F2DocumentType,
                PDF_Document = pdf_doc,
                Name = originalDoc.Name,
                IsIncluded = d.IsIncluded,
                Comment = d.Comment,
                OriginalFileExtension = d.OriginalFileExtension,
                OriginalDocument_NodeId = d.OriginalDocument_NodeId,
                OriginalItemAlteredSinceAddedToPublicDisclosure = originalDoc == null || originalDoc.BinnedDate != null || originalDoc.Deleted || originalDoc.FiledDate != d.LastUpdated,
                PDFAlteredSinceAddedToPublicDisclosure = pdf_doc.Version > 1,
                History = d.History,
                NumberOfDuplicates = d.NumberOfDuplicates,
                DuplicateOfId = d.DuplicateOf,
                DuplicateOriginalOnDossierNumber = d.DuplicateOf == null ? null : dossierDocumentNumbersForMotherDocs[d.DuplicateOf.Value],
            };
        }

        /// <summary>
        /// Loads the live requisition and the stored PDF's info. The requisition counts as altered
        /// when it no longer exists or its LastUpdatedDateTime differs from the stored LastUpdated.
        /// Name comes from the PDF document rather than from the requisition.
        /// </summary>
        private FullPublicDisclosureRequisitionDTO FromPublicDisclosureRequisitionToDTO(PublicDisclosureRequisition r, long dossierNodeId, string f2CaseNumber, int index)
        {

            var requisition = new RequisitionHandler().Get(r.OriginalRequisition_Id, false);
            Document pdf_doc = DocHandler.GetDocumentInfo(r.PDF_NodeId, -1, CurrentUserInfo, false, "You do not have access to this document", false);

            return new FullPublicDisclosureRequisitionDTO
            {
                Id = r.Id,
                Index = index,
                OriginalDossierNodeId = dossierNodeId,
                OriginalF2CaseNumber = f2CaseNumber,
                PDF_Document = pdf_doc,
                Name = pdf_doc.Name,
                IsIncluded = r.IsIncluded,
                Comment = r.Comment,
                OriginalRequisition_Id = r.OriginalRequisition_Id,
                OriginalItemAlteredSinceAddedToPublicDisclosure = requisition == null || requisition.LastUpdatedDateTime != r.LastUpdated,
                PDFAlteredSinceAddedToPublicDisclosure = pdf_doc.Version > 1,
                History = r.History
            };
        }

        /// <summary>
        /// Mirrors the requisition conversion: the endorsement counts as altered when it is gone or
        /// its LastUpdated differs from the stored value, and the name is taken from the PDF.
        /// </summary>
        private FullPublicDisclosureEndorsementDTO FromPublicDisclosureEndorsementToDTO(PublicDisclosureEndorsement e, long dossierNodeId, string f2CaseNumber, int index)
        {

            var endorsement = new EndorsementHandler().Get(e.OriginalEndorsement_Id);
            Document pdf_doc = DocHandler.GetDocumentInfo(e.PDF_NodeId, -1, CurrentUserInfo, false, "You do not have access to this document", false);

            return new FullPublicDisclosureEndorsementDTO
            {
                Id = e.Id,
                Index = index,
                OriginalDossierNodeId = dossierNodeId,
                OriginalF2CaseNumber = f2CaseNumber,
                PDF_Document = pdf_doc,
                Name = pdf_doc.Name,
                IsIncluded = e.IsIncluded,
                Comment = e.Comment,
                OriginalEndorsement_Id = e.OriginalEndorsement_Id,
                OriginalItemAlteredSinceAddedToPublicDisclosure = endorsement == null || endorsement.LastUpdated != e.LastUpdated,
                PDFAlteredSinceAddedToPublicDisclosure = pdf_doc.Version > 1,
                History = e.History
            };
        }

        /// <summary>
        /// Each handler is called once for all dossier ids instead of once per dossier. The shared
        /// lists are then passed to the per-dossier conversion, which picks out its own items.
        /// </summary>
        private List<FullPublicDisclosureDossierDTO> GetPublicDisclosureDossiersDTO(long publicDisclosureId, bool removeUnwantedContent)
        {
            List<FullPublicDisclosureDossierDTO> dossiers = new();
            var pd_dossiers = PublicDisclosureDossierHandler.GetDossiersForPublicDisclosureId(publicDisclosureId);
            var dossierIds = pd_dossiers.Select(d => d.Id).ToList();
            var documentsForPublicDisclosure = PublicDisclosureDocumentHandler.GetDocumentsForPublicDisclosure(dossierIds);
            var requisitionsForPublicDisclosure = PublicDisclosureRequisitionHandler.GetRequisitionsForPublicDisclosure(dossierIds);
            var endorsementsForPublicDisclosure = PublicDisclosureEndorsementHandler.GetEndorsementsForPublicDisclosure(dossierIds);
            // One lookup covers every document's original and PDF nodes across all dossiers.
            List<PrivaVia.Product.F2.Common.Document> documentInfosFromPDDocumentsAll = GetDocumentInfosFromPDDocuments(documentsForPublicDisclosure);
            Dictionary<long, long?> dossierDocumentNumbersForMotherDocs = new();
            // For each distinct document that others are duplicates of, this finds the dossier
            // holding it and records that dossier's DocumentNumber, or null when the dossier or
            // its parsed Dossier is absent. For example, if documents 7 and 9 both have
            // DuplicateOf 3, the loop runs once for id 3.
            foreach (long motherDocumentId in documentsForPublicDisclosure.Where(d => d.DuplicateOf != null).Select(d => d.DuplicateOf.Value).Distinct())
            {
                var motherdoc = documentsForPublicDisclosure.FirstOrDefault(d => d.Id == motherDocumentId);
                var dossierCorrespondingToTheMotherDoc = pd_dossiers.FirstOrDefault(dos => dos.Id == motherdoc.PublicDisclosureDossier_Id);
                dossierDocumentNumbersForMotherDocs[motherDocumentId] = dossierCorrespondingToTheMotherDoc?.Dossier?.DocumentNumber;
            }

            // The party search runs only when there is at least one user id; otherwise an empty
            // list is used.
            var userIdsThatAddedStuffToPD = pd_dossiers.Select(d => d.AddedToPublicDisclosureBy_UserId).Distinct().ToList();
            var PrivaViaUsers = userIdsThatAddedStuffToPD?.Any() != true
                ? new List<EsdhParty>()
                : EsdhPartyHandler.Search(new EsdhPartySearchArguments { PartyDocIds = userIdsThatAddedStuffToPD }, null, CurrentUserInfo);

            foreach (var dossier in pd_dossiers)
            {
                var fullPDDossier = FromPublicDisclosureDossierToDTO(dossier, documentInfosFromPDDocumentsAll, PrivaViaUsers, documentsForPublicDisclosure, requisitionsForPublicDisclosure, endorsementsForPublicDisclosure, removeUnwantedContent, dossierDocumentNumbersForMotherDocs);
                // Null results from the dossier conversion are dropped, so the returned list can
                // be shorter than pd_dossiers.
                if (fullPDDossier != null)
                    dossiers.Add(fullPDDossier);
            }

            return dossiers;
        }

        private List<DocHandler.DocumentWithContent> GetDocumentWithExtraInfoFromIds(List<long> ids, string columnName, bool includeDossierAndCaseInfo, bool ignoreDeletedDocuments = false)
        {
            if (ids == null || !ids.Any())
                return new List<DocHandler.DocumentWithContent>();

            string idListXml, xml_var, idListXmlAsVariable;
            // Produces the XML form of the ids and the SQL fragment that reads them; xml_var is
            // placed inside the IN clause.
            PrivaVia.Database.Utility.GenerateIdListAsXML(ids, "idList", "@idXMLHandle", "@idsAsXml", 1000,
                out idListXml, out xml_var, out idListXmlAsVariable);

            // Extra parameters
            var whereClause = columnName + " in (" + xml_var + ") and active=1";
            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@idsAsXml", SqlDbType.Xml) { Value = idListXmlAsVariable });


            // Fetch list of Documents
            var documents = DocHandler.GetDocumentsByWhereClause(whereClause, parameters,
                false, true, CurrentUserInfo, false, true,
                idListXml, includeDossierAndCaseInfo, includeDossierAndCaseInfo);

            // Deleted documents are filtered in memory after the fetch, so the query itself still
            // returns them.
            if (ignoreDeletedDocuments)
                return documents.Where(document => !document.Document.Deleted).ToList();
            else
                return documents;
        }

        /// <summary>
        /// Same lookup without dossier and case info, keeping only the Document part of each
        /// result.
        /// </summary>
        private List<Document> GetDocumentInfosFromIds(List<long> ids, string columnName, bool ignoreDeletedDocuments = false) =>
            GetDocumentWithExtraInfoFromIds(ids, columnName, false, ignoreDeletedDocuments).Select(d => d.Document).ToList();

        /// <summary>
        /// Gets the available documents from the F2
        /// </summary>
        /// <returns></returns>
        public List<Document> GetDocumentInfosFromPDDocuments(List<PublicDisclosureDocument> pddocuments)
        {
            List<Document> availableDocs = new List<Document>();

            // Null entries are skipped; if every entry is null, or the list is empty, no query
            // runs and an empty list is returned.
            if (pddocuments.Any(oD => oD != null))
            {
                // The id list holds all original node ids followed by all PDF node ids, so a
                // single query returns both kinds. A document whose PDF is also its original would
                // appear twice in the ids.
                var ids = pddocuments.Where(oD => oD != null).Select(origDoc => origDoc.OriginalDocument_NodeId).ToList();
                ids.AddRange(pddocuments.Where(oD => oD != null).Select(origDoc => origDoc.PDF_NodeId));
                availableDocs = GetDocumentInfosFromIds(ids, "d.nodeId");
            }

            return availableDocs;
        }

        /// <summary>
        /// Populates all dossiers in the list of dossiers with documents, requisitions and endorsements from the corresponding lists.
        /// Modifies the dossier objects in the original list.
        /// </summary>
        /// <param name="dossiers"></param>
        /// <param name="documents"></param>
        /// <param name="requisitions"></param>
        /// <param name="endorsements"></param>
        private void PopulateDossierItems(List<PublicDisclosureDossier> dossiers, List<PublicDisclosureDocument> documents, List<PublicDisclosureRequisition> requisitions, List<PublicDisclosureEndorsement> endorsements)
        {
            // Each dossier gets new lists filtered by PublicDisclosureDossier_Id, replacing any
            // lists it held before. Items whose dossier id matches no dossier in the list are
            // attached nowhere. Every list is scanned once per dossier.
            foreach (var dossier in dossiers)
            {
                dossier.Documents = documents.Where(doc => doc.PublicDisclosureDossier_Id == dossier.Id).ToList();
                dossier.Requisitions = requisitions.Where(doc => doc.PublicDisclosureDossier_Id == dossier.Id).ToList();
                dossier.Endorsements = endorsements.Where(doc => doc.PublicDisclosureDossier_Id == dossier.Id).ToList();
            }
        }
    }
}
