/*
 * Command to create an F2 document from a BOM document, giving application and document ids, the
 * BOM URL, creation URL, title and file name.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CreateF2DocumentCommand
    {
        public Guid AnsoegningId { get; set; }
        public Guid BOMDocumentId { get; set; }
        public string BOMDocumentUrl { get; set; }
        public string CreateDocumentUrl { get; set; }
        public string Title { get; set; }
        public string Filename { get; set; }
    }
}
