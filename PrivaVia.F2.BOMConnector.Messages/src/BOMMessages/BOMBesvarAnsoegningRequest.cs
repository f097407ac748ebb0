/*
 * Request data for answering an application: its id and case id, the municipality CVR, case
 * number, optional deadline, case-worker contact details and a body-text document URL.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMBesvarAnsoegningRequest
    {
        public Guid AnsoegningId { get; set; }
        public Guid SagId { get; set; }
        public string KommuneCvr { get; set; }
        public int SubmissionNumberOnCase { get; set; }
        public string F2CaseNumber { get; set; }
        /// <summary>
        /// Null means no deadline is given.
        /// </summary>
        public DateTime? Deadline { get; set; }
        public string CaseWorkerName { get; set; }
        public string CaseWorkerEMail { get; set; }
        public string CaseWorkerPhoneNumber { get; set; }
        public string BOMBodyTextDcoumentUrl { get; set; }
        public bool HasSentFirstConfirmation { get; set; }
    }
}
