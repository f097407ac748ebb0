/*
 * Looks up organizations and other parties by CPR/CVR number, name, membership, document id or
 * search id, and as parent chains or subtrees of the organization hierarchy. One group of methods
 * fills an EsdhPartySearchArguments and goes through the shared Search, usually accepting the
 * answer only when exactly one party comes back. The rest build SQL by hand, run it on a new
 * DBHandler per call, and map rows with ReadParties, ReadPartiesWithId or GenericHandler.
 * GetPartyTreePathReversed chains GetOrganizationByMembershipId and GetParentParties to climb from
 * a party to the top of the tree. No state is kept between calls.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PrivaVia.Product.F2.Common.Party;
using System.Linq;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
  public static partial class EsdhPartyHandler
  {
    #region cpr/cvr

    /// <summary>
    /// Retrieve party/parties based on CPR/CVR.
    /// </summary>
    /// <param name="cvrcpr">CPR used for indentification of organization. If null or cvrcpr is not valid CPR number, null is returned</param>
    /// <param name="cvrp">CVR_P used for indentification of organization. May be null/empty</param>
    /// <param name="name">If specified objectIfNotInDb is true and an organization with givn CVRCPR does not exist in the DB, 
    /// this organization will be returned with the possibly fake CVRCPR and CVR_P values. May be null/empty</param>
    /// <param name="onlyActive">Only include active organizations in result</param>
    /// <param name="objectIfNotInDb">If true and an organization with givn CVRCPR does not exist in the DB, 
    /// this organization will be returned with the possibly fake CVRCPR and CVR_P values.</param>
    /// <returns>List of organization signify with this CVRCPR, USE WITH CAUTION IN A GUI, WHERE THIS WILL BE UNDERSTOOD AS A SINGLE ORGANIZAION!</returns>
    public static IReadOnlyList<EsdhParty> GetPartiesFromCVRCPR(string cvrcpr, string cvrp, string name, bool onlyActive, bool objectIfNotInDb, EsdhUserInfo uinf)
    {

      // A null or invalid number yields null, which is a different result from the empty
      // collection returned further down when nothing is found and no placeholder is wanted.
      // Callers must handle null, an empty collection and a non-empty list.
      if (cvrcpr == null || !CPR.CPRCVRUtility.IsValidCprNumber(cvrcpr))
        return null;

      // Bit columns sort false first, so ascending isExternal and isPrivate put internal and
      // non-private rows ahead. When inactive parties are allowed, active ones come first and then
      // the most recent docActiveTo, so the best candidate for a single-party GUI is at index 0.
      string orderBy =
          onlyActive == false
              ? " partyActive DESC, docActiveTo DESC, isExternal ASC, isPrivate ASC"
              : " isExternal ASC, isPrivate ASC";

      List<EsdhParty> partiesFromDb = new List<EsdhParty>();

      if (!string.IsNullOrEmpty(cvrcpr))
      {
        // The search is limited to external parties and matches on both the CVR/CPR number and
        // CVR_P. A null or empty cvrp is passed on unchanged for Search to interpret.
        EsdhPartySearchArguments args = new EsdhPartySearchArguments();
        args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.ExternalParties;
        args.ActiveFilter = onlyActive ? EsdhPartySearchArguments.ActiveFilterType.Active : EsdhPartySearchArguments.ActiveFilterType.All;
        args.CVR = cvrcpr;
        args.CVR_P = cvrp;
        // This overload takes the custom orderBy string, which is why it is used here rather than
        // the three-argument Search used elsewhere in this class.
        partiesFromDb = EsdhPartyHandler.Search(args, null, orderBy, uinf, false, false);
      }

      if (partiesFromDb.Count > 0)
      {
        // Every match is returned, not only the first, which is why the summary warns against
        // treating the result as one organization.
        return partiesFromDb;
      }
      else if (objectIfNotInDb == true)
      {
        if (string.IsNullOrEmpty(cvrcpr) && string.IsNullOrEmpty(name))
          return null;

        if (string.IsNullOrEmpty(cvrcpr))
        {
          cvrcpr = "";
        }
        if (string.IsNullOrEmpty(cvrp))
        {
          cvrp = "";
        }

        // With no name given, the number itself becomes the display name, so a placeholder for a
        // given number is listed under that number.
        if (string.IsNullOrEmpty(name))
          name = cvrcpr; // empty if search by cvrp

        // The placeholder is built in memory only and is never written to the database, so it has
        // no DocId. It is marked active both as a party and as a node, so callers that filter on
        // PartyActive or NodePartyActive still keep it.
        EsdhParty party = new EsdhParty
        {
          IsOrganization = true,
          Name = name,
          OrganizationTitle = _("Unknown"),
          CVRCPR = cvrcpr,
          CVR_P = cvrp,
          PartyActive = true,
          NodePartyActive = true
        };
        // Every contact and address field is set to "", so callers get empty strings rather than
        // nulls. CVRCPR is part of this chain and is then set back to the given number, so the
        // returned placeholder carries the CVRCPR it was asked for.
        party.Role = party.AddressCo = party.AddressRoadName = party.AddressHouseNumber = party.AddressHouseLetter = party.AddressFloor = party.AddressDoor = party.Address1 = party.Address2 = party.CountryCode = party.PostalCode = party.City = party.Phone = party.MobilePhone = party.PrivatePhone = party.Local = party.Telefax = party.Web = party.CVRCPR = party.ContactPerson = "";
        party.CVRCPR = cvrcpr;
        // A one-element array is returned. It matches the IReadOnlyList return type just as the
        // database list does.
        return new EsdhParty[] { party };
      }
      else
      {
        // The empty result of the collection expression tells the caller that nothing matched and
        // no placeholder was asked for.
        return [];
      }
    }

    #endregion

    /// <summary>
    /// Returns the path from the given party up to the root, with the party at index 0 and the
    /// topmost ancestor last. For example, a user whose membership points to unit A, where A sits
    /// under B and B under top organization T, gives [user, A, B, T].
    /// </summary>
    public static List<EsdhParty> GetPartyTreePathReversed(EsdhParty party, UserInfo userInfo)
    {
      // Go up in the organization tree to build the address

      List<EsdhParty> list = new List<EsdhParty>();
      list.Add(party);

      EsdhParty currentParty = party;
      // A user party can have several active memberships. Starting from the organization of the
      // specific membership keeps the climb on that branch, instead of whichever organization
      // GetParentParties would list first for the user.
      if (party.MembershipId is int)
      { // when eu is member of several orgs, then select the corresponding memberships organization, because the first node can be irrelevent
        currentParty = GetOrganizationByMembershipId((int)party.MembershipId, userInfo);
        list.Add(currentParty);
      }

      // For an organization this finds its parent. For a user with no membership id it finds the
      // organizations where the user holds a current, non-admin membership, and only the first of
      // these is followed.
      List<EsdhParty> parents = GetParentParties(currentParty, userInfo);
      if (parents == null || parents.Count == 0)
        return list;

      // Only the first parent is followed at each level, so the path is a single chain. The loop
      // ends only when a level has no parents, so it depends on the hierarchy having no cycles.
      currentParty = parents[0];

      while (currentParty != null)
      {
        list.Add(currentParty);
        // We find the parents

        parents = GetParentParties(currentParty, userInfo);

        if (parents != null && parents.Count > 0)
        {
          currentParty = parents[0];
        }
        else
        {
          currentParty = null;
        }
      }
      return list;
    }

    /// <summary>
    /// Returns the active organizations directly above a party. The active filter comes from
    /// ActiveCondition, and the column list from SelectOrganization, which is shared with the other
    /// organization queries in this file.
    /// </summary>
    public static List<EsdhParty> GetParentParties(EsdhParty party, UserInfo userInfo)
    {
      // Go up in the organization tree to build the address
      string sql = "SELECT " + EsdhPartySQL.SelectOrganization() + @"
                     FROM Organization org
                     JOIN OrganizationType orgType on org.organizationType=orgType.Name
                     JOIN organization topOrg ON org.organizationTopOrgId = topOrg.organizationId
                     JOIN organizationType topOrgType ON topOrg.organizationType = topOrgType.Name
                     LEFT OUTER JOIN OutOfOfficeSettingsForUnit on OutOfOfficeSettingsForUnit.DocId = org.organizationId
                     LEFT OUTER JOIN OutOfOfficeSettings OOOUnit on OOOUnit.Id = OutOfOfficeSettingsForUnit.OutOfOfficeSettingsId
                     WHERE " + ActiveCondition("org", null);

      if (party.IsOrganization)
      {
        // For an organization, its parent is the row whose id equals the child's
        // organizationParentOrgId in OrganizationDetails. Normally that gives zero or one row.
        sql += @" AND EXISTS (SELECT 1 FROM OrganizationDetails child WHERE child.organizationId = @docId
                                                                        AND child.organizationParentOrgId = org.organizationId) ";
      }
      else
      {
        // For a user, the parents are the organizations where the user has a membership whose
        // endDate is later than now and whose trust code is not an admin code. A membership with a
        // NULL endDate fails the comparison and is left out.
        sql += @" AND EXISTS (SELECT 1 FROM UserDetails 
                              INNER JOIN Membership ON UserDetails.StaffId = Membership.StaffId
                              WHERE userId = @docId
                              AND membership.orgId = org.organizationId
                              AND (Membership.endDate > GETDATE() AND Membership.TrustCode NOT IN " + MembershipEsdhApi.GetAdminTrustCodeString() + @")
                              )";
      }

      DBHandler dbHandler = new DBHandler();
      SqlCommand cmm = dbHandler.BuildCommand(sql);

      // @docId is the party's DocId whichever branch was added. @staffId is bound as well, because
      // the spliced column and condition fragments may refer to it.
      cmm.Parameters.AddWithValue("@docId", party.DocId);
      cmm.Parameters.AddWithValue("@staffId", userInfo.StaffId);

      DataTable dt = dbHandler.SqlQuery(cmm).Tables[0];

      return ReadParties(dt);
    }


    /// <summary>
    /// Finds active users in the children subtree of the given organization, through the
    /// three-argument Search and its default ordering.
    /// </summary>
    public static List<EsdhParty> GetUsersInOrganization(int organizationId, EsdhUserInfo userInfo)
    {
      EsdhPartySearchArguments args = new EsdhPartySearchArguments();
      args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.Users;
      args.SubTreeReferenceOrgId = organizationId;
      args.SubTreeSelectionType = EsdhPartySearchArguments.SubTreeReferenceType.Children;
      args.ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.Active;

      return Search(args, null, userInfo);
    }
    public static int GetNumberOfActiveUsersInOrganization(int organizationId, UserInfo userInfo)
    {
      // Counts membership rows, not distinct users: a current membership with a job-category trust
      // code, held by an active user, counts once per row. A user with two such memberships in the
      // unit is therefore counted twice. Memberships with a NULL endDate are not counted.
      string sql = @"select count(*) 
                       from [organization] org
                       join  membership mbr on mbr.orgId = org.organizationId and endDate>getDate()
                       join trustcode on mbr.trustCode=trustCode.trustCode and trustCategory='job'
                       join [user] on [user].StaffId = mbr.StaffId and [user].docActive=1
                     where org.organizationId=@orgId";

      DBHandler dbHandler = new DBHandler();
      SqlCommand cmm = dbHandler.BuildCommand(sql);

      cmm.Parameters.AddWithValue("@orgId", organizationId);
      // count(*) always returns one integer row, so the cast holds even when nothing matches,
      // giving 0.
      return (int)dbHandler.ExecuteScalar(cmm);
    }
    public static List<string> GetTitlesForPathToOrganization(
      int organizationId,
      bool includeThisParty,
      UserInfo uinf)
    {
      // PathToOrganization supplies the organizations on the path together with a position. The
      // titles are returned in ascending position order.
      string sql = @"select docTitle 
                       from dbo.PathToOrganization(@orgId) [path]
                       join Organization org on [path].id = org.OrganizationId";

      // When the organization itself is excluded, only the titles of the other organizations on
      // the path remain. An organization with no ancestors then gives an empty list.
      if (!includeThisParty)
        sql += " where org.organizationId != @orgId";

      sql += " order by [path].position";


      DBHandler dbHandler = new DBHandler();
      SqlCommand cmm = dbHandler.BuildCommand(sql);

      cmm.Parameters.AddWithValue("@orgId", organizationId);

      List<String> results = new List<string>();

      DataTable dt = dbHandler.SqlQuery(cmm).Tables[0];
      foreach (DataRow row in dt.Rows)
        results.Add((string)row["docTitle"]);

      return results;
    }

    public static EsdhParty GetOrganizationAsEsdhPartyIfCanEdit(int organizationDocId, EsdhUserInfo currentUserInfo)
    {
      // Returns null when no unique organization is found, when it has no DocId, or when
      // CanUserEditParty says the user may not edit it. A caller cannot tell these cases apart.
      EsdhParty party = GetOrganizationAsEsdhParty(organizationDocId, currentUserInfo);
      if (party?.DocId == null)
        return null;

      return CanUserEditParty((int)party.DocId, currentUserInfo) == false ? null : party;
    }

    public static EsdhParty GetOrganizationAsEsdhParty(int organizationDocId, EsdhUserInfo userInfo, bool returnOnlySecurityGroupsUserAreMemberOff = true)
    {
      EsdhPartySearchArguments args = new EsdhPartySearchArguments();
      args.ReturnOnlySecurityGroupsUserAreMemberOff = returnOnlySecurityGroupsUserAreMemberOff;
      // The result-type flags are combined, so a top organization and any non-system organization
      // both qualify for the single requested id.
      args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.TopOrganization | EsdhPartySearchArguments.ResultObjectType.NonSystemOrganizations;
      args.PartyDocIds = new List<int>() { organizationDocId };

      List<EsdhParty> ret = Search(args, null, userInfo);
      // Zero matches and more than one match both give null.
      return ret.Count == 1 ? ret[0] : null;
    }

    public static EsdhParty GetTeamAsEsdhParty(int teamDocId, EsdhUserInfo userInfo)
    {
      EsdhPartySearchArguments args = new EsdhPartySearchArguments();
      args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.Teams;
      args.PartyDocIds = new List<int>() { teamDocId };

      List<EsdhParty> ret = Search(args, null, userInfo);
      return ret.Count == 1 ? ret[0] : null;
    }

    public static EsdhParty GetSecurityGroupAsEsdhParty(int securityGroupDocId, EsdhUserInfo userInfo)
    {
      // The flag is false here, unlike the default of GetOrganizationAsEsdhParty, so the search is
      // not narrowed to groups the user is a member of.
      EsdhPartySearchArguments searchArgs = new EsdhPartySearchArguments()
      {
        ResultTypes = EsdhPartySearchArguments.ResultObjectType.AccessGroups,
        PartyDocIds = [securityGroupDocId],
        ReturnOnlySecurityGroupsUserAreMemberOff = false
      };
      return GetSecurityGroupAsEsdhPartyBase(searchArgs, userInfo);
    }

    public static EsdhParty GetSecurityGroupAsEsdhPartyFromSearchId(int securityGroupDocSearchId)
    {
      EsdhPartySearchArguments searchArgs = new EsdhPartySearchArguments()
      {
        ResultTypes = EsdhPartySearchArguments.ResultObjectType.AccessGroups,
        DocSearchId = securityGroupDocSearchId,
        ReturnOnlySecurityGroupsUserAreMemberOff = false
      };
      // The user comes from the current-user service in the container, so this overload works only
      // where a current user context has been set up.
      EsdhUserInfo userInfo = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
      return GetSecurityGroupAsEsdhPartyBase(searchArgs, userInfo);
    }

    private static EsdhParty GetSecurityGroupAsEsdhPartyBase(EsdhPartySearchArguments searchArgs, EsdhUserInfo userInfo)
    {
      // Shared tail of both security-group lookups: a unique match or null.
      List<EsdhParty> result = Search(searchArgs, null, userInfo);
      return result.Count == 1 ? result[0] : null;
    }

    public static EsdhParty GetInternalOrganizationByNameAsEsdhParty(string organizationName, UserInfo userInfo, bool fromAuthority = false, bool activeOnly = false)
    {
      // Matches the title exactly and allows only operational organization types. The column list
      // and joins are the same as in GetParentParties, so ReadParties can map the rows.
      string sql = @"select " + EsdhPartySQL.SelectOrganization() + @"
                       from [organization] org
                       JOIN OrganizationType orgType on org.organizationType=orgType.Name
                       JOIN organization topOrg ON org.organizationTopOrgID = topOrg.organizationId
                       JOIN organizationType topOrgType ON topOrg.organizationType = topOrgType.Name
                       LEFT OUTER JOIN OutOfOfficeSettingsForUnit on OutOfOfficeSettingsForUnit.DocId = org.organizationId
                       LEFT OUTER JOIN OutOfOfficeSettings OOOUnit on OOOUnit.Id = OutOfOfficeSettingsForUnit.OutOfOfficeSettingsId
                      where org.docTitle=@organizationName and orgType.Isoperational=1 ";
      // The optional filters are appended as plain SQL text. The authority value comes from the
      // user info and is bound as a parameter, never inlined.
      if (fromAuthority)
        sql += "and dbo.GetOrganizationPartyAuthorityId(org.organizationId)=@authority ";
      if (activeOnly)
        sql += "and org.docActive=1 ";

      DBHandler dbHandler = new DBHandler();
      SqlCommand cmm = dbHandler.BuildCommand(sql);
      cmm.Parameters.AddWithValue("@organizationName", organizationName);
      cmm.Parameters.AddWithValue("@staffId", userInfo.StaffId);
      if (fromAuthority)
        cmm.Parameters.AddWithValue("@authority", userInfo.AuthorityId);

      DataSet ds = dbHandler.SqlQuery(cmm);

      DataTable dt = ds.Tables[0];

      List<EsdhParty> list = ReadParties(dt);
      // A duplicate title among matching organizations gives null, the same as no match.
      if (list.Count == 1)
        return list[0];
      return null;
    }

    /// <summary>
    /// Unlike the name lookups above, this one ignores organization type and active state. It
    /// throws instead of returning a default: one ArgumentException for an ambiguous title and
    /// another for a missing one.
    /// </summary>
    public static int GetOrganizationIdByName(string organizationName, UserInfo userInfo)
    {
      string sql = @"select organizationId
                       from [organization] org
                      where org.docTitle=@organizationName ";

      DBHandler dbHandler = new DBHandler();
      SqlCommand cmm = dbHandler.BuildCommand(sql);
      cmm.Parameters.AddWithValue("@organizationName", organizationName);

      DataSet ds = dbHandler.SqlQuery(cmm);

      DataTable dt = ds.Tables[0];

      if (dt.Rows.Count == 1)
      {
        return (int)dt.Rows[0][0];
      }
      else if (dt.Rows.Count > 1)
      {
        throw new ArgumentException("organizationName not unique");
      }

      throw new ArgumentException("organizationName not found");
    }

    public static EsdhParty GetFromOrganizationByNameAndTypeAsEsdhParty(string organizationName
        , Product.F2.Common.Party.OrganizationTypeArgs orgTypeArgs
        , EsdhUserInfo userInfo
        , bool fromAuthority = false
        , bool activeOnly = false
        , bool returnOnlySecurityGroupsUserAreMemberOff = true)
    {
      // Step one finds the id by exact title and by the type condition built by orgTypeArgs. Step
      // two loads the full party through GetOrganizationAsEsdhParty.
      string sql = @"select organizationId
                       from [organization] org
                       join OrganizationType orgType on org.organizationType=orgType.Name
                      where org.docTitle=@organizationName " + orgTypeArgs.AndIsTheRightOrgTypeSqlString("orgType");
      if (fromAuthority)
        sql += "and dbo.GetOrganizationPartyAuthorityId(org.organizationId)=@authority ";
      if (activeOnly)
        sql += "and org.docActive=1 ";

      DBHandler dbHandler = new DBHandler();
      SqlCommand cmm = dbHandler.BuildCommand(sql);
      cmm.Parameters.AddWithValue("@organizationName", organizationName);
      if (fromAuthority)
        cmm.Parameters.AddWithValue("@authority", userInfo.AuthorityId);

      var ds = dbHandler.SqlQuery(cmm);

      DataTable dt = ds.Tables[0];

      if (dt.Rows.Count == 1)
      {
        int organizationId = (int)dt.Rows[0][0];
        EsdhParty party = GetOrganizationAsEsdhParty(organizationId, userInfo, returnOnlySecurityGroupsUserAreMemberOff: returnOnlySecurityGroupsUserAreMemberOff);
        // The id can exist and still be dropped by Search, for example by its result types or the
        // security-group flag. That is reported the same way as a missing name.
        if (party == null)
        {
          throw new ErrorHandling.MissingResourceException(_("No party with name '{0}'", organizationName));
        }
        return party;
      }
      else if (dt.Rows.Count > 1)
      {
        // Unlike GetInternalOrganizationByNameAsEsdhParty, every failure here throws
        // MissingResourceException rather than returning null.
        throw new ErrorHandling.MissingResourceException(_("More than one party with name '{0}'", organizationName));
      }

      throw new ErrorHandling.MissingResourceException(_("No party with name '{0}'", organizationName));
    }

    /// <summary>
    /// Throws ArgumentException unless exactly one row has the id, so callers never get a null name
    /// for an unknown id.
    /// </summary>
    public static string GetNameByOrganizationId(int organizationId, UserInfo userInfo)
    {
      string sql = @"select docTitle
                       from [organization]
                      where organizationId=@organizationId ";

      DBHandler dbHandler = new DBHandler();
      SqlCommand cmm = dbHandler.BuildCommand(sql);
      cmm.Parameters.AddWithValue("@organizationId", organizationId);

      DataSet ds = dbHandler.SqlQuery(cmm);

      DataTable dt = ds.Tables[0];

      if (dt.Rows.Count == 1)
      {
        return (string)dt.Rows[0][0];
      }

      throw new ArgumentException("organizationId not found");
    }

    public static EsdhParty GetOrganizationByMembershipId(int membershipId, UserInfo userInfo)
    {
      // Joins the membership to its organization and reuses the standard organization column list.
      // At most one organization is expected per membership id.
      string sql = @"select " + EsdhPartySQL.SelectOrganization() + @"
                       from membership mbr
                       JOIN [organization] org on mbr.orgId = org.organizationId
                       JOIN OrganizationType orgType on org.organizationType=orgType.Name
                       JOIN organization topOrg ON org.organizationTopOrgId = topOrg.organizationId
                       JOIN organizationType topOrgType ON topOrg.organizationType = topOrgType.Name
                       LEFT OUTER JOIN OutOfOfficeSettingsForUnit on OutOfOfficeSettingsForUnit.DocId = org.organizationId
                       LEFT OUTER JOIN OutOfOfficeSettings OOOUnit on OOOUnit.Id = OutOfOfficeSettingsForUnit.OutOfOfficeSettingsId
                      where mbr.id = @membershipId";

      DBHandler dbHandler = new DBHandler();
      SqlCommand cmm = dbHandler.BuildCommand(sql);
      cmm.Parameters.AddWithValue("@membershipId", membershipId);
      cmm.Parameters.AddWithValue("@staffId", userInfo.StaffId);

      DataSet ds = dbHandler.SqlQuery(cmm);

      DataTable dt = ds.Tables[0];

      var items = ReadParties(dt);
      // Returns the first mapped party, or null when the membership does not exist.
      if (items.Count > 0)
        return items[0];
      return null;
    }

    public static EsdhPartyWithId GetOrganizationByMembershipIdWithId(int membershipId)
    {
      // This lighter projection fills only docId, isOrganization and name. docId is taken from
      // org.id, while id, nodeId and partyType are NULL, as the columns ReadPartiesWithId expects.
      string sql = @"
select 
  null id,
  null nodeId,
  org.id docId,
  cast(1 as bit) isOrganization,
  org.docTitle name,
  null partyType
from membership mbr
JOIN [organization] org on mbr.orgId = org.organizationId
where mbr.id = @membershipId";

      DBHandler dbHandler = new DBHandler();
      SqlCommand cmm = dbHandler.BuildCommand(sql);
      cmm.Parameters.AddWithValue("@membershipId", membershipId);

      DataSet ds = dbHandler.SqlQuery(cmm);

      DataTable dt = ds.Tables[0];

      var items = ReadPartiesWithId(dt);
      if (items.Count > 0)
        return items[0];
      return null;
    }

    public static List<GetOrganizationsArgs> GetOrganizationsByMembershipIds(List<EsdhParty> users, UserInfo userInfo)
    {
      // Runs one GetOrganizationByMembershipId query per user and keeps the input order. A user
      // without a MembershipId gets a null Organization and no query.
      return users.Select(user => new GetOrganizationsArgs
      {
        User = user,
        Organization = user.MembershipId == null ? null : EsdhPartyHandler.GetOrganizationByMembershipId((int)user.MembershipId, userInfo)
      }).ToList();
    }

    public static EsdhParty GetOrganizationBySearchId(int searchId, EsdhUserInfo userInfo)
    {
      EsdhPartySearchArguments args = new EsdhPartySearchArguments();
      // Searching by DocSearchId uses NonSystemOrganizations only as the result type, despite the method's
      // name.
      args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.NonSystemOrganizations;
      args.DocSearchId = searchId;

      List<EsdhParty> ret = Search(args, null, userInfo);
      return ret.Count == 1 ? ret[0] : null;
    }

    /// <summary>
    /// Returns null when the membership is missing, when unitsOnly is set and the organization type
    /// is not operational, or when the id column is NULL.
    /// </summary>
    public static int? GetOrganizationIdByMembershipId(int membershipId, bool unitsOnly = false)
    {
      int? orgId = null;
      DBHandler dbHandler = new DBHandler();

      var sql = @"
SELECT org.organizationId AS orgId
FROM Membership mbr
JOIN [Organization] org ON  org.organizationId = mbr.orgId
JOIN organizationType orgtype ON orgtype.name = org.organizationType
WHERE mbr.id = @id";

      // With unitsOnly, a membership in a non-operational organization is treated as having no
      // organization.
      if (unitsOnly)
        sql += " AND orgtype.isOperational = 1";

      SqlCommand cmm = dbHandler.BuildCommand(sql);
      cmm.Parameters.AddWithValue("@id", membershipId);

      var result = dbHandler.SqlQuery(cmm);

      if (result.Tables[0].Rows.Count > 0)
      {
        if (result.Tables[0].Rows[0]["orgId"] != DBNull.Value)
        {
          orgId = (int)result.Tables[0].Rows[0]["orgId"];
        }
      }

      return orgId;
    }

    public static OrganizationDTO GetOrganization(int organizationId)
    {
      // GenericHandler maps each column alias to the OrganizationDTO property of the same name,
      // and the anonymous object supplies @organizationId.
      var gh = new GenericHandler<Product.F2.Common.Party.OrganizationDTO>();

      // ParentId is always NULL here because only the one organization is read, so it looks like a
      // root to tree-building callers. HasItems comes from the SQL expression built by
      // PartyHasItemsQuery.
      var query = $@"
        select null as ParentId, 
          doctitle as Title, 
          organizationid as Id, 
          organizationCVRNumber as CVRCPR, 
          docActive as IsActive, 
          isAuthority as IsAuthority,
          isTopOrganizationType as IsTopOrganization,
          organizationEMail as Email, 
          synchronizationKey as SynchronizationKey,
          { PartyHasItemsQuery("org", false) } as HasItems
        from organization org
	        join OrganizationType orgType on org.organizationType = orgType.Name
        where org.organizationId = @organizationId";

      // FirstOrDefault yields null when no organization has the id.
      return gh.ReadFromRawSql(query, new { organizationId }).FirstOrDefault();
    }
    public static List<OrganizationDTO> GetOrganizationTree(int organizationId, bool includeInactive)
    {
      var gh = new GenericHandler<Product.F2.Common.Party.OrganizationDTO>();

      // The ParentId subquery returns NULL for the requested organization itself, so it becomes
      // the root of the returned tree even if it has a parent in the database. Every other row
      // gets its parent's id. The set of rows comes from OperationalChildOrganizations, and the
      // rows are ordered by title, not by depth, so callers must build the hierarchy from
      // ParentId.
      var query = $@"
                      select 
                        (select organizationId parentId from Organization parentOrg where organization.OrganizationId != @OrganizationId and  parentOrg.OrganizationId= organization.OrganizationParentOrgId )  as ParentId, 
	                      doctitle as Title, 
	                      organizationid as Id, 
	                      organizationCVRNumber as CVRCPR, 
	                      docActive as IsActive, 
	                      isAuthority as IsAuthority,
	                      isTopOrganizationType as IsTopOrganization,
	                      organizationEMail as Email, 
	                      synchronizationKey as SynchronizationKey, { PartyHasItemsQuery("organization", true) } as HasItems	                      
                      from organization 
                      Join organizationType on organizationType.name=organization.OrganizationType
                        where organizationId in (select id from dbo.[OperationalChildOrganizations]( @OrganizationId, 1, @ActiveOnly))
                      order by title
";

      // ActiveOnly is the negation of includeInactive: passing false for includeInactive asks the
      // function for active organizations only.
      return gh.ReadFromRawSql(query, new { OrganizationId = organizationId, ActiveOnly = !includeInactive });

    }

    public static List<Product.F2.Common.Party.OrganizationDTO> GetOrganizationTreeExcludeSubTree(int organizationId, bool includeInactive, int excludeOrganizationId)
    {
      var gh = new GenericHandler<Product.F2.Common.Party.OrganizationDTO>();

      // The subtree under excludeOrganizationId is collected first into a table variable. EXCEPT
      // then removes those ids from the main subtree and also removes duplicates. If the function
      // returned X, A, A1 and B for X, and A and A1 for A, the result would be X and B. Both calls
      // use the same @ActiveOnly, so the exclusion is taken under the same active filter as the
      // main set.
      var query = $@"
declare  @excludeorgs table (id int primary key)
insert into @excludeorgs
  select id from dbo.[OperationalChildOrganizations]( @excludeOrganizationId, 1, @ActiveOnly)

select                         
  (select organizationId parentId from Organization parentOrg where organization.OrganizationId != @OrganizationId and parentOrg.OrganizationId= organization.OrganizationParentOrgId)  as ParentId,
  doctitle as Title,                                   
  organizationid as Id,                                   
  organizationCVRNumber as CVRCPR,                                   
  docActive as IsActive,                                    
  isAuthority as IsAuthority,                                   
  isTopOrganizationType as IsTopOrganization,                                  
  organizationEMail as Email,                                    
  synchronizationKey as SynchronizationKey, 
  { PartyHasItemsQuery("organization", true) } as HasItems
  from organization                        
  Join organizationType on organizationType.name=organization.OrganizationType                        
where organizationId in  (select distinct id from dbo.[OperationalChildOrganizations]( @OrganizationId, 1, @ActiveOnly)
except                            
select id from @excludeOrgs)                           
order by title 
";
      // The anonymous member excludeOrganizationId binds @excludeOrganizationId. ParentId and
      // ordering work as in GetOrganizationTree.
      return gh.ReadFromRawSql(query, new { OrganizationId = organizationId, ActiveOnly = !includeInactive, excludeOrganizationId });

    }
  }
}
