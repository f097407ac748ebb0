/*
 * Event for a removed answer. Unlike the accepted and answered events, it has no dossier node or
 * date: only identity, tokens, URL and version.
 */
namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public class DistributedRequisitionAnswerRemovedEvent : DistributedRequisitionEvent
    {
        public long RequisitionId { get; set; }
        public string Title { get; set; }
        public string AuthorizationToken { get; set; }
        public string DischargeToken { get; set; }
        public string RemoteRequisitionUrl { get; set; }
        public int UpdateVersion { get; set; }
    }
}
