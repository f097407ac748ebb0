/*
 * Carries a requisition id and a complete DistributedRequisition snapshot; it holds no logic.
 */
namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public class DistributedRequisitionReceiverAssessedCompleteEvent {
        public long RequisitionId { get; set; }
        public DistributedRequisition Requisition { get; set; }
    }
}
