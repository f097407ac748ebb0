/*
 * Bundles a requisition id with a full DistributedRequisition snapshot; it is data only.
 */
namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public class DistributedRequisitionExecutedCompleteEvent {
        public long RequisitionId { get; set; }
        public DistributedRequisition Requisition { get; set; }
    }
}
