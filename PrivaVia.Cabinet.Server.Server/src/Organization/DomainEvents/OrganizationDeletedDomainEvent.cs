using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Organization.DomainEvents
{
	/// <summary>
	/// Domain event for when a F2 Organization is deleted.
	/// </summary>
	public class OrganizationDeletedDomainEvent : F2ObjectDomainEventBase<EsdhParty>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OrganizationDeletedDomainEvent"/> class.
		/// </summary>
		/// <param name="uinf">The uinf.</param>
		/// <param name="organization">The organization.</param>
		public OrganizationDeletedDomainEvent(EsdhUserInfo uinf, EsdhParty organization)
			: base(uinf, organization)
		{
			
		}
	}
}
