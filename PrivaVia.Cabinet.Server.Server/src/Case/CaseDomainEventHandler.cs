/*
 * Reacts to three domain events that affect cases. For access changes, and for party changes when
 * UpdateCase is set, it reads the case and saves it again unchanged so it is recorded as updated.
 * A folder change instead records a NodeChanged entry for the case node under "CaseFolderList",
 * taking the user from CurrentUserService, which must be set before that handler runs.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Case
{
    internal class CaseDomainEventHandler: IDomainEventHandler<NodeAccessChangedDomainEvent>
                                         , IDomainEventHandler<CasePartyChangedDomainEvent>
                                         , IDomainEventHandler<DomainEvents.CaseDossiersFolderChangedDomainEvent>

    {
        public ICurrentUserService CurrentUserService { get; set; }

        public void Handle(NodeAccessChangedDomainEvent e)
        {
            // Access events can name any node, so only nodes of type EsdhCase are re-saved and all
            // other types are ignored.
            var nodeType = NodeHandler.ReadNodeType(e.NodeId);
            if (nodeType == NodeTypes.EsdhCase)
            {
                var handler = new CaseHandler();
                var cs = handler.Read(e.NodeId, true);
                if (cs != null)
                {
                    // update the case so that system manager knows its been updated
                    handler.Update(cs, null, null, null, null);
                }
            }
        }

        public void Handle(CasePartyChangedDomainEvent e)
        {
            if (e.UpdateCase)
            {
                var handler = new CaseHandler();
                var @case = handler.Read(e.NodeId, true);
                if (@case != null)
                {
                    // An ObjectLockedException from the update is caught here, so the cache
                    // clearing below still runs.
                    try
                    {
                        // update the case so that system manager knows its been updated
                        handler.Update(@case, null, null, null, null);
                    }
                    catch (ErrorHandling.ObjectLockedException)
                    {

                    }
                }
            }
            // Runs whether or not UpdateCase was set or the case was found.
            EsdhPartyHandler.ClearCache(e.NodeId);
        }

        public void Handle(DomainEvents.CaseDossiersFolderChangedDomainEvent e)
        {
            new NodeChangedHandler().Save(new NodeChanged(e.CaseNodeId, "CaseFolderList", CurrentUserService.Context.CurrentUserId, CurrentUserService.Context.CurrentUserInfo.Username));
        }
    }
}
