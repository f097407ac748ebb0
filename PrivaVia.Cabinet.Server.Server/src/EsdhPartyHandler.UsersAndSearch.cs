/*
 * Reads parties (users with their memberships, organizations and units) from the party registry by
 * building SQL text and running it through DBHandler or GenericHandler. Single-party lookups bind
 * their parameters, take the first result table and turn it into EsdhParty objects with
 * ReadParties. Trust-code lookups narrow holders to an authority and reject ambiguous matches. The
 * registry search unions organization rows with optional user-membership rows, taking where
 * clauses and parameters from EsdhPartyWhereClauseGenerator and optional search-template cross
 * applies. The GetParties overloads either feed docId lists into that search or resolve references
 * one by one.
 */
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server
{
  public static partial class EsdhPartyHandler
  {
    /// <summary>
    /// Returns child organizations of the parent whose id column equals organizationId, each tagged
    /// with that value as ParentId. A child is kept only if the correlated subquery finds at least
    /// one organization below it, and when includeInactive is false the subquery also requires the
    /// child itself to be active.
    /// </summary>
    public static List<OrganizationDTO> GetSubOrganizations(long organizationId, bool includeInactive)
    {
      // An empty string adds no filter; the text starts with "and" and ends with a space so it can
      // be spliced straight into the subquery's where clause.
      string includeInactiveCondition = "";
      if (!includeInactive)
        includeInactiveCondition = "and org.docActive=1 ";

      GenericHandler<OrganizationDTO> handler = new GenericHandler<OrganizationDTO>();

      // The parent x is matched by its id column against @organizationId, while children are
      // joined through x.OrganizationId = org.organizationParentorgId. If the subquery finds
      // nothing it yields NULL, and 1=NULL is not true, so childless or (when filtered) inactive
      // children drop out.
      string query = $@"select @organizationId as ParentId, org.docTitle as Title, org.organizationId as Id, org.organizationCVRNumber as CVRCPR, org.docActive as IsActive, orgType.isAuthority as IsAuthority, orgType.isTopOrganizationType as IsTopOrganization, org.organizationEMail as Email, org.synchronizationKey as SynchronizationKey, {PartyHasItemsQuery("org", false)} as HasItems 
                      from organization org
	                      join organizationType orgType on orgType.name = org.organizationType
	                      inner join Organization x on x.OrganizationId=org.organizationParentorgId
                      where x.id = @organizationId 
	                      and 1=(SELECT TOP 1 1 FROM OrganizationDetails child WHERE child.organizationParentOrgId = org.organizationId {includeInactiveCondition})
	                      order by Title";

      return handler.ReadFromRawSql(query, new { organizationId }, 0);
    }

    /// <summary>
    /// Builds a parenthesised scalar subquery that yields 1 when the organization under the given
    /// alias has a child that has a child of its own, and NULL otherwise. With
    /// includeNonOrganizations a union branch also checks for a child holding a membership whose
    /// trust code is in the 'job' category.
    /// </summary>
    private static string PartyHasItemsQuery(string organizationIdentifier, bool includeNonOrganizations)
    {
      string unitQuery = "";

      if (includeNonOrganizations)
        unitQuery = $@"union
            select top 1 1
            from OrganizationDetails child
		          cross apply (select top 1 1 x from membership mem 
                             where mem.orgId = child.organizationId  
                               and trustcode in (select trustCode from  trustcode where trustCategory = 'job')) mem
            where child.organizationParentOrgId = organization.organizationId ";

      // organizationIdentifier is pasted into the text, so it must be an alias of the outer query;
      // passing "org" produces org.organizationId.
      return $@"(select top 1 1 
	                from organizationDetails child
		                join organizationDetails grandchild on grandchild.organizationparentorgId = child.organizationId
	                where child.organizationparentorgId = {organizationIdentifier}.organizationId
	                {unitQuery})";


    }

    /// <summary>
    /// Forwards userInfo.StaffId, so userInfo must not be null.
    /// </summary>
    public static EsdhParty GetUserAsEsdhParty(int? organizationId, int userDocId, UserInfoBasic userInfo, bool includeTeamOnlyMembers = false, bool includeOnlyActive = false)
    {
      return GetUserAsEsdhParty(organizationId, userDocId, userInfo.StaffId, includeTeamOnlyMembers, includeOnlyActive);
    }
    /// <summary>
    /// Finds a user by [user].id through memberships whose endDate lies after the current time. If
    /// several memberships pass the filters, for example job roles in two units with no
    /// organizationId given, the first row ReadParties produces is returned, and the query sets no
    /// order for it.
    /// </summary>
    public static EsdhParty GetUserAsEsdhParty(int? organizationId, int userDocId, int staffId, bool includeTeamOnlyMembers = false, bool includeOnlyActive = false)
    {
      string SQL = $@"SELECT {EsdhPartySQL.SelectUser()}
                     FROM [user] 
                     JOIN membership mbr ON [user].StaffId = mbr.StaffId AND endDate > getDate()
                     JOIN TrustCode tc ON tc.trustCode = mbr.trustCode
                     JOIN organization org ON org.OrganizationId = mbr.orgId
                     JOIN OrganizationType orgType ON org.organizationType = orgType.Name
                     Left OUTER JOIN OutOfOfficeSettingsForUser on OutOfOfficeSettingsForUser.StaffId = [user].StaffId
								     LEFT OUTER JOIN OutOfOfficeSettings on OutOfOfficeSettings.Id = OutOfOfficeSettingsForUser.OutOfOfficeSettingsId
                    WHERE [user].id = @userId";

      // The clause and the @organizationId parameter below are both added only when a value is
      // present, which keeps the text and the parameters in step.
      if (organizationId.HasValue)
        SQL += " AND org.organizationId = @organizationId";

      // Team-only members hold memberships in the 'teammember' or 'teamadmin' categories, so
      // without this flag only users with a 'job' membership are found.
      if (includeTeamOnlyMembers)
        SQL += " AND tc.trustCategory in ('job', 'teammember', 'teamadmin')";
      else
        SQL += " AND tc.trustCategory = 'job'";

      if (includeOnlyActive)
        SQL += " AND [user].docActive = 1";

      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(SQL);
      cmd.Parameters.AddWithValue("@userId", userDocId);
      if (organizationId.HasValue)
        cmd.Parameters.AddWithValue("@organizationId", organizationId);

      // @staffId is bound even though the text shown never names it, so any use of it lies in the
      // select fragment.
      cmd.Parameters.AddWithValue("@staffId", staffId);

      DataSet dataSet = handler.SqlQuery(cmd);
      DataTable dataTable = dataSet.Tables[0];

      var list = ReadParties(dataTable);
      // No matching row gives null rather than an exception.
      return list.Count > 0 ? list[0] : null;
    }

    /// <summary>
    /// Resolves a party from a membership row id. With onlyActiveMemberships the endDate check sits
    /// in the user join condition, so an expired membership yields no row; with false, expired
    /// memberships also resolve.
    /// </summary>
    public static EsdhParty GetUserByMembershipId(int membershipId, UserInfo userInfo, bool onlyActiveMemberships = true)
    {
      string SQL = $@"select {EsdhPartySQL.SelectUser()}
                     from membership mbr
                     join [user] on [user].StaffId = mbr.StaffId {(onlyActiveMemberships ? "and endDate>getDate()" : "")}
                     join organization org on org.OrganizationId = mbr.orgId
                     JOIN OrganizationType orgType on org.organizationType=orgType.Name
                     Left OUTER JOIN OutOfOfficeSettingsForUser on OutOfOfficeSettingsForUser.StaffId = [user].StaffId
								     LEFT OUTER JOIN OutOfOfficeSettings on OutOfOfficeSettings.Id = OutOfOfficeSettingsForUser.OutOfOfficeSettingsId
                    where mbr.id = @membershipId";

      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(SQL);
      cmd.Parameters.AddWithValue("@membershipId", membershipId);
      cmd.Parameters.AddWithValue("@staffId", userInfo.StaffId);

      DataSet dataSet = handler.SqlQuery(cmd);
      DataTable dataTable = dataSet.Tables[0];

      var list = ReadParties(dataTable);
      if (list.Count > 0)
        return list[0];

      return null;
    }

    /// <summary>
    /// Returns the docId of the active creator party of the node, or null.
    /// </summary>
    public static int? GetCreatorDocId(long nodeId)
    {
      return GetPartyTypeDocId(nodeId, PartyType.Creator);
    }

    /// <summary>
    /// Returns the docId of the active sender party of the node, or null.
    /// </summary>
    public static int? GetSenderDocId(long nodeId)
    {
      return GetPartyTypeDocId(nodeId, PartyType.Sender);
    }

    /// <summary>
    /// Reads the first row only, so when a node has several active parties of the same type the
    /// result depends on row order, which the query does not fix.
    /// </summary>
    private static int? GetPartyTypeDocId(long nodeId, PartyType partyType)
    {
      // The enum's integer value is written into the text; only the node id goes in as a
      // parameter.
      var query = $@"select docId from nodeparty
  where PartyType={(int)partyType}
  and active=1 and nodeid=@NodeId";

      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(query);
      cmd.Parameters.AddWithValue("@NodeId", nodeId);

      DataSet dataSet = handler.SqlQuery(cmd);
      DataTable dataTable = dataSet.Tables[0];

      if (dataTable.Rows.Count == 0 || dataTable.Rows[0][0] == DBNull.Value)
        return null;

      // The unboxing cast needs the column to come back as int; any other numeric type throws
      // InvalidCastException.
      return (int)dataTable.Rows[0][0];
    }

    /// <summary>
    /// Finds the unit of the node's creator: the orgId of the membership that the active creator
    /// nodeparty row points to. Because the subquery is compared with "=", SQL Server raises an
    /// error if more than one active creator row exists for the node.
    /// </summary>
    public static int? GetCreatorUnitDocId(long nodeId)
    {
      var query = $@"select orgId from membership
where id =
  (select membershipId from nodeparty
  where PartyType={(int)PartyType.Creator}
  and active=1 and nodeid=@NodeId)";

      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(query);
      cmd.Parameters.AddWithValue("@NodeId", nodeId);

      DataSet dataSet = handler.SqlQuery(cmd);
      DataTable dataTable = dataSet.Tables[0];

      if (dataTable.Rows.Count == 0 || dataTable.Rows[0][0] == DBNull.Value)
        return null;

      return (int)dataTable.Rows[0][0];
    }

    /// <summary>
    /// Returns every user holding the trust code through a membership with an unexpired endDate,
    /// optionally only active users. The inner select is wrapped in derived table t so the optional
    /// authority filter can use the authorityId column produced by the select list.
    /// </summary>
    private static List<EsdhParty> GetUsersByTrustCode(int trustCode, EsdhUserInfo userInfo, int? authorityId, bool activeOnly = false)
    {
      DBHandler handler = new DBHandler();
      // The command starts empty because the text is finished only after the optional authority
      // clause; CommandText is assigned once the string is complete.
      SqlCommand cmd = handler.NewCommand();

      string SQL = $@"select * from (select {EsdhPartySQL.SelectUser()} from [user] join membership mbr on mbr.StaffId = [user].StaffId
                                 join trustcode on mbr.trustcode = trustcode.trustcode and mbr.endDate > getdate()
                                 join organization org ON org.organizationId = mbr.orgId
                                 Left OUTER JOIN OutOfOfficeSettingsForUser on OutOfOfficeSettingsForUser.StaffId = [user].StaffId
								                 LEFT OUTER JOIN OutOfOfficeSettings on OutOfOfficeSettings.Id = OutOfOfficeSettingsForUser.OutOfOfficeSettingsId
                     where mbr.trustcode = @trustCode{(activeOnly ? $" and {ActiveCondition("[user]")}" : "")}) as t";

      // The pattern matches only when the nullable holds a value, so a null authority searches
      // across all authorities.
      if (authorityId is int)
      {
        SQL += " where authorityId = @authorityId";
        cmd.Parameters.AddWithValue("@authorityId", authorityId.Value);
      }

      cmd.CommandText = SQL;
      cmd.Parameters.AddWithValue("@trustCode", trustCode);
      cmd.Parameters.AddWithValue("@staffId", userInfo.StaffId);

      DataSet dataSet = handler.SqlQuery(cmd);
      DataTable dataTable = dataSet.Tables[0];

      return ReadParties(dataTable);
    }

    /// <summary>
    /// Returns null for no holder and the holder for exactly one. More than one holder raises a
    /// ValidationException naming the trust code.
    /// </summary>
    private static EsdhParty GetUserByTrustCode(int trustCode, EsdhUserInfo userInfo, int? authorityId, bool activeOnly = false)
    {
      var users = GetUsersByTrustCode(trustCode, userInfo, authorityId, activeOnly);
      if (users.Count == 0) return null;
      else if (users.Count == 1) return users[0];
      else if (users.Count > 1)
      {
        // The trust name is fetched only on this error path, so the normal case costs a single
        // query.
        var membershipApi = new MembershipEsdhApi(userInfo);
        var trustCodeObj = membershipApi.GetTrustCodeByTrustCode(trustCode);

        var trustName = trustCodeObj.TrustName;

        throw new ValidationException(_("Multiple users with trustcode '{0}' found. There can be only one.", trustName));
      }

      throw new Exception();
    }

    /// <summary>
    /// Returns the organizationId of the unit where a current member holds the trust code inside
    /// the given authority, with authority membership decided by
    /// dbo.GetOrganizationPartyAuthorityId. Exactly one row is required; zero rows or several rows
    /// throw an Exception that names the trust code and authority.
    /// </summary>
    public static int GetUnitByTrustCode(int trustCode, int AuthorityId, bool activeOnly = false)
    {
      string SQL = $@"SELECT memberOrg.organizationId
                       FROM membership mbr
                       JOIN organization memberOrg 
                         ON memberOrg.organizationId = mbr.orgId
                       JOIN [user] usr on usr.StaffId = mbr.StaffId
                      WHERE mbr.trustcode = @trustCode{(activeOnly ? $" and { ActiveCondition("[usr]")}" : "")}
                        AND mbr.endDate > getdate()
                        AND dbo.GetOrganizationPartyAuthorityId(memberOrg.id) = @AuthorityId";

      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(SQL);
      cmd.Parameters.AddWithValue("@trustCode", trustCode);
      cmd.Parameters.AddWithValue("@AuthorityId", AuthorityId);

      DataSet dataSet = handler.SqlQuery(cmd);
      DataTable dataTable = dataSet.Tables[0];

      // The same unit is counted once per membership row, so two current holders in one unit also
      // give two rows and lead to the throw.
      if (dataTable.Rows != null && dataTable.Rows.Count == 1)
        return (int)dataTable.Rows[0]["organizationId"];

      throw new Exception("Error finding unit for trustCode " + trustCode + " in Authority " + AuthorityId);
    }

    /// <summary>
    /// Restricted to active users in the caller's authority; throws a ValidationException if more
    /// than one department head is found there.
    /// </summary>
    public static EsdhParty GetDepartementBoss(EsdhUserInfo userInfo)
    {
      return GetUserByTrustCode((int)TrustCodes.DEPARTEMENTHEAD, userInfo, userInfo.AuthorityId, true);
    }
    public static EsdhParty GetMinister(EsdhUserInfo userInfo)
    {
      return GetUserByTrustCode((int)TrustCodes.MINISTER, userInfo, userInfo.AuthorityId, true);
    }

    /// <summary>
    /// Same filter as GetDepartementBoss but returns every match, so it never throws for several
    /// holders.
    /// </summary>
    public static List<EsdhParty> GetDepartementBosses(EsdhUserInfo userInfo)
    {
      return GetUsersByTrustCode((int)TrustCodes.DEPARTEMENTHEAD, userInfo, userInfo.AuthorityId, true);
    }
    public static List<EsdhParty> GetMinisters(EsdhUserInfo userInfo)
    {
      return GetUsersByTrustCode((int)TrustCodes.MINISTER, userInfo, userInfo.AuthorityId, true);
    }

    /// <summary>
    /// Returns the ids from userDocIds whose users have a current 'TeamMember' membership and no
    /// current 'job' membership. For example, with input [5, 7], where 5 is a team member only and
    /// 7 is also in a job role, the result is [5]. Null or empty input returns an empty list
    /// without querying.
    /// </summary>
    public static List<int> GetSubsetOfTeamMembersWithoutJobRole(List<int> userDocIds)
    {
      List<int> result = new List<int>();

      if (userDocIds == null || userDocIds.Count == 0)
        return result;

      // The ids are ints, so the joined list holds only digits and commas; the trailing "and"
      // links this condition to the exists tests that follow.
      string userCondition = $@" id in ({ string.Join(",", userDocIds)}) and";

      var query = $@"select 
                      id
                      from [User]
                      where {userCondition}
                      exists (
                      select * from Membership 
                      join TrustCode on trustcode.trustCode=membership.trustCode
                      where Membership.StaffId = [User].StaffId and Membership.endDate > getDate() and TrustCode.trustCategory = 'TeamMember')
                      and not exists (
                      select * from Membership 
                      join TrustCode on trustcode.trustCode=membership.trustCode
                      where Membership.StaffId = [User].StaffId and Membership.endDate > getDate() and TrustCode.trustCategory = 'job')";

      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(query);

      DataSet dataSet = handler.SqlQuery(cmd);
      DataTable dataTable = dataSet.Tables[0];

      foreach (DataRow row in dataTable.Rows)
        result.Add((int)row["id"]);

      return result;
    }

    /// <summary>
    /// Runs the registry search and returns the raw first table plus search-template values keyed
    /// by party docId. The select lists are supplied by the caller and must give both union
    /// branches the same column count.
    /// </summary>
    public static (DataTable, Dictionary<int, List<List<SearchTemplateSearchValue>>>) SearchForPartiesInPartyRegistry(EsdhPartySearchArguments args, int? maxResults, string orderBy, 
      string userSelectList, string organizationSelectList, EsdhUserInfo uinf, bool skipAccessCheck = false, bool includeDeactivatedMemberships = false
      )
    {
      // For a caller who may see top organizations but lacks the OrganizationAdministrator
      // privilege, the flag is set on args itself, so the caller's object is changed; it has to be
      // set before the where clauses are generated below.
      if (!skipAccessCheck && args.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.TopOrganization))
        if (!uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.OrganizationAdministrator))
          args.ReturnOnlySecurityGroupsUserAreMemberOff = true;

      SearchTemplateDefinition template = null;
      if (args.SearchTemplateSearchArgs != null)
      {
        template = new SearchTemplatesParser().GetElement(args.SearchTemplateSearchArgs.SearchTemplateId, true);
      }

      var whereClauses = EsdhPartyWhereClauseGenerator.GenerateWhereClauses(args, template, includeDeactivatedMemberships);
      string members = "";
      string organizations = "";

      if (template != null)
      {
        // The template's cross apply is built twice, once keyed on the user column and once on the
        // organization column, and its select fragment is added to both lists because UNION ALL
        // needs the same number of columns in every branch.
        var (userSelectSearchTemplate, userCrossApplySearhTemplate) = template.GenerateCrossApply(args.SearchTemplateSearchArgs.ConditionValues, "[user].userid");
        userSelectList += ", " + userSelectSearchTemplate;
        members = userCrossApplySearhTemplate;

        var (organizationSelectSearchTemplate, organizationCrossApplySearchTemplate) = template.GenerateCrossApply(args.SearchTemplateSearchArgs.ConditionValues, "org.organizationid");
        organizationSelectList += ", " + organizationSelectSearchTemplate;
        organizations = organizationCrossApplySearchTemplate;
      }

      // maxResults is an int and goes into the text as TOP n; it applies to the outer select, so
      // it limits the combined organization and user rows after ordering. Null means no limit.
      string SQLTresultSizeLimiter = (maxResults.HasValue ? $"TOP {maxResults.Value} " : "");
      // The order column defaults to "name", which must therefore exist in both select lists.
      if (string.IsNullOrEmpty(orderBy))
        orderBy = "name";

      // Two branches share one where clause: the first covers organizations under private top
      // organizations, and only where the caller (@staffId) holds the address-list-owner trust
      // code on that top organization; the second covers all organizations under non-private top
      // organizations.
      string organizationSQL = $@"SELECT {organizationSelectList}
                                  FROM organization org
                                   JOIN organization topOrg         ON org.organizationTopOrgId = topOrg.organizationId
                                   JOIN organizationType orgType    ON org.organizationType = orgType.Name
                                   JOIN organizationType topOrgType ON topOrg.organizationType = topOrgType.Name AND topOrgType.isPrivate=1
                                   JOIN membership                  ON topOrg.organizationId = membership.orgId
                                                                   AND trustCode=@addressListOwnerTrustCode 
                                                                   AND StaffId = @staffId
                                   LEFT OUTER JOIN OutOfOfficeSettingsForUnit on OutOfOfficeSettingsForUnit.DocId = org.organizationId
                                   LEFT OUTER JOIN OutOfOfficeSettings OOOUnit on OOOUnit.Id = OutOfOfficeSettingsForUnit.OutOfOfficeSettingsId
                                   {(string.IsNullOrWhiteSpace(organizations) ? "" : organizations)}
                                  WHERE {whereClauses.OrganizationWhereclause}

                                UNION ALL

                                SELECT {organizationSelectList}
                                  FROM organization org
                                   JOIN organization topOrg         ON org.organizationTopOrgId = topOrg.organizationId
                                   JOIN organizationType orgType    ON org.organizationType = orgType.Name
                                   JOIN organizationType topOrgType ON topOrg.organizationType = topOrgType.Name AND topOrgType.isPrivate=0
                                   LEFT OUTER JOIN OutOfOfficeSettingsForUnit on OutOfOfficeSettingsForUnit.DocId = org.organizationId
                                   LEFT OUTER JOIN OutOfOfficeSettings OOOUnit on OOOUnit.Id = OutOfOfficeSettingsForUnit.OutOfOfficeSettingsId
                                   {(string.IsNullOrWhiteSpace(organizations) ? "" : organizations)}
                                  WHERE {whereClauses.OrganizationWhereclause}";

      // Statements the generator needs first are prefixed, and the open parenthesis started here
      // is closed when the order clause is added.
      string SQL = whereClauses.PreSelectStatements + @"SELECT " + SQLTresultSizeLimiter + @"* FROM (" + organizationSQL;
      
      // User rows join the union only when users are requested and the search is not limited to
      // parties with limited access.
      if (args.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.Users) && !args.ReturnOnlyPartiesWithLimittedAccess)
      {
        string joinTopRow = "";
        
        string membershipOrderBy = "";
        string IsDefaultJobRoleField = "NULL";

        // With PickOne each user contributes one membership: the cross apply sorts that user's
        // matching memberships by IsDefaultJobRole, so one set as the default job role in
        // F2UserSettings wins. Otherwise IsDefaultJobRole is NULL, isnull turns it into 0, and
        // every matching membership yields its own row.
        if (args.MembershipSelection == EsdhPartySearchArguments.UserMembershipSelectionType.PickOne)
        {
          joinTopRow = "top 1";
          membershipOrderBy = "order by IsDefaultJobRole desc";

          IsDefaultJobRoleField = @"( select top 1 1 from F2UserSettings
                                        where [user].StaffId = F2UserSettings.StaffId
                                          and F2UserSettings.DefaultJobRole_MembershipId = mbr.id )";
        }

        // Memberships with administrative trust codes are excluded before the generated membership
        // filter is applied.
        string userSQL = $@"SELECT {userSelectList}
                          FROM [user]
                           CROSS APPLY (
                              select {joinTopRow} mbr.*, isnull({IsDefaultJobRoleField}, 0) IsDefaultJobRole
                              from Membership mbr
                              join TrustCode on mbr.trustCode = trustcode.trustCode
                              where [user].StaffId = mbr.StaffId
                                AND mbr.trustCode not in {MembershipEsdhApi.GetAdminTrustCodeString()}
                                AND {whereClauses.UserMembershipWhereClause}
                              {membershipOrderBy}
                           ) mbr
                           JOIN Organization org ON mbr.orgId = org.organizationId
                           JOIN organizationType orgType ON org.organizationType = orgType.Name
                           Left OUTER JOIN OutOfOfficeSettingsForUser on OutOfOfficeSettingsForUser.StaffId = [user].StaffId
                           LEFT OUTER JOIN OutOfOfficeSettings on OutOfOfficeSettings.Id = OutOfOfficeSettingsForUser.OutOfOfficeSettingsId
                           {(string.IsNullOrWhiteSpace(members) ? "" : members)}
                          WHERE {whereClauses.UserWhereClause}";

        SQL += @" UNION ALL " + userSQL;
      }
      SQL += ") x ORDER BY " + orderBy;

      DBHandler handler = new DBHandler();
      SqlCommand cmd = handler.BuildCommand(SQL);
      cmd.Parameters.AddWithValue("@staffId", uinf.StaffId);
      // These two parameters feed the private-organization branch and are bound even when the
      // search adds no user rows.
      cmd.Parameters.AddWithValue("@addressListOwnerTrustCode", TrustCodes.ADDRESSELISTOWNER);

      foreach (var currentParam in whereClauses.Parameters)
      {
        // String values are typed NVarChar with exactly their own length; other values let
        // AddWithValue infer the type.
        if (currentParam.Value is string)
        {
          cmd.Parameters.Add(currentParam.Key, System.Data.SqlDbType.NVarChar, (currentParam.Value as string).Length).Value = currentParam.Value;
        }
        else
        {
          cmd.Parameters.AddWithValue(currentParam.Key, currentParam.Value);
        }
      }

      DataSet dataSet = handler.SqlQuery(cmd);

      List<int> docIds = new List<int>();
      foreach (DataRow row in dataSet.Tables[0].Rows)
      {
        // Each row is patched in place, so the table returned already carries the changes.
        PatchPartyPropertiesRow(row);

        if (template != null)
        {
          // template.Identity names the docId column whose ids key the template values; the value
          // is unboxed as int.
          docIds.Add((int)row[template.Identity]);
        }
      }

      // Without a template no values are built, and an empty dictionary is returned so the caller
      // never receives null.
      var values = template?.GenerateValuesDict<int>(docIds, args.SearchTemplateSearchArgs);

      return (dataSet.Tables[0], values ?? new Dictionary<int, List<List<SearchTemplateSearchValue>>>());
    }

    /// <summary>
    /// A null orderBy makes the search sort by name.
    /// </summary>
    public static List<EsdhParty> Search(EsdhPartySearchArguments args, int? maxResults, EsdhUserInfo uinf)
    {
      return Search(args, maxResults, null, uinf);
    }

    /// <summary>
    /// Same call as Search without orderBy, so results come back sorted by name.
    /// </summary>
    public static List<EsdhParty> SearchFromClient(EsdhPartySearchArguments args, int? maxResults, EsdhUserInfo uinf)
    {
      return Search(args, maxResults, null, uinf);
    }

    /// <summary>
    /// User rows get a NULL IsPrivateForMe column while organization rows compute it in SQL. The
    /// template values from the registry search are dropped; only the parsed parties are returned.
    /// </summary>
    public static List<EsdhParty> Search(EsdhPartySearchArguments args, int? maxResults, string orderBy, EsdhUserInfo uinf, 
      bool skipAccessCheck = false, bool includeDeactivatedMemberships = false)
    {
      var userSelectList = EsdhPartySQL.SelectUser(@"NULL AS " + DBColumns.IsPrivateForMe);
      var organizationSelectList = EsdhPartySQL.SelectOrganization(EsdhPartyRawSQL.IsPrivateForMeSQL);
      var result = SearchForPartiesInPartyRegistry(args, maxResults, orderBy, userSelectList, organizationSelectList, uinf, skipAccessCheck, includeDeactivatedMemberships);
      return ReadParties(result.Item1);
    }

    /// <summary>
    /// Resolves each reference separately, so n references make n calls, and the output keeps the
    /// input order.
    /// </summary>
    public static List<EsdhParty> GetParties<TUserReference>(List<TUserReference> docAndMemberships, EsdhUserInfo uinf) 
      where TUserReference : UserReference
    {
      return docAndMemberships.Select(dm => GetPartyFromRegistryWithFallBack(dm.DocId, dm.MembershipId, uinf, null)).ToList();
    }

    /// <summary>
    /// References with a DocId are resolved from the registry; email-only references become ad hoc
    /// parties named by Name or, when that is blank, by the email; references with neither are
    /// skipped, so the result can be shorter than the input.
    /// </summary>
    public static List<EsdhParty> GetParties(List<MailPartyReference> mailPartyReferences, EsdhUserInfo uinf)
    {
      List<EsdhParty> retVal = new List<EsdhParty>();

      foreach (var mailParty in mailPartyReferences)
      {
        if (mailParty.DocId.HasValue)
        {
          var party = GetPartyFromRegistryWithFallBack(mailParty.DocId.Value, mailParty.MembershipId, uinf, null);
          // A specific email replaces the party's name as well, and both are copied only when the
          // email is non-empty.
          if (!string.IsNullOrEmpty(mailParty.SpecificPartyEmail))
          {
            party.SpecificPartyEmail = mailParty.SpecificPartyEmail;
            party.SpecificPartyName = mailParty.SpecificPartyName;
          }
          retVal.Add(party);
        }
        else if (!string.IsNullOrEmpty(mailParty.Email))
        {
          retVal.Add(new EsdhParty()
          {
            Name = string.IsNullOrWhiteSpace(mailParty.Name) ? mailParty.Email : mailParty.Name,
            EMail = mailParty.Email
          });
        }
      }

      return retVal;
    }


    /// <summary>
    /// An empty list returns at once without querying; the defaults search all party kinds except
    /// teams, whatever their active state.
    /// </summary>
    public static List<EsdhParty> GetParties(List<int> partyDocIds, EsdhUserInfo uinf, EsdhPartySearchArguments.ResultObjectType searchResult = EsdhPartySearchArguments.ResultObjectType.AllButTeams, EsdhPartySearchArguments.ActiveFilterType activeFilter = EsdhPartySearchArguments.ActiveFilterType.All)
    {
      if (partyDocIds.Count == 0)
        return new List<EsdhParty>();

      EsdhPartySearchArguments args = new EsdhPartySearchArguments();
      args.ResultTypes = searchResult;
      args.PartyDocIds = partyDocIds;
      args.ActiveFilter = activeFilter;

      return Search(args, null, uinf);
    }

    /// <summary>
    /// Searches by docId and then keeps only the results whose DocId and MembershipId both match a
    /// reference. For example, a reference (docId 10, membership 3) against results for user 10
    /// with memberships 3 and 4 keeps only the membership-3 party.
    /// </summary>
    public static List<EsdhParty> GetPartiesUsingMemberships(GetPartiesFromUserReferencesArgs args, EsdhUserInfo uinf)
    {
      var userReferenceDocIds = args.Parties.Select(u => u.DocId).ToList();
      var searchResult = GetParties(userReferenceDocIds, uinf, args.PartiesResultTypes, EsdhPartySearchArguments.ActiveFilterType.All);

      return searchResult.Where(sp => args.Parties.Any(p => p.DocId == sp.DocId && p.MembershipId == sp.MembershipId)).ToList();
    }
  }
}
