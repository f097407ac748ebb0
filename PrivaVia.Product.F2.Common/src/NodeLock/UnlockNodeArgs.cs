namespace PrivaVia.Product.F2.Common.NodeLock
{
    public class UnlockNodeArgs
    {
        public long NodeId { get; set; }

        /// <summary>
        /// If true then all existing sublocks will be removed as well.
        /// </summary>
        public bool UnlockSubnodes { get; set; }

        /// <summary>
        /// Sublocks are removed too unless the caller passes false.
        /// </summary>
        public UnlockNodeArgs(long nodeId, bool unlockSubnodes = true)
        {
            NodeId = nodeId;
            UnlockSubnodes = unlockSubnodes;
        }
    }
}
