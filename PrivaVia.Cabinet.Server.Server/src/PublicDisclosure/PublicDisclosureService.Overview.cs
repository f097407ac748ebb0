/*
 * Builds overview and detail data for public disclosures. For a requisition or an endorsement, it
 * follows the links from that item to disclosure dossiers, then to disclosures, then to cases, and
 * turns each matched case into an overview row. It also finds a disclosure's latest modification
 * time and assembles the full disclosure DTO, where unset stored settings fall back to application
 * settings. Single dossiers are converted to DTOs with ignored content filtered out and entries
 * numbered in sequence. Dossier html is rendered with the disclosure's own template placed in the
 * shared CustomTemplate field and restored afterwards.
 */
using System.IO.Compression;
using System.Net.Mail;
using PrivaVia;
using PrivaVia.CMail;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.IgnoreFilter;
using PrivaVia.Cabinet.Server.Server.PublicDisclosure;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Configuration;
using PrivaVia.F2.SelfService;
using PrivaVia.F2.SignalRMessages;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Utility;
using Castle.Windsor;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Document = PrivaVia.Product.F2.Common.Document;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure;

public partial class PublicDisclosureService
{
    #region Dossier handling

    #region GetPublicDisclosureDossiersForRequisitionOverview

    public List<FullPublicDisclosureOverviewDTO> GetPublicDisclosureOverviewForRequisition(GetPublicDisclosureOverviewForRequisitionArgs args)
    {
        // The license check runs before any data is read.
        VerifyLicense();
        //1. Get requisitions
        var requisitions = PublicDisclosureRequisitionHandler.GetPublicDisclosureDossiersForRequisition(args.Requisition_Id);
        //2. Get dossiers from requisitions
        var pdDossiers = PublicDisclosureDossierHandler.GetPublicDisclosuresForDossiers(requisitions.Select(d => d.PublicDisclosureDossier_Id).ToList());
        // Each dossier keeps only the requisition links that point at it, so the later merge per
        // disclosure sees only links for this requisition.
        foreach (var pddossier in pdDossiers)
        {
            //Set valid requisitions to dossier link
            pddossier.Requisitions = requisitions.Where(req => req.PublicDisclosureDossier_Id == pddossier.Id).ToList();
        }

        // 3. Get public disclosures from dossiers
        var pds = PublicDisclosureHandler.GetPublicDisclosuresForIds(pdDossiers.Select(pdd => pdd.PublicDisclosure_Id).ToList());
        foreach (var pd in pds)
        {
            // The list is replaced rather than appended to, so it holds only the links gathered in
            // this call. For example, disclosure 7 with dossier A (two links) and dossier B (one
            // link) ends up with three requisitions.
            pd.Requisitions = new List<PublicDisclosureRequisition>();
            foreach (var d in pdDossiers.Where(d => d.PublicDisclosure_Id == pd.Id).ToList())
            {
                pd.Requisitions.AddRange(d.Requisitions);
            }
        }
        
        //4. Get valid public disclosure cases
        var validCaseNodeIds = pds.Select(p => p.Case_NodeId).ToList();
        // All cases are read in one query by node id. The output order still follows the
        // disclosure list, because the loop below walks the disclosures and not the cases.
        var cases = CaseHandler.ReadFromIds(validCaseNodeIds, OrderBy: "F2Case.NodeId");

        var casesAndPD = new List<Tuple<F2Case, PublicDisclosure, PublicDisclosureDossierItem>>();
        foreach (var pd in pds)
        {
            // A disclosure whose case is not among the cases returned is left out of the result.
            var c = cases.FirstOrDefault(c => c.NodeId == pd.Case_NodeId);
            if (c != null)
                casesAndPD.Add(new Tuple<F2Case, PublicDisclosure, PublicDisclosureDossierItem>(c, pd, pd.Requisitions.FirstOrDefault(d => d.OriginalRequisition_Id == args.Requisition_Id)));
        }

        //6. Fill result
        return casesAndPD.Select(cPd => ToOverviewDTO(cPd)).ToList();
    }

