/*
 * Domain event raised with the user and the agenda item it concerns, all handled by the base
 * class.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.MeetingOrganizer;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
	public class AgendaItemDeletedDomainEvent : F2ObjectDomainEventBase<AgendaItem>
	{
		public AgendaItemDeletedDomainEvent(EsdhUserInfo uinf, AgendaItem agendaItem) : base(uinf, agendaItem)
		{
		}
	}
}
