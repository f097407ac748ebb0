/*
 * Fetches a document for preview and keeps the sibling order of tree nodes, held as an integer
 * displayIndex either on Node or on a caller-named property table joined by NodeId. The preview
 * path reads the document, logs it as seen only under an Esdh case parent, and turns an access
 * denial into null. Each ordering method sends one batch of SQL in which later statements read
 * indexes already changed by earlier ones, so statement order matters. The statements that update
 * Node skip rows marked deleted.
 */
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace PrivaVia.Cabinet.Server.Server
{
    public static class EsdhPreviewHandler
    {
        /// <summary>
        /// Returns null both when access is denied and when the lookup itself finds nothing; a seen
        /// entry is written only when the document's parent node is an Esdh case.
        /// </summary>
        public static Document GetPreviewDocumentInfo(long nodeId, short version, EsdhUserInfo userinfo)
        {
            try
            {
                Document tmpResult = DocHandler.GetDocumentInfo(nodeId, version, userinfo, false, "You do not have access to this document", false);

                if (tmpResult != null)
                {
                    if (NodeHandler.ReadNodeType(tmpResult.parentId) == NodeTypes.EsdhCase)
                        LogDB.WriteDocumentSeen(userinfo, tmpResult);
                }
                return tmpResult;
            }
            catch (PrivaVia.ErrorHandling.AccessToDocumentDeniedException)
            {
                return null;
            }
        }
    }

    public class EsdhTreeHandler 
    {
        private static LocalizeFormatDelegate Localize = FileLocalizer.Default.Localize;

        /// <summary>
        /// The table name is spliced into SQL text, so only letters, digits, underscore, dot and
        /// square brackets may pass: "dbo.[Props]" is accepted, while null, empty, or a name with a
        /// space or semicolon throws ArgumentException.
        /// </summary>
        private static string CheckedTableName(string propertyTable)
        {
            if (string.IsNullOrEmpty(propertyTable) || !Regex.IsMatch(propertyTable, @"^[A-Za-z0-9_\.\[\]]+$"))
                throw new ArgumentException("Invalid property table name.", nameof(propertyTable));
            return propertyTable;
        }

        /// <summary>
        /// MAX over no rows yields NULL, read back as DBNull, so a parent with no live children
        /// gets 1; a parent whose highest child index is 4 gets 5. The value is only computed, not
        /// stored.
        /// </summary>
        public static int AllocateDisplayIndex(long parentNodeId)
        {
            string sql = "select max(displayIndex) from node where node.parentId = @parentId and node.deleted is null";

            DBHandler dbh = new DBHandler();
            SqlCommand cmd = dbh.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@parentId", parentNodeId);

            object result = dbh.ExecuteScalar(cmd);
            return result == System.DBNull.Value ? 1 : (int)result + 1;
        }

        /// <summary>
        /// Takes the maximum from the property table instead, joined to Node so the parent and
        /// deleted filters still apply.
        /// </summary>
        public static int AllocateDisplayIndex(string propertyTable, long parentNodeId)
        {
            DBHandler dbh = new DBHandler();

            string sql = $@"select max(displayIndex) from {CheckedTableName(propertyTable)} propertyTable join node on node.id=propertyTable.NodeId
                    WHERE node.parentId = @parentId and node.deleted is null";
            SqlCommand command = dbh.BuildCommand(sql);
            command.Parameters.AddWithValue("@parentId", parentNodeId);
            command.CommandType = System.Data.CommandType.Text;
            object result = dbh.ExecuteScalar(command);
            return result == DBNull.Value ? 1 : (int)result + 1;
        }

        /// <summary>
        /// The second statement reads the node's index after the first set it to 1, so it moves a
        /// sibling sitting at 1 to 2. A node already at 1 is not changed by the first statement.
        /// </summary>
        public static void MoveDisplayIndexToTop(long nodeId, UserInfo uinf)
        {
            DBHandler dbh = new DBHandler();
            string sql = @"UPDATE Node
                      SET displayIndex = 1 
                      WHERE  id = @nodeid
                      AND displayIndex > 1
                      AND deleted is null

                     UPDATE Node 
                      SET displayIndex = displayIndex + 1
                      WHERE displayIndex = (select displayindex from node where id = @nodeid) AND id != @nodeid
                      AND parentId = (SELECT parentid FROM Node WHERE id = @nodeid)
                      AND deleted is null";

            SqlCommand command = dbh.BuildCommand(sql);
            command.Parameters.AddWithValue("@nodeid", nodeId);

            command.CommandType = System.Data.CommandType.Text;
            dbh.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Swaps the node with the sibling above it: the node drops by one, never below 1, then the
        /// sibling now holding that index rises by one, so a node at 3 and a sibling at 2 end at 2
        /// and 3.
        /// </summary>
        public static void MoveDisplayIndexUp(long nodeId, UserInfo uinf)
        {
            DBHandler dbh = new DBHandler();
            string sql = @"UPDATE Node
                      SET displayIndex = displayIndex - 1 
                      WHERE  id = @nodeid
                      AND displayIndex > 1
                      AND deleted is null

                     UPDATE Node 
                      SET displayIndex = displayIndex + 1
                      WHERE displayIndex = (select displayindex from node where id = @nodeid) AND id != @nodeid
                      AND parentId = (SELECT parentid FROM Node WHERE id = @nodeid)
                      AND deleted is null";

            SqlCommand command = dbh.BuildCommand(sql);
            command.Parameters.AddWithValue("@nodeid", nodeId);

            command.CommandType = System.Data.CommandType.Text;
            object result = dbh.ExecuteNonQuery(command);
        }

        /// <summary> Flytter sourceNode hen på targetNodes plads. displayIndex opdateres for sourcenoden og for de mellemliggende noder
        /// i samme parent hierarki som targetnoden
        /// </summary>
        public static void MoveDisplayIndexTo(long sourceNodeId, long targetNodeId, UserInfo uinf)
        {
            // A missing target or source row leaves its values null, which the first validation
            // rejects.
            DBHandler dbh = new DBHandler();
            int? targetDisplayIndex = null;
            long? targetParentId = null;

            string sql = "select displayIndex, parentid from node where id = @targetnodeid";

            SqlCommand command = dbh.BuildCommand(sql);
            command.Parameters.AddWithValue("@targetnodeid", targetNodeId);

            DataSet ds = dbh.SqlQuery(command);

            if (ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];

                targetParentId = dr["parentid"] == DBNull.Value ? null : (long?)dr["parentid"];
                targetDisplayIndex = dr["displayIndex"] == DBNull.Value ? null : (int?)dr["displayIndex"];
            }

            int? sourceDisplayIndex = null;
            long? sourceParentId = null;

            sql = "select displayIndex, parentid from node where id = @sourcenodeid";

            command = dbh.BuildCommand(sql);
            command.Parameters.AddWithValue("@sourcenodeid", sourceNodeId);
            ds = dbh.SqlQuery(command);

            if (ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];

                sourceParentId = dr["parentid"] == DBNull.Value ? null : (long?)dr["parentid"];
                sourceDisplayIndex = dr["displayIndex"] == DBNull.Value ? null : (int?)dr["displayIndex"];

            }
            // Nothing is written unless both nodes share a parent and both have an index;
            // otherwise a localized ValidationException is thrown.
            if (!(sourceParentId.HasValue && targetParentId.HasValue)) throw new PrivaVia.ErrorHandling.ValidationException(Localize("The document does not appear to belong in a document hierarchy."));
            if (sourceParentId != targetParentId) throw new PrivaVia.ErrorHandling.ValidationException(Localize("A document cannot be moved from one document hierarchy to another."));
            if (!(sourceDisplayIndex.HasValue && targetDisplayIndex.HasValue)) throw new PrivaVia.ErrorHandling.ValidationException(Localize("A document cannot be moved from one document hierarchy to another."));

            sql = "";
            // Shifts the siblings between the two positions one step toward the gap the source
            // leaves: with A1 B2 C3 D4, moving D onto B raises B and C to 3 and 4. Equal indexes
            // add no shift statement.
            if (sourceDisplayIndex > targetDisplayIndex)
                sql += @"       UPDATE Node 
                        SET displayIndex = displayIndex + 1
                        WHERE displayIndex >= @targetIndex AND displayIndex < @sourceIndex
                        AND parentId = @parentId
                        AND deleted is null";
            else if (sourceDisplayIndex < targetDisplayIndex)
                sql += @"       UPDATE Node 
                        SET displayIndex = displayIndex - 1
                        WHERE displayIndex <= @targetIndex AND displayIndex > @sourceIndex
                        AND parentId = @parentId
                        AND deleted is null";

            // Runs last, so the source takes the target's old index once the others have moved,
            // giving A1 D2 B3 C4.
            sql += @"
                    UPDATE Node 
                    SET displayIndex = @targetIndex
                    WHERE id = @sourcenodeid
                    AND parentId = @parentId
                    AND deleted is null";

            command = dbh.BuildCommand(sql);
            command.Parameters.AddWithValue("@parentId", sourceParentId);
            command.Parameters.AddWithValue("@targetIndex", targetDisplayIndex);
            command.Parameters.AddWithValue("@sourceIndex", sourceDisplayIndex);
            command.Parameters.AddWithValue("@sourcenodeid", sourceNodeId);
            command.CommandType = System.Data.CommandType.Text;

            object result = dbh.ExecuteNonQuery(command);

        }

        /// <summary>
        /// Shifts property rows of the node's siblings, the node included, whose index lies between
        /// old and new in either order by sign(old - new), then sets the node's row to newIndex.
        /// Old 2, new 5: rows 2 to 5 drop by one and the moved row is then set to 5.
        /// </summary>
        public static void ChangeDisplayOrder(string propertyTable, long nodeId, int? oldIndex, int? newIndex)
        {
            DBHandler dbh = new DBHandler();

            string tableName = CheckedTableName(propertyTable);
            string sql = $@"UPDATE {tableName} SET displayIndex = displayIndex + sign(@oldIndex-@newIndex)
                      WHERE 
                      (
                        displayindex BETWEEN @oldIndex AND @newIndex 
                        OR displayindex between @newIndex AND @oldIndex
                      )
                      AND nodeid in 
                      (
                        SELECT siblings.id
                        FROM Node this, Node siblings 
                        WHERE this.ParentId = siblings.ParentId 
                        AND this.id = @nodeid
                      )

                  UPDATE {tableName} SET displayIndex = @newIndex WHERE nodeId = @nodeid";

            SqlCommand command = dbh.BuildCommand(sql);
            command.Parameters.AddWithValue("@nodeId", nodeId);
            // A null index goes in as DBNull; BETWEEN then matches no rows, so only the final
            // assignment has effect.
            command.Parameters.Add("@oldIndex", SqlDbType.Int).Value = (object)oldIndex ?? DBNull.Value;
            command.Parameters.Add("@newIndex", SqlDbType.Int).Value = (object)newIndex ?? DBNull.Value;
            command.CommandType = System.Data.CommandType.Text;
            object result = dbh.ExecuteNonQuery(command);
        }

    }
}
