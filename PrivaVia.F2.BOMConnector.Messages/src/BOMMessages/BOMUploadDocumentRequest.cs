/*
 * Request pairing an F2 document URL and content type with a target matter node id, CVR, BOM case
 * and document ids, plus BOM security tokens.
 */
using PrivaVia.F2.BOMConnector.Messages.Data;

namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMUploadDocumentRequest
    {
        public long MatterNodeId { get; set; }
        public string CVR { get; set; }
        public string BOMSagId { get; set; }
        public string BOMDocumentId { get; set; }

        public string F2DocumentUrl { get; set; }
        public string F2ContentType { get; set; }

        public BOMSecurityToken[] BOMSecurityTokens { get; set; }
    }
}
