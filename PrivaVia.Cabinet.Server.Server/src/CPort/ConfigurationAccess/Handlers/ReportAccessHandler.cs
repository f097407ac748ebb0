/*
 * Reads and changes which users and organizations can access nodes, on behalf of the current user.
 * Read methods build SQL with the requested ids inlined into an IN list and run it through
 * ExecuteQuery, which returns the first result table. The grant and revoke methods pass NodeAccess
 * values to AccessHandler for the DMS access dimension. They also pass the current user and an
 * IsCPortAdmin flag that lets privileged users skip the access check. RevokeAccessForNodes picks
 * group or employee removal per entry by whether a group id is set.
 */
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Interfaces;
using PrivaVia.Utility;
using CPort.Domain.Interfaces;
using CPort.Domain.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Product.F2.Common.CurrentUser;
using static PrivaVia.Product.F2.Common.RolePrivilege;

namespace PrivaVia.Cabinet.Server.Server.CPort.ConfigurationAccess.Handlers
{
    internal sealed class ReportAccessHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ReportAccessHandler));
        /// <summary>
        /// Resolved from the container once, when the handler is constructed; every grant, revoke
        /// and privilege check below reads the user context through it.
        /// </summary>
        private readonly ICurrentUserService CurrentUserService = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        /// <summary>
        /// Re-evaluated on every read, so it reflects the user context at call time; when true, the
        /// AccessHandler calls skip their own access check.
        /// </summary>
        private bool IsCPortAdmin => CurrentUserService.Context.CurrentUserInfo.HasUserPrivilege(PrivilegeTypeType.AccessToCPort);
        /// <summary>
        /// Maps each requested node id to the parties that have access to it. A party is either an
        /// organization linked through its access group or a user linked through a staff id.
        /// </summary>
        public Dictionary<long, List<AccessParty>> GetAccessParteisForNodes(IEnumerable<INodeId> nodes)
        {
            // Seeding every requested node with an empty list means nodes with no access rows
            // still appear in the result; a node id given twice makes ToDictionary throw.
            var result = nodes.ToDictionary(node => node.NodeId, node => new List<AccessParty>());

            // The union merges organization and user parties, and the group by removes repeated
            // rows for the same node, party and title.
            string query = @$"select party.nodeid as NodeId, party.docid as DocId, party.docTitle as Name 
                      from(
	                      select doctitle,NA.nodeid, organizationid docid 
	                      from NodeAccess NA
	                      join organization on accessGroupId=groupid and 
						                        groupid is not null
	                      union
	                      select doctitle,NA.nodeid,userid docid 
	                      from NodeAccess NA
	                      join [user] U on U.StaffId=NA.staffid and 
						                        NA.staffid is not null
	                      ) party
                      where nodeid in ({string.Join(",", nodes.Select(node => node.NodeId))})
                      group by nodeid,docid,doctitle";
            DataTable resultTable = ExecuteQuery(query);
            foreach (DataRow row in resultTable.Rows)
            {
                // The casts require NodeId to come back as a 64-bit integer and DocId as a 32-bit
                // integer; another column type throws InvalidCastException.
                long nodeId = (long)row["NodeId"];
                AccessParty party = new AccessParty
                {
                    Name = row["Name"].ToString(),
                    DocId = (int)row["DocId"],
                };
                // Rows are filtered to the requested node ids, so the key always exists from the
                // seeding step.
                result[nodeId].Add(party);
            }

            return result;
        }

        /// <summary>
        /// Maps staff ids to their user record; staff ids without a matching user are absent from
        /// the result.
        /// </summary>
        public Dictionary<int, AccessParty> GetAccessPartiesFromStaffIds(IEnumerable<int> staffIds)
        {
            var result = new Dictionary<int, AccessParty>();

            string query = $@"SELECT id as DocId, docTitle as Name, StaffId
                        FROM [User]
                        WHERE staffid in ({string.Join(",", staffIds)})";
            DataTable resultTable = ExecuteQuery(query);
            foreach (DataRow row in resultTable.Rows)
            {
                int staffId = (int)row["StaffId"];
                // When several users share a staff id, the first row returned wins and later ones
                // are ignored.
                if (result.ContainsKey(staffId))
                    continue;
                AccessParty party = new AccessParty
                {
                    Name = row["Name"].ToString(),
                    DocId = (int)row["DocId"],
                };
                result[staffId] = party;
            }

            return result;
        }
                
        /// <summary>
        /// Runs the query text through a new DBHandler and returns only the first table of the
        /// result set.
        /// </summary>
        private static DataTable ExecuteQuery(string query)
        {
            var handler = new DBHandler();
            SqlCommand cmd = handler.BuildCommand(query.ToString());
            DataSet ds = handler.SqlQuery(cmd);
            DataTable resultTable = ds.Tables[0];
            return resultTable;
        }

        /// <summary>
        /// Turns a provider's party doc ids into NodeAccess entries for the provider's node, with
        /// one entry per matching user or organization row.
        /// </summary>
        public List<NodeAccess> GetNodeAccessFromInfoProvider(INodeAccessInfoProvider accessPartyProvider)
        {
            // With no parties there is nothing to look up, so an empty list is returned without
            // querying.
            if (accessPartyProvider.AccessParties.IsNullOrEmpty())
            {
                Logger.Debug($"Accessprovider with node id: {accessPartyProvider.NodeId} did not contain any accessParties");
                return new List<NodeAccess>();
            }

            // Users contribute a staff id and no group id. Organizations contribute a group id
            // only when their type is operational, an access group or a team. The title is looked
            // up separately from the doc table.
            string sql = @$"
          select accessEntity.docId, (select doctitle from doc where doc.id=accessEntity.docid) docTitle, accessEntity.StaffId, accessEntity.GroupId
          FROM
          (
	          select userId as docId, StaffId, null GroupId
	          from UserDetails
	          union 
	          select organizationId as docId, null StaffId, accessGroupId as GroupId
	          from OrganizationDetails od join OrganizationType ot on od.organizationType = ot.name and (isOperational = 1 or isAccessGroup = 1 or isTeam = 1)
          ) accessEntity
          where accessEntity.DocId in ({string.Join(",", accessPartyProvider.AccessParties.Select(party => party.DocId))})";

            var dataTable = ExecuteQuery(sql);

            var nodeAccessList = new List<NodeAccess>();

            foreach (DataRow row in dataTable.Rows)
            {
                // A row counts as a group when GroupId is not null, which is the case only for
                // organization rows.
                var isGroup = ((int?)ExtractDataRowNullableValue(row, "GroupId")).HasValue;

                // The document title is passed only for group rows; employee rows get null in both
                // title positions.
                nodeAccessList.Add(new NodeAccess(
                        accessPartyProvider.NodeId,
                        (int?)ExtractDataRowNullableValue(row, "StaffId"),
                        (int?)ExtractDataRowNullableValue(row, "GroupId"),
                        !isGroup ? null : (string)ExtractDataRowNullableValue(row, "docTitle"),
                        isGroup ? (string)ExtractDataRowNullableValue(row, "docTitle") : null, 
                        string.Empty, 
                        true, false, false, true));
            }
            return nodeAccessList;
        }

        private object ExtractDataRowNullableValue(DataRow row, string key)
        {
            // Converts DBNull to null so that the nullable casts at the call sites succeed instead
            // of throwing.
            return row[key] == DBNull.Value ? null : row[key];
        }

        public void RevokeAccessForNodes(IEnumerable<NodeAccess> nodes)
        {
            foreach (var node in nodes)
                RevokeAccessForNode(node);
        }

        /// <summary>
        /// A set GroupId routes to group removal; any entry without one is treated as an employee
        /// and needs StaffId.
        /// </summary>
        private void RevokeAccessForNode(NodeAccess node)
        {
            if (node.GroupId.HasValue)
            {
                RemoveGroupNodeAccess(node);
            }
            else
            {
                RemoveEmployeeNodeAccess(node);
            }
        }

        /// <summary>
        /// NodeId and StaffId must be set or .Value throws. Unset Read and Write default to true,
        /// and unset Admin and Automatic default to false.
        /// </summary>
        public void GiveEmployeeAccess(NodeAccess nodeAccess)
        {
            Logger.Info($"Providing access to node with {nodeAccess.NodeId.Value} for employee with id: {nodeAccess.StaffId.Value}");
            AccessHandler.AddEmployeeNodeAccess(
                nodeAccess.NodeId.Value,
                nodeAccess.StaffId.Value,
                NodeAccess.AccessDimensions.DMSAccess,
                nodeAccess.Read.GetValueOrDefault(true),
                nodeAccess.Write.GetValueOrDefault(true),
                nodeAccess.Admin.GetValueOrDefault(),
                nodeAccess.Automatic.GetValueOrDefault(false),
                userinfo: CurrentUserService.Context.CurrentUserInfo,
                skipAccessCheck: IsCPortAdmin);
        }

        /// <summary>
        /// Same defaults as the employee grant, keyed by GroupId, and no Automatic flag is passed.
        /// </summary>
        public void GiveGroupAccess(NodeAccess nodeAccess)
        {
            Logger.Info($"Providing access to node with {nodeAccess.NodeId.Value} for group with id: {nodeAccess.GroupId.Value}");
            AccessHandler.AddGroupNodeAccess(
                nodeAccess.NodeId.Value,
                nodeAccess.GroupId.Value,
                NodeAccess.AccessDimensions.DMSAccess,
                nodeAccess.Read.GetValueOrDefault(true),
                nodeAccess.Write.GetValueOrDefault(true),
                nodeAccess.Admin.GetValueOrDefault(),
                userinfo: CurrentUserService.Context.CurrentUserInfo,
                skipAccessCheck: IsCPortAdmin);
        }

        /// <summary>
        /// Unlike the grant methods, Read, Write and Admin are read with .Value, so all must be set
        /// or InvalidOperationException is thrown.
        /// </summary>
        public void RemoveGroupNodeAccess(NodeAccess nodeAccess)
        {
            Logger.Info($"Removing access to node with {nodeAccess.NodeId.Value} for group with id: {nodeAccess.GroupId.Value}");
            AccessHandler.RemoveGroupNodeAccess(
                nodeAccess.NodeId.Value,
                nodeAccess.GroupId.Value,
                NodeAccess.AccessDimensions.DMSAccess,
                nodeAccess.Read.Value,
                nodeAccess.Write.Value,
                nodeAccess.Admin.Value,
                userinfo: CurrentUserService.Context.CurrentUserInfo,
                skipAccessCheck: IsCPortAdmin);
        }

        /// <summary>
        /// Automatic must also be set here, in addition to NodeId, StaffId, Read, Write and Admin.
        /// </summary>
        public void RemoveEmployeeNodeAccess(NodeAccess nodeAccess)
        {
            Logger.Info($"Removing access to node with {nodeAccess.NodeId.Value} for employee with id: {nodeAccess.StaffId.Value}");
            AccessHandler.RemoveEmployeeNodeAccess(
                nodeAccess.NodeId.Value,
                nodeAccess.StaffId.Value,
                NodeAccess.AccessDimensions.DMSAccess,
                nodeAccess.Read.Value,
                nodeAccess.Write.Value,
                nodeAccess.Admin.Value,
                nodeAccess.Automatic.Value,
                userinfo: CurrentUserService.Context.CurrentUserInfo,
                skipAccessCheck: IsCPortAdmin);
        }
    }
}
