/*
 * Event for an answered requisition. It carries both the requisition's DossierNodeId and a
 * separate AnswerDossierNodeId, plus the send time, tokens, remote URL and update version.
 */
using System;

namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public class DistributedRequisitionAnsweredEvent : DistributedRequisitionEvent
    {
        public long RequisitionId { get; set; }
        public string RequisitionTitle { get; set; }
        public long DossierNodeId { get; set; }
        public long AnswerDossierNodeId { get; set; }
        public DateTime AnswerSentDate { get; set; }
        public string AuthorizationToken { get; set; }
        public string DischargeToken { get; set; }
        public string RemoteRequisitionUrl { get; set; }
        public int UpdateVersion { get; set; }
    }
}
