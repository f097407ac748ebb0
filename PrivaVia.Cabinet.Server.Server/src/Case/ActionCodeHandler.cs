using PrivaVia.Database;
using PrivaVia.Database.Generic;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Case;

/// <summary>
/// Reads and replaces the action codes stored on a node.
/// </summary>
public class ActionCodeHandler
{
    private GenericHandler<ActionCode> handler;

    public ActionCodeHandler()
    {
        handler = new GenericHandler<ActionCode>();
    }

    public List<ActionCode> GetActionCodesForNode(long nodeId, bool useLock = false)
    {
        // A result set size of -1 reads every row; rows come back ordered by Id.
        var actionCodes = handler.Read(
            whereClause: "NodeId = @nodeId",
            parameters: new
            {
                nodeId = nodeId
            },
            maxResults: -1,
            orderBy: "Id",
            extraSelectList: null,
            useLock: useLock
            ).ToList();
        return actionCodes;
    }

    public List<int> GetActionCodeEnumTypeItemIds(long nodeId)
    {
        return GetActionCodesForNode(nodeId)
            .Select(a => a.EnumTypeItemId)
            .ToList();
    }

    /// <summary>
    /// Replaces the node's codes: existing rows are deleted, then each given code is created with
    /// NodeId set, which changes the objects passed in. The delete and the creates are not grouped
    /// here, so a failure partway leaves the node partly saved.
    /// </summary>
    public void SaveActionCodes(IEnumerable<ActionCode> actionCodes, long nodeId)
    {
        ResetActionCodesForNode(nodeId);
        foreach (var actionCode in actionCodes)
        {
            actionCode.NodeId = nodeId;
            Create(actionCode);
        }
    }

    private void ResetActionCodesForNode(long nodeId)
    {
        var handler = new DBHandler();

        //If the record is new it will not show up when using the second generic datamapper with lock, hence the 
        //conditional first read to be able to lock the record if it exists. Otherwise when the record is new we can
        //be sure that no concurrent deletion can take place in add.
        bool recordIsConcurrentlyDeleted = GetActionCodesForNode(nodeId).Count > 0;
        // The NOLOCK count also sees rows another session has not yet committed, so the delete
        // read can lock them. This query only runs when the plain read found nothing.
        bool recordIsConcurrentlyAdded = !recordIsConcurrentlyDeleted && (int)handler.ExecuteScalar("SELECT count(*) FROM ActionCode WITH (NOLOCK) WHERE NodeId = @param1", nodeId) > 0;

        // The lock is only requested when either check saw rows; an empty node is read without
        // locking.
        foreach (var actionCode in GetActionCodesForNode(nodeId, recordIsConcurrentlyDeleted || recordIsConcurrentlyAdded))
        {
            Delete(actionCode);
        }
    }

    private void Create(ActionCode actionCode)
    {
        handler.Create(actionCode);
    }

    private void Delete(ActionCode actionCode)
    {
        handler.Delete(actionCode);
    }
}
