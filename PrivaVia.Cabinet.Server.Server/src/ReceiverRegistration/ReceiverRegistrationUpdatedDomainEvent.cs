/*
 * Defines a domain event for an updated receiver registration, passing the acting user's info and
 * the EsdhParty straight to the shared F2 object event base.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;
using PushService.Common;

namespace PrivaVia.Cabinet.Server.Server.ReceiverRegistration
{
	public class ReceiverRegistrationUpdatedDomainEvent : F2ObjectDomainEventBase<EsdhParty>
	{
		public ReceiverRegistrationUpdatedDomainEvent(EsdhUserInfo uinf, EsdhParty receiverRegistration) : base(uinf, receiverRegistration)
		{
		}
	}
}
