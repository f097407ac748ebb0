using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Security.Principal;
using System.Transactions;
using PrivaVia.Utility;
using PrivaVia.Database;

using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Node.DomainEvents;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Reads, deletes and restores node trees.
    /// </summary>
    public class TreeHandler
    {
        static private readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(TreeHandler));
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        static NodeLock.NodeLockService lockService = new NodeLock.NodeLockService();

        /// <summary>		
        /// This method turns a giving database structure into a 
        /// simpliefied node structure
        /// </summary>
        /// <returns></returns>
        public static SimpleNode[] GetChildrenNodes(long nodeId, bool seeAll, bool seeDeleted, bool treeElementsOnly, UserInfo userinfo)
        {
            logger.DebugFormat("nodeid={0}, staffid={1}, seeAll={2}, seeDeleted={3}", nodeId, userinfo.StaffId, seeAll, seeDeleted);

            DBHandler dbHandler = new DBHandler();

            // The query is assembled from fixed fragments chosen by the flags; only nodeId and
            // staffId are passed as parameters. READ UNCOMMITTED lets the listing see rows other
            // transactions have not committed yet.
            string cmd = @"SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;
select n.id, n.[name], n.nodetype, n.deleted,
  isnull([Read],0) [Read],
  isnull([Write],0) Write,
  isnull([Admin],0) Admin,
  (select 1 where exists(select 1 from node n2 where n2.parentid=n.id " 

+ ((treeElementsOnly)? " and n2.nodetype<>4 and n2.nodetype<>12 " : "/* all nodetypes */")
+   (( seeDeleted )? "/* see deleted */" : "and n2.deleted is null")
 +  @")
  ) haschildren
from Node n
Outer apply AccessRights(n.Id, @staffId) UserAccessRights
join NodeTypeOrdering nto on nto.NodeType=n.NodeType
where n.parentId " + ((nodeId==0)? "is null":"= @nodeId") + @"
" + ((seeDeleted)? "/* see deleted */":"and n.deleted is null") + @"
" + ((seeAll)? "/* see all */" : "and not UserAccessRights.[Read] is null" ) + @"
" + ((treeElementsOnly)? "and n.nodeType<>4" : "/* all nodetypes */") + @"
order by nto.Priority,n.[name]
";

            SqlCommand cmd_db = dbHandler.BuildCommand(cmd);
            cmd_db.Parameters.Add("@nodeId", SqlDbType.BigInt).Value = nodeId;
            cmd_db.Parameters.Add("@staffId", SqlDbType.Int).Value = userinfo.StaffId;

            var result = new List<SimpleNode>();
            DataSet dset = dbHandler.SqlQuery(cmd_db);
            foreach (DataRow row in dset.Tables[0].Rows)
            {
                SimpleNode node = new SimpleNode(
                    (long)row["id"],
                    (string)row["name"],
                    (NodeTypes)row["nodeType"],
                    (bool)row["Read"],
                    (bool)row["Write"],
                    (bool)row["Admin"],
                    (row["Deleted"] != DBNull.Value) ? true : false,
                     (row["haschildren"] != DBNull.Value) ? true : false
                    );
                result.Add(node);
            }

            logger.Debug("Returning " + result.Count.ToString() + " nodes");
            return result.ToArray();
        }

        /// <summary>
        /// returns nodes that represent the path to given node. root first end with nodeId last
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public static SimpleNode[] GetPathNodes(long nodeId)
        {
            logger.DebugFormat("nodeid={0}", nodeId);

            // The rows come back root first, ordered by position. Access rights are not checked
            // here and are always reported as false.
            string cmd = @"SELECT pte.nodeId, n.[name], n.nodetype, n.deleted 
from PathToElement(@nodeId) pte 
join Node n on n.Id=pte.nodeId 
order by position asc";


            DBHandler dbHandler = new DBHandler();
            SqlCommand cmd_db = dbHandler.BuildCommand(cmd);
            cmd_db.Parameters.Add("@nodeId", SqlDbType.BigInt).Value = nodeId;

            DataSet dset = dbHandler.SqlQuery(cmd_db);

            var result = new List<SimpleNode>();
            foreach (DataRow row in dset.Tables[0].Rows)
            {
                SimpleNode node = new SimpleNode(
                    (long)row["nodeId"],
                    (string)row["name"],
                    (NodeTypes)row["nodeType"],
                    false,
                    false,
                    false,
                    (row["Deleted"] != DBNull.Value) ? true : false,
                    true
                    );
                result.Add(node);
            }

            return result.ToArray();
        
        }

         /// <summary>
        /// Returns true, if this nodeId is a decendant of (a child/grandchild.. ) to the ancestor . Same return value with ancestors arguments in changed places gives the opposite return value. 
        /// Returns false if they are siblings or his neither a parent to the other.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="ancestor"></param>
        /// <returns></returns>
        public static bool IsDecendantOf(long nodeId, long ancestor)
        {
          
            // pathtoelement lists the nodes from the root down to nodeId. Whether nodeId itself is
            // in that list decides what IsDecendantOf(x, x) returns.
            string cmd = @"select 1 from dbo.pathtoelement (@nodeId)
                      where nodeid = @ancestor";


            DBHandler dbHandler = new DBHandler();
            SqlCommand cmd_db = dbHandler.BuildCommand(cmd);
            cmd_db.Parameters.AddWithValue("@nodeId", nodeId);
            cmd_db.Parameters.AddWithValue("@ancestor", ancestor);




            object obj = dbHandler.ExecuteScalar(cmd_db);

            return (obj != null);
        }

        /// <summary>
        /// Undeletes a node and, if requested, its subtree.
        /// </summary>
        /// <param name="node">describes the subtree to undelete</param>
        /// <param name="userinfo"></param>
        /// <remarks>Danger if used on document level, because it does not delete or update Documents! </remarks>
        public static void UnDeleteTreeRecursive(SimpleNode node, long parentNodeId, bool recurse, UserInfo userinfo)
        {
            logger.DebugFormat("nodeId={0} nodetype={1} staffId={2}, recurse={3}",
                node.NodeId, node.NodeType, userinfo.StaffId, recurse);

            var dbHandler = new DBHandler();


            // A lock on any node in the subtree stops the walk at that point with the exception
            // raised by AssertNotLocked. Nodes restored before that point stay restored.
            lockService.AssertNotLocked(node.NodeId);

            // A node that is not marked deleted is not updated, but recursion into its children
            // still goes ahead.
            if (node.Deleted)
            {
                string cmd = @"update Node set Deleted=null
        where Id=@NodeId and NodeType=@NodeType";

                SqlCommand cmd_node = dbHandler.BuildCommand(cmd);
                cmd_node.Parameters.Add("@NodeId", SqlDbType.Int).Value = node.NodeId;
                cmd_node.Parameters.Add("@NodeType", SqlDbType.Int).Value = (int)node.NodeType;

                // No row changed means the id and type do not match a node row. The subtree is
                // then left untouched.
                if (dbHandler.ExecuteNonQuery(cmd_node) == 0)
                {
                    logger.Debug("Node " + node.NodeId.ToString() + " not undeleted");
                    return;
                }
                logger.Debug("Node " + node.NodeId.ToString() + " itself undeleted");
            }

            // For document nodes the Documents row is restored as well. Other node types restore
            // their children instead of a document.
            if (node.NodeType == NodeTypes.Document)
            {
                string cmd = @"update Documents set Deleted=null where NodeId=@NodeId";

                SqlCommand cmd_doc = dbHandler.BuildCommand(cmd);
                cmd_doc.Parameters.Add("@NodeId", SqlDbType.Int).Value = node.NodeId;

                dbHandler.ExecuteNonQuery(cmd_doc);
            }
            else
            {
                 if (recurse)
                {
                    // The children are listed with seeAll and seeDeleted both true, so every child
                    // is visited, whether readable or deleted. Children that are not deleted pass
                    // through without an update but still have their own subtrees walked.
                    foreach (SimpleNode child in GetChildrenNodes(node.NodeId, true, true, false, userinfo))
                    {
                        UnDeleteTreeRecursive(child, node.NodeId, recurse, userinfo);
                    }
                }
            }
        }

        /// <summary>
        /// Finds The tree of a node, element or container. 
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="userinfo"></param>
        /// <returns>Nodes which could not be found is not in the result because they are either delted (i.e already deleted before the delete the tree)</returns>
        public static List<(long NodeId, NodeTypes NodeType, bool Result, long? ParentNodeId)> RecursiveTree(long nodeId, UserInfo userinfo)
        {
            var result = new List<(long NodeId, NodeTypes NodeType, bool Result, long? ParentNodeId)>();
            var nodetype = NodeHandler.ReadNodeType(nodeId);
            RecursiveTreeRecursive(nodeId, nodetype, result , userinfo, null);
            return result;
        }

        
         /// <summary>
         /// Recourive delete an entire Tree, deletes first the leaves of tree those who are containers. 
         /// </summary>
         /// <param name="nodeId"></param>
         /// <param name="doUpdateDisplayIndex">should questions about node siblings ordering be looked in to, to prevent the parents displayorder have wholes. </param>
         /// <param name="userinfo"></param>
         /// <returns>true if node deletd</returns>
         public static bool SoftDeleteTree(long nodeId, bool doUpdateDisplayIndex, UserInfo userinfo, DeleteNodeContextArgs contextArgs = null)
         {
             // Without context arguments, the node being deleted is taken as the originator, so
             // every event in the subtree carries the root id.
             if (contextArgs == null) contextArgs = new DeleteNodeContextArgs() { OriginatingNodeId = nodeId, Context = NodeDeleteContext.Unknown };

             logger.DebugFormat("nodeId={0} staffId={1} ", nodeId, userinfo.StaffId);

             var nodetype = NodeHandler.ReadNodeType(nodeId);
             bool result = SoftDeleteTreeRecursive(nodeId, nodetype, doUpdateDisplayIndex, userinfo, contextArgs);
             // The access lookup is refreshed for the starting node even when nothing was deleted.
             AccessHandler.SetNodeAccessLookup(nodeId);
             return result;
         }

        /// <summary>
        /// Renumbers the display index of the node's siblings, so the ordering has no gaps.
        /// </summary>
        private static void UpdateDisplayIndex(long nodeId, UserInfo userinfo)
        {
            // The parent is read from the deleted node, so this must run after the delete and
            // before the node is moved elsewhere.
            long parentNodeId = NodeHandler.ReadNodeParentId(nodeId);

            // rank() over displayIndex renumbers the remaining siblings from 1 with no gaps, e.g.
            // 1,3,4 becomes 1,2,3. Ties get the same rank. Siblings with a null displayIndex,
            // including the one just deleted, are left out.
            string cmd = @"create table #NewOrdering
                     (
                       id bigint, 
                       newDisplayIndex bigint
                     )

                     insert into #NewOrdering (id, newDisplayIndex)
                     select id, rank() OVER (ORDER BY displayIndex) as newDisplayIndex
                     from node where parentid = @parentNodeId and displayIndex is not null

                     update node WITH (UPDLOCK, HOLDLOCK) set displayindex = (select newDisplayIndex from #NewOrdering where #NewOrdering.id=node.id)
                     where parentid = @parentNodeId and displayindex is not null
 
                     drop table #NewOrdering";


            DBHandler dbHandler = new DBHandler();
            SqlCommand cmd_db = dbHandler.BuildCommand(cmd);
            cmd_db.Parameters.AddWithValue("@parentNodeId", parentNodeId);

            dbHandler.ExecuteNonQuery(cmd_db);
        }

        /// <summary>
        /// Recoursive scanning a whole container: if element, container which does not have 
        /// any children (node paraent id) with instances of nodes which is not yet deleted that 
        /// is deleted=null, and it is editable by the user. 
        /// Container may also be a container within a container (is a bit slower, 
        /// might be some redundancy).   
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="nodetype"></param>
        /// <param name="result"></param>
        /// <param name="userinfo"></param>
        /// <param name="parentNodeId">the parent of the node, added to the result</param>
        static void RecursiveTreeRecursive(
          long nodeId, NodeTypes nodetype, List<(long NodeId, NodeTypes NodeType, bool Result, long? ParentNodeId)> result, UserInfo userinfo, long? parentNodeId)
        {
            DBHandler dbHandler = new DBHandler();



            // A node that is not writable or is locked is recorded with Result false, and its
            // subtree is not visited.
            if (!AccessHandler.AccessRightWrite(nodeId, userinfo) || lockService.CheckLock(nodeId) != null)
            {
                result.Add((NodeId: nodeId, NodeType: nodetype, Result: false, ParentNodeId: parentNodeId));
                return; 
            }

            // This only reads; it performs no update. ExecuteNonQuery on a select probably returns
            // -1, which counts as true in the comparisons below, so Result may not reflect whether
            // a live child exists.
            string cmd = @"select * from Node where Id=@NodeId and NodeType=@NodeType
            and not exists ( select 1 from Node n where n.ParentId=@NodeId and n.Deleted is null )";

            //Document has no children as an property
            SqlCommand cmd_tbl_node = dbHandler.BuildCommand(cmd);
            cmd_tbl_node.Parameters.Add("@NodeId", SqlDbType.Int).Value = nodeId;
            cmd_tbl_node.Parameters.Add("@NodeType", SqlDbType.Int).Value = (int)nodetype;

            switch (nodetype)
            {
                //element and doc which do not havo any children
                case NodeTypes.Document:
                    result.Add((nodeId, nodetype, (dbHandler.ExecuteNonQuery(cmd_tbl_node) != 0), parentNodeId));
                    break;

                case NodeTypes.Folder:
                case NodeTypes.EsdhDossier:
                case NodeTypes.EsdhCase:
                case NodeTypes.DocumentLink:
                case NodeTypes.AttachedDossier:
                case NodeTypes.StandardFolder:
                case NodeTypes.PersonalFolder:
                    // Children are visited before the node itself, so the list comes out leaves
                    // first, in the same order SoftDeleteTreeRecursive deletes them. With seeAll
                    // false, children the user cannot read are neither listed nor visited.
                    foreach (SimpleNode child in GetChildrenNodes(nodeId, false, false, false, userinfo))
                    {
                        RecursiveTreeRecursive(child.NodeId, child.NodeType, result, userinfo, nodeId);
                    }
                    result.Add((nodeId, nodetype, (dbHandler.ExecuteNonQuery(cmd_tbl_node) != 0), parentNodeId));
                    break;
                default:
                    result.Add((nodeId, nodetype, false, parentNodeId));
                    break;
            }
        }


        /// <summary>
        /// The recoursive deleting  nodes which does not have any children with instances of nodes which is not yet deleted that 
        /// is deleted=null, and it is editable by the user. 
        /// Node containers containers may de multi-level so it is done recoursively first deleting 
        /// the lowest level it can achieve.   
        /// </summary>
        /// <param name="nodeId">the node to delete </param>
        /// <param name="nodetype">the type of node</param>
        /// <param name="doUpdateDisplayIndex"></param>
        /// <param name="userinfo"></param>
        /// <param name="contextArgs">passed on with the deleted event</param>
        /// <returns>true if the node deleted, false if not</returns>
        static bool SoftDeleteTreeRecursive(
            long nodeId, NodeTypes nodetype, bool doUpdateDisplayIndex, UserInfo userinfo, DeleteNodeContextArgs contextArgs
           )
        {
            logger.DebugFormat("nodeId={0} nodetype={1} staffId={2}",
                nodeId, nodetype, userinfo.StaffId);

            DBHandler dbHandler = new DBHandler();

            if (!AccessHandler.AccessRightWrite(nodeId, userinfo))
            {
                return false;
            }
            if (lockService.CheckLock(nodeId) != null)
            {
                return false;
            }

            switch (nodetype)
            {
                case NodeTypes.Document:
                    //set the document at first. 
                    string cmd_doc = @"update Documents WITH (UPDLOCK, HOLDLOCK) 
                              set Deleted=getdate() 
                            where NodeId=@NodeId";

                    SqlCommand cmd_document = dbHandler.BuildCommand(cmd_doc);
                    cmd_document.Parameters.Add("@NodeId", SqlDbType.Int).Value = nodeId;
                    dbHandler.ExecuteNonQuery(cmd_document);

                    // then the node if the document denotes delted, the node will follow the document in it 
                    // to the deletion, unless the link between Documents and the node in the where clause in the update below
                    // fails is the node not match the type of document (see LinkDocumentToNode).  
                    string cmd_node = @"update Node WITH (UPDLOCK, HOLDLOCK) set Deleted=getdate() , DisplayIndex = null
              where Id=@NodeId and NodeType=@NodeType
              and not exists ( select 1 from Documents d where d.NodeId=@NodeId and d.Deleted is null )";

                    //Document has no children as an property
                    SqlCommand cmd_tbl_node = dbHandler.BuildCommand(cmd_node);
                    cmd_tbl_node.Parameters.Add("@NodeId", SqlDbType.Int).Value = nodeId;
                    cmd_tbl_node.Parameters.Add("@NodeType", SqlDbType.Int).Value = (int)nodetype;

                    //not deleted if the document is not found 
                    if (dbHandler.ExecuteNonQuery(cmd_tbl_node) == 0)
                    {
                        logger.Debug("Node " + nodeId.ToString() + " not deleted");
                        return false;
                    }
                    LogDB.WriteDocumentDeleted(
                                  userinfo, 
                                  DocHandler.GetDocumentInfo(nodeId, -1, userinfo, false, "You do not have access to this document", false)
                              );
                    
                    logger.Debug("Document Node " + nodeId.ToString() + " deleted");
                    if (doUpdateDisplayIndex) UpdateDisplayIndex(nodeId, userinfo);

                    PrivaVia.Utility.DomainEvents.Raise(new NodeDeletedDomainEvent(nodeId, nodetype, contextArgs));
                  
                    return true;

                case NodeTypes.Folder:
                case NodeTypes.EsdhDossier:
                case NodeTypes.EsdhCase:
                case NodeTypes.DocumentLink:
                case NodeTypes.AttachedDossier:
                case NodeTypes.StandardFolder:
                case NodeTypes.PersonalFolder:
                    // Children are deleted before the parent, because the parent update only
                    // succeeds when no child is left undeleted. A child that is locked or not
                    // writable keeps its parent, and every ancestor above it, undeleted.
                    foreach (SimpleNode child in GetChildrenNodes(nodeId, false, false, false, userinfo))
                    {
                        // The result of each child is ignored here. The parent's own update
                        // decides, by checking for children that are still undeleted.
                        SoftDeleteTreeRecursive(child.NodeId, child.NodeType, doUpdateDisplayIndex, userinfo, contextArgs);
                    }

                    // The not-exists guard makes a container with any live child stay as it is,
                    // and the method then returns false. DisplayIndex is cleared so the deleted
                    // node drops out of the sibling ordering.
                    string cmd = @"update Node WITH (UPDLOCK, HOLDLOCK) set Deleted=getdate(), DisplayIndex = null 
            where Id=@NodeId and NodeType=@NodeType
            and not exists ( select 1 from Node n where n.ParentId=@NodeId and n.Deleted is null )";

                    SqlCommand cmd_tbl_node2 = dbHandler.BuildCommand(cmd);
                    cmd_tbl_node2.Parameters.Add("@NodeId", SqlDbType.Int).Value = nodeId;
                    cmd_tbl_node2.Parameters.Add("@NodeType", SqlDbType.Int).Value = (int)nodetype;
                    if (dbHandler.ExecuteNonQuery(cmd_tbl_node2) == 0)
                    {
                        logger.Debug("Node " + nodeId.ToString() + " not deleted");
                        return false;
                    }
                    logger.Debug("Node " + nodeId.ToString() + " deleted");
                    if (doUpdateDisplayIndex) UpdateDisplayIndex(nodeId, userinfo);

                    PrivaVia.Utility.DomainEvents.Raise(new NodeDeletedDomainEvent(nodeId, nodetype, contextArgs));
                    return true;

                default:
                    return false;
            }
        }
    }

    public class UserIdEvaluator
    {
        public UserIdentification Identification { get; private set; }
        public int UserId
        {
            get
            {
                // When the identification holds the other kind of id, each read of the property
                // calls UserHandler again, because nothing is cached.
                if (Identification.IdType == UserIdentification.IdEnumType.UserId)
                    return Identification.UserId;
                else
                    return UserHandler.GetUserId(Identification.StaffId);
            }
        }
        public int StaffId
        {
            get
            {
                if (Identification.IdType == UserIdentification.IdEnumType.StaffId)
                    return Identification.StaffId;
                else
                    return UserHandler.GetStaffId(Identification.UserId);
            }
        }
        public UserIdEvaluator(UserIdentification identification)
        {
            Identification = identification;
        }
    }
}
