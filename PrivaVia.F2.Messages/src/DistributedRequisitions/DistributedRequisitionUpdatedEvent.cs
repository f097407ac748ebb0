/*
 * Carries the whole requisition, two tokens and a remote URL; the forced-deadline and retracted
 * events inherit these unchanged.
 */
using PrivaVia.F2.Messages.DistributedRequisitions;

namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public class DistributedRequisitionUpdatedEvent : DistributedRequisitionEvent
    {
        public DistributedRequisition Requisition { get; set; }
        public string AuthorizationToken { get; set; }
        public string DischargeToken { get; set; }
        public string RemoteRequisitionUrl { get; set; }
    }
}
