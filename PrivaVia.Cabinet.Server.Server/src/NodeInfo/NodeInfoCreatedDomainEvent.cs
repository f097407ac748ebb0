using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.NodeInfo
{
    /// <summary> Raised when an info entry (seen, flag, ...) is created on a node. </summary>
    public class NodeInfoCreatedDomainEvent : F2ObjectDomainEventBase<F2NodeInfo>
    {
        public NodeInfoCreatedDomainEvent(EsdhUserInfo uinf, F2NodeInfo nodeInfo) : base(uinf, nodeInfo)
        {
        }
    }
}
