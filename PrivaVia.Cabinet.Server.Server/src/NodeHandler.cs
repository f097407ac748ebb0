/*
 * Static helpers for the node tree table: create, rename, move, and reads of name, type, parent,
 * inherit flag and child counts. Each one opens its own DBHandler and runs parameterized SQL.
 * Parent-id and node-type reads go through a cache named after the class, with entries lasting 365
 * days. Parent entries are dropped by RemoveFromParentIdCache, which MoveNode and
 * NodeBaseHandler's update hooks call when a parent changes. The create, update, rename and move
 * methods first assert through NodeLockService that the affected nodes are not locked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Caching;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.NodeAccess;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using log4net;


namespace PrivaVia.Cabinet.Server.Server
{
    public class NodeHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(NodeHandler));
        
        /// <summary>
        /// Created once in the static constructor and shared by all callers of the parent-id and
        /// node-type reads.
        /// </summary>
        private static ICache NodeBaseCache;
        static readonly NodeLockService lockService = new NodeLockService();
        
        static NodeHandler()
        {
            var cacheFactory = CacheFactory.GetCacheFactory();
            NodeBaseCache = cacheFactory.GetCache(nameof(NodeHandler));
        }
        /// <summary>
        /// Top shifts the siblings down and inserts at 1. Bottom takes an index from
        /// EsdhTreeHandler.AllocateDisplayIndex. None stores the caller's displayIndexValue.
        /// </summary>
        public enum DocumentInsertPosition
        {
            Top,
            Bottom,
            None,
        }

        /// <summary>
        /// Creates a new node.
        /// </summary>
        /// <param name="parentNodeId">defines parent node where new node will be created</param>
        /// <param name="name">name of the node to be created</param>
        /// <param name="nodeType">NodeTypes</param>
        /// <param name="displayIndexValue">not used unless documentInsertPosition is none</param>
        /// <param name="documentInsertPosition">where on the paraent node do we insert the node</param>
        /// <returns>id of newly created node</returns>
        public static long CreateNode(long parentNodeId, string name, NodeTypes nodeType, int? displayIndexValue = null, DocumentInsertPosition documentInsertPosition = DocumentInsertPosition.Top, bool doSetNodeAccesslookup = true)
        {
            // Trim throws on a null name, and the trimmed value is what gets stored.
            name = name.Trim();
            logger.Debug("parentNodeId=" + parentNodeId + " name=" + name + " nodeType=" + nodeType);
            lockService.AssertNotLocked(parentNodeId);


            long newNodeId;
            DBHandler dbHandler = new DBHandler();
            string sqlCommand = "";
            int? displayIndex = 1;
            if (documentInsertPosition != DocumentInsertPosition.None)
            {
                // Example for Top: non-deleted siblings with indexes 1, 2, 3 become 2, 3, 4 in the
                // same batch, and the new node takes 1. Deleted siblings keep their index.
                displayIndex = documentInsertPosition == DocumentInsertPosition.Top ? 1 : EsdhTreeHandler.AllocateDisplayIndex(parentNodeId);
                if (documentInsertPosition == DocumentInsertPosition.Top) sqlCommand = "update node WITH (UPDLOCK, HOLDLOCK) set displayIndex = displayIndex + 1 where parentid = @parentId and deleted is null";
                sqlCommand += @" insert into node (name, parentid, nodetype, inherit, displayIndex) 
                values (@name, @parentId, @nodeType, 1, @displayIndex)";
            }
            else
            {
                displayIndex = displayIndexValue;
                sqlCommand = "insert into node(name, parentid, nodetype, inherit,displayIndex) values (@name, @parentId, @nodeType, 1,@displayIndex)";
            }
            // SCOPE_IDENTITY returns numeric, which arrives as decimal; hence the
            // decimal-then-long cast below.
            sqlCommand += "; select SCOPE_IDENTITY()";
            SqlCommand dbCommand = dbHandler.BuildCommand(sqlCommand);
            dbCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = name;
            // A parent id of 0 is stored as NULL, which the parent-id read maps back to 0.
            dbCommand.Parameters.Add("@parentId", SqlDbType.BigInt, 8).Value = parentNodeId == 0 ? DBNull.Value : (object)parentNodeId;
            dbCommand.Parameters.Add("@nodeType", SqlDbType.Int, 4).Value = (int)nodeType;
            // With None and no displayIndexValue, the column is set to NULL.
            dbCommand.Parameters.Add("@displayIndex", SqlDbType.Int, 4).Value = displayIndex.HasValue ? (object)displayIndex.Value : DBNull.Value;

            newNodeId = (long)(decimal)dbHandler.ExecuteScalar(dbCommand);
            logger.Debug("newNodeId=" + newNodeId);

            // Skipped when the caller passes false, leaving the access lookup to be filled
            // elsewhere.
            if (doSetNodeAccesslookup)
                AccessHandler.SetNodeAccessLookup(newNodeId);
            return newNodeId;
        }

        private static string GetParentIdCacheKey(long nodeId)
        {
            return $@"NodeParent_{nodeId}";
        }
        /// <summary>
        /// The first call per node hits the database and later calls use the cache. A NULL parent
        /// comes back as 0, and a null scalar throws AccessDeniedException. The entry stays until
        /// removed, so any code that changes parentId must call RemoveFromParentIdCache.
        /// </summary>
        public static long ReadNodeParentId(long nodeId)
        {
            return NodeBaseCache.Get(GetParentIdCacheKey(nodeId), TimeSpan.FromDays(365), () =>
            {
                DBHandler dbHandler = new DBHandler();
                string sqlCommand = "select parentId from node where id = @nodeId";
                SqlCommand dbCommand = dbHandler.BuildCommand(sqlCommand);
                dbCommand.Parameters.Add("@nodeId", SqlDbType.BigInt, 8).Value = nodeId;
                object dbValue = dbHandler.ExecuteScalar(dbCommand);
                if (dbValue == null)
                    throw new AccessDeniedException();
                var value = dbValue == DBNull.Value ? 0 : (long)dbValue;
                return value;
            });
        }

        public static void RemoveFromParentIdCache(long nodeId)
        {
            NodeBaseCache.Remove(GetParentIdCacheKey(nodeId));
        }

        public static string ReadNodeName(long nodeId)
        {
            DBHandler dbHandler = new DBHandler();
            string sqlCommand = "select name from node where id = @nodeId";
            SqlCommand dbCommand = dbHandler.BuildCommand(sqlCommand);
            dbCommand.Parameters.Add("@nodeId", SqlDbType.BigInt, 8).Value = nodeId;
            // If the scalar is null, the cast yields null and that is returned.
            string returnString = (string)dbHandler.ExecuteScalar(dbCommand);
            logger.DebugFormat("Name of {0} is '{1}'", nodeId, returnString);
            return returnString;
        }

        public static NodeTypes ReadNodeType(long nodeId)
        {
            // Cached under its own key. This class has no call that removes type entries, so a
            // cached type stays for the entry's lifetime.
            return NodeBaseCache.Get($@"NodeType_{nodeId}", TimeSpan.FromDays(365), () =>
            {
                DBHandler dbHandler = new DBHandler();
                string sqlCommand = "select NodeType from node where id = @nodeId";
                SqlCommand dbCommand = dbHandler.BuildCommand(sqlCommand);
                dbCommand.Parameters.Add("@nodeId", SqlDbType.BigInt, 8).Value = nodeId;
                // A null scalar becomes a null NodeTypes? and raises MissingResourceException
                // instead of being cached.
                int? returnValue = (int?)dbHandler.ExecuteScalar(dbCommand);
                var returnValueInt = (NodeTypes?)returnValue;
                if (returnValueInt == null) throw new MissingResourceException($@"Case/dossier with id {nodeId} not found.");
                return (NodeTypes)returnValueInt;
            });
        }

        public static bool ReadNodeInherit(long nodeId)
        {
            string sqlCommand = "SELECT [inherit] FROM [Node] WHERE [id] = @param1";
            var inherit = new DBHandler().ExecuteScalarWithTypeCheck<bool>(sqlCommand, nodeId);
            return inherit.Value;
        }

        /// <summary>
        /// No AccessHandler check here, unlike RenameNode; userinfo is used only in the log line.
        /// </summary>
        public static void UpdateNode(long nodeId, string newName, UserInfo userinfo)
        {
            newName = newName.Trim();
            logger.Debug("nodeId=" + nodeId + " nodeName=" + newName + " staffId=" + userinfo.StaffId);
            lockService.AssertNotLocked(nodeId);
            DBHandler dbHandler = new DBHandler();
            string sqlCommand = "update Node WITH (UPDLOCK, HOLDLOCK) set Name=@name where Id=@nodeId";
            SqlCommand dbCommand = dbHandler.BuildCommand(sqlCommand);
            dbCommand.Parameters.Add("@nodeId", SqlDbType.BigInt).Value = nodeId;
            dbCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = newName;
            dbHandler.ExecuteNonQuery(dbCommand);
        }

        /// <summary>
        /// Renames a node, if necesarry, making make the name unique by adding (2), (3) etc.
        /// </summary>
        /// <param name="newName">Desired name of the node</param>
        /// <param name="nodeId">NodeId</param>
        /// <param name="userinfo"></param>
        /// <returns>Unique name of the node</returns>
        public static string RenameNode(string newName, long nodeId, UserInfo userinfo)
        {
            newName = newName.Trim();
            logger.Debug("newName='" + newName + "' nodeId=" + nodeId + " staffId=" + userinfo.StaffId);
            // The access check comes before the lock check, so a user without write rights sees
            // AccessDeniedException first.
            if (!AccessHandler.AccessRightWrite(nodeId, userinfo)) throw new AccessDeniedException(PrivaVia.Utility.FileLocalizer.Default.Localize("No permission to rename node"));
            lockService.AssertNotLocked(nodeId);
            DBHandler dbHandler = new DBHandler();
            // The batch updates, then selects, so ExecuteScalar returns the name as read back from
            // the row after the update.
            string sqlCommand = @"update Node WITH (UPDLOCK, HOLDLOCK) set name=@newname where id=@nodeId 
                    select name from Node where id = @nodeId";
            SqlCommand dbCommand = dbHandler.BuildCommand(sqlCommand);
            dbCommand.Parameters.Add("@newName", SqlDbType.NVarChar, 255).Value = newName;
            dbCommand.Parameters.Add("@nodeId", SqlDbType.BigInt, 8).Value = nodeId;
            return (string)dbHandler.ExecuteScalar(dbCommand);
        }

        /// <summary>
        /// Checks locks on the item, the destination and the current parent. A null or empty
        /// newName keeps the old name, and the name column is only in the SET when it differs. No
        /// AccessHandler check is made here.
        /// </summary>
        public static void MoveNode(long itemToMove, long destinationNode, string newName, UserInfo userinfo)
        {
            lockService.AssertNotLocked(itemToMove);
            lockService.AssertNotLocked(destinationNode);
            // ReadNodeParentId may fill the cache with the old parent, so the entry is removed
            // right after and again after the write.
            lockService.AssertNotLocked(ReadNodeParentId(itemToMove));
            RemoveFromParentIdCache(itemToMove);
            logger.Debug("itemToMove=" + itemToMove + " destinationNode" + destinationNode);
            string oldName = ReadNodeName(itemToMove);
            if (newName == null || newName.Length == 0) newName = oldName;
            DBHandler dbHandler = new DBHandler();
            string sqlCommand = @"UPDATE node WITH (UPDLOCK, HOLDLOCK) 
                      SET parentid=@destinationNode
                      " + (newName != oldName ? ",name = @newName" : "") + @"
                      WHERE id = @itemToMove";
            var dbCommand = dbHandler.BuildCommand(sqlCommand);
            dbCommand.Parameters.AddWithValue("@destinationNode", destinationNode);
            if (newName != oldName) dbCommand.Parameters.AddWithValue("@newName", newName);
            dbCommand.Parameters.AddWithValue("@itemToMove", itemToMove);
            dbHandler.ExecuteNonQuery(dbCommand);
            RemoveFromParentIdCache(itemToMove);
        }

        public static long GetFolderNodeIdOfType(long parentFolderNodeId, NodeTypes nodeType)
        {
            // No deleted filter, so a soft-deleted folder of that type can be returned. When
            // several match, the first row returned is used.
            string sqlCommand = @"select id from node 
                      where nodetype = @FolderNodeType 
                        and parentId = @parentFolderNodeId
                    ";
            DBHandler dbHandler = new DBHandler();

            SqlCommand dbCommand = dbHandler.BuildCommand(sqlCommand);
            dbCommand.Parameters.AddWithValue("@FolderNodeType", nodeType);
            dbCommand.Parameters.AddWithValue("@parentFolderNodeId", parentFolderNodeId);

            DataSet data = dbHandler.SqlQuery(dbCommand);
            // No match throws ApplicationException, and a NULL in the first column gives -1.
            if (data.Tables[0].Rows.Count == 0)
            {
                throw new ApplicationException($"Could not find {nodeType.ToString()} folder under: {parentFolderNodeId}");
            }
            return data.Tables[0].Rows[0][0] == DBNull.Value ? -1 : (long)data.Tables[0].Rows[0][0];
        }

        /// <summary>
        /// Counts non-deleted children of the given type whose name equals title exactly, under SQL
        /// Server's comparison rules for that column. The result is true if there is at least one.
        /// </summary>
        public static bool HasSubNodesOfTypeWithTitle(long nodeId, NodeTypes nodeType, string title)
        {
            DBHandler dbHandler = new DBHandler();
            string sqlCommand = @"select count(*) from node 
                     where
                       parentId = @nodeId 
                       and node.nodeType = @nodeType
                       and node.deleted is null
                       and node.name = @title
                     ";

            SqlCommand dbCommand = dbHandler.BuildCommand(sqlCommand);

            dbCommand.Parameters.AddWithValue("@nodeId", nodeId);
            dbCommand.Parameters.AddWithValue("@title", title);
            dbCommand.Parameters.Add("@nodeType", SqlDbType.Int, 4).Value = (int)nodeType;
            dbCommand.CommandType = CommandType.Text;

            var dbValue = dbHandler.ExecuteScalar(dbCommand);
            // count(*) returns an int; the DBNull branch maps any null result to 0.
            int returnValue = dbValue == DBNull.Value ? 0 : (int)dbValue;

            return returnValue > 0;
        }

        /// <summary>
        /// Same count as HasSubNodesOfTypeWithTitle without the name condition.
        /// </summary>
        public static bool HasSubNodesOfType(long nodeId, NodeTypes nodeType)
        {
            DBHandler dbHandler = new DBHandler();
            string sqlCommand = @"select count(*) from node 
                     where
                       parentId = @nodeId 
                       and node.nodeType = @nodeType
                       and node.deleted is null
                     ";

            SqlCommand dbCommand = dbHandler.BuildCommand(sqlCommand);

            dbCommand.Parameters.AddWithValue("@nodeId", nodeId);
            dbCommand.Parameters.Add("@nodeType", SqlDbType.Int, 4).Value = (int)nodeType;
            dbCommand.CommandType = CommandType.Text;

            var dbValue = dbHandler.ExecuteScalar(dbCommand);
            int returnValue = dbValue == DBNull.Value ? 0 : (int)dbValue;

            return returnValue > 0;
        }

        /// <summary>
        /// Counts every non-deleted direct child regardless of type; grandchildren are not
        /// included.
        /// </summary>
        public static int GetNumberOfSubnodes(long nodeId)
        {
            DBHandler dbHandler = new DBHandler();
            string sqlCommand = @"select count(*) from node 
                     where
                       parentId = @nodeId 
                       and node.deleted is null
                     ";

            SqlCommand dbCommand = dbHandler.BuildCommand(sqlCommand);

            dbCommand.Parameters.AddWithValue("@nodeId", nodeId);
            dbCommand.CommandType = CommandType.Text;

            var dbValue = dbHandler.ExecuteScalar(dbCommand);
            int returnValue = dbValue == DBNull.Value ? 0 : (int)dbValue;

            return returnValue;
        } 
    }
}
