/*
 * Carries the document ID, the node ID and the new PdfStatusType that are passed to
 * PdfStatusChanged handlers.
 */
using System;

namespace PrivaVia.PdfGenerator.Common.Domain
{
    public class PdfStatusChangedEventArgs : EventArgs
    {
        public long DocumentId { get; set; }
        public long NodeId { get; set; }
        public PdfStatusType PdfStatus { get; set; }
    }
}
