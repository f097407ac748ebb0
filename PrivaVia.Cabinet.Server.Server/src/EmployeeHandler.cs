using PrivaVia.Product.F2.Common;
using PrivaVia.Database;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PrivaVia.Cabinet.Server.Server.Users;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using CuttingEdge.Conditions;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
	/// <summary>
	/// Static entry point for reading and writing staff records, their personal node tree,
	/// organisation context and group memberships.
	/// </summary>
	public static class EmployeeHandler 
	{
    private static readonly ILog logger = LogManager.GetLogger(typeof(EmployeeHandler)); 
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    /// <summary>
    /// Gets a user representing the system.
    /// </summary>
    /// <returns>The system user.</returns>
    public static EsdhUserInfo GetSystemUser()
    {
      // Staff id 0 and node id 0 identify the system user, and its memberships are looked up under
      // staff id 0 like any other user.
      return new EsdhUserInfo(0, "System", "System", 0, new MembershipEsdhApi(null).GetMembershipsByStaffId(0), RolePrivilegeHandler.HasPrivilege);
    }

    public static EsdhUserInfo GetUserInfo(int staffId)
    {
      return GetUserInfo(staffId, null);
    }
    public static EsdhUserInfo GetUserInfo(string login)
    {
      return GetUserInfo(null, login);
    }

    /// <summary>
    /// Exactly one of staffId or login is used. When staffId is null the lookup goes by login, and
    /// the staff id of the row found is then used for the memberships.
    /// </summary>
    private static EsdhUserInfo GetUserInfo(int? staffId, string login)
    {
      // Several rows can share a login, so the login query orders by StaffId descending and the
      // first row taken is the highest staff id.
      string sql = staffId.HasValue ? 
                     "SELECT * FROM Employees WHERE staffid=@staffId" :
                     "SELECT * FROM Employees WHERE login=@login order by StaffId desc";

      var dbHandler = new DBHandler();
      dbHandler.Open();
      SqlCommand cmd = dbHandler.BuildCommand(sql);
      if (staffId.HasValue) cmd.Parameters.AddWithValue("@staffId", staffId.Value);
      else cmd.Parameters.AddWithValue("@login", login);

      DataSet dataSet = dbHandler.SqlQuery(cmd);
      // An unknown user gives null rather than an exception, and callers decide whether that is
      // fatal.
      if (dataSet.Tables[0].Rows.Count == 0) return null;

      DataRow row = dataSet.Tables[0].Rows[0];
      string name = (string)row["name"];
      // The login from the row replaces the argument, so the returned object carries the stored
      // spelling.
      login = (string)row["login"];
      if (!staffId.HasValue) staffId = (int)row["staffId"];

      var memberships = new MembershipEsdhApi(null).GetMembershipsByStaffId(staffId.Value);

      // A NULL NodeId becomes -1, so callers see -1 as "no personal node" rather than a cast
      // failure.
      return new EsdhUserInfo(staffId.Value, login, name, row["NodeId"] == DBNull.Value ? -1 : (long)row["NodeId"], memberships,
        RolePrivilegeHandler.HasPrivilege);
    }
    public static EsdhUserInfo GetCompleteUserInfoFromParty(EsdhParty p)
    {
      // Both the party and its DocId must be present, because the user doc id is what resolves to
      // a staff id.
      Condition.Requires(p, nameof(p)).IsNotNull();
      Condition.Requires(p.DocId, nameof(p.DocId)).IsNotNull();
      try {
        int staffId = UserHandler.GetStaffId(p.DocId.Value);
        EsdhUserInfo uinf = GetUserInfo(staffId);
        if (uinf == null)
          throw new PrivaVia.Cabinet.Server.Server.Users.UnknownUserException(string.Format("Unable to find F2 user with staffId {0}", staffId));
        return AddCompleteUserInfo(uinf);
      }
      catch (MissingResourceException) {
        throw new PrivaVia.Cabinet.Server.Server.Users.UnknownUserException(string.Format("Unable to find F2 user with user doc ID {0}", p.DocId.Value));
      }
    }

    /// <summary>
    /// Every failure here, whether it is an unknown mailbox, an unknown staff id, no organisation
    /// or any exception, is logged and returns null, and nothing is thrown.
    /// </summary>
    public static EsdhUserInfo GetCompleteUserInfoFromMailAccount(string mailAccount)
    {
      try {
        int? staffId = PrivaVia.Cabinet.Server.Server.UserHandler.TryGetStaffIdFromMailServerAccount(mailAccount);
        if (!staffId.HasValue) {
          logger.ErrorFormat("Unable to get staffid for mailbox {0}", mailAccount);
          return null;
        }

        EsdhUserInfo uinf = GetUserInfo(staffId.Value);
        if (uinf == null) {
          logger.ErrorFormat("User for mailbox {0} (StaffId {1}) not found", mailAccount, staffId);
          return null;
        }
        List<OrganizationTrustFolder> userOrganizationFolders = FolderInfo.GetUserOrganizationFolders(staffId.Value);
        if (userOrganizationFolders.Count == 0) {
          logger.ErrorFormat("No organizations found for user {0} with staffid {1}, mailbox {2}",
                             uinf.Login, uinf.StaffId, mailAccount);
          return null;
        }

        // Unlike AddCompleteUserInfo, this never honours a requested organisation and always takes
        // the default organisation folder.
        int organizationId = FolderInfo.GetDefaultOrganizationFolder(uinf, userOrganizationFolders).OrganizationId;

        uinf.OrganizationId = organizationId;
        // AuthorityId is assigned as returned, possibly null, whereas AddCompleteUserInfo reads
        // .Value and throws when no parent authority exists.
        uinf.AuthorityId = EsdhOrganization.GetParentAuthorityOrgId(organizationId);
        return uinf;
      }
      catch (CriticalException ex) {
        logger.Error("Unable to get user object from mailbox " + mailAccount, ex);
        return null;
      }
      catch (PrivaVia.Cabinet.Server.Server.Users.UnknownUserException ex) {
        logger.Error("Unable to get user object from mailbox " + mailAccount, ex);
        return null;
      }
      catch (Exception ex) {
        logger.Error("Unknown error - unable to get user object from mailbox " + mailAccount, ex);
        return null;
      }
    }
    /// <summary>
    /// Same as GetCompleteUserInfo, but an inactive user gets AccessDeniedException before any
    /// organisation data is loaded.
    /// </summary>
    public static EsdhUserInfo GetCompleteActiveUserInfoOrThrow(string login, ILog lg = null, int? organizationId = null)
    {
      if (lg != null) lg.DebugFormat("Get F2 user: '{0}'", login);

      EsdhUserInfo uinf = GetUserInfo(login);
      if (uinf == null) throw new ApplicationException(string.Format("Unknown F2 user: '{0}'", login));
      if (!UserHandler.IsUserActive(uinf.StaffId))
      {
        logger.DebugFormat("User {0} is not an active user in the system", login);
        throw new AccessDeniedException();
      }
      return AddCompleteUserInfo(uinf, lg, organizationId);
    }
    public static EsdhUserInfo GetCompleteUserInfo(string login, ILog lg = null, int? organizationId = null)
    {
      if (lg != null) lg.DebugFormat("Get F2 user: '{0}'", login);

      EsdhUserInfo uinf = GetUserInfo(login) ?? throw new ApplicationException(string.Format("Unknown F2 user: '{0}'", login));
      return AddCompleteUserInfo(uinf, lg, organizationId);
    }

		public static EsdhUserInfo GetCompleteUserInfo(int staffId, ILog lg = null, int? organizationId = null)
		{
			return TryGetCompleteUserInfo(staffId, out EsdhUserInfo userInfo, lg, organizationId) ? userInfo : throw new ApplicationException($"Unknown F2 user ID: {staffId}");
		}

		/// <summary>
		/// Returns false only when no Employees row exists. Failures while adding organisation data
		/// still throw.
		/// </summary>
		public static bool TryGetCompleteUserInfo(int staffId, out EsdhUserInfo userInfo, ILog lg = null, int? organizationId = null)
		{
			if (lg != null) lg.DebugFormat("Get F2 user by ID: {0}", staffId);

			userInfo = GetUserInfo(staffId);
			if (userInfo == null) return false;

			userInfo = AddCompleteUserInfo(userInfo, lg, organizationId);
			return true;
		}

    // authorityId is also set to parent authority (organizationId). For some mails, authorityId is replaced with one from mail address...
    private static EsdhUserInfo AddCompleteUserInfo(EsdhUserInfo uinf, ILog lg = null, int? requestedOrganizationId = null)
    {
      // Organisation folders are read while impersonating the user, so the folder lookup runs in
      // that user's context.
      using (var session = new CurrentUserImpersonator(uinf))
      {
        List<OrganizationTrustFolder> userOrganizationFolders = PrivaVia.Cabinet.Server.Server.Members.FolderInfo.GetUserOrganizationFolders(uinf.StaffId);
        if (userOrganizationFolders != null && userOrganizationFolders.Count > 0) // 0 Memberships for users without organisation?
        {
          // When requestedOrganizationId is null, no folder matches it and the default folder is
          // chosen.
          var organizationFolder = userOrganizationFolders.Where(f => f.OrganizationId == requestedOrganizationId).FirstOrDefault()
                     ?? PrivaVia.Cabinet.Server.Server.Members.FolderInfo.GetDefaultOrganizationFolder(uinf, userOrganizationFolders);
          int organizationId = organizationFolder.OrganizationId;
          string organizationName = organizationFolder.OrganizationName;

          uinf.OrganizationId = organizationId;

          if (lg != null) lg.DebugFormat("User '{0}' is member of {1} organizations, using {2} ({3})", uinf.Login, userOrganizationFolders.Count, organizationId, organizationName);

          // Insert parent authority (organization)
          uinf.AuthorityId = PrivaVia.Cabinet.Server.Server.Members.EsdhOrganization.GetParentAuthorityOrgId(organizationId).Value;
          if (lg != null) lg.DebugFormat("Using {0} as authority (organizationId)", uinf.AuthorityId);
        }

        if (lg != null) lg.DebugFormat("Got F2 user");
        return uinf;
      }
    }
     
    /// <summary>
    /// Only staffid, login and name are read. There are no memberships, no node, and no database
    /// round trip for organisations.
    /// </summary>
    public static UserInfoBasic GetUserInfoBasic(int staffId)
		{
			string sql = "SELECT staffid, login, name FROM Employees WHERE staffid=@staffId";
			var dbHandler = new DBHandler();
			SqlCommand cmd = dbHandler.BuildCommand(sql);
			// The size of 4 matches the 4-byte SQL int.
			cmd.Parameters.Add("@staffId", SqlDbType.Int, 4).Value = staffId;
			DataSet dataSet = dbHandler.SqlQuery(cmd);
			if (dataSet.Tables[0].Rows.Count == 0) return null;

			DataRow row = dataSet.Tables[0].Rows[0];

			return new UserInfoBasic(
				id: (int)row["staffid"],
				initials: (string)row["login"],
				username: (string)row["name"]);
		}

		/// <summary>
		/// Gets the employee.
		/// </summary>
		/// <param name="staffId">The staff id.</param>
		/// <returns></returns>
		public static Employee GetEmployee(int staffId)
		{			
			string sql = @"SELECT  
                        Staffid,
                        Name,
                        Login,
                        NodeId,
                        ADObjectGUID,
                        LimitedUserAccess
                      FROM Employees
                     WHERE staffid=@staffId";

			var dbHandler = new DBHandler();
			SqlCommand cmd = dbHandler.BuildCommand(sql);
			cmd.Parameters.Add("@staffId", SqlDbType.Int, 4).Value = staffId;
			DataSet dataSet = dbHandler.SqlQuery(cmd);
			if (dataSet.Tables[0].Rows.Count == 0) return null;
			else return new Employee(dataSet.Tables[0].Rows[0]);
		}

    public static int? GetStaffIdFromLogin(string login)
    {
      DBHandler handler = new DBHandler();
      // Unlike GetUserInfo(login), this query has no ORDER BY, so if a login appears more than
      // once, which staff id comes back is not fixed.
      return handler.ExecuteScalarWithTypeCheck<int>("SELECT staffId FROM Employees WHERE login = @param1", login);
    }

		/// <summary>
		/// Checks if an employee with the given staff id already exists.
		/// </summary>
		/// <param name="staffId">The staff id.</param>
		/// <returns>True if an employee with the specified exist, false otherwise.</returns>
		public static bool Exists(int staffId)
		{
 			string sql = "select 1 from Employees where StaffId=@StaffId";
			var dbHandler = new DBHandler();
			SqlCommand cmd = dbHandler.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@StaffId", staffId);			
			DataSet dataSet = dbHandler.SqlQuery(cmd);
			return dataSet.Tables[0].Rows.Count > 0 ;
		}

		/// <summary>
		/// Reads the by sync key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public static Employee ReadBySyncKey(string key)
		{
			DBHandler handler = new DBHandler();
			// The "as int?" yields null both when no row is found and when the scalar is not an
			// int, and in both cases the method returns null.
			int? staffId = handler.ExecuteScalar("select staffId from Employees where adObjectGuid = @param1", key) as int?;
			if (staffId.HasValue)
				return GetEmployee(staffId.Value);
			return null;
		}

    /// <summary>
    /// This updates every row that has this login, not just one staff record.
    /// </summary>
    public static void UpdateEmployeeSyncKeyFromLogin(string login, string syncKey)
    {
      string query = @"update Employees set adObjectGuid = @syncKey where login = @login";

      var dbHandler = new DBHandler();
      SqlCommand cmd = dbHandler.BuildCommand(query);
      cmd.Parameters.AddWithValue("@syncKey", syncKey);
      cmd.Parameters.AddWithValue("@login", login);
      dbHandler.ExecuteNonQuery(cmd);
    }

    public static void UpdateEmployeeSyncKey(int staffId, string syncKey)
    {
      string query = @"update Employees set adObjectGuid = @syncKey where staffid = @staffId";

      var dbHandler = new DBHandler();
      SqlCommand cmd = dbHandler.BuildCommand(query);
      cmd.Parameters.AddWithValue("@syncKey", syncKey);
      cmd.Parameters.AddWithValue("@staffId", staffId);
      dbHandler.ExecuteNonQuery(cmd);
    }

    //Returns next free staffId
    public static int GetNextStaffId()
    {
      DBHandler handler = new DBHandler();
      // The new id is one more than the current maximum, or 1 on an empty table. For example, with
      // ids 1, 2 and 7 it returns 8. The id is not reserved, so two callers can get the same
      // value.
      return (int)handler.ExecuteScalar("select isnull(max(staffId), 0) + 1 from Employees");
    }


		/// <summary>
		/// Returns the id of the first node of the personal-top-folder type. It throws if there is
		/// none, and gives -1 if that id is NULL.
		/// </summary>
		private static long PersonalTopFolder()
		{
			string sql = @"select id from node 
                      where nodetype = " + ((int)PrivaVia.Product.F2.Common.NodeTypes.PersonalTopFolder).ToString() + @"";

			var dbHandler = new DBHandler();
			SqlCommand cmd = dbHandler.BuildCommand(sql);
			DataSet dataSet = dbHandler.SqlQuery(cmd);

			if (dataSet.Tables[0].Rows.Count == 0) {
				throw (new ApplicationException(string.Format("Could not find Personal top folder", new object[] 
				{
					
				})));
			} 
			else {
				return dataSet.Tables[0].Rows[0][0] == DBNull.Value ? -1 : (long)dataSet.Tables[0].Rows[0][0];
			}
		}

		/// <summary>
		/// Order matters here. The personal node must exist before the Employees row because the
		/// row stores NodeId. Access to that node must be granted before the folders are created
		/// under it as the new user.
		/// </summary>
		public static void Create(Employee employee, int initialEmployeeGroup)
		{
			var dbHandler = new DBHandler();

			// Rejects a staff id that is already in use before any nodes are created, so a
			// duplicate does not leave orphan nodes behind.
			if (GetEmployee(employee.Staffid) != null) throw (new Exception("Error creating '" + employee.Name + "' - Staff Id" +
																		employee.Staffid.ToString() + " already exists"));

			string sql = @"insert into employees( 
                        Staffid,
                        Name,
                        Login,
                        NodeId,
                        ADObjectGUID,
                        LimitedUserAccess 
                      ) values 
                      ( @Staffid,
                        @Name,
                        @Login,
                        @NodeId,
                        @ADObjectguid,
                        @LimitedUserAccess 
)";

      // The node is named "Name (Login)", for example "Ann Lee (alee)", under the personal top
      // folder.
      employee.NodeId = NodeHandler.CreateNode(PersonalTopFolder(), employee.Name + " (" + employee.Login + ")", NodeTypes.PersonalFolder);

      NodeHandler.CreateNode(employee.NodeId.Value, "Drafts", NodeTypes.EsdhDraftFolder);
      NodeHandler.CreateNode(employee.NodeId.Value, "Templates", NodeTypes.EsdhTemplateFolder);

			SqlCommand cmd = dbHandler.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@Staffid", employee.Staffid);
			cmd.Parameters.AddWithValue("@Name", employee.Name);
			cmd.Parameters.AddWithValue("@Login", employee.Login);
			cmd.Parameters.AddWithValue("@NodeId", employee.NodeId);
			cmd.Parameters.AddWithValue("@ADObjectguid", employee.ADObjectGUID ?? (object)DBNull.Value);
			cmd.Parameters.AddWithValue("@LimitedUserAccess", employee.LimitedUserAccess);
			dbHandler.ExecuteNonQuery(cmd);

      // The creation event is logged as soon as the row exists, before group membership and
      // folders are set up.
      new UserEventLogHandler().LogUserCreated(employee.Staffid);

      // Membership in the initial group is added through CreateEmployeeGroup, which skips the
      // insert if the pair already exists.
      CreateEmployeeGroup(employee.Staffid, initialEmployeeGroup);

			// Add access to personal folder
			sql = @"insert into NodeAccess(NodeId,StaffId,GroupId, AccessDimension,[Description],Automatic,[Read],Write,Admin,AdminSubnodes)
                values (@NodeId,@StaffId,NULL,0,'Personal folder',1,1,1,1,1)";
			// Grants the new user Read, Write, Admin and AdminSubnodes on their own node, marked
			// automatic, with no group.
			cmd = dbHandler.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@Staffid", employee.Staffid);
			cmd.Parameters.AddWithValue("@NodeId", employee.NodeId);
			dbHandler.ExecuteNonQuery(cmd);

			//Implement Search and mc folders as default in personal folders
			AccessHandler.SetNodeAccessLookup(employee.NodeId.Value);
			// The user info is built without memberships or a privilege check. It is used only as
			// the identity during folder creation.
			EsdhUserInfo userinfo = BuildUserInfoFromEmployee(employee);
			Session.Impersonate(userinfo, (_uinf) =>
				{
					FolderHandler folderHandler = new FolderHandler();
					folderHandler.CreateWithDefaultLayout(employee.NodeId.Value, _("Personal Folders"), null, PrivaVia.Product.F2.Common.Folder.FolderTypes.Normal);
					folderHandler.CreateWithDefaultLayout(employee.NodeId.Value, _("cSearch results"), null, PrivaVia.Product.F2.Common.Folder.FolderTypes.Search);
					folderHandler.CreateWithDefaultLayout(employee.NodeId.Value, _("Management cabinet results"), null, PrivaVia.Product.F2.Common.Folder.FolderTypes.Mc);
				});
			// If GetUserId throws, the user is treated as external, and the private external
			// organisation is not created.
			try {
				int userId = UserHandler.GetUserId(userinfo);
			}
			catch (Exception)
			{
				// No user id (external primary key) on external users
				return;
			}
			EsdhOrganization.CreatePrivateExternalOrganization(userinfo);
		}

		/// <summary>
		/// Updates the employee with the given id.
		/// </summary>
		/// <param name="employee"></param>
		public static Employee Update(Employee employee)
		{
      // The original is read before the update so the event log can record the differences. For an
      // unknown staff id the update changes nothing and no event is logged.
      Employee original = GetEmployee(employee.Staffid);
      string sql = @"
update Employees set 
  name = @name,
  login = @login,
  adObjectGuid = @syncKey,
  limitedUserAccess = @LimitedUserAccess
where staffId = @staffId";

      var dbHandler = new DBHandler();
      SqlCommand cmd = dbHandler.BuildCommand(sql);
      cmd.Parameters.AddWithValue("@staffId", employee.Staffid);
      cmd.Parameters.AddWithValue("@name", employee.Name);
      cmd.Parameters.AddWithValue("@login", employee.Login);
      // A null ADObjectGUID clears the sync key in the database rather than leaving the old value.
      cmd.Parameters.AddWithValue("@syncKey", employee.ADObjectGUID ?? (object)DBNull.Value);
      cmd.Parameters.AddWithValue("@limitedUserAccess", employee.LimitedUserAccess);
      dbHandler.ExecuteNonQuery(cmd);

      if (original != null)
        new UserEventLogHandler().LogUserUpdated(original, employee);

      return employee;
		}

    private static EsdhUserInfo BuildUserInfoFromEmployee(Employee employee)
    {
      // NodeId.Value throws if the employee has no node, so this must only be called after the
      // personal node has been created.
      return new EsdhUserInfo(employee.Staffid, employee.Login, employee.Name, employee.NodeId.Value, null, null);
    }

    /// <summary>
    /// Checks if an employee is already member of a group
    /// </summary>
    /// <param name="StaffId"></param>
    /// <param name="GroupId"></param>
    /// <returns></returns>
    public static bool EmployeeHasGroup(int StaffId, int GroupId) 
    { 
      string sql = @"select count(*) from employeeGroup where  
                        Staffid = @Staffid and 
                        GroupId = @GroupId";

			var dbHandler = new DBHandler();
			SqlCommand cmd = dbHandler.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@Staffid", StaffId);
			cmd.Parameters.AddWithValue("@GroupId", GroupId);
      int count = (int)dbHandler.ExecuteScalar(cmd);
      return count > 0;
    }

    /// <summary>
    /// Insert Employee to Group
    /// </summary>
    /// <param name="StaffId"></param>
    /// <param name="GroupId"></param>
    public static void CreateEmployeeGroup(int StaffId, int GroupId) 
    {
      // The check and the insert are separate statements, so two concurrent calls can both pass
      // the check.
      var employeeHasGroup = EmployeeHasGroup(StaffId, GroupId);
      if (!employeeHasGroup)
      {
        string sql = @"insert into employeeGroup( 
                          Staffid,
                          GroupId
                        ) values 
                        ( @Staffid,
                          @GroupId
                        )";

        var dbHandler = new DBHandler();
        SqlCommand cmd = dbHandler.BuildCommand(sql);
        cmd.Parameters.AddWithValue("@Staffid", StaffId);
        cmd.Parameters.AddWithValue("@GroupId", GroupId);
        dbHandler.ExecuteNonQuery(cmd);

        //Implement new group i accessLookup
        AccessHandler.AddEmployeeGroupToLookup(StaffId, GroupId);
      }
    }

		/// <summary>
		/// Delete employee from group
		/// </summary>
		/// <param name="groupId"></param>
		/// <param name="aStaffId"></param>
		public static void DeleteEmployeeFromGroup(int aStaffId, int groupId)
		{
			string sql = "DELETE FROM employeegroup WHERE groupid = @groupId AND staffid = @staffId";

			DBHandler handler = new DBHandler();
			handler.Open();
			SqlCommand command = handler.BuildCommand(sql);
			command.Parameters.Add("@groupId", SqlDbType.Int, 4).Value = groupId;
			command.Parameters.Add("@staffId", SqlDbType.Int, 4).Value = aStaffId;
			handler.ExecuteNonQuery(command);

      // This is called with the staff id only, not the group id.
      AccessHandler.RemoveEmployeeGroupLookup(aStaffId);
		}

    public static List<(int DocId, Employee Employee)> GetEmployees(IEnumerable<EsdhParty> parties)
      => GetEmployees(parties.Select(p => p.DocId));

    /// <summary>
    /// Employees without a UserDetails row are left out, and null or unknown doc ids produce no
    /// tuple. The result can be shorter than the input, and its order is not tied to the input
    /// order.
    /// </summary>
    public static List<(int DocId, Employee Employee)> GetEmployees(IEnumerable<int?> docIds)
    {
      var handler = new DBHandler();
      SqlCommand command = handler.BuildCommand(
@"
SELECT UserDetails.userId AS docId, Employees.*
  FROM Employees
  JOIN UserDetails
    ON Employees.staffid = UserDetails.StaffId
 WHERE UserDetails.userId IN (SELECT T.C.value('@id', 'Int') id
                                FROM @docIdsAsXml.nodes('/List/Value') T(C)
                             )");
      command.Parameters.AddWithValue("@docIdsAsXml", PrivaVia.Database.Utility.BuildIdListXmlParameter(docIds));
      DataRowCollection rows = handler.SqlQuery(command).Tables[0].Rows;

      var tuples = new List<(int, Employee)>(rows.Count);
      foreach(DataRow row in rows) {
        int docId = (int) PrivaVia.Database.Utility.ReadDataRowValue(row, "docId");
        var employee = new Employee(row);
        tuples.Add((docId, employee));
      }
      return tuples;
    }
	}
}
