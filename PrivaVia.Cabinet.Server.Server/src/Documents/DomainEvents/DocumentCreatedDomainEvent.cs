using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Documents.DomainEvents
{
    /// <summary>
    /// Raised when a document has been created
    /// </summary>
    public class DocumentCreatedDomainEvent : F2ObjectDomainEventBase<Document>
    {
        /// <summary>
        /// Indicates whether to supress OCR Handling of this document
        /// </summary>
        public bool SupressOcrHandling { get; protected set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uinf">The current user</param>
        /// <param name="document">The document</param>
        /// <param name="supressOcrHandling">Indicates whether to supress OCR Handling of this document</param>
        public DocumentCreatedDomainEvent(EsdhUserInfo uinf, Document document, bool supressOcrHandling) : base(uinf, document)
        {
            // Carried on the event so handlers can skip OCR for this document. The value is fixed
            // at construction; only subclasses may change it.
            SupressOcrHandling = supressOcrHandling;
        }
    }
}
