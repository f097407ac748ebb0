/*
 * Carries a requisition id together with a full DistributedRequisition snapshot; no behaviour.
 */
namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public class DistributedRequisitionAcceptedCompleteEvent {
        public long RequisitionId { get; set; }
        public DistributedRequisition Requisition { get; set; }
    }
}
