using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Documents.DomainEvents
{
    /// <summary>
    /// Raised when a document has been updated
    /// </summary>
    public class DocumentUpdatedDomainEvent : F2ObjectDomainEventBase<Document>
    {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uinf">The current user</param>
        /// <param name="document">The document</param>
        public DocumentUpdatedDomainEvent(EsdhUserInfo uinf, Document document) : base(uinf, document)
        {
        }

    }
}
