/*
 * Request to send an answer on a BOM case: case and response ids, matter node id, title and
 * body-text URL, optional status and case-worker updates, a sent date and a document list.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMSendSvarRequest
    {
        public string BOMSagId { get; set; }
        public Guid ResponseId { get; set; }
        public long MatterNodeId { get; set; }
        public string Title { get; set; }
        public string BOMBodyTextDocumentUrl { get; set; }

        /// <summary>
        /// Flag grouped with the Status, Phase, Initiative and Deadline fields below;
        /// CaseWorkerUpdated is grouped the same way with the case-worker fields.
        /// </summary>
        public bool StatusUpdated { get; set; }
        public string Status { get; set; }
        public string Phase { get; set; }
        public string Initiative { get; set; }
        public DateTime? Deadline { get; set; }
        public Boolean CaseWorkerUpdated { get; set; }
        public string CaseWorkerName { get; set; }
        public string CaseWorkerEMail { get; set; }
        public string CaseWorkerPhoneNumber { get; set; }

        public DateTime SentDate { get; set; }

        public Document[] Documents { get; set; }
        /// <summary>
        /// Nested per-document entry carrying an id, title and description, further text fields, a
        /// MIME type and a BOM document URL.
        /// </summary>
        public class Document
        {
            public string Id { get; set; }
            public string BrugervendtNoegleTekst { get; set; }
            public string Titel { get; set; }
            public string Beskrivelse { get; set; }
            public string VariantTekst { get; set; }
            public string MimeTypeTekst { get; set; }
            public string BOMDocumentUrl { get; set; }
        }
    }

    
}
