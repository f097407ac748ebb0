/*
 * Event for an accepted requisition. It identifies the requisition and its dossier node, records
 * the acceptance time, and carries the two tokens, the remote URL and the update version.
 */
using System;

namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public class DistributedRequisitionAcceptedEvent : DistributedRequisitionEvent
    {
        public long RequisitionId { get; set; }
        public string Title { get; set; }
        public long DossierNodeId { get; set; }
        public DateTime AcceptedDate { get; set; }
        public string AuthorizationToken { get; set; }
        public string DischargeToken { get; set; }
        public string RemoteRequisitionUrl { get; set; }
        public int UpdateVersion { get; set; }
    }
}
