/*
 * Domain event carrying a document key and a nullable node id.
 */
using PrivaVia.Cabinet.Server.DomainEvents;

namespace PrivaVia.Cabinet.Server.Server.Locking.DomainEvents
{
	public class DocumentEditorsUpdatedDomainEvent : EsdhDomainEvent
	{
		public string DocumentKey { get; set; }
		public long? NodeId { get; set; }
	}
}
