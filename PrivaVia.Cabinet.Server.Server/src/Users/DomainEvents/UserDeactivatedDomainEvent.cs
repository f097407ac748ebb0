using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Users.DomainEvents
{
	/// <summary>
	/// Represents a <see cref="UserDeactivatedDomainEvent"/> domain event.
	/// </summary>
	public class UserDeactivatedDomainEvent : F2ObjectDomainEventBase<int>
	{
		/// <inheritdoc />
		public UserDeactivatedDomainEvent(EsdhUserInfo uinf, int data) : base(uinf, data)
		{
		}
	}
}
