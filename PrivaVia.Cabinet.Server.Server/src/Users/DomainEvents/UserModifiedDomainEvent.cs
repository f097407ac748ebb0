using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Users.DomainEvents
{
	/// <summary>
	/// Represents a <see cref="UserModifiedDomainEvent"/> domain event.
	/// </summary>
	public class UserModifiedDomainEvent : F2ObjectDomainEventBase<EsdhParty>
	{
		/// <inheritdoc />
		public UserModifiedDomainEvent(EsdhUserInfo uinf, EsdhParty data) : base(uinf, data)
		{
		}
	}
}
