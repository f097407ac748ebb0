/*
 * Adds node-access filtering to reads and permission and lock checks to the create, update and
 * delete hooks that NodeBaseHandler overrides from NotificationReceiver. Reads get a CROSS APPLY
 * to the parent node plus a where clause from GetNodeAccesControlWhere. That clause needs the
 * current staff id to have read access on dimension 0 only (for document administrators) or on
 * every access dimension the node uses. Writes check AccessHandler rights and NodeLockService
 * locks, and keep the parent-id cache and the node access lookup in step on moves, creates and
 * deletes. Public flags switch checks off, and the Execute… helpers flip one flag for a single
 * action.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using static PrivaVia.Product.F2.Common.NodeAccess;

namespace PrivaVia.Cabinet.Server.Server
{
    public class NodeBaseHandler : NotificationReceiver
    {
        /// <summary>
        /// Resolved from the container on each get; the two properties below chain through it, so
        /// every use of CurrentUserInfo goes back through the container.
        /// </summary>
        public ICurrentUserService CurrentUserService { get { return Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }
        protected ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }
        protected EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }

        /// <summary>
        /// When true, GetNodeAccesControlWhere leaves whereClause as it was, so reads are not
        /// filtered by node access.
        /// </summary>
        public bool DisableNodeAccessChecksOnReads = false;
        /// <summary>
        /// When true, the AccessHandler checks in BeforeCreate, BeforeUpdate and BeforeDelete are
        /// skipped, but the lock checks still run.
        /// </summary>
        public bool DisableNodeAccessOnUpdates = false;
        /// <summary>
        /// When true, AfterCreate does not fill the node access lookup for the new node.
        /// </summary>
        public bool DisableNodeAccessPreviewOnCreate = false;
        /// <summary>
        /// Chooses the short dimension-0 clause instead of the all-dimensions clause in
        /// GetNodeAccesControlWhere.
        /// </summary>
        public bool OnlyDimensionZeroAccessCheck = false;

        /// <summary>
        /// Shared by the Before… hooks to refuse changes under a locked node or parent.
        /// </summary>
        protected NodeLockService LockService;

        public NodeBaseHandler()
        {
            // Read once at construction, so the choice of check follows the user who is current
            // when this handler instance is made.
            OnlyDimensionZeroAccessCheck = CurrentUserInfo.IsDocumentAdministrator;
            LockService = new NodeLockService();
        }

        protected bool EnforceNodeAccessOnRead { get  { return  !DisableNodeAccessChecksOnReads; } }
        protected bool EnforceNodeAccessOnUpdates { get { return  !DisableNodeAccessOnUpdates; } }

        /// <summary>
        /// Assigns whereClause rather than appending to it, so any clause passed in is replaced
        /// when enforcement is on. nodeIdString is pasted into the SQL text, so it must be a column
        /// expression such as "node.Id", not a value.
        /// </summary>
        public void GetNodeAccesControlWhere(ref string whereClause, ref Dictionary<string, Object> cmdParams, string nodeIdString = "node.Id")
        {
            if(EnforceNodeAccessOnRead)
            {
                if(OnlyDimensionZeroAccessCheck)
                {
                    // Passes if the user, or a group the user is in, has read on dimension 0 for
                    // the node, or if @staffid is 0 or less.
                    whereClause = $@"( exists ( select 1 from nodeaccesslookup nal
                                                where nal.staffid=@staffid and nodeid={nodeIdString} and AccessDimension=0 and [read]=1
                                     union select 1 where @staffid <= 0)  -- system user have readaccess to all dossiers.
                              or exists (select 1 from nodeaccesslookupgroup nalg
                                                  join EmployeeGroupLookup eg on eg.staffid=@staffid and eg.groupid=nalg.groupid
                                                where eg.staffid=@staffid and nodeid={nodeIdString} and AccessDimension=0 and[read]=1)
                          )";
                }
                else
                {
                   // Groups by dimension and keeps the node only if every dimension has read 1.
                   // The rows with [Read] 0 make each dimension used on the node count even when
                   // the user has no grant there. Example: the node uses dimensions 0 and 1, the
                   // user has read on 0, and no grant on 1 gives cnt=2, reads=1, so the node is
                   // hidden; a group grant on 1 gives cnt=2, reads=2, so it is shown.
                   whereClause = $@"
                    ( 
                      EXISTS
                      (
                        SELECT 1 FROM
                        (
                        SELECT 
                          count(*) cnt , sum([read]) reads
                          FROM
                          (
                              SELECT
                                AccessDimension,
                                isnull(max(CAST([Read] as int)),0) [Read]
                              FROM
                              (
                                SELECT AccessDimension, [Read]
                                  FROM nodeaccesslookup nal
                                  WHERE nal.nodeid={nodeIdString} and nal.staffid=@staffid
                                UNION
                                -- access required to all AccessDimension used on node
                                SELECT AccessDimension, 0 [Read]
                                    FROM nodeaccesslookup nal
                                    WHERE nal.nodeid={nodeIdString}
                                UNION
                                SELECT AccessDimension, [Read]
                                    FROM nodeaccesslookupgroup nalg
                                    JOIN EmployeeGroupLookup eg on eg.staffid=@staffid and eg.groupid=nalg.groupid
                                  WHERE nalg.nodeid={nodeIdString}
                                UNION
                                -- access required to all AccessDimension used on node
                                SELECT AccessDimension, 0 [Read]
                                    FROM nodeaccesslookupGroup nal
                                    WHERE nal.nodeid={nodeIdString}
                                UNION
                                SELECT 0 AccessDimension, 1 [Read]
                                    WHERE @staffid <= 0
                                UNION
                                SELECT 1 AccessDimension, 1 [Read]
                                    WHERE @staffid <= 0
                            )UserDimensionAccessRights
                              GROUP BY AccessDimension
                          ) Useraccessrights
                        )x
                        WHERE cnt=reads
                      )
                    )";
                }
            }
            // Set even when enforcement is off, so the parameter exists whichever clause ends up
            // in use.
            cmdParams["@staffId"] = CurrentUserInfo.StaffId;
        }

        public override void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect)
        {
            base.GetCustomReadSql(ref joinSql, ref whereClause, ref cmdParams, ref preSelect);
            // CROSS APPLY drops any node whose parentId matches no Node row, so a node without a
            // parent row is not returned by these reads.
            joinSql += " CROSS APPLY ( SELECT * FROM Node parentNode WHERE node.parentId = parentNode.id) parentNode";

            // Runs after the base call so that, with enforcement on, the access clause is what
            // remains in whereClause.
            GetNodeAccesControlWhere(ref whereClause, ref cmdParams, "node.Id");
        }

        public override void BeforeCreate(object obj)
        {
            base.BeforeCreate(obj);
            NodeBase nodeInfo = (NodeBase)obj;

            // Creating needs the admin-subnodes right on the parent, not write on the new node,
            // because the node does not exist yet.
            if (EnforceNodeAccessOnUpdates && !AccessHandler.AccessRightAdminSubnodes(nodeInfo.parentId, CurrentUserInfo))
                throw new PrivaVia.ErrorHandling.AccessDeniedException(PrivaVia.Utility.FileLocalizer.Default.Localize("No permission to Create at {0}, staffid: {1}", nodeInfo.parentId, CurrentUserInfo.StaffId));

            // Runs after the access check, so a user without rights gets AccessDeniedException
            // before any lock error.
            LockService.AssertNotLocked(nodeInfo.parentId);
        }
        public override void BeforeUpdate(object obj, object original)
        {
            base.BeforeUpdate(obj, original);
            NodeBase origNodeInfo = (NodeBase)original;
            NodeBase nodeInfo = (NodeBase)obj;
            // Updating needs write access on the node itself, as judged by AccessHandler for the
            // current user.
            if (EnforceNodeAccessOnUpdates && !AccessHandler.AccessRightWrite(nodeInfo.NodeId, CurrentUserInfo))
                throw new PrivaVia.ErrorHandling.AccessDeniedException(PrivaVia.Utility.FileLocalizer.Default.Localize("No permission to update {0}, staffid: {1}", nodeInfo.NodeId, CurrentUserInfo.StaffId));
            LockService.AssertNotLocked(nodeInfo.NodeId);

            // A parent change is a move, so both the old and the new parent must be unlocked. The
            // cached parent id is dropped before the write, and AfterUpdate drops it again.
            if (nodeInfo.parentId != origNodeInfo.parentId)
            {
                LockService.AssertNotLocked(nodeInfo.parentId); // Also check that we aren't changing parents 
                LockService.AssertNotLocked(origNodeInfo.parentId); // Also check that we aren't changing parents 
                NodeHandler.RemoveFromParentIdCache(nodeInfo.NodeId);
            }
        }

        public override void AfterUpdate(object obj, object original)
        {
            base.AfterUpdate(obj, original);
            NodeBase nodeInfo = (NodeBase)obj;
            // Dropped again after the write, as NodeHandler.MoveNode does, so an old parent id
            // read and cached between BeforeUpdate and the update is not kept.
            if (nodeInfo.parentId != ((NodeBase)original).parentId)
                NodeHandler.RemoveFromParentIdCache(nodeInfo.NodeId);
        }

        /// <summary>
        /// The checks and the lookup clearing run before the base hook, unlike the other hooks. If
        /// the access or lock check throws, the lookup is left as it was.
        /// </summary>
        public override void BeforeDelete(object obj)
        {
            NodeBase nodeInfo = (NodeBase)obj;
            if (EnforceNodeAccessOnUpdates && !AccessHandler.AccessRightWrite(nodeInfo.NodeId, CurrentUserInfo))
                throw new PrivaVia.ErrorHandling.AccessDeniedException(PrivaVia.Utility.FileLocalizer.Default.Localize("No permission to Delete {0}, staffid: {1}", nodeInfo.NodeId, CurrentUserInfo.StaffId));

            LockService.AssertNotLocked(nodeInfo.NodeId);
            AccessHandler.ClearNodeAccessLookup(nodeInfo.NodeId);
            base.BeforeDelete(obj);
        }

        /// <summary>
        /// Runs after the base hook so the node row and its NodeId exist before the access lookup
        /// is filled.
        /// </summary>
        public override void AfterCreate(object obj)
        {
            base.AfterCreate(obj);
            if (DisableNodeAccessPreviewOnCreate == false)
                AccessHandler.SetNodeAccessLookup(((NodeBase)obj).NodeId);
        }

        /// <summary>
        /// The flag is instance state, so every read through this handler while a runs is
        /// unfiltered. finally restores the earlier value even if a throws, so nested calls unwind
        /// correctly.
        /// </summary>
        protected void ExecuteWithoutNodeAccessOnReads(Action a)
        {
            var oldval = DisableNodeAccessChecksOnReads;
            try {
                DisableNodeAccessChecksOnReads = true;
                a();
            }
            finally
            {
                DisableNodeAccessChecksOnReads = oldval;
            }
        }

        /// <summary>
        /// Same pattern for the update flag: AccessHandler checks in the Before… hooks are skipped
        /// while a runs, but lock checks are not.
        /// </summary>
        protected void ExecuteWithoutNodeAccessOnUpdates(Action a)
        {
            var oldval = DisableNodeAccessOnUpdates;
            try
            {
                DisableNodeAccessOnUpdates = true;
                a();
            }
            finally
            {
                DisableNodeAccessOnUpdates = oldval;
            }
        }

        /// <summary>
        /// Forces the all-dimensions clause for the duration of a, even for document
        /// administrators.
        /// </summary>
        protected void ExecuteWithFullAccessDimensionCheck(Action a)
        {
            var oldval = OnlyDimensionZeroAccessCheck;
            try
            {
                OnlyDimensionZeroAccessCheck = false;
                a();
            }
            finally
            {
                OnlyDimensionZeroAccessCheck = oldval;
            }
        }
        /// <summary>
        /// The query has no deleted filter, so soft-deleted rows are still found. No row gives
        /// (false, false); a row gives exists=true and wasDeleted=true when its deleted timestamp
        /// is not null.
        /// </summary>
        public static (bool exists, bool wasDeleted) IsNodeDeletedAndOrExists(long nodeId)
        {
            DBHandler handler = new DBHandler();
            var sql = "select top 1 id,deleted from Node where id = @nodeId";
            var cmd = handler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@nodeId", nodeId);
            var nodeData = handler.SqlQuery(cmd);
            var nodes = new List<(long?, DateTime?)>();
            foreach (DataRow row in nodeData.Tables[0].Rows)
            {
                nodes.Add((PrivaVia.Database.Utility.ReadDataRowValue(row, "id") as long?,
                     PrivaVia.Database.Utility.ReadDataRowValue(row, "deleted") as DateTime?));
            }
            if (nodes.Count == 0) return (false, false);
            else return (true, nodes[0].Item2.HasValue);
        }

    }
}
