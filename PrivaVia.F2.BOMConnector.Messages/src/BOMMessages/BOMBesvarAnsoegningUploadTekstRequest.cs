/*
 * Request to upload text for a matter, addressed by matter node id, municipality CVR and BOM case
 * and document ids, plus an array of BOMSecurityToken values.
 */
using PrivaVia.F2.BOMConnector.Messages.Data;

namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMBesvarAnsoegningUploadTekstRequest
    {
        public long MatterNodeId { get; set; }
        public string Text { get; set; }
        public string KommuneCvr { get; set; }
        public string BOMSagId { get; set; }
        public string BOMDocumentId { get; set; }

        public BOMSecurityToken[] BOMSecurityTokens { get; set; }
    }
}
