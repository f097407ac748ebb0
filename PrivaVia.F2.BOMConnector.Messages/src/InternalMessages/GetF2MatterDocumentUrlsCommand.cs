/*
 * Command asking for the document URLs of one matter node.
 */
namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetF2MatterDocumentUrlsCommand
    {
        public long MatterNodeId { get; set; }
    }
}
