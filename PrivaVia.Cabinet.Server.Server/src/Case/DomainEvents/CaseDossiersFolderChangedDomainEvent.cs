/*
 * Domain event that carries only a case node id. It implements IDomainEvent directly rather than
 * CaseDomainEventBase, so it holds no user info and no case object.
 */
using PrivaVia.Cabinet.Server;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Case.DomainEvents
{
    public class CaseDossiersFolderChangedDomainEvent : IDomainEvent
    {
        public long CaseNodeId { get; protected set; }

        public CaseDossiersFolderChangedDomainEvent(long caseNodeId)
        {
            CaseNodeId = caseNodeId;
        }
    }
}
