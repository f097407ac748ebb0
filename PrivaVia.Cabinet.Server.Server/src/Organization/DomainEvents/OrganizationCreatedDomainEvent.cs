using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Organization.DomainEvents
{
	/// <summary>
	/// Domain event for when a F2 Organization is created.
	/// </summary>
	public class OrganizationCreatedDomainEvent : F2ObjectDomainEventBase<EsdhParty>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OrganizationCreatedDomainEvent"/> class.
		/// </summary>
		/// <param name="uinf">The uinf.</param>
		/// <param name="data">The organization.</param>
		public OrganizationCreatedDomainEvent(EsdhUserInfo uinf, EsdhParty data)
			: base(uinf, data)
		{
		}
	}
}
