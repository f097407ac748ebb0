/*
 * Stands alone, with no event base; it holds remote endpoint fields and a local feature set
 * version.
 */
namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public class FeatureSetMissingEvent
    {
        public string RemoteF2RestBaseUrl { get; set; }
        public string RemoteClientId { get; set; }
        public string RemoteClientSecret { get; set; }
        public int LocalFeatureSetVersion { get; set; }
    }
}
