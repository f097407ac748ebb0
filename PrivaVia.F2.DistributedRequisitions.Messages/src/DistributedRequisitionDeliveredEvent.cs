/*
 * Carries a requisition id with a URL and an authorization token, but no requisition snapshot.
 */
namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public class DistributedRequisitionDeliveredEvent {
        public long RequisitionId { get; set; }
        public string Url { get; set; }
        public string AuthorizationToken { get; set; }
    }
}
