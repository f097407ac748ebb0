using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.NodeInfo
{
    /// <summary> Raised when info entries of a node are deleted; Data is the node id. </summary>
    public class NodeInfoDeletedDomainEvent : F2ObjectDomainEventBase<long>
    {
        public NodeInfoDeletedDomainEvent(EsdhUserInfo uinf, long nodeId) : base(uinf, nodeId)
        {
        }
    }
}
