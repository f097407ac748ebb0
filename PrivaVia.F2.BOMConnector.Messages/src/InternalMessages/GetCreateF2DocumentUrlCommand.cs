/*
 * Command asking for a document-creation URL, given application and BOM document ids and a
 * starting URL.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetCreateF2DocumentUrlCommand
    {
        public Guid AnsoegningId { get; set; }
        public Guid BOMDocumentId { get; set; }
        public string DocumentCreationUrl { get; set; }
    }
}
