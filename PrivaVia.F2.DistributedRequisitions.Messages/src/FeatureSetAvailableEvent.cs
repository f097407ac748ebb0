namespace PrivaVia.F2.DistributedRequisitions.Messages {
    /// <summary>
    /// Broadcast that a F2 node exposes the F2DistributedRequisition feature with the given version.
    /// </summary>
    public class FeatureSetAvailableEvent {
        public string AuthorityName { get; set; }
        public string F2RestBaseUrl { get; set; }
        public int FeatureVersion { get; set; }
        /// <summary>
        /// A node can announce the feature while still refusing incoming requisitions.
        /// </summary>
        public bool AcceptsRequisitions { get; set; }
    }
}
