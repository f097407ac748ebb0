using PrivaVia.Product.F2.Common.Documents;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    /// <summary>
    /// Settings for rendering one dossier into a PDF file.
    /// </summary>
    public class CreateF2DossierPdfArgs
    {
        /// <summary>
        /// Complete path to generated pdf. Including filename. Must be set if not <see cref="IF2PdfGenerator.IsInService"/>
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// F2 dossier to generate pdf from
        /// </summary>
        public long DossierNodeId { get; set; }

        /// <summary>
        /// Documents information, including document source which is necessary to include the correct version of the documents
        /// </summary>
        public DossierPdfDocumentInfoDTO[] DocumentsInfo { get; set; }

        /// <summary>
        /// Should the metadatapage be included in the pdf
        /// </summary>
        public bool IncludeMetaDataPage { get; set; }

        /// <summary>
        /// Should the approvalpage be included in the pdf
        /// </summary>
        public bool IncludeApprovalPage { get; set; }

        /// <summary>
        /// Should the approvalprocess be included in the pdf
        /// </summary>
        public bool IncludeApprovalProcessDocument { get; set; }
    }
}
