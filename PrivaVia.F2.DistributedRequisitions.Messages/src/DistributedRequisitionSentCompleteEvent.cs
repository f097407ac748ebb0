/*
 * Carries a requisition id with the receiver's URL and an authorization token, but no snapshot.
 */
namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public class DistributedRequisitionSentCompleteEvent {
        public long RequisitionId { get; set; }
        public string ReceiverUrl { get; set; }
        public string AuthorizationToken { get; set; }
    }
}
