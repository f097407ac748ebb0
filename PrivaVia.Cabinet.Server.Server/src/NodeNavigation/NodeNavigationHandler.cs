/*
 * Stores one navigation URL per node id. Put inserts a row and falls back to an update when the
 * insert hits a duplicate key, then raises a dossier-updated event. The user for that event is
 * resolved from the container each time the property is read. A lookup returns the first URL or
 * null, and Delete removes the row by node id.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.NodeNavigation
{
  public class NodeNavigationHandler
  {
    public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

    private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
    private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

    private GenericHandler<NodeNavigationItem> Handler { get; set; }

    public NodeNavigationHandler()
    {
      Handler = new GenericHandler<NodeNavigationItem>();
    }

    public void Put(long nodeId, string navigationUrl)
    {
      var item = new NodeNavigationItem(nodeId, navigationUrl);
      try
      {
        Handler.Create(item);
      }
      catch (SqlException ex)
      {
        // SQL Server error 2627 is a unique or primary key violation; since NodeId is the key, it
        // means a row for the node already exists and is overwritten. Other SQL errors propagate.
        if (ex.Errors.Count > 0 && ex.Errors[0].Number == 2627)
        {
          Handler.Update(item);
        }
        else
        {
          throw;
        }
      }

      // Raised after either the insert or the update, and not when an error is rethrown.
      PrivaVia.Utility.DomainEvents.Raise(new DossierUpdatedDomainEvent(CurrentUserInfo, nodeId));
    }

    public void Delete(long nodeId, bool doThrowMissingResource = true)
    {
      // The flag is passed to the generic handler, which decides what happens when no row exists.
      Handler.DeleteById(nodeId, doThrowMissingResource: doThrowMissingResource);
    }

    public string GetNavigationUrlFromNodeId(long nodeId)
    {
      List<NodeNavigationItem> items = Handler.Read("NodeId = @nodeId", new { nodeId });
      return items.Count == 0 ? null : items.First().NavigationUrl;
    }
  }

  [Relation("NodeNavigationItem")]
  internal class NodeNavigationItem
  {
    /// <summary>
    /// The key is assigned from the caller's node id, not generated.
    /// </summary>
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
    public long NodeId { get; protected set; }
    public string NavigationUrl { get; protected set; }

    public NodeNavigationItem()
    {
    }

    public NodeNavigationItem(long nodeId, string navigationUrl)
    {
      // Put fails here, before touching the database, on a node id of 0 or below or an empty URL.
      Condition.Requires(nodeId, "nodeId").IsGreaterThan(0);
      Condition.Requires(navigationUrl, "navigationUrl").IsNotNullOrEmpty();

      NodeId = nodeId;
      NavigationUrl = navigationUrl;
    }
  }
}