    public List<FullPublicDisclosureOverviewDTO> GetPublicDisclosureOverviewForEndorsement(GetPublicDisclosureOverviewForEndorsementArgs args)
    {
        // Same pipeline as the requisition overview, with endorsement links in place of
        // requisition links.
        VerifyLicense();
        //1. Get endorsements
        var endorsements = PublicDisclosureEndorsementHandler.GetPublicDisclosureDossiersForEndorsement(args.Endorsement_Id);
        //2. Get dossiers from endorsements
        var pdDossiers = PublicDisclosureDossierHandler.GetPublicDisclosuresForDossiers(endorsements.Select(d => d.PublicDisclosureDossier_Id).ToList());
        // Each dossier keeps only the endorsement links that point at it.
        foreach (var pddossier in pdDossiers)
        {
            //Set valid endorsements to dossier link
            pddossier.Endorsements = endorsements.Where(req => req.PublicDisclosureDossier_Id == pddossier.Id).ToList();
        }

        // 3. Get public disclosures from dossiers
        var pds = PublicDisclosureHandler.GetPublicDisclosuresForIds(pdDossiers.Select(pdd => pdd.PublicDisclosure_Id).ToList());
        foreach (var pd in pds)
        {
            // Replaced, not appended to, so only this call's endorsement links are merged across
            // the disclosure's dossiers.
            pd.Endorsements = new List<PublicDisclosureEndorsement>();
            foreach (var d in pdDossiers.Where(d => d.PublicDisclosure_Id == pd.Id).ToList())
            {
                pd.Endorsements.AddRange(d.Endorsements);
            }
        }
        
        //4. Get valid public disclosure cases
        var validCaseNodeIds = pds.Select(p => p.Case_NodeId).ToList();
        // One query for all cases, ordered by node id. Row order follows the disclosure list.
        var cases = CaseHandler.ReadFromIds(validCaseNodeIds, OrderBy: "F2Case.NodeId");

        var casesAndPD = new List<Tuple<F2Case, PublicDisclosure, PublicDisclosureDossierItem>>();
        foreach (var pd in pds)
        {
            var c = cases.FirstOrDefault(c => c.NodeId == pd.Case_NodeId);
            // Disclosures without a returned case are skipped. The third item is the first
            // endorsement link whose OriginalEndorsement_Id matches the requested endorsement.
            if (c != null)
                casesAndPD.Add(new Tuple<F2Case, PublicDisclosure, PublicDisclosureDossierItem>(c, pd, pd.Endorsements.FirstOrDefault(e => e.OriginalEndorsement_Id == args.Endorsement_Id)));
        }

        //6. Fill result
        return casesAndPD.Select(cPd => ToOverviewDTO(cPd)).ToList();
    }


    #endregion GetPublicDisclosureDossiersForRequisitionOverview

    #endregion Dossier handling

    /// <summary>
    /// Overload chosen when the third tuple item is a PublicDisclosureDossier. Title and case
    /// number come from the case, the node id and finish date from the disclosure, and the
    /// inclusion status and comment from the dossier.
    /// </summary>
    private FullPublicDisclosureOverviewDTO ToOverviewDTO(Tuple<F2Case, PublicDisclosure, PublicDisclosureDossier> cPds)
    {
        return new FullPublicDisclosureOverviewDTO
        {
            CaseNodeId = cPds.Item2.Case_NodeId,
            Title = cPds.Item1.Title,
            F2CaseNumber = cPds.Item1.F2CaseNumber,
            Finished = cPds.Item2.Finished,
            FinalInclusionStatus = cPds.Item3.FinalInclusionStatus,
            Remark = cPds.Item3.Comment
        };
    }
    
        /// <summary>
        /// Overload used by both overview methods, selected by the PublicDisclosureDossierItem
        /// tuple type. The fields map the same way as in the dossier overload.
        /// </summary>
        private FullPublicDisclosureOverviewDTO ToOverviewDTO(Tuple<F2Case, PublicDisclosure, PublicDisclosureDossierItem> cPds)
    {
        return new FullPublicDisclosureOverviewDTO
        {
            CaseNodeId = cPds.Item2.Case_NodeId,
            Title = cPds.Item1.Title,
            F2CaseNumber = cPds.Item1.F2CaseNumber,
            Finished = cPds.Item2.Finished,
            FinalInclusionStatus = cPds.Item3.FinalInclusionStatus,
            Remark = cPds.Item3.Comment
        };
    }


    #region PublicDisclosureOverview

    public DateTime GetLastModified(GetFullPublicDisclosureArgs args)
    {
        // The license check runs before any data is read.
        VerifyLicense();

        var publicDisclosure = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
        // A missing disclosure is logged and raised as MissingResourceException, unlike
        // GetFullPublicDisclosure, which returns null in this case.
        if (publicDisclosure == null)
        {
            Logger.Error($"Could not find public disclosure from CaseNodeId: {args.CaseNodeId}");
            throw new MissingResourceException(_("Could not find public disclosure."), typeof(PublicDisclosure));
        }

        var c = CaseHandler.GetLastUpdated(args.CaseNodeId);
        // Returns the later of the two timestamps. For example, disclosure 10:00 and case 11:30
        // gives 11:30. When the case has no last-updated value, the disclosure time is returned.
        return c == null ? publicDisclosure.LastUpdated : (publicDisclosure.LastUpdated > c.Value ? publicDisclosure.LastUpdated : c.Value);
    }

