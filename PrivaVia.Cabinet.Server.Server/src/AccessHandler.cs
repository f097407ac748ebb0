/*
 * Answers whether a staff member may read, write or administer a node, and maintains the rows that
 * those answers are computed from. Reads go through a process-wide cache with a 10-second lifetime
 * and fall back to the database functions dbo.AccessRights or dbo.DimensionAccessRights. Writes
 * add or delete NodeAccess rows, then rerun dbo.SetNodeAccessLookup for the affected dimension,
 * which also empties the whole cache. Case and dossier nodes get stricter checks that delegate to
 * CaseService and DossierService. The remaining queries work out which organizations and access
 * groups an employee belongs to through active memberships, trust codes and role privileges, for
 * matching against access restrictions.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Authenticate.Client;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Caching;
using PrivaVia.Database;
using log4net;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;
using static PrivaVia.Product.F2.Common.NodeAccess;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;


namespace PrivaVia.Cabinet.Server.Server
{
  /// <summary>
  /// Handles all accessrights ie. AccessRights(nodeid, userinfo)
  /// </summary>
  public class AccessHandler
  {
    #region Statics
    private static readonly ILog logger = LogManager.GetLogger(typeof(AccessHandler));

    /// <summary>
    /// One cache instance shared by every caller in the process; it holds AccessRightEntry values
    /// keyed by node, staff and dimension.
    /// </summary>
    static ICache AccessCache;

    static AccessHandler()
    {
      // Runs once, before any static member is used, so AccessCache is never null when
      // AccessRights reads it.
      ICacheFactory cf = CacheFactory.GetCacheFactory();
      AccessCache = cf.GetCache("AccessHandler-AccessRights");
    }

    #endregion

    #region Entry stuff

    /// <summary>
    /// The four flags returned by one rights lookup, stored in AccessCache so repeated checks
    /// within the cache lifetime skip the database.
    /// </summary>
    [Serializable]
    class AccessRightEntry : ICloneable
    {
      public bool Read;
      public bool Write;
      public bool Admin;
      public bool AdminSubnodes;

      public static string GetCacheKey(long nodeId, int staffId, AccessDimensions? accessDimension)
      {
        // Builds the cache key; a null dimension gets its own suffix so dimension-specific and
        // all-dimension answers never collide, e.g. node 42, staff 7, no dimension gives
        // "AccessRights:42:7:alldimensions".
        return "AccessRights:" + nodeId + ":" + staffId + ":" + (accessDimension.HasValue ? accessDimension.Value.ToString() : "alldimensions");
      }

      public AccessRightEntry()
      {
      }

      public AccessRightEntry(bool read, bool write, bool admin, bool adminsubnodes)
      {
        Read = read;
        Write = write;
        Admin = admin;
        AdminSubnodes = adminsubnodes;
      }

      /// <summary>
      /// Copies the flags into the caller's out parameters, so callers get plain bools and can
      /// never change the cached entry through them.
      /// </summary>
      public void Transfer(out bool read, out bool write, out bool admin, out bool adminsubnodes)
      {
        read = Read;
        write = Write;
        admin = Admin;
        adminsubnodes = AdminSubnodes;
      }


      public AccessRightEntry(AccessRightEntry src)
        : this(src.Read, src.Write, src.Admin, src.AdminSubnodes)
      {
      }

      /// <summary>
      /// Returns a new entry holding the same four flags, built through the copy constructor.
      /// </summary>
      public object Clone()
      {
        return new AccessRightEntry(this);
      }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Forwards to the staff-id overload using userinfo.StaffId, so both overloads share one cache
    /// and one query path.
    /// </summary>
    public static void AccessRights(long nodeId, UserInfo userinfo, out bool read, out bool write, out bool admin, out bool adminsubnodes, AccessDimensions? accessDimension = null)
    {
      AccessRights(nodeId, userinfo.StaffId, out read, out write, out admin, out adminsubnodes, accessDimension);
    }

    public static void AccessRights(long nodeId, int staffId, out bool read, out bool write, out bool admin, out bool adminsubnodes, AccessDimensions? accessDimension = null)
    {
      // when automatically adding there is no staffid - in that case, there is no access control.
      if (staffId <= 0)
      {
        // This return happens before the cache is read, so nothing is ever cached for staff ids of
        // zero or below.
        read = write = admin = adminsubnodes = true;
        return;
      }

      {
        // A cache hit returns at once; the entry can be up to 10 seconds old, so recent NodeAccess
        // changes only show here once ClearCache has run or the entry has expired.
        AccessRightEntry e = AccessCache.Get(AccessRightEntry.GetCacheKey(nodeId, staffId, accessDimension)) as AccessRightEntry;
        if (e != null)
        {
          e.Transfer(out read, out write, out admin, out adminsubnodes);
          return;
        }
      }

      string query;

      // With a dimension the lookup is restricted to that dimension through
      // dbo.DimensionAccessRights; with none, dbo.AccessRights is used, and the cache key records
      // which case was taken.
      if (accessDimension != null)
        query = "select * from dbo.DimensionAccessRights(@nodeId, @staffId, @accessDimension)";
      else
        query = "select * from dbo.AccessRights(@nodeId, @staffId)";
      
      DBHandler handler = new DBHandler();
      handler.Open();

      SqlCommand cmd = handler.BuildCommand(query);
      cmd.Parameters.Add("@nodeId", SqlDbType.BigInt).Value = nodeId;
      cmd.Parameters.Add("@staffId", SqlDbType.Int).Value = staffId;
      if (accessDimension != null)
        cmd.Parameters.Add("@accessDimension", SqlDbType.Int).Value = (int)accessDimension;

      DataSet ds = handler.SqlQuery(cmd);
      // The database function is expected to return exactly one row; an empty result makes Rows[0]
      // throw instead of denying access.
      DataRow rw = ds.Tables[0].Rows[0];
      read = (bool)rw["Read"];
      write = (bool)rw["Write"];
      admin = (bool)rw["Admin"];
      adminsubnodes = (bool)rw["AdminSubnodes"];

      AccessRightEntry entry = new AccessRightEntry(read, write, admin, adminsubnodes);

      // The cached entry is built from the same values just written to the out parameters, so a
      // later hit returns the same answer as this query.
      AccessCache.Put(AccessRightEntry.GetCacheKey(nodeId, staffId, accessDimension), entry, TimeSpan.FromSeconds(10)); // we only cache for 10 seconds because dossiers on cases change access rights behind our back

      logger.DebugFormat($"StaffId={staffId} NodeId={nodeId} read={read} write={write} admin={admin} adminsubnodes={adminsubnodes}");
    }

    /// <summary>
    /// Selects which specialized check VerifySpecializedAccessToNode runs; NoCheck matches neither
    /// branch and returns without touching the database.
    /// </summary>
    public enum AccessCheckType
    {
      NoCheck, 
      Read,
      Write
    }

    public static void VerifySpecializedAccessToNode(long nodeId, AccessCheckType check)
    {
      if (check == AccessCheckType.Read)
      {
        VerifySpecializedReadAccessToNode(nodeId);
      }
      else if (check == AccessCheckType.Write)
      {
        VerifySpecializedWriteAccessToNode(nodeId);
      }
    }

    /// <summary>
    /// This function fails if the user does not have read access to the node, because of the
    /// special logic for cases and dossiers.
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="useLock"></param>
    public static void VerifySpecializedReadAccessToNode(long nodeId, bool useLock = false)
    {
      // The node type decides which service performs the check; any type other than case or
      // dossier throws NotImplementedException, so callers must only pass those two.
      NodeTypes nodeType = NodeHandler.ReadNodeType(nodeId);

      if (nodeType == NodeTypes.EsdhCase)
      {
        CaseService caseService = new CaseService();
        // this function will fail if the node does not exist
        // No access is also tested inside this function
        caseService.VerifyAccessToCase(nodeId, CaseService.AccessTypeEnum.Read, useLock, true);
      }
      else if (nodeType == NodeTypes.EsdhDossier)
      {
        DossierService dossierService = new DossierService();
        // this function will fail if the node does not exist or there is no access
        dossierService.VerifyReadAccessToDossier(nodeId);
      }
      else throw new NotImplementedException($"VerifySpecializedReadAccessToNode not implemented for node type {nodeType}.");
    }

    /// <summary>
    /// This function fails if the user does not have write access to the node, because of the
    /// special logic for cases and dossiers.
    /// </summary>
    /// <param name="nodeId"></param>
    public static void VerifySpecializedWriteAccessToNode(long nodeId, bool useLockOnCase = true)
    {
      // Same dispatch as the read check, but for cases the lock defaults to on and a second rule
      // about editing case metadata is applied after access is confirmed.
      NodeTypes nodeType = NodeHandler.ReadNodeType(nodeId);

      if (nodeType == NodeTypes.EsdhCase)
      {
        CaseService caseService = new CaseService();
        var f2Case = caseService.VerifyAccessToCase(nodeId, CaseService.AccessTypeEnum.Write, useLockOnCase, true);
        // Having write access is not enough: if the case itself refuses metadata edits, its
        // message is raised as a ValidationException, so the caller sees the reason rather than an
        // access error.
        CanResult canResult = f2Case.CanEditCaseMetadataWithResult();
        if (canResult.Cannot)
        {
          throw new ValidationException(canResult.Message);
        }
      }
      else if (nodeType == NodeTypes.EsdhDossier)
      {
        DossierService dossierService = new DossierService();
        // this function will fail if the node does not exist or there is no access
        dossierService.VerifyDocumentWriteAccessToDossier(nodeId);
      }
      else throw new NotImplementedException($"VerifySpecializedWriteAccessToNode not implemented for node type {nodeType}.");
    }

    /// <summary>
    /// This and the overloads below are thin wrappers that run the full AccessRights lookup and
    /// pick one result, so each of them shares the same cache entry.
    /// </summary>
    public static bool AccessRightRead(long nodeId, int staffid, AccessDimensions? accessDimension = null)
    {
      bool read, write, admin, adminsubnodes;

      AccessRights(nodeId, staffid, out read, out write, out admin, out adminsubnodes, accessDimension);
      return read;
    }

    public static bool AccessRightRead(long nodeId, UserInfo userinfo, AccessDimensions? accessDimension = null)
    {
      bool read, write, admin, adminsubnodes;

      AccessRights(nodeId, userinfo, out read, out write, out admin, out adminsubnodes, accessDimension);
      return read;
    }

    public static bool AccessRightWrite(long nodeId, int staffId, AccessDimensions? accessDimension = null)
    {
      bool read, write, admin, adminsubnodes;

      AccessRights(nodeId, staffId, out read, out write, out admin, out adminsubnodes, accessDimension);
      return write;
    }

    public static bool AccessRightWrite(long nodeId, UserInfo userinfo, AccessDimensions? accessDimension = null)
    {
      bool read, write, admin, adminsubnodes;

      AccessRights(nodeId, userinfo, out read, out write, out admin, out adminsubnodes, accessDimension);
      return write;
    }

    public static bool AccessRightAdmin(long nodeId, UserInfo userinfo, AccessDimensions? accessDimension = null)
    {
      bool read, write, admin, adminsubnodes;

      AccessRights(nodeId, userinfo, out read, out write, out admin, out adminsubnodes, accessDimension);
      // The result is computed from the read and write flags together, e.g. read=true, write=false
      // returns false; the admin flag from the lookup does not take part.
      return read && write;
    }

    public static bool AccessRightAdminSubnodes(long nodeId, UserInfo userinfo, AccessDimensions? accessDimension = null)
    {
      bool read, write, admin, adminsubnodes;

      AccessRights(nodeId, userinfo, out read, out write, out admin, out adminsubnodes, accessDimension);
      // True when either write or adminsubnodes is set, e.g. write=false, adminsubnodes=true
      // returns true.
      return write || adminsubnodes;
    }

    //Drop access
    public static void RemoveEmployeeNodeAccess(long nodeId, int subjectStaffId, AccessDimensions AccessDimension,
      bool read, bool write, bool admin, bool automatic, UserInfo userinfo, bool skipAccessCheck)
    {
      // no check needed for automatic
      if ((!automatic)
          && (!skipAccessCheck))
      {
        // Callers removing their own access must pass this check first; automatic removals and
        // callers passing skipAccessCheck bypass it.
        if (!AccessRightAdmin(nodeId, userinfo))
          throw new AccessDeniedException("No access to node");
      };

      // Only a row matching every flag, including automatic, is deleted, so a manual and an
      // automatic grant for the same person are removed separately.
      string sql = @"delete from nodeaccess 
        where nodeid=@nodeId and staffid=@staffId and AccessDimension=@AccessDimension
        and [Read]=@Read and Write=@Write and Admin=@Admin and automatic=@automatic";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(sql);
      cmd.Parameters.AddWithValue("@nodeId", nodeId);
      cmd.Parameters.AddWithValue("@staffId", subjectStaffId);
      cmd.Parameters.AddWithValue("@AccessDimension", AccessDimension);
      cmd.Parameters.AddWithValue("@Read", read);
      cmd.Parameters.AddWithValue("@Write", write);
      cmd.Parameters.AddWithValue("@Admin", admin);
      cmd.Parameters.AddWithValue("@automatic", automatic);
      handler.ExecuteNonQuery(cmd);

      // The lookup is rebuilt for this node only (recursively false), and the call also empties
      // the rights cache so the removal takes effect on the next check.
      SetNodeAccessLookup(nodeId, AccessDimension, false);
    }

    public static void RemoveGroupNodeAccess(long nodeId, int groupId, AccessDimensions AccessDimension, bool read, bool write, bool admin, UserInfo userinfo, bool skipAccessCheck)
    {
      if (!skipAccessCheck)
      {
        if (!AccessRightAdmin(nodeId, userinfo))
          throw new AccessDeniedException("No access to node");
      };

      // Only manual grants (automatic=0) are matched for groups, and the row must match the read,
      // write and admin flags exactly.
      string sql = @"delete from nodeaccess 
        where nodeid=@nodeId and groupid=@deleteItem and AccessDimension=@AccessDimension
        and [Read]=@Read and Write=@Write and Admin=@Admin and automatic=0";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(sql);
      cmd.Parameters.Add("@nodeId", SqlDbType.BigInt).Value = nodeId;
      cmd.Parameters.Add("@deleteItem", SqlDbType.Int).Value = groupId;
      cmd.Parameters.AddWithValue("@AccessDimension", AccessDimension);
      cmd.Parameters.Add("@Read", SqlDbType.Bit).Value = read;
      cmd.Parameters.Add("@Write", SqlDbType.Bit).Value = write;
      cmd.Parameters.Add("@Admin", SqlDbType.Bit).Value = admin;
      handler.ExecuteNonQuery(cmd);

      SetNodeAccessLookup(nodeId, AccessDimension, false);
    }

    /// <summary>
    /// Rebuilds the lookup for every dimension that matters to this node: those granted directly in
    /// NodeAccess and those present in the parent node's employee and group lookup tables.
    /// </summary>
    public static void SetNodeAccessLookup(long nodeId)
    {
      string query =
        @"select AccessDimension From NodeAccess where nodeId=@nodeId
                     union
                     select AccessDimension from NodeAccessLookup join node on NodeId=node.parentId and node.Id= @NodeId
                     union
                     select AccessDimension from NodeAccessLookupGroup join node on NodeId=node.parentId and node.Id= @NodeId";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(query);
      cmd.Parameters.AddWithValue("@nodeId", nodeId);
      DataSet set = handler.SqlQuery(cmd);
      DataTable tbl = set.Tables[0];
      // UNION removes duplicate dimensions, so each dimension is rebuilt once; each rebuild uses
      // the default recursive mode and clears the whole rights cache.
      foreach (DataRow rw in tbl.Rows)
      {
        AccessDimensions accessDimension = (AccessDimensions)rw["AccessDimension"];
        SetNodeAccessLookup(nodeId, accessDimension);
      }

    }


    /// <summary>
    /// Runs dbo.SetNodeAccessLookup for one dimension; recursively defaults to true, and
    /// AccessRightEntry results cached before this call are discarded at the end.
    /// </summary>
    public static void SetNodeAccessLookup(long nodeId, AccessDimensions AccessDimension, bool? recursively = true, int? timeout = null)
    {
      logger.DebugFormat("SetNodeAccessLookup for node {0}, AccessDimension {1}", nodeId, AccessDimension);
      string query = @"exec dbo.SetNodeAccessLookup @nodeId, @AccessDimension, @recursively";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(query);
      // The timeout can only raise the command timeout, never lower it, e.g. a default of 30 with
      // timeout 600 becomes 600, while timeout 10 leaves 30.
      if (timeout.HasValue && timeout.Value > cmd.CommandTimeout)
        cmd.CommandTimeout = timeout.Value;
      cmd.Parameters.AddWithValue("@nodeId", nodeId);
      cmd.Parameters.AddWithValue("@AccessDimension", AccessDimension);
      cmd.Parameters.Add("@recursively", SqlDbType.Bit).Value = recursively;
      handler.ExecuteNonQuery(cmd);

      // The cache is cleared as a whole rather than per key, because a lookup change can affect
      // many nodes and staff members at once.
      ClearCache();
    }

    public static void UpdateDossierNodeAccess(long dossierNodeId)
    {
      logger.DebugFormat("UpdateDossierNodeAccess for node {0}", dossierNodeId);
      string query = @"exec dbo.UpdateDossierNodeAccess @dossierNodeId";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(query);
      cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
      handler.ExecuteNonQuery(cmd);

      // Clears the whole cache for the same reason as SetNodeAccessLookup, since the stored
      // procedure changes dossier access rows that cached answers depend on.
      ClearCache();
    }

    public static void UpdateDossierNodeAccessForAllDossiersOnCase(long caseNodeId)
    {
      // Selects non-deleted direct children of the given node that have the node type in the
      // filter; nested nodes further down are not included.
      String sqlDossierNodeIds = "select id from Node where nodetype=14 and parentid = @caseNodeId and deleted is null";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(sqlDossierNodeIds);
      cmd.Parameters.AddWithValue("@caseNodeId", caseNodeId);
      var data = handler.SqlQuery(cmd);
      var tbl = data.Tables[0];

      // Each node is updated by its own procedure call, so the cache is cleared once per node
      // found.
      foreach (DataRow rw in tbl.Rows)
      {
        var dossierNodeId = (long)rw["id"];

        UpdateDossierNodeAccess(dossierNodeId);
      }
    }


    public static void ClearNodeAccessLookup(long nodeId)
    {
      logger.DebugFormat("ClearNodeAccessLookup for node {0}", nodeId);
      // Two DELETE statements run in one batch, removing this node's rows from both the employee
      // and the group lookup tables.
      string query = @"
        DELETE FROM NodeAccessLookup WHERE NodeId = @NodeId
        DELETE FROM NodeAccessLookupGroup WHERE NodeId = @NodeId";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(query);
      cmd.Parameters.AddWithValue("@NodeId", nodeId);
      handler.ExecuteNonQuery(cmd);

    }

    public static void SetNodeInherit(long nodeId, bool inherit, UserInfo userinfo, bool skipAccessCheck, int? timeout = null)
    {
      // Returns early when the flag already has the requested value, so in that case neither the
      // admin check nor the update runs.
      if (GetNodeInherit(nodeId, userinfo) == inherit)
        return;

      if (skipAccessCheck == false &&
          AccessRightAdmin(nodeId, userinfo) == false
          )
        throw new AccessDeniedException("No access to node");


      logger.DebugFormat("SetNodeInherit for node {0} to {1}", nodeId, inherit);
      DBHandler handler = new DBHandler();
      // UPDLOCK and HOLDLOCK keep the row locked for the rest of the surrounding transaction;
      // lookups and the cache are left untouched here.
      string sql = @"update node WITH (UPDLOCK, HOLDLOCK) set inherit=@inherit where id=@nodeId";

      SqlCommand cmd = handler.BuildCommand(sql);
      cmd.Parameters.Add("@nodeId", SqlDbType.BigInt).Value = nodeId;
      cmd.Parameters.Add("@inherit", SqlDbType.Bit).Value = inherit;

      handler.ExecuteNonQuery(cmd);
    }

    public static bool GetNodeInherit(long nodeId, UserInfo userinfo)
    {
      // Reads the node's inherit flag directly from the node table; the userinfo argument is not
      // used in the query.
      string sql = @"select inherit from node where id=@nodeId";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(sql);
      cmd.Parameters.Add("@nodeId", SqlDbType.BigInt).Value = nodeId;
      return (bool) handler.ExecuteScalar(cmd);
    }

    #region Employee Group stuff

    public static void SetEmployeeGroupLookup()
    {
      logger.DebugFormat("SetEmployeeGroupLookup");
      DBHandler handler = new DBHandler();
      // Rebuilds the whole employee-to-group lookup in one stored procedure call, with no
      // parameters.
      string query = @"exec dbo.SetEmployeeGroupLookup";
      SqlCommand cmd = handler.BuildCommand(query);
      handler.ExecuteNonQuery(cmd);
      logger.Debug("SetEmployeeGroupLookup Done");
    }

    public static void AddEmployeeGroupToLookup(int staffId, int groupId)
    {
      // The recursive CTE starts at the given group and climbs through groupGroup to every group
      // that contains it, directly or transitively, e.g. 5 inside 9 inside 12 yields 5, 9 and 12,
      // and only missing pairs are inserted.
      string query = @"with x as
(select groupId from groups where groupID=@GroupId
union all
select groupGroup.groupId from groupGroup
    inner join x on GroupGroup.membergroupID=x.groupId
)
insert into employeegrouplookup (staffid,groupid) 
  select @staffid, groupid  from x where not exists (select 1 from employeegrouplookup where staffid=@staffid and groupid=x.groupid)
";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(query);
      cmd.Parameters.AddWithValue("@StaffId", staffId);
      cmd.Parameters.AddWithValue("@GroupId", groupId);
      handler.ExecuteNonQuery(cmd);
    }

    public static void RemoveEmployeeGroupLookup(int staffId)
    {
      // Collects every group the employee reaches through direct membership and group nesting,
      // then deletes the employee's lookup rows for any group outside that set.
      string query = @"with x as
(select groupId from Employeegroup where Staffid=@Staffid
union all
select groupGroup.groupId from groupGroup
    inner join x on GroupGroup.MemberGroupId=x.groupId
)
delete from EmployeeGroupLookup where staffid=@staffid and groupid not in (select groupid from x)
";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(query);
      cmd.Parameters.AddWithValue("@StaffId", staffId);
      handler.ExecuteNonQuery(cmd);
    }

    #endregion

    public static void AddEmployeeNodeAccess(long nodeId, int staffIdToAdd, AccessDimensions accessDimension,
      bool read, bool write, bool admin, bool automatic, UserInfo userinfo, bool skipAccessCheck)
    {
      // The admin check runs only for manual grants when the caller does not skip it.
      if (!skipAccessCheck && !automatic)
      {
        if (!AccessRightAdmin(nodeId, userinfo))
          throw new AccessDeniedException("No access to node");
      }
      
      InsertIntoNodeAccess(nodeId, staffIdToAdd, null, accessDimension, read, write, admin, automatic);
      // Unlike AddGroupNodeAccess, the lookup rebuild here uses the default recursive mode.
      SetNodeAccessLookup(nodeId, accessDimension);
    }

    public static void InsertIntoNodeAccess(long nodeId, int? staffIdToAdd, int? groupIdToAdd, AccessDimensions accessDimension,
      bool read, bool write, bool admin, bool automatic)
    {
      DBHandler handler = new DBHandler();
      // The NOT EXISTS guard makes repeated calls with identical arguments a no-op, and the
      // duplicate test keys on staff when a staff id is given, otherwise on group; AdminSubnodes
      // is stored with the same value as Write.
      string query =
        @"insert into NodeAccess(nodeid,staffid,groupid,AccessDimension,description,automatic,[Read],Write,Admin,AdminSubnodes)
        select @nodeId, @staffId, @groupId, @Accessdimension, '', @automatic, @Read, @Write, @Admin, @Write
        where not exists (
          select 1 from nodeaccess 
          where nodeId=@nodeId 
          and " + (staffIdToAdd.HasValue ? "staffId=@staffId" : "groupId = @groupId") + @"
          and AccessDimension=@AccessDimension
          and [Read]=@Read and Write=@Write and Admin=@Admin and automatic=@automatic
        )";

      SqlCommand cmd = handler.BuildCommand(query);

      cmd.Parameters.AddWithValue("@nodeId", nodeId);
      // The unused id is sent as DBNull so the row has either a staff id or a group id set.
      cmd.Parameters.AddWithValue("@staffId", staffIdToAdd.HasValue ? staffIdToAdd : (object)DBNull.Value);
      cmd.Parameters.AddWithValue("@groupId", groupIdToAdd.HasValue ? groupIdToAdd : (object)DBNull.Value);
      cmd.Parameters.AddWithValue("@AccessDimension", accessDimension);
      cmd.Parameters.Add("@Read", SqlDbType.Bit).Value = read;
      cmd.Parameters.Add("@Write", SqlDbType.Bit).Value = write;
      cmd.Parameters.Add("@Admin", SqlDbType.Bit).Value = admin;
      cmd.Parameters.AddWithValue("@automatic", automatic);
      handler.ExecuteNonQuery(cmd);
    }


    /// <summary>
    /// Group grants are always stored as manual (automatic false) and the lookup is rebuilt
    /// non-recursively, with the optional timeout passed on.
    /// </summary>
    public static void AddGroupNodeAccess(long nodeId, int groupId, AccessDimensions accessDimension, bool read,
      bool write, bool admin, UserInfo userinfo, bool skipAccessCheck, int? timeout=null)
    {
      if (!skipAccessCheck)
      {
        if (!AccessRightAdmin(nodeId, userinfo))
          throw new AccessDeniedException("No access to node");
      }

      InsertIntoNodeAccess(nodeId, null, groupId, accessDimension, read, write, admin, false);
      SetNodeAccessLookup(nodeId, accessDimension, false, timeout);
    }


    public static void ClearCache()
    {
      // Empties every cached rights entry, not only those for one node or staff member.
      AccessCache.Clear();
    }



    #endregion

    #region Routines to verify security groups

    /// <summary>
    /// This method return the DocId of the organization connected to an accessGroupId. NULL if no corresponding organization.
    /// </summary>
    /// <param name="accessGroupId"></param>
    /// <returns></returns>
    public static int? GetSecurityGroupDocId(int accessGroupId)
    {
      string query = @"select organizationId from Organization where accessGroupId = @accessGroupId";
      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(query);
      cmd.Parameters.AddWithValue("@accessGroupId", accessGroupId);
      // Returns the organization linked to the access group, or null when the scalar query gives
      // no value.
      return (int?)handler.ExecuteScalar(cmd);
    }

    /// <summary>
    /// This method return the AuthorityId connected to an accessGroupId.
    /// </summary>
    /// <param name="accessGroupId"></param>
    /// <returns></returns>
    public static int GetAuthorityIdForSecurityGroup(int accessGroupId)
    {
      // Returns the authority id that dbo.GetOrganizationPartyAuthorityId computes for the
      // organization owning the access group; the cast to int assumes such an organization exists.
      string query = "select dbo.GetOrganizationPartyAuthorityId(OrganizationId) from Organization where AccessGroupId=@param1";
      DBHandler handler = new DBHandler();

      return (int)handler.ExecuteScalar(query, accessGroupId);
    }

    /// <summary>
    /// An item is visible for an employee only if there are none access retrictions (the list is empty) or
    /// the employee is part of one of the security groups specified in the list.
    /// </summary>
    /// <param name="staffId"></param>
    /// <param name="accessRestrictions"></param>
    /// <returns></returns>
    public static bool IsUserPartOfAccessRestriction(int staffId, List<EsdhParty> accessRestrictions)
    {
      // If not access restriction, then user is allowed to access.
      if (!accessRestrictions.Any())
        return true;

      // The employee's organizations come from active job memberships and from access groups
      // granted by role privileges.
      var userOrganizationDocids = GetAccessRestrictionDocIdsForEmployee(staffId);

      // Restriction entries with no DocId are ignored in both the organization and the person
      // comparisons.
      var securityGroupDocIds = accessRestrictions.Where(ar => ar.IsOrganization && ar.DocId.HasValue).Select(ar => ar.DocId.Value).ToList();

      // If the user and the restriction has one common docId, the user belongs to the restriction group ... and
      // is allowed to access.
      if (userOrganizationDocids.Intersect(securityGroupDocIds).Any())
        return true;

      // If the employee's userId belongs to the list of users mentioned, the user is allowed to access.
      var userIds = accessRestrictions.Where(ar => !ar.IsOrganization && ar.DocId.HasValue).Select(ar => ar.DocId.Value).ToList();

      // Person restrictions are compared with the user id looked up from the staff id, e.g.
      // restrictions naming user 300 admit staff whose user id is 300 even when no organization
      // matches.
      return userIds.Contains(UserHandler.GetUserId(staffId));
    }

    /// <summary>
    /// This method returns the docIds of the organizations the employee belongs to, directly or indirectly. If these
    /// docIds correspond to an accessGroup linked to a security group and the list of access restrictions created
    /// includes one or more of these docIds, the employee should have visibility restriction.
    /// </summary>
    /// <param name="staffId"></param>
    /// <returns></returns>
    public static HashSet<int> GetAccessRestrictionDocIdsForEmployee(int staffId)
    {
      // The first branch takes organizations where the employee has an active job-category
      // membership; the second takes organizations whose access group is granted by a role
      // privilege of any active membership's trust code; a membership counts as active when
      // startDate <= now < endDate.
      string query =
@"SELECT Organization.organizationId 
                      FROM Membership 
                      JOIN TrustCode 
                      ON Membership.trustCode=TrustCode.trustCode 
                      JOIN Organization 
                      ON Membership.orgId=organization.organizationId 
                       AND Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate 
                      AND TrustCode.trustCategory='job' 
                      AND Membership.StaffId = @staffId 
                      UNION
                      SELECT AccessOrg.organizationId
                      FROM membership 
                      JOIN trustCode 
                      ON trustCode.trustCode = membership.TrustCode
                      JOIN RolePrivilege 
                      ON RolePrivilege.trustId=trustCode.id
                      AND RolePrivilege.GroupId is not null
                      JOIN organization AccessOrg 
                      ON  AccessGroupid = RolePrivilege.GroupId
                      WHERE Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate 
                      AND membership.StaffId = @staffId
                      ";

      DBHandler dbHandler = new DBHandler();
      SqlCommand command = dbHandler.BuildCommand(query);
      command.Parameters.AddWithValue("@staffId", staffId);
      DataSet dataSet = dbHandler.SqlQuery(command);
      DataTable dataTable = dataSet.Tables[0];
      var accessRestrictions = new HashSet<int>();

      // The HashSet drops ids found by both branches, and null organization ids are skipped.
      foreach (DataRow row in dataTable.Rows)
      {
        if (row["OrganizationId"] != DBNull.Value)
          accessRestrictions.Add((int)row["OrganizationId"]);
      }

      return accessRestrictions;
    }

    #endregion

    public static int? GetAccessGroupIdFromOrganizationId(int organizationId)
    {
      string query = "SELECT AccessGroupId FROM Organization WHERE OrganizationId = @organizationId";
      DBHandler dbHandler = new DBHandler();
      SqlCommand command = dbHandler.BuildCommand(query);
      command.Parameters.AddWithValue("@organizationId", organizationId);
      // Returns null when no organization matches the id.
      return (int?)dbHandler.ExecuteScalar(command);
    }

    /// <summary>
    /// For a list of docIds stemming from jobs or organizations, get a corresponding list of accessGroupIds.
    /// </summary>
    /// <param name="docIds"></param>
    /// <returns></returns>
    public static Dictionary<int, int> GetAccessGroupIdsFromDocIds(List<int> docIds)
    {
      // Returning early avoids building an IN clause with an empty list, which SQL Server rejects.
      if (docIds.Count == 0)
      {
        // No results guaranteed
        return new Dictionary<int, int>();
      }

      // The ids are joined into the IN list directly as integers, e.g. [3, 8] gives "IN (3,8)".
      string query = $"SELECT organizationId, accessGroupId FROM OrganizationDetails WHERE organizationId IN ({string.Join(",", docIds)})";
      DBHandler dbHandler = new DBHandler();
      SqlCommand command = dbHandler.BuildCommand(query);
      DataSet dataSet = dbHandler.SqlQuery(command);
      DataTable dataTable = dataSet.Tables[0];
      Dictionary<int, int> dictionary = new Dictionary<int, int>();
      foreach (DataRow dataRow in dataTable.Rows)
      {
        // Organizations with no access group are left out, so the result can have fewer entries
        // than docIds; a repeated organizationId row would make Dictionary.Add throw.
        if (dataRow["accessGroupId"] != DBNull.Value)
        {
          dictionary.Add((int)dataRow["organizationId"], (int)dataRow["accessGroupId"]);
        }
      }

      return dictionary;
    }

    /// <summary>
    /// Some users are allowed to select organizations even from other authorities than their own. This information is visible
    /// in the security group configuration, there the administrator configures which organizations to be used as addressees
    /// in different contexts. For that purpose, we also need and access-group that specifies the security group. This is the
    /// access group to use. We call them admin. security groups (as opposed to normal security groups).
    /// </summary>
    /// <param name="staffId"></param>
    /// <returns></returns>
    public static HashSet<int> GetAccessGroupIdsForUnitsSecurityGroupsAndTeams(int staffId)
    {
      // Three unioned sources: access groups of organizations with an active job membership;
      // role-privilege groups whose OrganizationId equals the authority of the employee's
      // membership organization; and access groups of organizations where the employee holds an
      // active membership with the administrator trust code.
      string query =
@"SELECT Organization.accessGroupId 
  FROM Membership 
    JOIN TrustCode 
	  ON Membership.trustCode=TrustCode.trustCode 
	JOIN Organization 
	  ON Membership.orgId=organization.organizationId
		AND Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate 
		AND TrustCode.trustCategory='job' 
		AND Membership.StaffId = @staffId 

UNION

SELECT RolePrivilege.GroupId accessGroupId
  FROM membership 
    JOIN organization myOrg 
      ON orgId = myOrg.OrganizationId
    JOIN trustCode 
      ON trustCode.trustCode = membership.TrustCode
    JOIN RolePrivilege 
      ON RolePrivilege.trustId=trustCode.id
        AND RolePrivilege.GroupId is not null
  WHERE Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate 
    AND dbo.GetOrganizationPartyAuthorityId(myOrg.id) = rolePrivilege.OrganizationId
    AND membership.StaffId = @staffId

UNION

SELECT Organization.accessGroupId 
  FROM membership
  JOIN Organization 
	  ON Membership.orgId=organization.organizationId
    AND Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate
    AND trustCode = @trustCode 
		AND membership.StaffId = @staffId 
";

      DBHandler dbHandler = new DBHandler();
      SqlCommand command = dbHandler.BuildCommand(query);
      command.Parameters.AddWithValue("@staffId", staffId);
      command.Parameters.AddWithValue("@trustCode", TrustCodes.ADMINISTRATOR);
      DataSet dataSet = dbHandler.SqlQuery(command);
      DataTable dataTable = dataSet.Tables[0];
      var groupIds = new HashSet<int>();

      // Null access group ids are skipped, and the HashSet removes ids returned by more than one
      // branch.
      foreach (DataRow dataRow in dataTable.Rows)
      {
        if (dataRow["accessGroupId"] != DBNull.Value)
          groupIds.Add((int)dataRow["accessGroupId"]);
      }
      return groupIds;
    }

    public static AccessDimensions? GetAccessDimension(EsdhUserInfo userInfo)
    {
      // A null result makes AccessRights query all dimensions and cache under the all-dimensions
      // key; only users with this privilege are restricted to the Cases dimension.
      if (!userInfo.HasUserPrivilege(PrivilegeTypeType.AccessViaCaseDossierRole))
      {
        return null;
      }
      return AccessDimensions.Cases;
    }
  }
}
