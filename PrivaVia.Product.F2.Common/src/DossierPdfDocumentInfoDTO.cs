using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Whether one node of a dossier goes into the dossier's PDF, and whether with a header page.
    /// </summary>
    [Serializable]
    public class DossierPdfDocumentInfoDTO
    {
        public long NodeId { get; set; }
        public bool IsDossierPDFIncluded { get; set; } = true;
        public bool IsDossierPDFHeadered { get; set; }
    }
}
