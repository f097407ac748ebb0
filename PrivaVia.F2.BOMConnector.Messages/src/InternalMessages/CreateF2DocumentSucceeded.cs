/*
 * Document-creation reply keyed by application and BOM document ids, returning the new document
 * URL and a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CreateF2DocumentSucceeded : IHasError
    {
        public Guid AnsoegningId { get; set; }
        public Guid BOMDocumentId { get; set; }
        public string DocumentUrl { get; set; }

        public bool HasError { get; set; }
    }
}
