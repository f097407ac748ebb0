/*
 * Holds a lock flag for dossier documents and the editor infos, which start as an empty list.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetNonOfficeDocumentEditorsKeyResults
    {
        public bool DossierDocumentsAreLocked { get; set; }

        public List<DocumentEditorInfo> DocumentEditorInfos { get; set; }
        public GetNonOfficeDocumentEditorsKeyResults()
        {
            DocumentEditorInfos = new List<DocumentEditorInfo>();
        }
    }
}
