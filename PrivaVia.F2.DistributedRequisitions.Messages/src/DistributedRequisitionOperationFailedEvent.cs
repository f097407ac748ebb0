namespace PrivaVia.F2.DistributedRequisitions.Messages {
    /// <summary>
    /// Indicates that an operation on a DistributedRequisition failed with an exception. (Not business error, these are reported
    /// with DistributedRequisitionOperationInvalidEvent)
    /// </summary>
    public class DistributedRequisitionOperationFailedEvent {
        /// <summary>
        /// Fields are the same as the invalid event's, but no requisition body is carried.
        /// </summary>
        public long RequisitionId { get; set; }        
        public string ErrorMessage { get; set; }
        public string Operation { get; set; }
        /// <summary>
        /// Null when no staff member drove the operation.
        /// </summary>
        public int? ActingUserStaffId { get; set; }
    }
}
