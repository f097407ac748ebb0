/*
 * Arguments for locking a node under a lock id for a given user; lockSubnodes defaults to true, so
 * leaving it out sets LockSubnodes to true.
 */
namespace PrivaVia.Product.F2.Common.NodeLock
{
    public class LockNodeArgs
    {
        public long NodeId { get; set; }

        public int LockId { get; set; }

        public EsdhUserInfo UserInfo { get; set; }

        public bool LockSubnodes { get; set; }

        private LockNodeArgs()
        { }

        public LockNodeArgs(long nodeId, int lockId, EsdhUserInfo userInfo, bool lockSubnodes = true)
        {
            NodeId = nodeId;
            LockId = lockId;
            UserInfo = userInfo;
            LockSubnodes = lockSubnodes;
        }
    }
}
