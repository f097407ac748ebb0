/*
 * Event for an executed requisition. It mirrors the accepted event, but carries the execution
 * time, the executing Party and its comment in place of the acceptance date.
 */
using System;

namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public class DistributedRequisitionExecutedEvent : DistributedRequisitionEvent
    {
        public long RequisitionId { get; set; }
        public string Title { get; set; }
        public long DossierNodeId { get; set; }
        public DateTime ExecutedDate { get; set; }
        public Party Executor { get; set; }
        public string ExecutedComment { get; set; }
        public string AuthorizationToken { get; set; }
        public string DischargeToken { get; set; }
        public string RemoteRequisitionUrl { get; set; }
        public int UpdateVersion { get; set; }
    }
}
