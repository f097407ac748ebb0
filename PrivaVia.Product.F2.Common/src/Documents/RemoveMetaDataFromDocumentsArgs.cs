/*
 * Pairs the documents to strip metadata from with a default attachment format. Both are set once
 * in the constructor and stored as given, so the list is shared with the caller.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class RemoveMetaDataFromDocumentsArgs
    {
        public List<Document> Documents { get; }
        public DocumentAttachmentFormat DefaultAttachmentFormat { get; }

        public RemoveMetaDataFromDocumentsArgs(List<Document> documents, DocumentAttachmentFormat defaultAttachmentFormat)
        {
            Documents = documents;
            DefaultAttachmentFormat = defaultAttachmentFormat;
        }
    }
}
