using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Users.DomainEvents
{
	/// <summary>
	/// Represents a <see cref="UserCreatedDomainEvent"/> domain event
	/// </summary>
	public class UserCreatedDomainEvent : F2ObjectDomainEventBase<EsdhParty>
	{
		/// <inheritdoc />
		public UserCreatedDomainEvent(EsdhUserInfo uinf, EsdhParty data) : base(uinf, data)
		{
		}
	}
}
