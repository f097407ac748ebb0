/*
 * Looks up parties (users, memberships and organizations) in the party registry and turns the
 * resulting rows into SimpleParty objects. Two SQL column lists, one for user rows and one for
 * organization rows, are handed to EsdhPartyHandler.SearchForPartiesInPartyRegistry. Both lists
 * produce the same column aliases, so ReadParties can read any row by column name. The docId
 * lookups build search arguments and go through Search, which orders by isExternal, Name unless
 * told otherwise.
 */
using PrivaVia.Product.F2.Common;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.StringUtility;
using PrivaVia;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server
{

  public static class SimplePartyHandler
  {
    /// <summary>
    /// Columns for user rows. isOrganization is 0, and role comes from a subselect on trustCode.
    /// Online is 1 only when the user's latest session LastActive is within the last two minutes of
    /// GetDate(). For example, a session active 90 seconds ago gives 1, and one active 3 minutes
    /// ago gives 0.
    /// </summary>
    private static string userSelectList = @"[user].id docId,
          mbr.id membershipId,
          cast(0 as bit) isOrganization,
          [user].docTitle name,
          org.docTitle organizationTitle,
          CAST(case when [user].docActive <> 0 then 1 else 0 end AS BIT) Active,
          (select trustname from trustCode where trustCode.trustcode=mbr.trustCode) role,
          UserEmail eMail,
          org.OrganizationType organizationType,
          org.docTitle parentOrganizationName,
          orgType.isExternal,
          org.docTitle membershipOrganizationTitle,
          null specificPartyName,
          null specificPartyEmail,
          null sentByEmailAdress,
          null sentByName,
          orgType.isContactGroup isDistributionList,
          dbo.GetOrganizationPartyAuthorityId(mbr.orgId) authorityId,
          [user].mailServerAccountId,
          OutOfOfficeSettings.Enabled as OutOfOfficeEnabled,
          OutOfOfficeSettings.Message  as OutOfOfficeMessage,
          OutOfOfficeSettings.StartDate as OutOfOfficeStartDate,
          OutOfOfficeSettings.EndDate as OutOfOfficeEndDate,
          CAST(case when (select top 1 LastActive from [Sessions] where Sessions.Staffid=[user].StaffId order by LastActive desc )  >= DateAdd(mi, -2, GetDate()) then 1 else 0 end AS BIT) Online
        ";

    /// <summary>
    /// Columns for organization rows, under the same aliases as the user list. membershipId,
    /// specificParty and sentBy columns are null, role is an empty string, and out-of-office is
    /// fixed to disabled with no dates. Online is null. authorityId is null for external
    /// organization types.
    /// </summary>
    private static string organizationSelectList = @"org.id docId,
          null membershipId,
          cast(1 as bit) isOrganization,
          org.docTitle name,
          org.docTitle organizationTitle,
          CAST(case when org.docActive <> 0 then 1 else 0 end AS BIT) Active,
          '' role,
          org.OrganizationEmail eMail,
          org.OrganizationType organizationType,
          (select doctitle from organization where organizationId = org.organizationparentorgId) as parentOrganizationName,
          orgType.isExternal,
          null membershipOrganizationTitle,
          null specificPartyName,
          null specificPartyEmail,
          null sentByEmailAdress,
          null sentByName,
          orgType.isContactGroup isDistributionList,
          CASE 
            WHEN orgType.isExternal = 1 THEN NULL -- eksternal parties doesn't belong to an authority
            ELSE dbo.GetOrganizationPartyAuthorityId(org.id)            -- a unit - get the topmost 'authority' ancestor
          END authorityId,
          org.mailServerAccountId,
          cast(0 as bit) OutOfOfficeEnabled,
          null OutOfOfficeMessage,
          null OutOfOfficeStartDate,
          null OutOfOfficeEndDate,
          null Online
          ";

    /// <summary>
    /// Reads every column by name and maps DBNull per column. Nullable ints become null, most
    /// strings become "", and the specific-party, sent-by and out-of-office message strings stay
    /// null. An empty table gives an empty list.
    /// </summary>
    private static List<SimpleParty> ReadParties(DataTable dt)
    {
      List<SimpleParty> retVal = new List<SimpleParty>();
      foreach(DataRow row in dt.Rows)
      {
        int? docId = row["docId"] == DBNull.Value ? (int?)null : (int)row["docId"];
        // orgId is not read from the row; every party is built with the default value.
        long? orgId = default;
        int? membershipId = row["membershipId"] == DBNull.Value ? (int?)null : (int)row["membershipId"];
        // isOrganization, name, organizationTitle, isExternal and isDistributionList are cast
        // directly, so those columns must not be DBNull.
        bool isOrganization = (bool)row["isOrganization"];
        string name = (string)row["name"];
        string organizationTitle = (string)row["organizationTitle"];
        // The user query takes role from a subselect, so a membership with no matching trust
        // code gives DBNull, which is read as an empty string.
        string role = (string)(row["role"] == DBNull.Value ? "" : row["role"]);
        string email = (string)(row["email"] == DBNull.Value ? "" : row["email"]);
        string organizationType = (string)(row["organizationType"] == DBNull.Value ? "" : row["organizationType"]);
        string parentOrganizationName = (string)(row["parentOrganizationName"] == DBNull.Value ? "" : row["parentOrganizationName"]);
        bool isExternal = (bool)row["isExternal"];
        bool isDistributionList = (bool)row["isDistributionList"];
        int? authorityId = row["authorityId"] == DBNull.Value ? (int?)null : (int)row["authorityId"];
        string mailServerAccountId = (string)(row["mailServerAccountId"] == DBNull.Value ? "" : row["mailServerAccountId"]);
        string specificPartyName = (string)(row["specificPartyName"] == DBNull.Value ? null : row["specificPartyName"]);
        string specificPartyEmail = (string)(row["specificPartyEmail"] == DBNull.Value ? null : row["specificPartyEmail"]);
        string sentByEmailAdress = (string)(row["sentByEmailAdress"] == DBNull.Value ? null : row["sentByEmailAdress"]);
        string sentByName = (string)(row["sentByName"] == DBNull.Value ? null : row["sentByName"]);
        string membershipOrganizationTitle = row["membershipOrganizationTitle"] == DBNull.Value ? "" : (string)row["membershipOrganizationTitle"];
        // OutOfOfficeEnabled and Online read DBNull as false, so organization rows, which select
        // null Online, come out offline.
        bool outOfOfficeEnabled = row["OutOfOfficeEnabled"] != DBNull.Value && (bool)row["OutOfOfficeEnabled"];
        string outOfOfficeMessage = row["OutOfOfficeMessage"] == DBNull.Value ? null : (string)row["OutOfOfficeMessage"];
        DateTime? outOfOfficeStartDate = row["OutOfOfficeStartDate"] != DBNull.Value ? (DateTime?)row["OutOfOfficeStartDate"] : null;
        DateTime? outOfOfficeEndDate = row["OutOfOfficeEndDate"] != DBNull.Value ? (DateTime?)row["OutOfOfficeEndDate"] : null;
        // Active reads DBNull as true, the opposite default to Online.
        bool active = row["Active"] == DBNull.Value || (bool)row["Active"];
        bool online = row["Online"] != DBNull.Value && (bool)row["Online"];
        var party = new SimpleParty(docId, orgId, membershipId, isOrganization, name, organizationTitle, role, email, organizationType, parentOrganizationName, isExternal, isDistributionList, authorityId,
                                  mailServerAccountId, specificPartyName, specificPartyEmail, sentByEmailAdress, sentByName, membershipOrganizationTitle,
                                  outOfOfficeEnabled, outOfOfficeMessage, outOfOfficeStartDate, outOfOfficeEndDate, active, online);
        retVal.Add(party);
      }
      return retVal;
    }

    /// <summary>
    /// Searches users, top organizations and memberships for a single docId with no row limit.
    /// ActiveFilter is left at its default, whereas GetSimplePartys asks for All.
    /// </summary>
    public static SimpleParty GetPartyFromPartyRegistry(int docId, EsdhUserInfo uinf)
    {
      var args = new EsdhPartySearchArguments();
      args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.Users | EsdhPartySearchArguments.ResultObjectType.TopOrganization | EsdhPartySearchArguments.ResultObjectType.Membership;
      args.PartyDocIds = new List<int> { docId };
      var result = SimplePartyHandler.Search(args, null, uinf);
      // Returns null when nothing matches. If several rows match, only the first in the
      // isExternal, Name order is returned.
      return (result.Count > 0) ? result[0] : null;

    }

    /// <summary>
    /// ActiveFilter All includes inactive parties. The result follows the search order, not the
    /// order of docIds, and need not hold exactly one entry per id.
    /// </summary>
    public static List<SimpleParty> GetSimplePartys(IEnumerable<int> docIds, EsdhUserInfo uinf)
    {
      var args = new EsdhPartySearchArguments();
      args.ResultTypes = EsdhPartySearchArguments.ResultObjectType.Users | EsdhPartySearchArguments.ResultObjectType.TopOrganization | EsdhPartySearchArguments.ResultObjectType.Membership;
      // docIds is enumerated once here; a null sequence makes ToList throw ArgumentNullException.
      args.PartyDocIds = docIds.ToList();
      args.ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.All;
      var result = SimplePartyHandler.Search(args, null, uinf);
      return result;
    }


    public static List<SimpleParty> Search(EsdhPartySearchArguments args, int? maxResults, EsdhUserInfo uinf)
    {
      // Supplies the default ordering string "isExternal, Name".
      return SimplePartyHandler.Search(args, maxResults, "isExternal, Name", uinf);
    }

    public static List<SimpleParty> Search(EsdhPartySearchArguments args, int? maxResults, string orderBy, EsdhUserInfo uinf)
    {
      // Only Item1 of the returned tuple, the DataTable, is used; the two column lists and orderBy
      // are passed through as text.
      var parties = EsdhPartyHandler.SearchForPartiesInPartyRegistry(args: args, maxResults: maxResults, orderBy: orderBy, userSelectList: userSelectList, organizationSelectList: organizationSelectList, uinf: uinf);
      return ReadParties(parties.Item1);
    }
  }

}
