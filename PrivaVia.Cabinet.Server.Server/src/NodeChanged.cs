/*
 * Keeps one row per node and client in the NodeChanged table, recording when and by whom the node
 * was last changed. NodeChangedDomainEventHandler reacts to node access changes: when CaseHandler
 * can read the node as a case, it saves a record tagged "Dossier" with the current user.
 * NodeChangedHandler.Save acts as an upsert, updating the first existing row for that node and
 * client or creating a new one. The read methods return the first matching row's date or details,
 * or null when there is none.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.NodeChanged;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    [Relation("NodeChanged")]
    public class NodeChanged
    {
        /// <summary>
        /// Assigned by the database on Create; the upsert in Save relies on this Id to update the
        /// existing row.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long NodeId { get; protected set; }
        public string Client { get; protected set; }
        public DateTime ChangedDate { get; protected set; }
        public int? ChangedByUserId { get; protected set; }
        public String ChangedByUserName { get; protected set; }

        public NodeChanged()
        { }
        public NodeChanged(long nodeId, string client, int? userId = null, string userName = null)
        {
            this.NodeId = nodeId;
            this.Client = client;
            // Stamped with local server time at construction, not at save time.
            ChangedDate = DateTime.Now;
            ChangedByUserId = userId;
            ChangedByUserName = userName;
        }

        /// <summary>
        /// Leaves Id, NodeId and Client untouched, so the following Update targets the same row.
        /// </summary>
        public void UpdateNodeChanged(DateTime date, int? userId, string userName)
        {
            ChangedDate = date;
            ChangedByUserName = userName;
            ChangedByUserId = userId;
        }
    }

    public class NodeChangedDomainEventHandler : IDomainEventHandler<NodeAccessChangedDomainEvent>
    {
        public ICurrentUserService CurrentUserService { get; set; }

        public void Handle(NodeAccessChangedDomainEvent e) 
        {
            // Only nodes that CaseHandler returns as a case get a record; other nodes that raise
            // the event are ignored.
            var _case = new Case.CaseHandler().Read(e.NodeId, false);
            if (_case != null)
                new NodeChangedHandler().Save(new NodeChanged(e.NodeId, "Dossier", CurrentUserService.Context.CurrentUserId, CurrentUserService.Context.CurrentUserInfo.Username));
        }
        
    }
    public class NodeChangedHandler
    {
        /// <summary>
        /// Resolved from the container when the handler is constructed.
        /// </summary>
        private EsdhUserInfo CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
        private GenericHandler<NodeChanged> Handler { get; set; }

        public NodeChangedHandler()
        {
            Handler = new GenericHandler<NodeChanged>();
        }


        public NodeChangedInfoDTO GetLastChangedInfo(long nodeId, string client)
        {
            NodeChangedInfoDTO changedInfoDTO = new NodeChangedInfoDTO();
            List<NodeChanged> nodeInfo = Get(nodeId, client);
            NodeChanged nodeChanged = nodeInfo.FirstOrDefault();
            if (nodeChanged != null)
            {
                changedInfoDTO.ChangedDate = nodeChanged.ChangedDate;
                changedInfoDTO.ChangedByUserId = nodeChanged.ChangedByUserId;
                changedInfoDTO.ChangedByUserName = nodeChanged.ChangedByUserName;
                return changedInfoDTO;
            }
            return null;
        }

        public DateTime? GetLastChanged(long nodeId, string client)
        {
            List<NodeChanged> result = Get(nodeId, client);
            if (result.Count > 0)
                return result[0].ChangedDate;
            return null;
        }

        /// <summary>
        /// Matches on both node id and client, so the same node can carry separate records for
        /// different clients.
        /// </summary>
        public List<NodeChanged> Get(long nodeId, string client)
        { 
            return Handler.Read("NodeId = @nodeId and Client = @client", new { nodeId=nodeId, client=client},-1);
        }

        /// <summary>
        /// Example: for node 5 and "Dossier" with one stored row, that row takes the new date and
        /// user and is updated; with no stored row, the passed object is inserted.
        /// </summary>
        public void Save(NodeChanged nodeChanged)
        {
            List<NodeChanged> previous = Get(nodeChanged.NodeId, nodeChanged.Client);

            if (previous.Count > 0)
            {
                // Only the first row is updated when more than one exists for the pair.
                NodeChanged existingNodeChanged = previous.FirstOrDefault();
                existingNodeChanged.UpdateNodeChanged(nodeChanged.ChangedDate, nodeChanged.ChangedByUserId, nodeChanged.ChangedByUserName);
                Handler.Update(existingNodeChanged);
            }
            else
                Handler.Create(nodeChanged);
        }
    }



}
