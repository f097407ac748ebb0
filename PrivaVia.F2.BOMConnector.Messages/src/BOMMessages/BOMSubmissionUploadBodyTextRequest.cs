/*
 * Request to upload the body text of an application, identified by AnsoegningId, municipality CVR
 * and BOM case and document ids.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMSubmissionUploadBodyTextRequest
    {
        public Guid AnsoegningId { get; set; }
        public string Text { get; set; }
        public string KommuneCvr { get; set; }
        public string BOMSagId { get; set; }
        public string BOMDocumentId { get; set; }
    }
}
