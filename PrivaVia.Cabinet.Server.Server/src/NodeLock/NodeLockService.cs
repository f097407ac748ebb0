/*
 * Public entry point for node locks that checks arguments for null and forwards to its own
 * NodeLockHandler and NodeLockDefinitionHandler. A lock request carries the user whose rights are
 * checked, whereas an unlock is checked against the current user.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.NodeLock;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.NodeLock
{
    public class NodeLockService
    {
        private readonly NodeLockDefinitionHandler definitionHandler;
        private readonly NodeLockHandler lockHandler;

        public NodeLockService()
        {
            definitionHandler = new NodeLockDefinitionHandler();
            lockHandler = new NodeLockHandler();
        }

        public void LockNode(LockNodeArgs args)
        {
            Condition.Requires(args).IsNotNull();

            // Rights are checked inside the handler against args.UserInfo.
            lockHandler.LockNode(args.NodeId, args.LockId, args.LockSubnodes, args.UserInfo);
        }

        public bool UnlockNode(UnlockNodeArgs args)
        {
            Condition.Requires(args).IsNotNull();

            // No user is passed on; the handler resolves the current user itself.
            return lockHandler.UnlockNode(args.NodeId, args.UnlockSubnodes);
        }

        public void AssertNotLocked(long nodeId)
        {
            lockHandler.AssertNotLocked(nodeId);
        }

        public string CheckLock(long nodeId)
        {
            return lockHandler.CheckLock(nodeId);
        }

        public bool IsLocked(long nodeId)
        {
            return lockHandler.IsLocked(nodeId);
        }

        /// <summary>
        /// An unknown lock id throws from ReadLockDefinition, and the DTO carries only the name and
        /// description.
        /// </summary>
        public NodeLockDefinitionDTO GetLockDefinitionDTO(GetNodeLockDefinitionArgs args)
        {
            Condition.Requires(args).IsNotNull();

            var nodeLock = definitionHandler.ReadLockDefinition(args.LockId);
            return new NodeLockDefinitionDTO(nodeLock.Name, nodeLock.Description);
        }

    }
}
