/*
 * Pairs a deletion context with the id of the originating node.
 */
namespace PrivaVia.Cabinet.Server.Server.Node.DomainEvents {
    public class DeleteNodeContextArgs {
        public NodeDeleteContext Context { get; set; }
        public long OriginatingNodeId { get; set; }
    }
}
