/*
 * Names the output file, the dossier node ids, the document info, and whether content goes into
 * the report PDF.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class CreateReportPdfArgs
    {
        public string Filename { get; set; }

        public List<long> DossierNodes { get; set; }

        public List<DossierPdfDocumentInfoDTO> DocumentsInfo { get; set; }

        public bool IncludeContent { get; set; }
    }
}
