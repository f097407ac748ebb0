/*
 * Pairs a requisition id with a complete DistributedRequisition snapshot; it holds data only.
 */
namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public class DistributedRequisitionAnswerRemovedCompleteEvent {
        public long RequisitionId { get; set; }
        public DistributedRequisition Requisition { get; set; }
    }
}
