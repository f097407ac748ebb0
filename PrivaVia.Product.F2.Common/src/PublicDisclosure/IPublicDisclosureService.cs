/*
 * Contract for building and maintaining public disclosures: fetching one in full or as an
 * overview, creating, copying, importing, finalizing, merging and deleting them, and including,
 * excluding or commenting on four kinds of content, namely dossiers, documents, requisitions and
 * endorsements. Most change calls return a FullPublicDisclosureDTO, so a caller gets a full
 * disclosure DTO from the change call itself.
 */
using PrivaVia.F2;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.PublicDisclosure {
    public interface IPublicDisclosureService {
        FullPublicDisclosureDTO GetFullPublicDisclosure(GetFullPublicDisclosureArgs args);
        List<FullPublicDisclosureSearchDTO> GetAllPublicDisclosuresOverview();
        /// <summary>
        /// Four overview lookups, one per content kind, each returning a list of overview DTOs for
        /// the item in its args.
        /// </summary>
        List<FullPublicDisclosureOverviewDTO> GetPublicDisclosureOverviewForDossier(GetPublicDisclosureOverviewForDossierArgs args);
        List<FullPublicDisclosureOverviewDTO> GetPublicDisclosureOverviewForDocument(GetPublicDisclosureOverviewForDocumentArgs args);
        List<FullPublicDisclosureOverviewDTO> GetPublicDisclosureOverviewForRequisition(GetPublicDisclosureOverviewForRequisitionArgs args);
        List<FullPublicDisclosureOverviewDTO> GetPublicDisclosureOverviewForEndorsement(GetPublicDisclosureOverviewForEndorsementArgs args);
        /// <summary>
        /// Takes the same args type as GetFullPublicDisclosure, so one args object serves both
        /// calls.
        /// </summary>
        DateTime GetLastModified(GetFullPublicDisclosureArgs args);

        FullPublicDisclosureDTO NewPublicDisclosure(NewPublicDisclosureArgs args);
        FullPublicDisclosureDTO NewEmptyPublicDisclosure(NewEmptyPublicDisclosureArgs args);
        FullPublicDisclosureDTO SavePublicDisclosureContentSettings(SavePublicDisclosureContentSettingsArgs args);
        FullPublicDisclosureDTO SetAsOriginalForDuplicates(SetAsOriginalForDuplicatesArgs args);
        FullPublicDisclosureDTO RemoveDuplicateDocuments(RemoveDuplicateDocumentsArgs args);
        /// <summary>
        /// Unlike the other change calls, this one returns a long rather than the full DTO.
        /// </summary>
        long AddDossiersToPublicDisclosure(AddDossiersToPublicDisclosureArgs args);
        FullPublicDisclosureDTO RemoveDossiersFromPublicDisclosure(RemoveDossiersFromPublicDisclosureArgs args);
        /// <summary>
        /// From here on, each content kind has the same trio of calls: add a comment, exclude,
        /// include.
        /// </summary>
        FullPublicDisclosureDTO AddCommentToPublicDisclosureDossier(AddCommentToPublicDisclosureDossierArgs args);
        FullPublicDisclosureDTO ExcludeDossierFromPublicDisclosure(ExcludeDossierFromPublicDisclosureArgs args);
        FullPublicDisclosureDTO IncludeDossierOnPublicDisclosure(IncludeDossierOnPublicDisclosureArgs args);
        FullPublicDisclosureDTO AddCommentToPublicDisclosureDocument(AddCommentToPublicDisclosureDocumentArgs args);
        FullPublicDisclosureDTO ExcludeDocumentFromPublicDisclosure(ExcludeDocumentFromPublicDisclosureArgs args);
        FullPublicDisclosureDTO IncludeDocumentOnPublicDisclosure(IncludeDocumentOnPublicDisclosureArgs args);
        FullPublicDisclosureDTO AddCommentToPublicDisclosureRequisition(AddCommentToPublicDisclosureRequisitionArgs args);
        FullPublicDisclosureDTO ExcludeRequisitionFromPublicDisclosure(ExcludeRequisitionFromPublicDisclosureArgs args);
        FullPublicDisclosureDTO IncludeRequisitionOnPublicDisclosure(IncludeRequisitionOnPublicDisclosureArgs args);
        FullPublicDisclosureDTO AddCommentToPublicDisclosureEndorsement(AddCommentToPublicDisclosureEndorsementArgs args);
        FullPublicDisclosureDTO ExcludeEndorsementFromPublicDisclosure(ExcludeEndorsementFromPublicDisclosureArgs args);
        FullPublicDisclosureDTO IncludeEndorsementOnPublicDisclosure(IncludeEndorsementOnPublicDisclosureArgs args);
        FullPublicDisclosureDTO FinalizePublicDisclosure(FinalizePublicDisclosureArgs args);
        FullPublicDisclosureDTO CreateNewPDFDocumentVersion(CreateNewPDFDocumentVersionArgs args);
        FullPublicDisclosureDTO CopyPublicDisclosure(CopyPublicDisclosureArgs args);
        FullPublicDisclosureDTO ImportPublicDisclosure(ImportPublicDisclosureArgs args);
        /// <summary>
        /// Both merge calls return a CreatePublicDisclosureResult; the second takes save-and-create
        /// args.
        /// </summary>
        CreatePublicDisclosureResult MergeFullPublicDisclosure(CreateFullPublicDisclosureArgs args);
        CreatePublicDisclosureResult SaveAndMergeFullPublicDisclosure(SaveAndCreateFullPublicDisclosureArgs args);
        /// <summary>
        /// Returns nothing, the only void call in this contract.
        /// </summary>
        void DeleteFullPublicDisclosure(DeleteFullPublicDisclosureArgs args);
        /// <summary>
        /// Returns HTML as a string for the dossier named in the args.
        /// </summary>
        string GetPublicDisclosureDossierHtml(GetPublicDisclosureDossierHtmlArgs args);
        /// <summary>
        /// Takes no args, like GetAllPublicDisclosuresOverview.
        /// </summary>
        List<PublicDisclosureTemplate> GetCustomTemplates();
    }
}