    public FullPublicDisclosureDTO GetFullPublicDisclosure(GetFullPublicDisclosureArgs args)
    {
        VerifyLicense();
        // A case that cannot be read is reported as access denied.
        var c = CaseHandler.Read(args.CaseNodeId, false);
        if (c == null)
            throw new AccessDeniedException(_("You do not have access to the case."));

        var pd = PublicDisclosureHandler.GetFromCaseNodeId(args.CaseNodeId);
        // A case without a disclosure is not an error here; callers get null.
        if (pd == null)
            return null;
        
        // Current PDF documents count toward whether the active disclosure dossier is reported as
        // existing.
        var pdpddoc = CurrentPublicDisclosurePDFDocumentHandler.GetPublicDisclosurePDFDocuments(pd.Id);

        // The active dossier is flagged as existing only when a node id is set and at least one
        // current PDF document is present. Each nullable stored setting falls back to its
        // application setting, and an empty or whitespace title falls back to a localized default.
        var result = new FullPublicDisclosureDTO()
        {
            CaseNodeId = pd.Case_NodeId,
            ActivePublicDisclosureDossierExisits = pd.ActiveDossier_NodeId != null && pdpddoc.Count > 0,
            ActivePublicDisclosureDossierNodeId = pd.ActiveDossier_NodeId,
            ActivePublicDisclosureDossierTitle = pd.ActiveDossier_Title,
            IsPersonalDataDisclosure = pd.IsPersonalDataDisclosure,
            CreateNewDossierForPublicDisclosure = pd.CreateNewDossierForPublicDisclosure ?? PublicDisclosureAppSettings.CreateNewDossierForPublicDisclosure,
            RemoveUnwantedContent = pd.RemoveUnwantedContent ?? PublicDisclosureAppSettings.RemoveUnwantedFilesCheckBoxIsChecked,
            IncludedContent = pd.IncludedContent ?? PublicDisclosureAppSettings.PDFContentToInclude,
            SortDirection = pd.SortDirection ?? PublicDisclosureAppSettings.SortDirection,
            SortProperty = pd.SortProperty ?? PublicDisclosureAppSettings.SortProperty,
            SeperateCases = pd.SeperateCases ?? PublicDisclosureAppSettings.SeperateCasesIsChecked,
            RemoveDuplicateDocuments = pd.RemoveDuplicateDocuments ?? PublicDisclosureAppSettings.RemoveDuplicateDocumentsIsChecked,
            Template = pd.Template,
            DossiersTitle = string.IsNullOrWhiteSpace(pd.DossierTitle) ? _("Public disclosure report title") : pd.DossierTitle,
            WriteAccessToCase = c.UserHasWriteAccess,
            LastUpdated = pd.LastUpdated,
            LastUpdatedBy = EsdhPartyHandler.GetPartyFromPartyRegistry(pd.LastUpdatedBy_UserId, CurrentUserInfo),
            LastModified = pd.LastUpdated > c.LastUpdated ? pd.LastUpdated : c.LastUpdated,
            FinishDate = pd.Finished,
            CanEditCase = c.CanEditCaseMetadataWithResult(),
        };
        // Runs after the DTO is built because it needs the resolved RemoveUnwantedContent value,
        // including the application-setting fallback.
        result.Dossiers = GetPublicDisclosureDossiersDTO(pd.Id, result.RemoveUnwantedContent);

        return result;
    }

    #region Helper methods

