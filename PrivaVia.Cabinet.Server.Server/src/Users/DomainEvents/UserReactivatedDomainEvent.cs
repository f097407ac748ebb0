using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Users.DomainEvents
{
	/// <summary>
	/// Represents a <see cref="UserReactivatedDomainEvent"/> domain event.
	/// </summary>
	public class UserReactivatedDomainEvent : F2ObjectDomainEventBase<int>
	{
		/// <inheritdoc />
		public UserReactivatedDomainEvent(EsdhUserInfo uinf, int data) : base(uinf, data)
		{
		}
	}
}
