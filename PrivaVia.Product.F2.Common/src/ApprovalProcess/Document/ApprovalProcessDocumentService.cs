/*
 * Holds the request to set an approval dossier's document from a named template file in a
 * language, and the list of template file names.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.Document
{
    public class SetApprovalProcessDocumentFromTemplateArgs
    {
        public long DossierNodeId { get; set; }
        public string TemplateFileName { get; set; }
        public string Language { get; set; }
    }

    public class ApprovalProcessDocumentTemplatesDTO
    {
        public List<string> FileNames { get; set; }
    }
}
