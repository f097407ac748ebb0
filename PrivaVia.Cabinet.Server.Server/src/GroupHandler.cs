/*
 * Reads and updates Groups rows through the generic handler and answers membership and usage
 * questions with direct SQL. Most methods are static and get a fresh GenericHandler or DBHandler
 * per call. Group lookups pass constraint fragments whose @param1 takes the first extra argument.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server
{
    public class GroupHandler
    {
        /// <summary>
        /// The property builds a new handler on every access, so consecutive calls share no handler
        /// state.
        /// </summary>
        private static GenericHandler<Group> Handler => new GenericHandler<Group>();

        public static Group GetGroupByName(string groupName)
        {
            // Returns null when no group has that name; if several match, the first one read is
            // returned.
            return Handler.Read("GroupName = @param1", groupName).FirstOrDefault();
        }

        public static Group GetGroup(int groupId, bool useLock = false)
        {
            return Handler.Get(groupId, useLock);
        }

        public static int CreateGroup(string groupName, string groupDescription)
        {
            // CreationTime uses local server time; the GroupId returned is read from the object
            // after Create.
            var group = new Group {Name = groupName, Description = groupDescription, CreationTime = DateTime.Now};
            Handler.Create(group);
            return group.GroupId;
        }

        public static void UpdateGroupNameForOrganizationAccessGroup(int organizationDocId, string groupName)
        {
            const string findGroupConstraint = @"
        EXISTS (SELECT 1
                  FROM OrganizationDetails
                 WHERE OrganizationId = @param1
                   AND OrganizationDetails.AccessGroupId = Groups.GroupId)";

            // The EXISTS is correlated with Groups.GroupId, so it selects the organization's
            // access group; without one the method returns without changing anything.
            var group = Handler.ReadSingleNullable(findGroupConstraint, organizationDocId);

            if (group == null)
                return;

            group.Name = groupName;
            Handler.Update(group);
        }

        public static void UpdateDescription(int groupId, string description)
        {
            // Reads with the lock flag set; a missing group raises ApplicationException rather
            // than being skipped.
            var group = GetGroup(groupId, true);

            if (group == null)
                throw new ApplicationException($"Group with id {groupId} not found");

            group.Description = description;
            Handler.Update(group);
        }

        /// <summary>
        /// True if the organization's access group grants privileges to a currently active
        /// membership, or failing that appears in NodeAccess. A null docId is sent as DBNull, and
        /// since = NULL matches nothing, both queries return no rows and the result is false.
        /// </summary>
        public bool IsSecurityGroupInUse(int? docId)
        {
            // A membership counts only while startDate <= now < endDate, and only if its
            // organization's authority equals the role privilege's OrganizationId.
            const string sql = @"SELECT 1 WHERE EXISTS (SELECT 1 
                       FROM membership 
                       JOIN organization myOrg 
                         ON membership.orgId = myOrg.OrganizationId 
                       JOIN trustCode 
                         ON trustCode.trustCode = membership.TrustCode
                       JOIN RolePrivilege 
                         ON RolePrivilege.trustId = trustCode.id
                       JOIN Groups grp on grp.groupID=RolePrivilege.groupid
                       JOIN Organization org on org.accessGroupId = grp.groupID

                      WHERE Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate 
                        AND dbo.GetOrganizationPartyAuthorityId(myOrg.id) = rolePrivilege.OrganizationId
                        AND org.organizationId=@docId)";
            var dbHandler = new DBHandler();
            dbHandler.Open();
            var command = dbHandler.BuildCommand(sql);
            command.Parameters.AddWithValue("@docId", (object)docId ?? DBNull.Value);
            var dataSet = dbHandler.SqlQuery(command);
            var dt = dataSet.Tables[0];
            var hasUsers = dt.Rows.Count > 0;
            // The NodeAccess query runs only when no active membership uses the group.
            if (!hasUsers)
            {
                //check if used in nodeaccess
                const string nodeAccessSql = @"select * from NodeAccess
         join Groups grp on grp.groupID=NodeAccess.groupid
         join Organization org on org.accessGroupId = grp.groupID
         where organizationId=@docId";
                command = dbHandler.BuildCommand(nodeAccessSql);
                command.Parameters.AddWithValue("@docId", (object)docId ?? DBNull.Value);
                dataSet = dbHandler.SqlQuery(command);
                dt = dataSet.Tables[0];
                hasUsers = dt.Rows.Count > 0;
            }
            return hasUsers;
        }


        public static List<Group> GetGroupsForEmployee(int staffId)
        {
            const string findGroupConstraint = @"
        EXISTS (SELECT 1 FROM EmployeeGroup 
                 WHERE EmployeeGroup.StaffId = @param1 
                   AND EmployeeGroup.GroupId = Groups.GroupId)";
            return Handler.Read(findGroupConstraint, staffId);
        }

        public static bool IsEmployeeMemberOfGroup(int staffId, int groupId)
        {
            var dbHandler = new DBHandler();
            const string sql = @"SELECT count(*) FROM EmployeeGroup 
                 WHERE EmployeeGroup.StaffId = @param1 
                   AND EmployeeGroup.GroupId = @param2";
            // The COUNT(*) result is cast to int; any matching row gives true.
            return (int) dbHandler.ExecuteScalar(sql, staffId, groupId) > 0;
        }
    }
}
