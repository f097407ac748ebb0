/*
 * When an organization is deleted, passes its DocId to DistributionListService.HandleDeletedParty
 * while impersonating the user carried by the event.
 */
using JetBrains.Annotations;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Organization.DomainEvents;
using PrivaVia.Product.F2.Common.DistributionList;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.DistributionList
{
  /// <summary>
  /// Invoked through domain event dispatch rather than by direct calls, hence the UsedImplicitly
  /// marker.
  /// </summary>
  [UsedImplicitly]
  public class OrganizationDeletedEventHandler :
    IDomainEventHandler<OrganizationDeletedDomainEvent>
  {
    public void Handle(OrganizationDeletedDomainEvent e)
    {
      using (new CurrentUserImpersonator(e.UserInfo))
      {
        var args = new HandleDeletedPartyArgs
        {
          PartyDocId = e.Data.DocId.Value
        };

        new DistributionListService().HandleDeletedParty(args);
      }
    }
  }
}
