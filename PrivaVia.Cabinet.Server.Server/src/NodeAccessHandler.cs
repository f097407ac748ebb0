/*
 * Manages the access restriction of a node: it reads the group and employee entries of a node,
 * replaces them with a new set, and checks whether users, units or impersonations are covered by
 * that set. SetNodeSecurityGroups is the writer. It compares the entries that GetSecurityGroups
 * returns with the requested list, removes and adds entries through AccessHandler, and logs each
 * change with LogDB. It then rebuilds the access lookup, raises a domain event and clears the
 * party cache. The check methods share one pattern: a user with read access passes, and anyone
 * else gets a localized message or an exception. The restriction list they compare against is
 * either passed in by the caller or loaded lazily. The access-info methods run large union queries
 * and map the rows with DataTableToNodeAccessInfoList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Database;
using PrivaVia.Utility; using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Organization;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Cabinet.Server.Server.AccessHelp;
using 
PrivaVia.Cabinet.Server.Server.Impersonation;
using PrivaVia.Cabinet.Server.Server.SecurityGroups;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.SecurityGroups;
using CuttingEdge.Conditions;
using log4net;

using NodeAccessInfo = PrivaVia.Product.F2.Common.NodeAccessInfo;
namespace PrivaVia.Cabinet.Server.Server {
   public static class NodeAccessHandler {
      static readonly ILog logger = LogManager.GetLogger(typeof(NodeAccessHandler));

      /// <summary>
      /// Localizes a message template and formats it with the given arguments. It is called as
      /// _(text, args) in every user-facing message below, so the English literals double as lookup
      /// keys.
      /// </summary>
      static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

      /// <summary>
      /// Resolved from the container on each read rather than cached, so a change to the shared
      /// setting takes effect on the next call. It is only consulted together with
      /// readAccessPossible when deciding whether an added entry may be read-only.
      /// </summary>
      static bool caseReadAccessRestrictionEnabled {
         get => ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().EnableCaseReadAccessRestriction;
      }

      /// <summary>
      /// Copies only the id and name of the group; the read, write, admin and automatic flags are
      /// left at their defaults.
      /// </summary>
      static NodeAccess ToNodeAccess(SecurityGroupDTO g) => new NodeAccess {GroupId = g.GroupId, GroupName = g.GroupName};


      /// <summary>
      /// Wraps each group that SecurityGroupHandler lists for the employee as a NodeAccess. The
      /// optional filters are passed through unchanged. IsMember and IsMemberOfOneOrMore use this
      /// list to test membership.
      /// </summary>
      public static List<NodeAccess> GetAvailableSecurityGroupsForEmployee(int staffId, string groupName = null, int? groupId = null, bool onlyActive = false) {
         return new SecurityGroupHandler().GetAvailableSecurityGroups(staffId, groupName, groupId, onlyActive).Select(ToNodeAccess).ToList();
      }

      /// <summary>
      /// Same lookup as GetAvailableSecurityGroupsForEmployee, but it returns the DocId of each
      /// group instead of a NodeAccess wrapper.
      /// </summary>
      public static List<int> GetAvailableSecurityGroupsAsDocIdsForEmployee(int staffId, string groupName = null, int? groupId = null, bool onlyActive = false) {
         return new SecurityGroupHandler().GetAvailableSecurityGroups(staffId, groupName, groupId, onlyActive)
                                          .Select(g => g.DocId)
                                          .ToList();
      }

      public static List<NodeAccess> GetSecurityGroups(long nodeId, UserInfo userInfo) =>
         GetSecurityGroups<List<NodeAccess>>(nodeId, userInfo);

      public static List<NodeAccess> GetSecurityGroups(long nodeId, bool includeParent, UserInfo userInfo) =>
      GetSecurityGroups<List<NodeAccess>>(nodeId, includeParent, userInfo);

      /// <summary>
      /// Chooses includeParent from the stored inherit flag of the node. A node that inherits
      /// therefore also reports the entries of its parent.
      /// </summary>
      public static T GetSecurityGroups<T>(long nodeId, UserInfo userInfo) where T: ICollection<NodeAccess>, new()
      {
         var includeParent = NodeHandler.ReadNodeInherit(nodeId);
         return GetSecurityGroups<T>(nodeId, includeParent, userInfo);
      }

      /// <summary>
      /// Returns the raw nodeaccess rows of the node in the caller's collection type. Callers that
      /// test membership ask for a HashSet, and the rest ask for a List.
      /// </summary>
      public static T GetSecurityGroups<T>(long nodeId, bool includeParent, UserInfo userInfo) where T: ICollection<NodeAccess>, new()
      {
             var securitygroups = new T();

             var commandtext = new StringBuilder();
             // Restricted to AccessDimension=0 rows. The LEFT JOINs keep entries whose group or
             // employee row is missing, leaving the name columns null.
             commandtext.Append(@"
                   SELECT nodeaccess.[nodeid], nodeaccess.[staffid], nodeaccess.groupid,  employees.name employeeName, groups.groupname, [read], [write], [admin], [automatic]
                     FROM nodeaccess
                     LEFT JOIN groups ON Groups.GroupID=nodeaccess.groupid
                     LEFT JOIN Employees ON Employees.StaffId=nodeaccess.Staffid 
                     WHERE nodeaccess.nodeid=@nodeid AND AccessDimension=0
                  ");

             // The parent's entries are added only if the node's own inherit column is 1 and its
             // parent has nodetype 13. Otherwise the subquery yields no id and the second SELECT
             // adds nothing. UNION drops rows that are identical in every column, so the same
             // entry stored on both node and parent still appears twice, because nodeid differs.
             if(includeParent)
                commandtext.Append(@"
                  UNION
                     SELECT nodeaccess.[nodeid], nodeaccess.[staffid], nodeaccess.groupid,  employees.name employeeName, groups.groupname, [read], [write], [admin], [automatic]
                     FROM nodeaccess
                     LEFT JOIN groups ON Groups.GroupID=nodeaccess.groupid
                     LEFT JOIN Employees ON Employees.StaffId=nodeaccess.Staffid 
                     WHERE AccessDimension=0 
                       AND nodeaccess.nodeid =                      
                         (SELECT casenode.id 
                           FROM node casenode 
                           WHERE CaseNode.nodetype=13
                             AND CaseNode.id=(SELECT parentId FROM Node WHERE id=@NodeId and inherit=1)) ");


            var dbhandler = new DBHandler();
            SqlCommand cmd = dbhandler.BuildCommand(commandtext.ToString());
            cmd.Parameters.AddWithValue("@nodeid", nodeId);
            DataSet ds = dbhandler.SqlQuery(cmd);

            DataTable dt = ds.Tables[0];

            // Each DBNull becomes null, so an entry has either a staff id or a group id and the
            // other is null. The four permission columns are cast straight to bool, so they must
            // never be NULL in the table.
            foreach (DataRow row in dt.Rows) {
               NodeAccess groupaccess = new NodeAccess(
                  (long)row["nodeid"],
                  row["staffid"] == DBNull.Value ? (int?)null : (int?)row["staffid"],
                  row["groupid"] == DBNull.Value ? (int?)null : (int?)row["groupid"],
                  row["employeeName"] == DBNull.Value ? (string)null : (string)row["employeeName"],
                  row["groupname"] == DBNull.Value ? (string)null : (string)row["groupname"],
                  "",
                  (bool)row["read"],
                  (bool)row["write"],
                  (bool)row["admin"],
                  (bool)row["automatic"]);
               securitygroups.Add(groupaccess);
            }

            return securitygroups;
         }


      /// <summary>
      /// Replaces the access restriction of a node with newGroups. It returns true if at least one
      /// entry was removed or added; a change to the inherit flag alone still writes the inherit
      /// flag and the lookup but returns false. A null newInherit keeps the current inherit flag.
      /// When newGroups is empty, inherit is forced back on. In that case, for a non-dossier node,
      /// the old entries are first pushed down to child nodes that carry their own restriction.
      /// </summary>
      public static bool SetNodeSecurityGroups(long nodeId, List<NodeAccess> newGroups, bool? newInherit, bool nodeIsDossier, bool readAccessPossible, EsdhUserInfo userInfo, bool allowUserNotInGroups = false, int? setNodeAccessLookupPreviewTimeout = null, bool skipAccessCheckWhenAddingGroupsToNode = false, bool allowInactiveGroups = false) {
         Condition.Requires(newGroups, "newGroups").IsNotNull();

         bool retVal = false;
         long? caseNodeId = null;
         // For a dossier, caseNodeId is its parent, provided the parent has NodeType 13. If the
         // query does not return exactly one row, caseNodeId stays null, and that null is what the
         // inherit check below tests.
         if (nodeIsDossier) {
            string cmdText = @"select casenode.id 
                       from node casenode
                       join node dossierNode on caseNode.id=DossierNode.Parentid
                       where casenode.NodeType = 13
                         and dossierNode.Id=@dossierNodeId";
            DBHandler dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(cmdText.ToString());
            cmd.Parameters.AddWithValue("@dossierNodeId", nodeId);
            DataSet ds = dbHandler.SqlQuery(cmd, "x");

            if (ds.Tables[0].Rows.Count == 1) {
               DataRow dr = ds.Tables[0].Rows[0];
               caseNodeId = (long)dr[0];
            }
         } else {
            caseNodeId = nodeId;
         }

         // The comparison uses only the node's own entries (includeParent false). Entries
         // inherited from the parent are never removed or re-added here.
         var oldNodeAccesses = GetSecurityGroups(nodeId, false, userInfo);
         // These two lists drive the whole update: the first holds the entries removed below and
         // the second the entries added below. When both are empty and the inherit flag is
         // unchanged, nothing is written and false is returned.
         var notInNewNodeAccesses = NodeAccess.ListSubtract(oldNodeAccesses, newGroups);
         var notInOldNodeAccesses = NodeAccess.ListSubtract(newGroups, oldNodeAccesses);

         bool oldNodeInherit = AccessHandler.GetNodeInherit(nodeId, userInfo);

         if (newInherit == null) {
            newInherit = oldNodeInherit;
         } else {
            // Inheritance cannot be combined with a non-empty list of entries. For a dossier the
            // rule is enforced only when no case parent was found. For a case it is always
            // enforced, so a caller must pass an empty list or newInherit false.
            if (newInherit.Value && nodeIsDossier && !caseNodeId.HasValue && newGroups.Count > 0)
               throw new CriticalException("Dossier with access restriction cannot inherit access restrictions from authority");
            if (newInherit.Value && !nodeIsDossier && newGroups.Count > 0)
               throw new CriticalException("Case with access restriction cannot inherit access restrictions from authority");
         }

         if (notInNewNodeAccesses.Count == 0 &&
             notInOldNodeAccesses.Count == 0 && oldNodeInherit == newInherit) {
            // no changes - do nothing
         } else {
            // A node that does not inherit is switched to inheriting, and its lookup is marked
            // off, before entries change. The final flag and the lookup rebuild follow at the end
            // of the method.
            if (!oldNodeInherit) {
               AccessHandler.SetNodeInherit(nodeId, true, userInfo, true);
               AccessHandler.SetNodeAccessLookup(nodeId, NodeAccess.AccessDimensions.DMSAccess, false);
            }

            // An empty list means no restriction, so the node ends up inheriting. This overrides a
            // newInherit of false that the caller may have passed.
            if (newGroups.Count == 0) {
               newInherit = true;

               // Applies only to the case, not to a dossier. The query finds child nodes of type
               // 14 that are not deleted, inherit from this node, and also carry their own access
               // entries.
               if (!nodeIsDossier) {
                  string cmdText = @"select dossiernode.id 
                       from node dossiernode
                       where dossiernode.ParentId =@CaseNodeId and nodeType=14 and deleted is null and inherit=1
                         and exists (select 1 from nodeaccess where nodeId=dossiernode.id and accessdimension=0)";
                  DBHandler dbHandler = new DBHandler();
                  SqlCommand cmd = dbHandler.BuildCommand(cmdText.ToString());
                  cmd.Parameters.AddWithValue("@CaseNodeId", nodeId);
                  DataSet ds = dbHandler.SqlQuery(cmd, "x");

                  // Each old entry of the parent is appended to the child's own entries unless the
                  // child already has that group id or staff id. Example: the parent had G1 and
                  // employee 7, and the child has G1. The child then receives G1 and employee 7
                  // and stops inheriting, so it keeps the access it effectively had before. The
                  // recursive call passes true for allowUserNotInGroups, the access-check skip and
                  // allowInactiveGroups, so it cannot fail on permission or inactive-group checks.
                  foreach (DataRow dr in ds.Tables[0].Rows) {
                     long dossierNodeId = (long)dr[0];
                     var existingGroupsOnDossier = GetSecurityGroups(dossierNodeId, false, userInfo);
                     foreach (var spg in oldNodeAccesses) {
                        if (existingGroupsOnDossier.FirstOrDefault(s => s.GroupId.HasValue && s.GroupId == spg.GroupId) == null &&
                            existingGroupsOnDossier.FirstOrDefault(s => s.StaffId.HasValue && s.StaffId == spg.StaffId) == null) {
                           existingGroupsOnDossier.Add(spg);
                        }
                     }
                     SetNodeSecurityGroups(dossierNodeId, existingGroupsOnDossier, false, true, readAccessPossible, userInfo, true, null, true, true);
                  }
               }
            }

            // Without allowUserNotInGroups, removing an entry requires write access to the node.
            // The first entry that fails this check throws, and entries removed before it stay
            // removed.
            foreach (var sg in notInNewNodeAccesses) {
               if (allowUserNotInGroups || AccessHandler.AccessRightWrite(nodeId, userInfo, null)) {
                  // A group entry is removed by group id. Any other entry is treated as an
                  // employee and needs StaffId. The Read, Write and Admin values of the stored
                  // entry are passed as they were read, so they must be non-null.
                  if (sg.GroupId.HasValue) {
                     AccessHandler.RemoveGroupNodeAccess(nodeId, sg.GroupId.Value, NodeAccess.AccessDimensions.DMSAccess, sg.Read.Value, sg.Write.Value, sg.Admin.Value, userInfo, skipAccessCheckWhenAddingGroupsToNode);
                     LogDB.WriteAccessGroupRemoved(sg, nodeIsDossier ? (long?)nodeId : null, caseNodeId, userInfo);
                  } else {
                     AccessHandler.RemoveEmployeeNodeAccess(nodeId, sg.StaffId.Value, NodeAccess.AccessDimensions.DMSAccess, sg.Read.Value, sg.Write.Value, sg.Admin.Value, sg.Automatic.Value, userInfo, allowUserNotInGroups);
                     LogDB.WriteAccessGroupRemoved(sg, nodeIsDossier ? (long?)nodeId : null, caseNodeId, userInfo);
                  }
                  retVal = true;
               } else {
                  string msg = nodeIsDossier ? _("You can not remove a security group without having write access to the dossier.") : _("You can not remove a security group without having write access to the case.");
                  throw new AccessDeniedException(msg, false, true);
               }
            }

         // Splits the entries to add by whether they carry a group id: key false holds the
         // employee entries and key true the group entries. A missing key yields an empty
         // sequence, so each add call then does nothing.
         var toAdd = notInOldNodeAccesses.ToLookup(g => g.GroupId != null);
         retVal |= AddEmployeesNodeAccess(toAdd[false], allowUserNotInGroups, userInfo, nodeId, nodeIsDossier, caseNodeId, readAccessPossible);
         retVal |= AddGroupsNodeAccess(toAdd[true], allowUserNotInGroups, userInfo, nodeId, skipAccessCheckWhenAddingGroupsToNode, setNodeAccessLookupPreviewTimeout, nodeIsDossier, caseNodeId, allowInactiveGroups, readAccessPossible);

            // The inherit flag is set to false only after all entries are in place. Only the
            // values true and null skip this step, and at this point newInherit is never null.
            if (newInherit == false) {
               AccessHandler.SetNodeInherit(nodeId, false, userInfo, true, setNodeAccessLookupPreviewTimeout);
            }
            // Rebuilds the lookup for the access dimension that the start of the block may have
            // switched off. It runs for every change, including one that only toggles inherit.
            AccessHandler.SetNodeAccessLookup(nodeId, NodeAccess.AccessDimensions.DMSAccess, true, setNodeAccessLookupPreviewTimeout);

            PrivaVia.Utility.DomainEvents.Raise(new NodeAccessChangedDomainEvent(userInfo, nodeId));

            EsdhPartyHandler.NodeAccessChangedSoClearCache(nodeId);
         }
         return retVal;
      }

      /// <summary>
      /// Adds each employee entry with read access and without admin or automatic. Write stays true
      /// unless both readAccessPossible and the shared setting are on; in that case the entry's own
      /// Write is used, and a null Write still counts as true. Example: with both on and Write
      /// false, the employee gets read-only access.
      /// </summary>
      static bool AddEmployeesNodeAccess(IEnumerable<NodeAccess> employees, bool allowUserNotInGroups, EsdhUserInfo userInfo, long nodeId, bool nodeIsDossier, long? caseNodeId, bool readAccessPossible) {
         return AddXsNodeAccess(employees, allowUserNotInGroups, userInfo, nodeId, nodeIsDossier, caseNodeId,
            nodeAccess => AccessHandler.AddEmployeeNodeAccess(nodeId,
                                                              nodeAccess.StaffId.Value,
                                                              NodeAccess.AccessDimensions.DMSAccess, true,
                                                              readAccessPossible && caseReadAccessRestrictionEnabled ? 
                                                                 nodeAccess.Write.GetValueOrDefault(true) : true, 
                                                              false, false, userInfo, allowUserNotInGroups));
      }

      /// <summary>
      /// Refuses inactive groups unless allowInactiveGroups is set. The check runs per group inside
      /// the add action, so groups added before an inactive one stay added. Write is derived as for
      /// employees.
      /// </summary>
      static bool AddGroupsNodeAccess(IEnumerable<NodeAccess> groups, bool allowUserNotInGroups, EsdhUserInfo userInfo, long nodeId, bool skipAccessCheckWhenAddingGroupsToNode, int? setNodeAccessLookupPreviewTimeout, bool nodeIsDossier, long? caseNodeId, bool allowInactiveGroups, bool readAccessPossible) {
         return AddXsNodeAccess(groups, allowUserNotInGroups, userInfo, nodeId, nodeIsDossier, caseNodeId,
            nodeAccess => {
               if (!allowInactiveGroups && IsInactiveGroup(nodeAccess.GroupId.Value))
                  throw new ValidationException(_("You cannot add the security group '{0}' because it is inactive.", nodeAccess.DisplayTitle));
               AccessHandler.AddGroupNodeAccess(nodeId,
                                                nodeAccess.GroupId.Value,
                                                NodeAccess.AccessDimensions.DMSAccess, true,
                                                readAccessPossible && caseReadAccessRestrictionEnabled ? 
                                                   nodeAccess.Write.GetValueOrDefault(true) : true,
                                                false, userInfo, skipAccessCheckWhenAddingGroupsToNode,
                                                setNodeAccessLookupPreviewTimeout);
            });
      }

      /// <summary>
      /// Shared loop for both add paths. Unless allowUserNotInGroups is set, each entry must pass
      /// CanUserEditNodeAccess before it is added. The first entry that fails throws, and entries
      /// already added stay in place. Each added entry is logged against the node when it is a
      /// dossier and always against caseNodeId. The method returns true if any entry was added.
      /// </summary>
      static bool AddXsNodeAccess(IEnumerable<NodeAccess> nodeAccesses, bool allowUserNotInGroups, EsdhUserInfo userInfo, long nodeId, bool nodeIsDossier, long? caseNodeId, Action<NodeAccess> addNodeAccessAction) {
         bool retVal = false;
         foreach (var nodeAccess in nodeAccesses) {
            if (!allowUserNotInGroups && !CanUserEditNodeAccess(nodeAccess, userInfo))
               throw new AccessDeniedException(_("You cannot add security group '{0}'.", nodeAccess.DisplayTitle), false, true);

            addNodeAccessAction(nodeAccess);
            LogDB.WriteAccessGroupAdded(nodeAccess, nodeIsDossier ? (long?)nodeId : null, caseNodeId, userInfo);
            retVal = true;
         }

         return retVal;
      }

      /// <summary>
      /// Looks the party up in the party registry by doc id. A missing or inactive party counts as
      /// no error and returns null.
      /// </summary>
      public static string CheckAccessRestrictionAccessForUserOrUnit(int partyDocId, long nodeId, EsdhUserInfo uinf, string message = "{0} is not included in the access restriction.", ICollection<NodeAccess> accessRestriction = null) {
         var party = EsdhPartyHandler.GetPartyFromPartyRegistry(partyDocId, null, uinf, true);

         if (party == null || !party.PartyActive)
            return null;

         return CheckAccessRestrictionAccessForUserOrUnit(party, nodeId, uinf, message, accessRestriction);
      }

      /// <summary>
      /// A party whose IsOrganizationalUnit is set is checked as a unit. Any other party is checked
      /// as a user through its DocId, so that party must have a DocId.
      /// </summary>
      public static string CheckAccessRestrictionAccessForUserOrUnit(EsdhParty party, long nodeId, UserInfo uinf, string message = "{0} is not included in the access restriction.", ICollection<NodeAccess> accessRestriction = null) {
         Condition.Requires(party, "party").IsNotNull();

         return party.IsOrganizationalUnit ? CheckAccessRestrictionAccessForUnit(party, nodeId, uinf, message, accessRestriction) : CheckSecurityGroupAccessForUser(party.DocId.Value, nodeId, uinf, accessRestriction, message);
      }

      /// <summary>
      /// Returns one message per party that is not covered, keyed by the party. The restriction is
      /// loaded once and shared by all checks. Null parties and parties without a DocId are
      /// skipped, and distribution lists are never reported. Unlike the single-party overload, this
      /// one branches on IsOrganization.
      /// </summary>
      public static Dictionary<EsdhParty, string> CheckAccessRestrictionAccessForUsersAndUnits(ICollection<EsdhParty> parties, long nodeId, UserInfo uinf, string message = "{0} is not included in the access restriction.", ICollection<NodeAccess> accessRestriction = null) {
         if (parties == null || parties.Count == 0)
            return new Dictionary<EsdhParty, string>(0);

         var errors = new Dictionary<EsdhParty, string>(parties.Count);

         if (accessRestriction == null)
            accessRestriction = GetSecurityGroups<HashSet<NodeAccess>>(nodeId, uinf);

         foreach (var p in parties) {
            if (p == null || !p.DocId.HasValue)
               continue;

            string error = null;

            if (p.IsDistributionList) {
               // not supported so far - group could be a unit so we can't just check whether it is a group - check whether it is a person; otherwise we just assume the group is included in the dossier
            }
            else if (p.IsOrganization) {
               error = CheckAccessRestrictionAccessForUnit(p, nodeId, uinf, message, accessRestriction);

               if (error != null)
                  errors.Add(p, error);
            }
            else {
               error = CheckSecurityGroupAccessForUser(p.DocId.Value, nodeId, uinf, accessRestriction, message);

               if (error != null)
                  errors.Add(p, error);
            }
         }

         return errors;
      }

      /// <summary>
      /// Wraps the restriction in a Lazy, so the query runs only when the impersonated staff id
      /// lacks read access and the employee exists.
      /// </summary>
      public static string CheckSecurityGroupAccessForImpersonation(Impersonation.Impersonation impersonation, long nodeId, UserInfo uinf, ICollection<NodeAccess> accessRestriction = null, string message = "User {0} - on behalf of {1} - is not included in the access restriction.") {
         return CheckSecurityGroupAccessForImpersonation(
            impersonation,
            nodeId,
            new Lazy<ICollection<NodeAccess>>(() => accessRestriction ?? GetSecurityGroups<HashSet<NodeAccess>>(nodeId, uinf)),
            message);
      }

      /// <summary>
      /// Returns null when the impersonated staff id already has read access to the node. It throws
      /// when the employee is missing, and when the node has no restriction and the employee has
      /// limited access. Otherwise it returns the message formatted with the user name and the
      /// on-behalf-of user name.
      /// </summary>
      static string CheckSecurityGroupAccessForImpersonation(Impersonation.Impersonation impersonation, long nodeId, Lazy<ICollection<NodeAccess>> accessRestriction, string message = "User {0} - on behalf of {1} - is not included in the access restriction.") {
         if (AccessHandler.AccessRightRead(nodeId, impersonation.StaffId, NodeAccess.AccessDimensions.DMSAccess))
            return null;

         var employee = EmployeeHandler.GetEmployee(impersonation.StaffId);

         if (employee == null)
            throw new MissingResourceException($"Cannot find user with StaffId {impersonation.StaffId}");

         if (accessRestriction.Value.Count == 0 && employee.LimitedUserAccess)
            throw new
               ApplicationException(_("The user '{0}' has limited access. Users with limited access is not supported by the access assistant. You need to manually add the user to the access restriction of the dossier or case.", employee.Name));

         return _(message, impersonation.Username, impersonation.OnBehalfOfUsername);
      }

      /// <summary>
      /// Public entry point. A restriction the caller passes in is used as is, and otherwise it is
      /// loaded on first use.
      /// </summary>
      public static string CheckSecurityGroupAccessForUser(int userDocId, long nodeId, UserInfo uinf, ICollection<NodeAccess> accessRestriction = null, string message = "{0} is not included in the access restriction.") {
         return CheckSecurityGroupAccessForUser(userDocId, nodeId,
            new Lazy<ICollection<NodeAccess>>(() => accessRestriction ?? GetSecurityGroups<HashSet<NodeAccess>>(nodeId, uinf)),
            message);
      }

      /// <summary>
      /// Maps the user doc id to a staff id and tests read access directly. Only a failed test
      /// touches the employee record or the restriction. The restriction is used only to tell an
      /// empty restriction apart for users with limited access: in that case the user cannot be
      /// helped automatically, so the method throws instead of returning the message.
      /// </summary>
      static string CheckSecurityGroupAccessForUser(int userDocId, long nodeId, Lazy<ICollection<NodeAccess>> accessRestriction, string message = "{0} is not included in the access restriction.") {
 int staffId = UserHandler.GetStaffId(userDocId);

         if (AccessHandler.AccessRightRead(nodeId, staffId, NodeAccess.AccessDimensions.DMSAccess))
            return null;
         var employee = EmployeeHandler.GetEmployee(staffId);

         if (employee == null)
            throw new MissingResourceException($"Cannot find user with StaffId {staffId}");

         if (accessRestriction.Value.Count == 0 && employee.LimitedUserAccess)
            throw new ApplicationException(_("The user '{0}' has limited access. Users with limited access is not supported by the access assistant. You need to manually add the user to the access restriction of the dossier or case.", employee.Name));

         return _(message, employee.Name);
      }

      /// <summary>
      /// Passes the collection size as the error cap, which can never be exceeded, so every failing
      /// user is reported.
      /// </summary>
      public static Dictionary<EsdhParty, string> CheckSecurityGroupAccessForUsers(ICollection<EsdhParty> users, long nodeId, UserInfo uinf) {
         return CheckSecurityGroupAccessForUsers(users, nodeId, users.Count, uinf);
      }

      /// <summary>
      /// Stops as soon as maxErrors messages are collected. A value of -1 means no cap, and so does
      /// 0, because the count is at least 1 after an add. Math.Max keeps the dictionary capacity
      /// from going negative for -1. One Lazy is shared by all users, so the restriction is queried
      /// at most once. A user without a DocId is skipped.
      /// </summary>
      public static Dictionary<EsdhParty, string> CheckSecurityGroupAccessForUsers(IEnumerable<EsdhParty> users, long nodeId, int maxErrors, UserInfo uinf) {
         var errors = new Dictionary<EsdhParty, string>(Math.Max(maxErrors, 0));
         var accessRestriction = new Lazy<ICollection<NodeAccess>>(() => GetSecurityGroups<HashSet<NodeAccess>>(nodeId, uinf));

         foreach (var user in users) {
            if (!user.DocId.HasValue)
               continue;

            var userDocId = user.DocId.Value;

            var error = CheckSecurityGroupAccessForUser(userDocId, nodeId, accessRestriction);

            if (error != null) {
               errors.Add(user, error);

               if (maxErrors != -1 && errors.Count == maxErrors)
                  return errors;
            }
         }

         return errors;
      }

      public static Dictionary<EsdhParty, string> CheckSecurityGroupAccessForUsers(ICollection<EsdhParty> users, long nodeId, UserInfo uinf, string message, ICollection<NodeAccess> accessRestriction = null) {
         return CheckSecurityGroupAccessForUsers(users, nodeId, users.Count, uinf, message, accessRestriction);
      }

      /// <summary>
      /// Same capping rules as the overload above. Each user goes through the public check, so when
      /// accessRestriction is null every failing user triggers its own restriction query.
      /// </summary>
      public static Dictionary<EsdhParty, string> CheckSecurityGroupAccessForUsers(IEnumerable<EsdhParty> users, long nodeId, int maxErrors, UserInfo uinf, string message, ICollection<NodeAccess> accessRestriction = null) {
         var errors = new Dictionary<EsdhParty, string>(Math.Max(maxErrors, 0));

         foreach (var user in users) {
            if (!user.DocId.HasValue)
               continue;

            var userDocId = user.DocId.Value;

            var error = CheckSecurityGroupAccessForUser(userDocId, nodeId, uinf, accessRestriction, message);

            if (error != null) {
               errors.Add(user, error);

               if (maxErrors != -1 && errors.Count == maxErrors)
                  return errors;
            }
         }

         return errors;
      }

      /// <summary>
      /// Same capping rules, applied to impersonations. No impersonation is skipped, and a
      /// duplicate impersonation key makes Dictionary.Add throw.
      /// </summary>
      public static Dictionary<Impersonation.Impersonation, string> CheckSecurityGroupAccessForImpersonations(List<Impersonation.Impersonation> impersonations, long nodeId, int maxErrors, UserInfo uinf, string message, ICollection<NodeAccess> accessRestriction = null) {
         var errors = new Dictionary<Impersonation.Impersonation, string>(Math.Max(maxErrors, 0));

         foreach (var impersonation in impersonations) {
            var error = CheckSecurityGroupAccessForImpersonation(impersonation, nodeId, uinf, accessRestriction, message);

            if (error != null) {
               errors.Add(impersonation, error);

               if (maxErrors != -1 && errors.Count == maxErrors)
                  return errors;
            }
         }

         return errors;
      }

      /// <summary>
      /// Returns an empty result when the unit feature is off or there are no units. Otherwise it
      /// loads the restriction once and collects a message for each unit that is not covered.
      /// </summary>
      public static Dictionary<EsdhParty, string> CheckAccessRestrictionAccessForUnits(long dossierNodeId, ICollection<EsdhParty> units, UserInfo uinf, string message, string multipleGroupsMessage, ICollection<NodeAccess> accessRestriction = null) {
         Condition.Requires(units, "units").IsNotNull();

         if (!AccessHelpAppSettings.AccessHelpForUnitsEnabled)
            return new Dictionary<EsdhParty, string>();

         if (units.Count == 0)
            return new Dictionary<EsdhParty, string>();

         if (accessRestriction == null)
            accessRestriction = GetSecurityGroups<HashSet<NodeAccess>>(dossierNodeId, uinf);

         var errors = new Dictionary<EsdhParty, string>(units.Count);

         foreach (var unit in units) {
            string error = CheckAccessRestrictionAccessForUnit(unit, dossierNodeId, uinf, message, accessRestriction);

            if (error == null)
               continue;

            errors.Add(unit, error);
         }
      
         return errors;
      }

      /// <summary>
      /// A unit counts as covered when the node has no restriction at all, or when the restriction
      /// holds the unit's access group. The comparer matches on group or employee and ignores the
      /// node id. The unit is converted with readAccessPossible false, so its Write is always true,
      /// and the comparison relies on the comparer rather than on those flags.
      /// </summary>
      static string CheckAccessRestrictionAccessForUnit(EsdhParty unit, long nodeId, UserInfo uinf, string message, ICollection<NodeAccess> accessRestriction = null) {
         if (!AccessHelpAppSettings.AccessHelpForUnitsEnabled)
            return null;

         if (accessRestriction == null)
            accessRestriction = GetSecurityGroups<HashSet<NodeAccess>>(nodeId, uinf);

         if (accessRestriction.Count == 0)
            return null;    // no error because there are no access restrictions set -> not restricted on access restriction

         var nodeAccess = ConvertEsdhPartyToNodeAccess(nodeId, unit, false);

         if (accessRestriction.Contains(nodeAccess, new NodeAccess.SameGroupOrEmployeeRegardlessOfNodeComparer()))
            return null;

         return _(message, unit.DisplayTitle);
      }

      /// <summary>
      /// Builds a single text from all users who are not covered. With one error it shows the
      /// single-error header for that party followed by its message; with several it shows the
      /// multiple-errors header followed by a title and message block per party. By default the
      /// text is thrown as a ValidationException; with throwException false it is returned. A null
      /// or empty list, or a list without errors, gives null.
      /// </summary>
      public static string ValidateSecurityGroupAccessForParties(long dossierNodeId, List<EsdhParty> parties, string messageSingleError,
         string messageMultipleErrors, UserInfo uinf,  bool throwException = true) {
         if (parties != null && parties.Count > 0) {
            var messageBuilder = new StringBuilder();
            var errors = CheckSecurityGroupAccessForUsers(parties, dossierNodeId, uinf);

            if (errors.Count > 0) {
               if (errors.Count == 1) {
                  var kvp = errors.ElementAt(0);
                  messageBuilder.AppendLine(_(messageSingleError, kvp.Key.DisplayTitle));
                  messageBuilder.AppendLine(kvp.Value);
               } else {
                  messageBuilder.AppendLine(_(messageMultipleErrors));
                  foreach (var kvp in errors) {
                     messageBuilder.AppendLine();
                     messageBuilder.AppendLine(kvp.Key.DisplayTitle);
                     messageBuilder.AppendLine(kvp.Value);
                     messageBuilder.AppendLine();
                  }
               }

               if (throwException)
                  throw new ValidationException(messageBuilder.ToString());
               return messageBuilder.ToString();
            }
         }

         return null;
      }

      /// <summary>
      /// Parties that ConvertEsdhPartyToNodeAccess maps to null are left out of the result. That
      /// happens only for an organization whose row cannot be found.
      /// </summary>
      public static List<NodeAccess> ConvertPartyListToNodeAccesslist(long nodeId, IEnumerable<EsdhParty> partyList, bool readAccessPossible) {
         var retVal = new List<NodeAccess>();
         foreach (var esdhParty in partyList) {
            var na = ConvertEsdhPartyToNodeAccess(nodeId, esdhParty, readAccessPossible);
            if (na != null)
               retVal.Add(na);
         }

         return retVal;
      }

      /// <summary>
      /// An organization becomes a group entry taken from its AccessgroupId, and it throws when the
      /// organization has no access group. Any other party is loaded as a user and becomes a staff
      /// entry. Both get read access without admin or automatic. Write is false only when
      /// readAccessPossible and the shared setting are both on and the party lacks
      /// WriteAccessToNode.
      /// </summary>
      public static NodeAccess ConvertEsdhPartyToNodeAccess(long nodeId, EsdhParty party, bool readAccessPossible) {
         if (party.IsOrganization) {
            var organization = new OrganizationAPI();
            DataRow orgRow = organization.Get(party.DocId.Value);
            if (orgRow == null)
               return null;

            if (orgRow["AccessgroupId"] == DBNull.Value)
               throw new ValidationException(_("Access restrictions should be security groups, units, teams or users"));

            NodeAccess na = new NodeAccess {NodeId = nodeId, GroupId = (int)orgRow["AccessgroupId"], GroupName = (string)orgRow["doctitle"], StaffId = null, Read = true, Write = !readAccessPossible || !caseReadAccessRestrictionEnabled || party.WriteAccessToNode, Admin = false, Automatic = false};
            return na;
         }
         var user = UserHandler.GetUserById(party.DocId.Value);
         NodeAccess nodeAccess = new NodeAccess {NodeId = nodeId, GroupId = null, StaffId = user.StaffId, EmployeeName = user.DocTitle, Read = true, Write = !readAccessPossible || !caseReadAccessRestrictionEnabled || party.WriteAccessToNode, Admin = false, Automatic = false};
         return nodeAccess;
      }

      /// <summary>
      /// Each impersonation becomes a staff entry with read and write access, named after the
      /// impersonating user name.
      /// </summary>
      public static List<NodeAccess> ConvertImpersonationListToNodeAccesslist(long nodeId, IEnumerable<Impersonation.Impersonation> impersonationList) {
         return impersonationList.Select(i => new NodeAccess {NodeId = nodeId, GroupId = null, StaffId = i.StaffId, EmployeeName = i.Username, Read = true, Write = true, Admin = false, Automatic = false 
          }).ToList();
      }

      /// <summary>
      /// Matches on GroupId only, so an employee entry is compared by its null group id.
      /// </summary>
      static bool HaveMembership(NodeAccess group, List<NodeAccess> memberships) {
         foreach (NodeAccess membership in memberships) {
            if (group.GroupId == membership.GroupId)
               return true;
         }
         return false;
      }

      static bool HaveMembership(int groupId, List<NodeAccess> memberships) {
         return memberships.Exists(na => na.GroupId == groupId);
      }

      /// <summary>
      /// Both ids must be present: two nulls count as different cases.
      /// </summary>
      public static bool IsSameCaseNode(long? oldCaseNodeId, long? newCaseNodeId) {
         return oldCaseNodeId.HasValue && newCaseNodeId.HasValue && oldCaseNodeId.Value == newCaseNodeId.Value;
      }

      /// <summary>
      /// Loads the staff member's groups once and returns true on the first group that matches. An
      /// empty list gives false.
      /// </summary>
      public static bool IsMemberOfOneOrMore(int staffId, List<NodeAccess> groups) {
            List<NodeAccess> securityGroups = GetAvailableSecurityGroupsForEmployee(staffId);

            foreach (NodeAccess access in groups) {
               if (HaveMembership(access, securityGroups))
                  return true;
            }

            return false;
         }

      /// <summary>
      /// Check if staffId is member of selected security group
      /// </summary>
      public static bool IsMember(int staffId, NodeAccess group) {
            List<NodeAccess> securityGroups = GetAvailableSecurityGroupsForEmployee(staffId);
         return HaveMembership(group, securityGroups);
      }

      /// <summary>
      /// Integer overload of IsMember: tests the group id against the employee's available groups.
      /// </summary>
      public static bool IsMember(int employeeId, int groupId) {
         var securityGroups = GetAvailableSecurityGroupsForEmployee(employeeId);
         return HaveMembership(groupId, securityGroups);
      }

      /// <summary>
      /// Employee entries are always editable. A group entry is editable only if an organization
      /// carries it as its access group and either its type is not an access-group type or the user
      /// is a member of the group. A group with no organization row is refused.
      /// </summary>
      public static bool CanUserEditNodeAccess(NodeAccess nodeAccess, UserInfo userInfo) {
         bool retVal = true;
         if (nodeAccess.GroupId.HasValue) {
            string commandText = @"select 1 from organization join organizationType on name=OrganizationType  
                        where AccessgroupId=@accessGroupId
                          and   (isAccessGroup != 1 
                             or ( isAccessGroup=1 and exists (select 1 from employeegroup where groupid=@accessGroupId and staffId=@staffId)))";
            DBHandler dbHandler = new DBHandler();
            SqlCommand sqlCmd = dbHandler.BuildCommand(commandText);
            sqlCmd.Parameters.AddWithValue("@accessGroupId", nodeAccess.GroupId);
            sqlCmd.Parameters.AddWithValue("@staffId", userInfo.StaffId);
            object dbVal = dbHandler.ExecuteScalar(sqlCmd);
            if (dbVal == null || dbVal == DBNull.Value)
               retVal = false;
         }
         return retVal;
      }

      /// <summary>
      /// True when any organization that uses this access group has DocActive 0. A group with no
      /// organization row counts as active.
      /// </summary>
      static bool IsInactiveGroup(int accessGroupId) {
         const string commandText = @"
        SELECT 1
          FROM Organization
         WHERE AccessGroupId = @accessGroupId
           AND DocActive = 0";

         var exists = new DBHandler().Command(commandText)
                                        .Parameter("@accessGroupId", accessGroupId)
                                        .Scalar<object>() != null;

         return exists;
      }


      //GetUserAccessInfoForNode where the result-set does not include information about involved parties or access through Administrative Authority
      public static List<NodeAccessInfo.NodeAccessInfoDTO> GetUserAccessInfoForNode(long nodeId, EsdhUserInfo uinf) {
         // Lists every user with staffid above 0 whose effective rights on the node include read.
         // It then keeps only the staff ids that also appear in the expanded detailed access info,
         // so a user with read access but no involvement or group path is dropped.
         ValidateUserIsAccessInformationAccessPrivileged(nodeId, uinf);

         string commandText = @"
                     select @nodeId nodeid, 
                            employees.Staffid, 
                            null groupId, 
                            null GroupType,
                            cast( 0 as bit) isAuthority, 
                            employees.name employeeName,
                            null PartyType,
                            null PartyActive,
                            docActive AS UserIsActive,
                            null AccessDimension, 
                            EmployeeAccessrights.[Read],
                            EmployeeAccessrights.Write, 
                            EmployeeAccessrights.AdminSubnodes,
                            null AccessGroupName,
                            null ""InheritFromCase"",
                            EmployeeAccessrights.[Read] employeeCanRead,
                            EmployeeAccessrights.[Write] employeeCanWrite,
                            EmployeeAccessrights.[AdminSubnodes] employeeCanAdminSubnodes
                        FROM Employees
                        JOIN [user] on [user].StaffId=employees.staffid
                        CROSS APPLY ( select * FROM dbo.AccessRights( @nodeId, employees.staffid) WHERE [read] = 1) EmployeeAccessrights
                        WHERE Employees.staffid>0
                      ORDER BY EmployeeName
                   ";

         var dbhandler = new DBHandler();
         SqlCommand cmd = dbhandler.BuildCommand(commandText);
         cmd.Parameters.AddWithValue("@nodeid", nodeId);
         DataSet ds = dbhandler.SqlQuery(cmd);

         List<NodeAccessInfo.NodeAccessInfoDTO> accessrights = DataTableToNodeAccessInfoList(ds.Tables[0]);

         List<NodeAccessInfo.NodeAccessInfoDTO> involvedAccess = GetDetailedUserDossierAccessInfoForNode(nodeId, true, uinf);

         accessrights = accessrights.Where(na => involvedAccess.Find(na2 => na2.StaffId == na.StaffId) != null).ToList();

         return accessrights;
      }

      /// <summary>
      /// Requires the access-information privilege first and read access to the node second. A
      /// missing node and a node without access give the same message.
      /// </summary>
      static void ValidateUserIsAccessInformationAccessPrivileged(long nodeId, EsdhUserInfo uinf) {
         if (!uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.AccessInformationAccess))
            throw new MissingPrivilegeException(_("The user '{0}' does not have access to access information", uinf.Username), false, false, RolePrivilege.PrivilegeTypeType.AccessInformationAccess);

         if (!AccessHandler.AccessRightRead(nodeId, uinf.StaffId, AccessHandler.GetAccessDimension(uinf)))
            throw new AccessDeniedException(_("Either the dossier does not exist or you do not have access to it"), false, true);
      }


      //GetUserDossierAccessInfoForNode where the result-set does include and compose information about involved parties or access through Administrative Authority
      public static List<NodeAccessInfo.NodeAccessInfoDTO> GetDetailedUserDossierAccessInfoForNode(long nodeId, bool expandEmployeeGroup, EsdhUserInfo uinf, bool omitUsersOnChatsWhereCurrentUserDoNotParticipate = true) {
         // Each union branch below describes one path through which a person or group reaches the
         // node: direct user parties, authority groups, involved units, meeting participants and
         // stakeholders from the parent case, read-access units, and on-behalf-of-approver groups.
         // The outer query joins each row with the effective AccessRights of its staff id, which
         // fills the employeeCan columns.
         ValidateUserIsAccessInformationAccessPrivileged(nodeId, uinf);

         // Because the command goes through String.Format, {0} and {1} are placeholders, and any
         // literal brace added to this SQL must be doubled. @useActualAccessRights is always false
         // here, so the CASE columns return the party-level group id and flags rather than the
         // effective rights.
         string commandText = @"
select distinct dossierAccess.nodeid, 
                dossierAccess.staffId,
                CASE WHEN @useActualAccessRights=1 THEN null ELSE dossierAccess.GroupId END GroupId, 
                dossierAccess.GroupType,
                dossierAccess.isAuthority, 
                dossierAccess.EmployeeName, 
                dossierAccess.partytype,  
                dossierAccess.PartyActive,
                CASE WHEN dossierAccess.staffId IS NULL
					        THEN
						      (SELECT TOP 1 docActive FROM [Organization] WHERE docId = [Organization].organizationId)
					        ELSE
						      (SELECT TOP 1 docActive FROM [User] WHERE [User].StaffId = dossierAccess.staffId)
					        END AS UserIsActive,
                dossierAccess.AccessDimension, 
                CASE WHEN @useActualAccessRights=1 THEN EmployeeAccessrights.[read] ELSE dossierAccess.[read] END [read],
                CASE WHEN @useActualAccessRights=1 THEN EmployeeAccessrights.[Write] ELSE dossierAccess.[write] END [write], 
                CASE WHEN @useActualAccessRights=1 THEN EmployeeAccessrights.[AdminSubnodes] ELSE dossierAccess.[AdminSubnodes] END [AdminSubnodes], 
                dossierAccess.AccessGroupName, 
                dossierAccess.InheritFromCase,
                EmployeeAccessrights.[Read] employeeCanRead,
                EmployeeAccessrights.[Write] employeeCanWrite,
                EmployeeAccessrights.[AdminSubnodes] employeeCanAdminSubnodes
FROM
(
-- all user node parties except chatparticipants
select distinct nodeid, [user].userId AS docId, [user].StaffId, null GroupId, null GroupType, cast(0 as bit) isAuthority, doctitle EmployeeName, partytype,  NodeParty.active PartyActive, 1 AccessDimension, cast(1 as bit) [read], writeaccesstoNode [write], cast(1 as bit) [admin], cast ((DocumentWriteAccess | WriteAccessToNode) as bit) [adminsubnodes]  
                   ,null AccessGroupName, null ""InheritFromCase""
  from NodeParty 
  join [user] on [user].userId=nodeParty.docId
  where nodeparty.readaccessToNode=1 and nodeid=@nodeId" + (omitUsersOnChatsWhereCurrentUserDoNotParticipate ? @" and partytype<>17
union -- chatparticipants on chats where current user also participate
select distinct nodeid, [user].userId AS docId, [user].StaffId, null GroupId, null GroupType, cast(0 as bit) isAuthority, doctitle EmployeeName, partytype,  NodeParty.active PartyActive, 1 AccessDimension, cast(1 as bit) [read], writeaccesstoNode [write], cast(1 as bit) [admin], cast ((DocumentWriteAccess | WriteAccessToNode) as bit) [adminsubnodes]  
                   ,null AccessGroupName, null ""InheritFromCase""
  from NodeParty 
  join [user] on [user].userId=nodeParty.docId
  where nodeparty.readaccessToNode=1 and nodeid=@nodeId	and PartyType = 17
  and exists (select 1 from Chat join ChatParticipants on chat.Id=ChatParticipants.ChatId 
                           where ChatParticipants.UserDocId =userId and DossierId=@NodeId
                             and (chat.Type=1 or (chat.type=0 and exists (select 1 from ChatParticipants where chatId=chat.id and UserDocId=@currentUserId)))
             )
" : "") + @"
  union -- Access All Authority Access
  select distinct nodeParty.nodeid, organization.organizationId AS docId, Employees.Staffid staffId, AccessgroupId GroupId, Organization.organizationType GroupType, isAuthority, employees.name employeeName, partyType,  NodeParty.active PartyActive, 1 AccessDimension, nodeparty.readaccessToNode [read], writeaccesstoNode [write], cast(1 as bit) [admin], cast ((DocumentWriteAccess | WriteAccessToNode) as bit) [adminsubnodes]
                   ,organization.docTitle AccessGroupName, null ""InheritFromCase""
  from NodeParty 
  join organization on organization.organizationId=nodeParty.docId and accessgroupId is not null
  join organizationType on organizationType.name=organization.organizationType
  {1}
  where (nodeparty.readaccessToNode=1 or nodeparty.active=1) and NodeParty.nodeid=@nodeId
    and nodeParty.partyType=19 and isAuthority=1

  union -- Involved or ReadWriteAccess-privilige unit Access
  select distinct nodeParty.nodeid, 
          CASE WHEN Employees.StaffId IS NULL
				  THEN
					  ([Organization].organizationId)
				  ELSE
					  (SELECT TOP 1 userid FROM UserDetails WHERE UserDetails.StaffId = Employees.Staffid)
				  END AS docId,
          Employees.Staffid staffId, 
          AccessgroupId GroupId, 
          Organization.organizationType GroupType, 
          isAuthority, 
          employees.name employeeName, 
          partyType,  
          NodeParty.active PartyActive, 
          1 AccessDimension, 
          nodeparty.readaccessToNode [read], 
          writeaccesstoNode [write], 
          cast(1 as bit) [admin], 
          cast ((DocumentWriteAccess | WriteAccessToNode) as bit) [adminsubnodes],
          organization.docTitle AccessGroupName, 
          null ""InheritFromCase""
  from NodeParty 
  join organization on organization.organizationId=nodeParty.docId and accessgroupId is not null
  join organizationType on organizationType.name=organization.organizationType
  {0}
  where (nodeparty.readaccessToNode=1 or nodeparty.active=1) and NodeParty.nodeid=@nodeId
    and not (nodeParty.partyType=19 and isAuthority=1)

  union

  -- Direct meeting participant(28) or stakeholder(29)
  select distinct @nodeId nodeid, [user].userId AS docId, [user].StaffId, null GroupId, null GroupType, cast(0 as bit) isAuthority, doctitle EmployeeName, partytype,  NodeParty.active PartyActive, 1 AccessDimension, cast(1 as bit) [read], cast(0 as bit) [write], cast(1 as bit) [admin], cast(0 as bit) [adminsubnodes]
                   ,null AccessGroupName, EsdhCaseBase.Title + ': ' +F2Case.F2CaseNumber  ""InheritFromCase""
  from Node dossiernode
  join F2ManagerCase on F2ManagerCase.CaseNodeId = dossiernode.parentid
  join F2Case        on F2ManagerCase.CaseNodeId = F2Case.NodeId
  join EsdhCaseBase  on F2ManagerCase.CaseNodeId = EsdhCaseBase.NodeId
  join NodeParty on NodeParty.nodeId = F2ManagerCase.CaseNodeId
  join MeetingParty on MeetingParty.NodePartyId = NodeParty.id
  join [user] on [user].userId = NodeParty.docId
  left join F2ManagerDossier on F2ManagerDossier.DossierNodeId = dossiernode.id
  where 
  dossiernode.id=@nodeId 
  and NodeParty.PartyType in (28,29) and NodeParty.Active=1
  and MeetingParty.MeetingId = F2ManagerCase.MeetingId
  and  (F2ManagerCase.NewItemsMode=0 AND F2ManagerDossier.DossierNodeId is null 
        OR (F2ManagerDossier.DossierNodeId is not null AND F2ManagerDossier.Deviation=0))

  union

  -- Meeting participant(28) or stakeholder(29) via organization
  select distinct @nodeId nodeid, Organization.organizationId AS docId, Employees.Staffid staffId, AccessgroupId GroupId, Organization.organizationType GroupType, isAuthority, employees.name EmployeeName, partytype,  NodeParty.active PartyActive, 1 AccessDimension, cast(1 as bit) [read], cast(0 as bit) [write], cast(1 as bit) [admin], cast(0 as bit) [adminsubnodes]
                   ,organization.docTitle AccessGroupName, EsdhCaseBase.Title + ': ' +F2Case.F2CaseNumber  ""InheritFromCase""  
  from Node dossiernode
  join F2ManagerCase on F2ManagerCase.CaseNodeId = dossiernode.parentid
  join F2Case        on F2ManagerCase.CaseNodeId = F2Case.NodeId
  join EsdhCaseBase  on F2ManagerCase.CaseNodeId = EsdhCaseBase.NodeId
  join NodeParty on NodeParty.nodeId = F2ManagerCase.CaseNodeId
  join MeetingParty on MeetingParty.NodePartyId = NodeParty.id
  join Organization on Organization.organizationId = NodeParty.docId and Organization.accessgroupId is not null
  join organizationType on organizationType.name=organization.organizationType
  {0}
  left join F2ManagerDossier on F2ManagerDossier.DossierNodeId = dossiernode.id
  where 
  dossiernode.id=@nodeId 
  and NodeParty.PartyType in (28,29) and NodeParty.Active=1
  and MeetingParty.MeetingId = F2ManagerCase.MeetingId
  and  (F2ManagerCase.NewItemsMode=0 AND F2ManagerDossier.DossierNodeId is null 

        OR (F2ManagerDossier.DossierNodeId is not null AND F2ManagerDossier.Deviation=0))

  union

  -- ReadAccess-privilige unit Access
  select distinct NodeParty.nodeid, NodeParty.docId AS docId, Employees.Staffid staffId, AccessGroupId GroupId, Organization.organizationType GroupType, isAuthority, employees.name EmployeeName, partytype,   NodeParty.active PartyActive, 1 AccessDimension, nodeparty.readaccessToNode [read],  cast(0 as bit) [write], cast(1 as bit) [admin], cast(0 as bit) [adminsubnodes]
                   ,organization.docTitle AccessGroupName, null  ""InheritFromCase""  
  from NodeParty 
  cross apply ( select docTitle, organizationType, ReadAccessGroupId as AccessGroupId from organization where organization.organizationId=nodeParty.docId and readAccessGroupId is not null) Organization
  join organizationType on organizationType.name=organization.organizationType
  {0}
  where (nodeparty.readaccessToNode=1 or nodeparty.active=1) and NodeParty.nodeid=@nodeId

  union

  -- On-behalf-of-approver groups (partytype=26)
  select distinct nodeParty.nodeid, [user].userId AS docId, Employees.staffId, accessgroupId GroupId, null GroupType, cast(0 as bit) isAuthority, employees.name EmployeeName, partytype,  nodeparty.active PartyActive, 1 AccessDimension, cast(1 as bit) [read], writeaccesstoNode [write], cast(1 as bit) [admin], cast ((DocumentWriteAccess | WriteAccessToNode) as bit) [adminsubnodes]
                   ,docTitle AccessGroupName, null  ""InheritFromCase""  
  from NodeParty 
  join [user] on [user].userId=nodeParty.docId
  cross apply ( select OnBehalfOfApproverGroupId as accessgroupId) renameGroupId
  {0}
  where nodeparty.readaccessToNode=1 and nodeParty.nodeid=@nodeId and partytype=26
) dossierAccess
CROSS APPLY ( select * FROM dbo.AccessRights( @nodeId, dossierAccess.staffid)) EmployeeAccessrights
ORDER BY EmployeeName";

         // When expanding, each access group is replaced by one row per member with an active user
         // and staffid above 0, so a group with no such member contributes no rows. Without
         // expansion a single null staff row keeps one row per group.
         string employeeGroupCrossJoin = expandEmployeeGroup ? @"  CROSS APPLY ( SELECT Employees.* FROM EmployeeGroup
                                                                      JOIN Employees ON Employees.Staffid=EmployeeGroup.Staffid 
                                                                                    AND Employees.staffid>0
                                                                      JOIN [user] on [user].StaffId=employees.staffid and docActive=1
                                                      WHERE EmployeeGroup.GroupId=accessgroupId) Employees" : "CROSS APPLY ( SELECT null StaffId, null name) Employees";

         // Fills {1}, used only by the authority branch; it joins on accessAllgroupId, while {0}
         // joins on accessgroupId.
         string accessEmployeeGroupCrossJoin = expandEmployeeGroup ? @"  CROSS APPLY ( SELECT Employees.* FROM EmployeeGroup
                                                                      JOIN Employees ON Employees.Staffid=EmployeeGroup.Staffid 
                                                                                    AND Employees.staffid>0
                                                                      JOIN [user] on [user].StaffId=employees.staffid  and docActive=1
                                                      WHERE EmployeeGroup.GroupId=accessAllgroupId) Employees" : "CROSS APPLY ( SELECT null StaffId, null name) Employees";

         var dbhandler = new DBHandler();

         SqlCommand cmd = dbhandler.BuildCommand(String.Format(commandText, employeeGroupCrossJoin, accessEmployeeGroupCrossJoin));
         cmd.Parameters.AddWithValue("@nodeid", nodeId);
         cmd.Parameters.AddWithValue("@useActualAccessRights", false);
         // The current user id is used only by the chat-participant branch, which is present when
         // omitUsersOnChatsWhereCurrentUserDoNotParticipate is true. In that mode, party type 17
         // rows appear only for chats of Type 1 or Type 0 chats that the current user participates
         // in.
         cmd.Parameters.AddWithValue("@currentUserId", ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserId);

         DataSet ds = dbhandler.SqlQuery(cmd);

         return DataTableToNodeAccessInfoList(ds.Tables[0]);
      }

      /// <summary>
      /// Maps rows by column name, so any query passed in must supply every column read here.
      /// UserIsActive is the only optional one. The permission and isAuthority columns are cast
      /// directly to bool, so a NULL in them throws.
      /// </summary>
      public static List<NodeAccessInfo.NodeAccessInfoDTO> DataTableToNodeAccessInfoList(DataTable dt) {
         var retVal = new List<NodeAccessInfo.NodeAccessInfoDTO>();

         bool hasActiveUserMap = dt.Columns.Contains("UserIsActive"); //map not present if executed from access info editor (case/dossier astistent)

         foreach (DataRow row in dt.Rows) {
            NodeAccessInfo.NodeAccessInfoDTO naInfo = new NodeAccessInfo.NodeAccessInfoDTO();
            naInfo.NodeId = (long)row["nodeid"];
            naInfo.StaffId = row["staffid"] == DBNull.Value ? (int?)null : (int?)row["staffid"];
            naInfo.GroupId = row["groupid"] == DBNull.Value ? (int?)null : (int?)row["groupid"];
            naInfo.AccessDimension = row["accessDimension"] == DBNull.Value ? (NodeAccess.AccessDimensions?)null : (NodeAccess.AccessDimensions?)(int?)row["accessDimension"];
            naInfo.EmployeeName = row["EmployeeName"] == DBNull.Value ? (string)null : (string)row["EmployeeName"];
            naInfo.AccessGroupName = row["AccessGroupName"] == DBNull.Value ? (string)null : (string)row["AccessGroupName"];
            naInfo.GroupType = row["GroupType"] == DBNull.Value ? (string)null : (string)row["GroupType"];
            naInfo.IsAuthorityAccessGroup = (bool)row["isAuthority"];
            naInfo.InheritFrom = row["InheritFromCase"] == DBNull.Value ? (string)null : (string)row["InheritFromCase"];

            naInfo.EmployeeCanAdminSubNodes = (bool)row["employeeCanAdminSubnodes"];
            naInfo.EmployeeCanRead = (bool)row["employeeCanRead"];
            naInfo.EmployeeCanWrite = (bool)row["employeeCanWrite"];
            naInfo.AdminSubNodes = (bool)row["AdminSubnodes"];
            naInfo.ReadAccess = (bool)row["read"];
            naInfo.WriteAccess = (bool)row["write"];
            naInfo.PartyType = row["PartyType"] == DBNull.Value ? (PartyType?)null : (PartyType?)(int?)row["PartyType"];
            naInfo.PartyActive = row["PartyActive"] == DBNull.Value ? (bool?)null : (bool?)row["PartyActive"];
            // UserIsActive is read as an integer and is true only when it equals 1; a DBNull gives
            // null.
            if (hasActiveUserMap) naInfo.UserIsActive = row["UserIsActive"] != DBNull.Value ? (bool?)((int?)row["UserIsActive"] == 1) : (bool?)null;

            retVal.Add(naInfo);
         }
         return retVal;
      }

      /// <summary>
      /// Throws instead of returning a message. It requires a non-null party flagged as an
      /// organizational unit. It passes when the unit feature is off, when the dossier has no
      /// restriction, or when the unit's access group is in the restriction, compared the same way
      /// as in CheckAccessRestrictionAccessForUnit.
      /// </summary>
      public static void ValidateThatUnitIsInAccessRestriction(EsdhParty unit, long dossierNodeId, UserInfo uinf, ICollection<NodeAccess> accessRestriction = null) {
         Condition.Requires(unit, "unit").IsNotNull();
         Condition.Requires(unit.IsOrganizationalUnit, "IsOrganizationalUnit").IsTrue();

         if (!AccessHelpAppSettings.AccessHelpForUnitsEnabled)
            return;

         if (accessRestriction == null)
            accessRestriction = GetSecurityGroups<HashSet<NodeAccess>>(dossierNodeId, uinf);

         if (accessRestriction.Count == 0)
            return;    // no error because there are no access restrictions set -> not restricted on access restriction

         var nodeAccess = ConvertEsdhPartyToNodeAccess(dossierNodeId, unit, false);

         if (accessRestriction.Contains(nodeAccess, new NodeAccess.SameGroupOrEmployeeRegardlessOfNodeComparer()))
            return;

         throw new ValidationException(_("The responsible unit {0} must have access to the dossier.", unit.DisplayTitle));
      }
   }
}
