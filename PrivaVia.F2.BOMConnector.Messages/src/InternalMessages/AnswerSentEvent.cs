/*
 * Event describing a sent answer: title, sent date, sender party number, optional status and
 * case-worker updates, case and matter node ids, BOM case id, response id and dossier text.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class AnswerSentEvent
    {
        public string Title { get; set; }
        public DateTime SentDate { get; set; }
        public int SenderPartyNo { get; set; }
        /// <summary>
        /// Flag grouped with Status, Phase, Initiative and Deadline, mirroring BOMSendSvarRequest.
        /// </summary>
        public Boolean StatusUpdated { get; set; }
        public string Status { get; set; }
        public string Phase { get; set; }
        public string Initiative { get; set; }
        public DateTime? Deadline { get; set; }
        public Boolean CaseWorkerUpdated { get; set; }
        public string CaseWorkerName { get; set; }
        public string CaseWorkerEMail { get; set; }
        public string CaseWorkerPhoneNumber { get; set; }
        public long CaseNodeId { get; set; }
        public long MatterNodeId { get; set; }
        public string BOMSagID { get; set; }
        public Guid ResponseId { get; set; }
        public string DossierText { get; set; }
    }
}
