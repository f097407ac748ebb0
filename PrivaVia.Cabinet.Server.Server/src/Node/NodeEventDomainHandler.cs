/*
 * Handles node-deletion events, writing a case-item deletion entry through a new CaseService when
 * the deletion context is Case and ignoring every other context.
 */
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Node.DomainEvents;
using PrivaVia.Cabinet.Server.LoggingProvider;

namespace PrivaVia.Cabinet.Server.Server.Node
{
    public class NodeEventDomainHandler : IDomainEventHandler<NodeDeletedDomainEvent> {
        public void Handle(NodeDeletedDomainEvent ne) {
            
            // A null DeleteContext on the event throws NullReferenceException here.
            switch (ne.DeleteContext.Context) {

                case NodeDeleteContext.Case:
                    CaseService cs = new CaseService();
                    cs.LogCaseItemDeleted(ne.NodeId, ne.NodeType, ne.DeleteContext.OriginatingNodeId);
                    break;
            }
        }
    }
}
