/*
 * Manages role privileges, the rights attached to a role type (trust code), and answers whether
 * users currently hold them. Create and Delete check the caller's rights and the role type, save
 * or remove the row through the generic handler, then add members to the privilege's security
 * group or remove them from it, and log the change. The NotificationReceiver hooks check that
 * archive-access privileges stay within one authority, before and after each create or update.
 * Privilege queries only count memberships valid at the current time. The instance checks keep
 * their answers in one static cache shared by every instance, for CacheTimeout, and Create clears
 * that cache after a successful save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Caching;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.AdministratorControl;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.TrustCode;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server;

public class RolePrivilegeHandler : NotificationReceiver
{
    /// <summary>
    /// Localizes a message with optional format arguments, as in _("text {0}", value).
    /// </summary>
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    /// <summary>
    /// Saves and reads RolePrivilege rows; it is given this instance as its notification receiver
    /// and a logging provider for the RolePrivilege table and user.
    /// </summary>
    private GenericHandler<RolePrivilege> handler;
    /// <summary>
    /// The user whose rights are checked and whose StaffId the instance queries use; the cached
    /// checks treat StaffId 0 as holding every privilege.
    /// </summary>
    private EsdhUserInfo userInfo;
    /// <summary>
    /// Resolved from the container again on each read; nothing is stored.
    /// </summary>
    private ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
    private static ILicenseService LicenseService => ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>();
    private EsdhUserInfo CurrentUser => CurrentUserService.Context.CurrentUserInfo;
    /// <summary>
    /// Static and settable, so a change applies to the cached checks of every instance; defaults to
    /// 10 seconds.
    /// </summary>
    public static TimeSpan CacheTimeout { get; set; } = TimeSpan.FromSeconds(10);
    /// <summary>
    /// A single cache named "RolePrivilege", created once by the static constructor and shared by
    /// all instances and users.
    /// </summary>
    private static ICache RolePrivilegeCache;

    static RolePrivilegeHandler()
    {
        ICacheFactory cacheFactory = CacheFactory.GetCacheFactory();
        RolePrivilegeCache = cacheFactory.GetCache("RolePrivilege");
    }
    /// <summary>
    /// Only archive-access privileges are checked; every other type is passed through after the
    /// base hook.
    /// </summary>
    public override void BeforeCreate(object obj)
    {
        base.BeforeCreate(obj);
        var rp = (RolePrivilege)obj;
        if (rp.PrivilegeType == RolePrivilege.PrivilegeTypeType.ArchiveAccess)
            ValidateAccessRolePrivilige(rp);
    }
    public override void BeforeUpdate(object obj, object original)
    {
        base.BeforeUpdate(obj, original);
        var rp = (RolePrivilege)obj;
        if (rp.PrivilegeType == RolePrivilege.PrivilegeTypeType.ArchiveAccess)
            ValidateAccessRolePrivilige(rp);
    }
    /// <summary>
    /// Runs after the row is stored, so the queries in ValidateArchiveAccess include the new
    /// privilege in their counts.
    /// </summary>
    public override void AfterCreate(object obj)
    {
        base.AfterCreate(obj);
        var rp = (RolePrivilege)obj;
        if (rp.PrivilegeType == RolePrivilege.PrivilegeTypeType.ArchiveAccess)
            ValidateArchiveAccess(rp.TrustId);
    }
    /// <summary>
    /// Same check as AfterCreate, so that an update cannot move an archive privilege into a second
    /// authority.
    /// </summary>
    public override void AfterUpdate(object obj, object original)
    {
        base.AfterUpdate(obj, original);
        var rp = (RolePrivilege)obj;
        if (rp.PrivilegeType == RolePrivilege.PrivilegeTypeType.ArchiveAccess)
            ValidateArchiveAccess(rp.TrustId);
    }
    /// <summary>
    /// Clears every entry, including the answers cached for other users.
    /// </summary>
    public static void ClearCache()
    {
        RolePrivilegeCache.Clear();
    }

    /// <summary>
    /// Uses the current user from the container's user context.
    /// </summary>
    public RolePrivilegeHandler()
        : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
    {
    }
    public RolePrivilegeHandler(EsdhUserInfo userInfo)
    {
        this.userInfo = userInfo;
        // The table name derived from RolePrivilege labels the log entries that the logging
        // provider writes for this user.
        string tableName = GenericHandler<RolePrivilege>.GetRelationName(typeof(RolePrivilege));
        handler = new GenericHandler<RolePrivilege>(this, LoggingProvider.LoggingProviderFactory.Construct(tableName, this.userInfo));
    }
    /// <summary>
    /// Returns null when the membership lookup returns null; callers in this file treat a null
    /// result as empty.
    /// </summary>
    public List<int> GetEmployeesWithPrivilege(RolePrivilege rolePrivilege)
    {
        // Looks up the role type's members for the privilege's organization; a null result is
        // passed on unchanged.
        var members = new MembershipEsdhApi(userInfo).GetMembersWithTrustId(rolePrivilege.TrustId, rolePrivilege.OrganizationId, true);

        if (members == null)
        {
            return null;
        }

        var staffIds = new List<int>();

        foreach (var member in members)
        {
            // StaffId is nullable, so a member without one makes .Value throw
            // InvalidOperationException.
            staffIds.Add(member.StaffId.Value);
        }

        return staffIds;
    }

    // PRIVAVIA-15283: If document access privileges are validated to be in different authorities, several errors happens.
    private void ValidateAccessRolePrivilige(RolePrivilege rp)
    {
        // Counts the organizations bound to the privilege's security group (AccessGroupId) whose
        // authority differs from the authority of the privilege's organization. Example: the group
        // is used by organizations in authorities A and B, and the privilege is in A; the count is
        // 1, so the privilege is rejected.
        string sql = "select count( * ) from Organization where AccessGroupId=@param1 and dbo.GetOrganizationPartyAuthorityId(OrganizationId) != dbo.GetOrganizationPartyAuthorityId(@param2)";
        DBHandler dbH = new DBHandler();
        int count = (int)dbH.ExecuteScalar(sql, new object[] { rp.GroupId, rp.OrganizationId });

        if (count > 0)
            throw new ValidationException("Authority for the privilege, must be the same as for the security group");
    }

    /// <summary>
    /// Two checks after the row is saved: one authority across all archive privileges of the role
    /// type, and no current member of the role type in a different authority.
    /// </summary>
    private void ValidateArchiveAccess(int trustId)
    {
        // PrivilegeType 0 is compared here as archive access. More than one distinct authority
        // for a roletype counts as a conflict.
        string sql = "select count( distinct  dbo.GetOrganizationPartyAuthorityId(RolePrivilege.organizationId) ) from RolePrivilege where PrivilegeType=0 and trustId=@param1";
        DBHandler dbH = new DBHandler();
        // Example: three archive rows whose organizations are in authorities A, A and B give a
        // distinct count of 2, so the call throws.
        int count = (int)dbH.ExecuteScalar(sql, trustId);
        if (count > 1)
            throw new ValidationException(_("All Archive access in a roletype must be in the same authority"));

        // Looks for a membership valid at the current time in this role type whose user is active
        // (docActive=1) and whose organization's authority differs from the authority of an
        // archive privilege. It returns that authority organization's title, and only the first
        // match is needed for the message.
        sql =
            @"
select top 1 Organization.docTitle 
from Membership 
join trustcode on membership.trustcode=trustcode.trustCode 
join RolePrivilege on trustId=trustCode.Id
join [User] on [user].StaffId = Membership.StaffId and docActive=1 
join Organization on Organization.OrganizationId=dbo.GetOrganizationPartyAuthorityId(Membership.OrgId)
where PrivilegeType=0 
  and dbo.GetOrganizationPartyAuthorityId(RolePrivilege.organizationId) != dbo.GetOrganizationPartyAuthorityId(Membership.OrgId) 
  and startDate<= GetDate() and endDate> GETDATE()  
  and trustId=@param1";
        var ds = dbH.SqlQuery(sql, trustId);
        // No rows means no member is in a conflicting authority.
        if (ds.Tables[0].Rows.Count > 0)
            throw new ValidationException(_("You cannot use archive access in an authority, if there are users with the role in other authorities: '{0}'", (string)ds.Tables[0].Rows[0]["docTitle"]));
    }

    /// <summary>
    /// Throws ApplicationException when the trust code id is not found, and ValidationException for
    /// a role type in the security-group member category. Otherwise it returns the trust code for
    /// later use in error messages.
    /// </summary>
    private TrustCodeObject ValidatePrivilegeChangeForTrustCode(int trustId)
    {
        var trustCode = new MembershipEsdhApi(userInfo).GetTrustCodeById(trustId);
        if (trustCode == null) throw new ApplicationException($"Unable to find trustcode with id {trustId}");

        if (trustCode.IsSecurityGroupMemberCategory)
        {
            throw new ValidationException(_("The privileges for the role type {0} are not allowed to be changed", trustCode.TrustName));
        }
        return trustCode;
    }

    /// <summary>
    /// A privilege matching controlledPrivilege by type is exempt when the trust ids match too, or
    /// for any trust id when isDelayedSecurityGroup is set. Otherwise AdministratorControlService
    /// decides by privilege type alone whether approval is required.
    /// </summary>
    private bool IsPrivilegeControlled(RolePrivilege privilege, RolePrivilege controlledPrivilege, bool isDelayedSecurityGroup)
    {
        if (controlledPrivilege != null && privilege.PrivilegeType == controlledPrivilege.PrivilegeType && (privilege.TrustId == controlledPrivilege.TrustId || isDelayedSecurityGroup))
            return false;

        return new AdministratorControlService().PrivilegeToRoleRequiresApproval(privilege.PrivilegeType);
    }

    /// <summary>
    /// With skipValidation the rights and role-type checks are skipped and trustCode stays null,
    /// but the approval check, the licence check and the seat-limit check still run.
    /// </summary>
    public long? Create(RolePrivilege rolePrivilege, bool skipValidation = false, RolePrivilege controlledPrivilege = null, bool isDelayedSecurityGroup = false, string trustName = null, bool isForSecurityGroup = false)
    {
        TrustCodeObject trustCode = null;
        if (!skipValidation)
        {
            userInfo.AssertHasPrivilege(RolePrivilege.PrivilegeTypeType.MembershipsAdministrator, $"{_("You do not have the rights to add a privilege to a role type")}");
            trustCode = ValidatePrivilegeChangeForTrustCode(rolePrivilege.TrustId);
        }
        // Runs before the save, so a privilege that needs approval is never stored.
        ValidatePrivilegeControlled(rolePrivilege, controlledPrivilege, isDelayedSecurityGroup, isForSecurityGroup, trustCode, trustName);
        // Unboxes the id returned by the generic handler; the nullable return type always carries
        // a value on this path.
        long Id = (long)handler.Create(rolePrivilege);

        // Only an archive privilege with a security group puts the role type's members into it.
        if (rolePrivilege.PrivilegeType == RolePrivilege.PrivilegeTypeType.ArchiveAccess && rolePrivilege.GroupId.HasValue)
        {
            // A null member list adds nobody to the group.
            List<int> staffIds = GetEmployeesWithPrivilege(rolePrivilege);
            foreach (int staffId in staffIds ?? new List<int>())
            {
                EmployeeHandler.CreateEmployeeGroup(staffId, rolePrivilege.GroupId.Value);
            }
        }

        // The licence and seat checks run after the save, so the seat count already includes the
        // members of this role type.
        ValidatePrivilegeLicenses(rolePrivilege.PrivilegeType);

        // Example: with 5 allowed F2AIAssistant users, a save that leaves 6 active users holding
        // either F2AIAssistant privilege fails the limit and throws.
        if (!IsUsersWithPrivilegeBelowLimit(rolePrivilege.PrivilegeType))
        {
            throw new ValidationException(_("It is not possible to add the {0} privilege to the selected role, as this would allow more users to access the functionality than the system is licensed for", EnumLocalizer.GetEnumDescription(rolePrivilege.PrivilegeType, true)));
        }

        new RolePrivilegeEventLogHandler().LogPrivilegeCreated(rolePrivilege);

        // Without this, cached HasUserPrivilege answers could stay outdated for up to
        // CacheTimeout.
        ClearCache();

        return Id;
    }

    /// <summary>
    /// Throws PrivilegeUnderControlException when the privilege needs approval. For a security
    /// group it names the group by trustName; otherwise it passes trustCode, which is null when
    /// Create skipped validation.
    /// </summary>
    private void ValidatePrivilegeControlled(RolePrivilege rolePrivilege, RolePrivilege controlledPrivilege, bool isDelayedSecurityGroup, bool isForSecurityGroup, TrustCodeObject trustCode, string trustName)
    {
        if (!IsPrivilegeControlled(rolePrivilege, controlledPrivilege, isDelayedSecurityGroup))
            return;

        if (isForSecurityGroup)
            throw new PrivilegeUnderControlException(rolePrivilege, trustName);

        throw new PrivilegeUnderControlException(rolePrivilege, trustCode);
    }

    private static void ValidatePrivilegeLicenses(RolePrivilege.PrivilegeTypeType privilege)
    {
        // missingLicense holds the licence property's name and is only used in the message.
        if (!IsPrivilegesLicenseActive(privilege, out string missingLicense))
            throw new ValidationException(_("The privilege {0} cannot be used without an active license for '{1}'", _(privilege.ToString()), missingLicense));
    }

    /// <summary>
    /// Only the two F2AIAssistant privileges need a licence; every other type reports active with an empty
    /// missing-licence name.
    /// </summary>
    private static bool IsPrivilegesLicenseActive(RolePrivilege.PrivilegeTypeType privilege, out string missingLicense)
    {
        switch (privilege)
        {
            case RolePrivilege.PrivilegeTypeType.F2AIAssistantUser:
                // nameof gives the property name "F2AIAssistantLicensed", which becomes the
                // licence named in the error.
                missingLicense = nameof(LicenseService.LicenseInformation.F2AIAssistantLicensed);
                return LicenseService.LicenseInformation.F2AIAssistantLicensed;
            case RolePrivilege.PrivilegeTypeType.F2AIAssistantAdmin:
                missingLicense = nameof(LicenseService.LicenseInformation.F2AIAssistantLicensed);
                return LicenseService.LicenseInformation.F2AIAssistantLicensed;
        }
        missingLicense = string.Empty;
        return true;
    }

    /// <summary>
    /// Check if user is not using restricted licensed (ex. users wich is using F2 AIAssitant)
    /// </summary>
    public static (bool Valid, 
        string AppResolvedRestrictions) 
        ValidateUserPrivileges(int staffId)
    {
        // Checks each privilege the user holds through a current membership. Valid is true when no
        // privilege's seat pool is over its limit. The descriptions of those over the limit are
        // joined with ", ", and a privilege reached through two role types appears twice.
        var privileges = GetUserPrivileges(staffId);

        var appResolvedRestrictions = new List<string>();
        foreach (var privilege in privileges)
        {
            // The limit check allows equality, so a pool at exactly its limit still counts as
            // valid.
            if(!IsUsersWithPrivilegeBelowLimit(privilege.PrivilegeType))
            {
                appResolvedRestrictions.Add(EnumLocalizer.GetEnumDescription(privilege.PrivilegeType, true));
            }
        }

        return (Valid: !appResolvedRestrictions.Any(),
            AppResolvedRestrictions: string.Join(", ", appResolvedRestrictions));
    }

    /// <summary>
    /// Despite its name, this returns true when the count equals the limit. Types without a seat
    /// limit always return true.
    /// </summary>
    private static bool IsUsersWithPrivilegeBelowLimit(RolePrivilege.PrivilegeTypeType privilege)
    {
        List<int> privileges;
        int limit;

        // Both F2AIAssistant privileges count against one shared limit, so a user holding either one uses
        // one seat.
        switch (privilege)
        {
            case RolePrivilege.PrivilegeTypeType.F2AIAssistantUser:
            case RolePrivilege.PrivilegeTypeType.F2AIAssistantAdmin:
                // Both types count in one query, so a user holding either one, or both, takes a
                // single seat.
                privileges = new List<int> { (int)RolePrivilege.PrivilegeTypeType.F2AIAssistantUser, (int)RolePrivilege.PrivilegeTypeType.F2AIAssistantAdmin };
                limit = LicenseService.LicenseInformation.AllowedF2AIAssistantUsers;
                break;
            default:
                // No privileges require an allowed users license
                return true;
        }

        return IsNumberOfUsersWithPrivilegeBelowLimit(privileges, limit);
    }

    private static bool IsNumberOfUsersWithPrivilegeBelowLimit(IEnumerable<int> privileges, int limit)
    {
        // Counts each active user once, through EXISTS, when they have a membership whose end date
        // has not passed in an active trust code that grants any of the listed types. The start
        // date is not checked here. The IN list is the integer values of the types joined with
        // commas.
        string sql = $@"
SELECT COUNT(*) AS userCount
FROM [user]
WHERE docActive = 1 
AND EXISTS 
(
	SELECT 1 FROM membership ms
	WHERE ms.endDate > GETDATE() 
		AND ms.StaffId = [user].StaffId
		AND EXISTS 
		(
			-- Active trustcodes
			SELECT 1 FROM TrustCode tc
			WHERE tc.trustCode = ms.trustcode 
				AND trustActive = 1
				AND EXISTS
				(
					-- Matching roles
					SELECT 1 FROM RolePrivilege rp
					WHERE rp.trustid = tc.id 
						AND PrivilegeType in ({string.Join(",", privileges)}) 
				)
		)
)";
        DBHandler dbh = new DBHandler();
        dbh.Open();
        SqlCommand sqlCommand = dbh.BuildCommand(sql);
        DataSet ds = dbh.SqlQuery(sqlCommand, "x");
        DataRow dr = ds.Tables[0].Rows[0];
        // A null count becomes 0.
        var usersUsingFunctionality = ((int?)dr["userCount"]).GetValueOrDefault();
        // Example: 5 allowed and 5 counted gives true; 6 counted gives false.
        return usersUsingFunctionality <= limit;
    }

    /// <summary>
    /// True when the staff member holds any role type, through a membership valid now, that has a
    /// privilege bound to groupId. Callers use it to keep group membership that another role still
    /// grants.
    /// </summary>
    public bool EmployeeHaveAccessGroup(int staffId, int groupId)
    {
        string sql = @"SELECT 1 
                       FROM membership 
                       JOIN trustCode 
                         ON trustCode.trustCode = membership.TrustCode
                       JOIN RolePrivilege 
                         ON RolePrivilege.trustId = trustCode.id
                      WHERE Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate 
                        AND rolePrivilege.groupId = @groupId 
                        AND membership.StaffId = @staffId";

        DBHandler dbH = new DBHandler();
        dbH.Open();
        SqlCommand command = dbH.BuildCommand(sql);
        command.Parameters.AddWithValue("@groupId", groupId);
        command.Parameters.AddWithValue("@staffId", staffId);
        DataSet ds = dbH.SqlQuery(command, "x");
        DataTable dt = ds.Tables[0];
        return (dt.Rows.Count > 0);
    }

    /// <summary>
    /// Checks the caller's rights before the null check, then reads the stored row so that
    /// LockedBySystem, TrustId and GroupId come from the database rather than the caller's object.
    /// </summary>
    public void Delete(RolePrivilege rolePrivilege)
    {
        userInfo.AssertHasPrivilege(
            RolePrivilege.PrivilegeTypeType.MembershipsAdministrator, $"{_("You do not have the rights to remove a privilege from a role type")}");
        Condition.Requires(rolePrivilege, "rolePrivilege").IsNotNull();

        rolePrivilege = handler.Read(rolePrivilege, true, true);
        if (rolePrivilege.LockedBySystem)
            throw new ValidationException(_("Privileges that are locked by the system, cannot be deleted"));

        ValidatePrivilegeChangeForTrustCode(rolePrivilege.TrustId);
        // Deleting first means EmployeeHaveAccessGroup below no longer sees this privilege, so
        // only members with no other grant of the group are removed.
        handler.Delete(rolePrivilege);

        // PRIVAVIA-07210: Remove if neccessary the employee from the securitygroup
        if (rolePrivilege.PrivilegeType == RolePrivilege.PrivilegeTypeType.ArchiveAccess)
        {
            List<int> staffIds = GetEmployeesWithPrivilege(rolePrivilege);
            foreach (int staffId in staffIds ?? new List<int>())
            {
                // Members who still get the group from another current role keep it.
                if (rolePrivilege.GroupId.HasValue && !EmployeeHaveAccessGroup(staffId, rolePrivilege.GroupId.Value))
                    EmployeeHandler.DeleteEmployeeFromGroup(staffId, rolePrivilege.GroupId.Value);
            }
        }

        new RolePrivilegeEventLogHandler().LogPrivilegeDeleted(rolePrivilege);
    }

    /// <summary>
    /// The argument is the trust code value, not the row id; the subquery turns it into the
    /// TrustId.
    /// </summary>
    public List<RolePrivilege> ReadByTrustCode(int TrustCode)
    {
        var parameter = new Dictionary<string, object>();

        parameter["@TrustCode"] = TrustCode;

        return handler.Read("TrustId = (select id from Trustcode where TrustCode=@TrustCode)", parameter);
    }

    public List<RolePrivilege> ReadByTrustId(int TrustId)
    {
        var parameter = new Dictionary<string, object>();
        parameter["@TrustId"] = TrustId;

        return handler.Read("TrustId = @TrustId", parameter);
    }

    /// <summary>
    /// Builds a search object with only the Id set and reads that row, optionally with a lock.
    /// </summary>
    public RolePrivilege Read(long rolePrivilegeId, bool useLock)
    {
        RolePrivilege searchPrivilege = new RolePrivilege();
        searchPrivilege.Id = rolePrivilegeId;

        return handler.Read(searchPrivilege, useLock, true);
    }

    public List<RolePrivilege> ReadByPrivilegeType(RolePrivilege.PrivilegeTypeType rolePrivilegeType)
    {
        var parameters = new Dictionary<string, object>();
        parameters["@PrivilegeType"] = rolePrivilegeType;

        return handler.Read("PrivilegeType = @PrivilegeType", parameters);
    }

    /// <summary>
    /// Checks the licence and the seat limit for each privilege of the role type before adding the
    /// staff member to its security group. A failure stops the loop, and groups already added for
    /// earlier privileges are kept.
    /// </summary>
    public void AddPrivilegesToUserForTrustCode(int staffId, int trustCode)
    {
        List<RolePrivilege> privileges = ReadByTrustCode(trustCode);

        foreach (RolePrivilege privilege in privileges)
        {
            ValidatePrivilegeLicenses(privilege.PrivilegeType);

            if(!IsUsersWithPrivilegeBelowLimit(privilege.PrivilegeType))
            {
                throw new ValidationException(_("It is not possible to give the selected user(s) the role {0}, as this would give more users access to functionality than what the system is licensed for", EnumLocalizer.GetEnumDescription(privilege.PrivilegeType, true)));
            }

            if (privilege.GroupId.HasValue)
                EmployeeHandler.CreateEmployeeGroup(staffId, privilege.GroupId.Value);
        }
    }

    /// <summary>
    /// Removes the staff member from each group of the role type unless a current membership in
    /// another role still grants it.
    /// </summary>
    public void RemovePrivilegesFromUserForTrustCode(int staffId, int trustCode)
    {
        List<RolePrivilege> privileges = ReadByTrustCode(trustCode);

        foreach (RolePrivilege privilege in privileges)
        {
            if (privilege.GroupId.HasValue)
                if (!EmployeeHaveAccessGroup(staffId, privilege.GroupId.Value)) // PRIVAVIA-07210: Only if neccessary remove the employee from the securitygroup
                    EmployeeHandler.DeleteEmployeeFromGroup(staffId, privilege.GroupId.Value);
        }
    }


    /// <summary>
    /// Checks the instance user's StaffId, not a parameter: true when a membership valid now, in an
    /// organization returned by PathToOrganization for organizationId, grants the privilege type.
    /// </summary>
    public bool HasUserPrivilegeAtSuperiorOrgLevel(int organizationId, RolePrivilege.PrivilegeTypeType privilegeType)
    {
        string sql = @"SELECT 1 
                       FROM PathToOrganization(@organizationId) path
                       JOIN Membership mbr
                         ON     mbr.orgId = path.id
                            AND mbr.startDate <= GETDATE() AND GETDATE() < mbr.endDate 
                       JOIN TrustCode tc
                         ON tc.trustCode = mbr.trustCode
                       JOIN RolePrivilege rp
                         ON rp.trustId = tc.id
                      WHERE rp.PrivilegeType = @privilegeType 
                        AND mbr.StaffId = @staffId";
        DBHandler dbH = new DBHandler();
        dbH.Open();
        SqlCommand command = dbH.BuildCommand(sql);
        command.Parameters.AddWithValue("@organizationId", organizationId);
        command.Parameters.AddWithValue("@privilegeType", privilegeType);
        command.Parameters.AddWithValue("@staffId", userInfo.StaffId);
        DataSet ds = dbH.SqlQuery(command, "x");
        DataTable dt = ds.Tables[0];
        return (dt.Rows.Count > 0);
    }

    /// <summary>
    /// Same path and date check as above, but matches the membership's trust code directly instead
    /// of going through RolePrivilege.
    /// </summary>
    public bool HasUserTrustCodeAtSuperiorOrgLevel(int organizationId, TrustCodes trustCode)
    {
        string sql = @"SELECT 1 
                       FROM PathToOrganization(@organizationId) path
                       JOIN Membership mbr
                         ON     mbr.orgId = path.id
                            AND mbr.startDate <= GETDATE() AND GETDATE() < mbr.endDate 
                      WHERE mbr.trustCode = @trustCode
                        AND mbr.StaffId = @staffId";
        DBHandler dbH = new DBHandler();
        dbH.Open();
        SqlCommand command = dbH.BuildCommand(sql);
        command.Parameters.AddWithValue("@organizationId", organizationId);
        command.Parameters.AddWithValue("@trustCode", trustCode);
        command.Parameters.AddWithValue("@staffId", userInfo.StaffId);
        DataSet ds = dbH.SqlQuery(command, "x");
        DataTable dt = ds.Tables[0];
        return (dt.Rows.Count > 0);
    }

    public bool UserHasDBAppSettingPrivilege()
    {
        // The key contains only the StaffId, so every instance for the same user shares one cached
        // answer for CacheTimeout.
        var cacheKey = $@"Checks whether user: {userInfo.StaffId} has a DBAppSettingPrivilege";
        return RolePrivilegeCache.Get<bool>(cacheKey, CacheTimeout, () =>
        {
            // StaffId 0 is always treated as having the privilege, without a query.
            if (userInfo.StaffId == 0)
            {
                return true;
            }
            // True when any current membership grants one of four types: PrivaViaInstaller,
            // PrivaViaSuperSetter, PrivaViaSetter or F2Setter.
            string sql = @"SELECT 1 
                       FROM Membership mbr
                       JOIN TrustCode tc
                         ON tc.trustCode = mbr.trustCode
                       JOIN RolePrivilege rp
                         ON rp.trustId = tc.id
                      WHERE (rp.PrivilegeType = @privaViaInstaller OR rp.PrivilegeType = @privaViaSuperSetter
                        OR rp.PrivilegeType = @privaViaSetter OR rp.PrivilegeType = @f2Setter)
                        AND mbr.StaffId = @staffId
                        AND mbr.startDate <= GETDATE() AND GETDATE() < mbr.endDate";
            DBHandler dbH = new DBHandler();
            dbH.Open();
            SqlCommand command = dbH.BuildCommand(sql);
            command.Parameters.AddWithValue("@privaViaInstaller", RolePrivilege.PrivilegeTypeType.PrivaViaInstaller);
            command.Parameters.AddWithValue("@privaViaSuperSetter", RolePrivilege.PrivilegeTypeType.PrivaViaSuperSetter);
            command.Parameters.AddWithValue("@privaViaSetter", RolePrivilege.PrivilegeTypeType.PrivaViaSetter);
            command.Parameters.AddWithValue("@f2Setter", RolePrivilege.PrivilegeTypeType.F2Setter);
            command.Parameters.AddWithValue("@staffId", userInfo.StaffId);
            DataSet ds = dbH.SqlQuery(command, "x");
            DataTable dt = ds.Tables[0];
            return (dt.Rows.Count > 0);
        });
    }

    /// <summary>
    /// Not cached: each call queries the memberships valid now for the given staff member.
    /// </summary>
    public static bool HasUserPrivilege(int staffId, RolePrivilege.PrivilegeTypeType privilegeType)
    {
        string sql = @"SELECT 1 
                       FROM Membership mbr
                       JOIN TrustCode tc
                         ON tc.trustCode = mbr.trustCode
                       JOIN RolePrivilege rp
                         ON rp.trustId = tc.id
                      WHERE rp.PrivilegeType = @privilegeType
                        AND mbr.StaffId = @staffId
                        AND mbr.startDate <= GETDATE() AND GETDATE() < mbr.endDate";
        DBHandler dbH = new DBHandler();
        dbH.Open();
        SqlCommand command = dbH.BuildCommand(sql);
        command.Parameters.AddWithValue("@privilegeType", privilegeType);
        command.Parameters.AddWithValue("@staffId", staffId);
        DataSet ds = dbH.SqlQuery(command, "x");
        DataTable dt = ds.Tables[0];
        return (dt.Rows.Count > 0);
    }
    public bool HasUserPrivilege(RolePrivilege.PrivilegeTypeType privilegeType)
    {
        // Archive access also depends on a location, so a yes or no answer by type alone is
        // refused.
        if (privilegeType == RolePrivilege.PrivilegeTypeType.ArchiveAccess)
            throw new ArgumentException(
                $"The privilege 'Archive access' is dependent on an additional dimension (the location), which is not known in this context. Its use here is therefore meaningless.",
                nameof(RolePrivilege.PrivilegeTypeType.ArchiveAccess));

        // Cached per privilege type and StaffId; the answer can be up to CacheTimeout old unless
        // ClearCache runs.
        var key = $"UserHasPrivilege:{privilegeType},{userInfo.StaffId}";
        return RolePrivilegeCache.Get<bool>(key, CacheTimeout, () =>
        {
            if (userInfo.StaffId == 0)
            {
                return true;
            }
            return HasUserPrivilege(userInfo.StaffId, privilegeType);
        });
    }

    public RolePrivilege[] GetUserPrivileges() => GetUserPrivileges(userInfo.StaffId);

    /// <summary>
    /// Maps each rp.* row onto a new RolePrivilege. A privilege reached through several current
    /// memberships appears once for each of them.
    /// </summary>
    public static RolePrivilege[] GetUserPrivileges(int staffId)
    {
        string sql = @"SELECT rp.*
                       FROM Membership mbr
                       JOIN TrustCode tc
                         ON tc.trustCode = mbr.trustCode
                       JOIN RolePrivilege rp
                         ON rp.trustId = tc.id
                      WHERE mbr.StaffId = @staffId
                        AND mbr.startDate <= GETDATE() AND GETDATE() < mbr.endDate ";
        DBHandler dbH = new DBHandler();
        dbH.Open();
        SqlCommand command = dbH.BuildCommand(sql);
        command.Parameters.AddWithValue("@staffId", staffId);
        DataSet ds = dbH.SqlQuery(command, "x");
        DataTable dt = ds.Tables[0];
        List<RolePrivilege> result = new List<RolePrivilege>();
        foreach (DataRow dr in dt.Rows)
        {
            RolePrivilege rp = new RolePrivilege();
            GenericHandler<RolePrivilege>.AddValuesToObject(rp, dr);
            result.Add(rp);
        }
        return result.ToArray();
    }

    public static bool HasPrivilege(EsdhUserInfo uinf, RolePrivilege.PrivilegeTypeType privilege)
    {
        // Builds a new handler on each call, but the static cache still lets calls for the same
        // user share answers.
        return (new RolePrivilegeHandler(uinf)).HasUserPrivilege(privilege);
    }
}
