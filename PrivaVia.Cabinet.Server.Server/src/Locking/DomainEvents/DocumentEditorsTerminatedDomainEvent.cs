using System.Collections.Generic;
using PrivaVia.Cabinet.Server.DomainEvents;

namespace PrivaVia.Cabinet.Server.Server.Locking.DomainEvents
{
	/// <summary>
	/// Raised for a node whose document editors were terminated.
	/// </summary>
	public class DocumentEditorsTerminatedDomainEvent : EsdhDomainEvent
	{
		public long NodeId { get; set; }

		/// <summary>
		/// Staff ids, where editors were terminated from documents on affected node.
		/// </summary>
		public List<int> AffectedStaffIds { get; set; }
	}
}
