/*
 * Reports a rejected operation by requisition id, operation name and error message, along with the
 * requisition snapshot and an optional acting staff id.
 */
namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public class DistributedRequisitionOperationInvalidEvent {
        public long RequisitionId { get; set; }
        public DistributedRequisition Requisition { get; set; }
        public string ErrorMessage { get; set; }
        public string Operation { get; set; }
        public int? ActingUserStaffId { get; set; }
    }
}
