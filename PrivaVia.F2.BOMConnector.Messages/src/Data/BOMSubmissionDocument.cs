/*
 * A document of an application: its Guid id, title, file name and URL.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.Data
{
    public class BOMSubmissionDocument
    {
        public Guid DocumentId { get; set; }
        public string Title { get; set; }
        public string Filename { get; set; }
        public string Url { get; set; }
    }
}
