/*
 * Holds a requisition id and a whole DistributedRequisition snapshot, with no logic.
 */
namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public class DistributedRequisitionAnsweredCompleteEvent {
        public long RequisitionId { get; set; }
        public DistributedRequisition Requisition { get; set; }
    }
}
