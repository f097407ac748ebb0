/*
 * Reply keyed by application and BOM document ids, returning the document-creation URL and a
 * failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetCreateF2DocumentUrlSuceeded : IHasError
    {
        public Guid AnsoegningId { get; set; }
        public Guid BOMDocumentId { get; set; }
        public string CreateDocumentUrl { get; set; }

        public bool HasError { get; set; }
    }
}