    private FullPublicDisclosureDossierDTO FromPublicDisclosureDossierToDTO(PublicDisclosureDossier d, List<Document> docInfos, List<EsdhParty> addedToPDUsers, List<PublicDisclosureDocument> documents, List<PublicDisclosureRequisition> requsitions, List<PublicDisclosureEndorsement> endorsements, bool removeUnwantedContent, Dictionary<long, long?> dossierDocumentNumbersForMotherDocs)
    {
        // Uses the dossier already loaded on the link when present, otherwise reads it by node id.
        var dossier = d.Dossier ?? F2DossierHandler.Read(d.Dossier_NodeId, false); // From DB or access ok if not present in Dossiers
        // Filtering by dossier title applies only when content removal is on, the dossier was
        // found and ignore filters exist. An ignored dossier yields null, so callers must skip
        // null results.
        if (removeUnwantedContent && dossier != null && ignoreFilters != null)
        {
            var isIgnoredDossier = ignoreFilters.IsDossierIgnored(dossier.Title);
            // Don't show the dossier if it is ignored in the application settings and we want to strip ignored content
            if (isIgnoredDossier)
            {
                return null;
            }
        }

        var dDTO = new FullPublicDisclosureDossierDTO()
        {
            Id = d.Id,
            DossierNodeId = d.Dossier_NodeId,
            OriginalF2CaseNumber = d.F2CaseNumber,
            Dossier = dossier,
            AddedToPublicDisclosure = d.AddedToPublicDisclosure,
            AddedToPublicDisclosureBy = addedToPDUsers.FirstOrDefault(u => u.Id == d.AddedToPublicDisclosureBy_UserId),
            IsIncluded = d.IsIncluded,
            Comment = d.Comment,
            History = d.History,
        };

        // Excluded dossiers keep their metadata, comment and history but get no documents,
        // requisitions or endorsements.
        if (!d.IsIncluded)
            return dDTO; // Without documents

        // add documents 
        var no = 1;
        // One counter numbers documents, then requisitions, then endorsements. Only documents that
        // survive filtering consume a number. For example, three documents with one filtered out
        // get 1 and 2, two requisitions get 3 and 4, and one endorsement gets 5.
        foreach (var doc in documents.Where(x => x.PublicDisclosureDossier_Id == d.Id))
        {
            var documentDTO = FromPublicDisclosureDocumentToDTO(doc,
                docInfos.FirstOrDefault(i => i.NodeId == doc.OriginalDocument_NodeId),
                docInfos.FirstOrDefault(i => i.NodeId == doc.PDF_NodeId),
                d.Dossier_NodeId,
                d.F2CaseNumber,
                no,
                removeUnwantedContent, dossierDocumentNumbersForMotherDocs);

            // DocumentDTO can be null if it's considered unwanted content
            if (documentDTO != null)
            {
                // The document is added and the number advanced only when the converter returned a
                // DTO.
                dDTO.Documents.Add(documentDTO);
                no++;
            }
        }

        // Requisitions are added unless content removal is on and the filters mark requisitions as
        // ignored.
        if (!removeUnwantedContent || ignoreFilters == null || !ignoreFilters.AreRequisitionsIgnored())
        {
            // add requisitions
            foreach (var req in requsitions.Where(r => r.PublicDisclosureDossier_Id == d.Id))
            {
                // Note: Not processing documents in requisitions! e.g. to find one of the requistions with lastupdated==null
                dDTO.Requisitions.Add(FromPublicDisclosureRequisitionToDTO(req, d.Dossier_NodeId, d.F2CaseNumber, no));
                // Requisition numbers continue directly after the last kept document.
                no++;
            }
        }

        // Endorsements follow the same rule as requisitions, using the endorsement ignore setting.
        if (!removeUnwantedContent || ignoreFilters == null || !ignoreFilters.AreEndorsementsIgnored())
        {
            // add endorsements
            foreach (var endorsement in endorsements.Where(r => r.PublicDisclosureDossier_Id == d.Id))
            {
                dDTO.Endorsements.Add(FromPublicDisclosureEndorsementToDTO(endorsement, d.Dossier_NodeId, d.F2CaseNumber, no));
                // Endorsement numbers continue after the requisitions.
                no++;
            }
        }

        return dDTO;
    }

    #endregion Helper methods

    #endregion PublicDisclosureOverview

    #region PublicDisclosurePDF

    /// <summary>
    /// Returns the inclusion pdf html for a given public disclosure dossier id. Including all case html.
    /// </summary>
    public string GetPublicDisclosureDossierHtml(GetPublicDisclosureDossierHtmlArgs args)
    {
        // The dossier is loaded first because its PublicDisclosure_Id locates the disclosure.
        // Index 0 expects the lookup to return that disclosure.
        var publicDisclosureDossier = PublicDisclosureDossierHandler.Get(args.PublicDisclosureDossierId);
        var publicDisclosure = PublicDisclosureHandler.GetPublicDisclosuresForIds(new List<long>() { publicDisclosureDossier.PublicDisclosure_Id })[0];
        // The current template is saved so it can be put back after rendering with the
        // disclosure's template.
        var oldCustomTemplate = this.CustomTemplate;
        this.CustomTemplate = publicDisclosure.Template;
        try
        {
            // Rendering reads the swapped-in CustomTemplate.
            return GetPublicDisclosureDossierHtmlPriv(publicDisclosureDossier);
        }
        finally
        {
            // Runs even when rendering throws, so the instance's template is always restored.
            this.CustomTemplate = oldCustomTemplate;
        }
    }
    #endregion PublicDisclosurePDF
}
