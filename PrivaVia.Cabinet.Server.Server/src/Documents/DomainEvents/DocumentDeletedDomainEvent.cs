using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Documents.DomainEvents
{
    /// <summary>
    /// Raised when a document has been deleted
    /// </summary>
    public class DocumentDeletedDomainEvent : F2ObjectDomainEventBase<Document>
    {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uinf">The current user</param>
        /// <param name="document">The document</param>
        public DocumentDeletedDomainEvent(EsdhUserInfo uinf, Document document) : base(uinf, document)
        {
        }

    }
}
