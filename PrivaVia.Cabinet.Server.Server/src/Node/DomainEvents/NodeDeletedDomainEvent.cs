/*
 * Domain event announcing that a node was deleted, carrying its id, its node type and the deletion
 * context that handlers use to decide what to record.
 */
using System;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Node;

namespace PrivaVia.Cabinet.Server.Server.Node.DomainEvents
{
    public class NodeDeletedDomainEvent : IDomainEvent {

        public Int64 NodeId { get; set; }
        public NodeTypes NodeType { get; set; }
        public DeleteNodeContextArgs DeleteContext { get; set; }

        public NodeDeletedDomainEvent(Int64 nodeId, NodeTypes nodeType, DeleteNodeContextArgs deleteContext) {
            this.NodeId = nodeId;
            this.NodeType = nodeType;
            this.DeleteContext = deleteContext;
        }
    }
}
