/*
 * Reply listing a matter node's documents, with BOM security tokens and a failure flag; the node
 * id ties it to GetF2MatterDocumentUrlsCommand.
 */
using PrivaVia.F2.BOMConnector.Messages.Data;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetF2MatterDocumentUrlsReply : IHasError
    {
        public long MatterNodeId { get; set; }
        public Document[] Documents { get; set; }
        public BOMSecurityToken[] BOMSecurityTokens { get; set; }

        public bool HasError { get; set; }

        /// <summary>
        /// One document: a numeric id, title, description, file extension, content type and URL.
        /// </summary>
        public class Document
        {
            public long DocumentID { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string FileExtension { get; set; }
            public string ContentType { get; set; }
            public string DocumentUrl { get; set; }
        }
    }   
}
