/*
 * Runs party-registry searches for a grid and turns the returned rows into PartyGridItemDTO
 * objects. SearchFromClient may adjust the arguments to limit user results and then calls Search.
 * Search forces membership selection to All when a search template id is set and passes the user
 * and organization select lists to EsdhPartyService.SearchForPartiesInPartyRegistry. The table and
 * per-party template values that come back go to ReadParties. Both select lists yield the same 30
 * column aliases in the same order, which are exactly the columns ReadParties reads.
 */
using System.Data;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Party;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Party
{
  public static class PartyGridItemHandler
  {
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    /// <summary>
    /// Builds one DTO per row, in row order. PartySearchValues maps a docId to a list of value
    /// lists, and each row with that docId takes the first remaining list and removes it. Example:
    /// a user with docId 7 returned on two rows, with two lists under 7, gets list 0 on the first
    /// row and list 1 on the second; a third row would get null. The lists in the passed dictionary
    /// are emptied as a side effect.
    /// </summary>
    private static List<PartyGridItemDTO> ReadParties((DataTable Table,
      Dictionary<int, List<List<SearchTemplateSearchValue>>> PartySearchValues) arg)
    {
      var list = new List<PartyGridItemDTO>();
      foreach (DataRow dt in arg.Table.Rows)
      {
        // The ID-number column becomes the result of the CPR/CVR validity check, so the DTO gets a
        // check result rather than the raw string. The minimum length is that of a CPR number, so an
        // organisation's eight-digit CVR number is checked against the format alone.
        var cvrCpr = PartyHandlerUtility.GetIf<string>("CVRCPR", dt);
        // Columns read with a direct (bool) cast throw on DBNull, so the select lists must always
        // give them a value; the other columns go through GetIf, which yields null or false for
        // DBNull. "IsExternal" still finds the isExternal alias because DataTable column lookup
        // falls back to a case-insensitive match.
        var party =
          new PartyGridItemDTO(PartyHandlerUtility.GetIf<int?>("docId", dt),
            PartyHandlerUtility.GetIf<string>("name", dt),
            PartyHandlerUtility.GetIf<int?>("DocSearchId", dt),
            (bool)dt["isOrganization"] ? !string.IsNullOrEmpty(cvrCpr) && CPRCVRUtility.IsValidCprNumber(cvrCpr) : CPRCVRUtility.IsValidCprNumberWithNullAndLengthCheck(cvrCpr),
            PartyHandlerUtility.GetIf<string>("eMail", dt),
            PartyHandlerUtility.GetIf<string>("phone", dt),
            PartyHandlerUtility.GetIf<string>("mobilePhone", dt),
            PartyHandlerUtility.GetIf<string>("address1", dt),
            (bool)dt["IsExternal"],
            (bool)dt["IsPrivate"],
            (bool)dt["isActive"],
            (bool)dt["isOrganization"],
            (bool)dt["isDistributionList"],
            (bool)dt["isTeam"],
            PartyHandlerUtility.GetIf<int?>("TopPartyId", dt),
            PartyHandlerUtility.GetIf<string>("syncKey", dt),
            PartyHandlerUtility.GetIf<int?>("membershipId", dt),
            PartyHandlerUtility.GetIf<string>("parentOrganizationName", dt),
            PartyHandlerUtility.GetIf<string>("role", dt),
            currentUserHasRestrictedAccessToParty: EsdhParty.CurrentUserHasRestrictedAccessToParty(
              PartyHandlerUtility.GetIf<int?>("accessRestrictedToUnitID", dt)),
            membershipOrganizationTitle: PartyHandlerUtility.GetIf<string>("membershipOrganizationTitle", dt),
            specificPartyName: PartyHandlerUtility.GetIf<string>("specificPartyName", dt),
            specificPartyEmail: PartyHandlerUtility.GetIf<string>("specificPartyEmail", dt),
            sentByEmailAdress: PartyHandlerUtility.GetIf<string>("sentByEmailAdress", dt),
            sentByName: PartyHandlerUtility.GetIf<string>("sentByName", dt),
            protectedAddress: PartyHandlerUtility.GetIf<bool>("ProtectedAddress", dt),
            cprStatusCode: PartyHandlerUtility.GetIf<string>("CPRStatusCode", dt),
            telefax: PartyHandlerUtility.GetIf<string>("Telefax", dt),
            web: PartyHandlerUtility.GetIf<string>("Web", dt),
            contactPerson: PartyHandlerUtility.GetIf<string>("ContactPerson", dt));
        // The trust name becomes part of the localization key, with the "#Role{noext}" suffix
        // added. Organization rows have a null role and are left unchanged.
        if (!string.IsNullOrEmpty(party.Role))
          party.Role = _(party.Role + "#Role{noext}");
        if (party.DocId.HasValue && arg.PartySearchValues != null &&
            arg.PartySearchValues.TryGetValue(party.DocId.Value,
              out var spAiValues))
        {
          var firstValue = spAiValues.FirstOrDefault();
          party.SearchTemplateValues = firstValue;
          spAiValues.Remove(firstValue);
        }

        list.Add(party);
      }

      return list;
    }

    public static List<PartyGridItemDTO>
      SearchFromClient(EsdhPartySearchArguments args, int? maxResults)
    {
      // Sets ReturnOnlySecurityGroupsUserAreMemberOff on the caller's args object, so it stays set
      // after the call. The flag is only set when users are among the requested result types.
      if (args.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.Users) &&
          !ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo
            .HasUserPrivilege(RolePrivilege.PrivilegeTypeType
              .OP_DOSSIER_UNITS_USERS_VIEW)) // the client may only show users from the user's own security groups without this privilege
        args.ReturnOnlySecurityGroupsUserAreMemberOff = true;
      return Search(args, maxResults, null);
    }

    /// <summary>
    /// Overwrites the caller's MembershipSelection with All whenever SearchTemplateSearchArgs has a
    /// non-empty SearchTemplateId. With no template args, or an empty id, the caller's selection is
    /// kept. maxResults and orderBy are passed through unchanged.
    /// </summary>
    public static List<PartyGridItemDTO>
      Search(EsdhPartySearchArguments args, int? maxResults, string orderBy)
    {
      var hasTemplate = false;
      if (args.SearchTemplateSearchArgs != null)
        hasTemplate = !string.IsNullOrEmpty(args.SearchTemplateSearchArgs.SearchTemplateId);
      if (hasTemplate)
        args.MembershipSelection = EsdhPartySearchArguments.UserMembershipSelectionType.All;
      return ReadParties(EsdhPartyService.SearchForPartiesInPartyRegistry(args, maxResults, orderBy, UserSelectList,
        OrganizationSelectList));
    }


    /// <summary>
    /// Select list for user rows, evaluated once at class initialization, including the
    /// ActiveCondition call. It refers to the aliases [user], mbr and org and to the trustCode
    /// table, so the query it is placed in must provide them. Flags that do not apply to users are
    /// bit constants, so the direct casts in ReadParties get a value for them.
    /// </summary>
    private static string UserSelectList = @"[user].id docId,
        [user].docTitle name,
        [user].DocSearchId,
        [user].userCpr as CVRCPR,
        UserEmail eMail,
        UserWorkPhone phone,
        UserMobilePhone mobilePhone,
        UserAddress1 address1,
        cast(0 as bit) isExternal,
        cast(0 as bit) isPrivate,
        cast(0 as bit) isOrganization,
        cast(0 as bit) isDistributionList,
        cast(0 as bit) isTeam,
        null TopPartyId,
        null accessRestrictedToUnitID,
        null syncKey,
        mbr.id membershipId,
        org.docTitle parentOrganizationName,
        (select trustname from trustCode where trustCode.trustcode=mbr.trustCode) role,
        CAST(case when " + EsdhPartyHandler.ActiveCondition("[user]", null) +
                                         @" then 1 else 0 end AS BIT) AS isActive,
        org.docTitle membershipOrganizationTitle,
        null specificPartyName,
        null specificPartyEmail,
        null sentByEmailAdress,
        null sentByName,
        [user].protectedAddress ProtectedAddress,
        [user].CPRStatusCode CPRStatusCode,
        [user].userTelefax Telefax,
        [user].userWebSite Web,
        null ContactPerson";


    /// <summary>
    /// Select list for organization rows. In the isPrivate expression, an external party whose top
    /// organization has a private type gets 1, while a regular organization takes orgType.isPrivate
    /// directly. If no type row is found for the top organization, isnull yields 0.
    /// </summary>
    private static string OrganizationSelectList = @"org.id docId,
        org.docTitle name,
        [org].DocSearchId,
        org.organizationCvrNumber CVRCPR,
        org.OrganizationEmail eMail,
        org.OrganizationPhone phone,
        org.OrganizationMobilePhone mobilePhone,
        org.OrganizationAddress1 address1,
        orgType.isExternal,
        CASE -- For distribution lists and external parties, we need to look at its top parent to determine whether it is private
          WHEN orgType.isContactGroup = 1 OR orgType.isExternal = 1
          THEN isnull((SELECT isPrivate FROM GetOrganizationTypeForOrganization(org.organizationTopOrgId)), 0)
          ELSE orgType.isPrivate
        END isPrivate,
        cast(1 as bit) isOrganization,
        orgType.isContactGroup isDistributionList,
        orgType.IsTeam,
        ([org].organizationTopOrgId) TopPartyId,
        org.AccessRestrictedToUnitId accessRestrictedToUnitID,
        org.synchronizationKey syncKey,
        null membershipId,
        (select doctitle from organization where organizationId = org.organizationparentorgId) parentOrganizationName,
        null role,
        CAST(case when " + EsdhPartyHandler.ActiveCondition("org", null) +
                                                @" then 1 else 0 end AS BIT) AS isActive,
        null membershipOrganizationTitle,
        null specificPartyName,
        null specificPartyEmail,
        null sentByEmailAdress,
        null sentByName,
        org.protectedAddress ProtectedAddress,
        org.CPRStatusCode CPRStatusCode,
        org.organizationTelefax Telefax,
        org.organizationWeb Web,
        org.organizationContactPerson ContactPerson";

    /// <summary>
    /// Delegates with three further false flags. It logs a GetParty event carrying the party's
    /// CVRCPR only when a party is found; a null result is returned without logging. The log call
    /// reads DocId.Value, which throws if the found party has no DocId.
    /// </summary>
    public static EsdhParty GetPartyFromPartyRegistry(int docId, int? membershipId, bool onlyIfActive,
      EsdhUserInfo uinf)
    {
      var party =
        EsdhPartyHandler.GetPartyFromPartyRegistry(docId, membershipId, uinf, onlyIfActive, false, false, false);
      if (party != null)
        new PartyEventLogHandler().CreateLogEntry(null, party.DocId.Value, PartyEventLogHandler.PartyEventType.GetParty,
          null, party.CVRCPR);
      return party;
    }
  }

  internal static class PartyHandlerUtility
  {
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    /// <summary>
    /// Builds a title from a row of the select lists below. name and the isDistributionList,
    /// isPrivate, isOrganization and protectedAddress flags are read with Get, which throws on
    /// DBNull. GetIfString turns DBNull into an empty string, while GetIf&lt;string&gt; turns it
    /// into null.
    /// </summary>
    internal static string DisplayTitle(DataRow dr)
    {
      return EsdhParty.CreateDisplayTitle(Get<bool>("isDistributionList", dr), Get<bool>("isPrivate", dr),
        Get<string>("name", dr),
        Get<bool>("isOrganization", dr), GetIfString("membershipOrganizationTitle", dr),
        GetIfString("email", dr), GetIfString("role", dr), GetIf<string>("specificPartyName", dr),
        GetIf<string>("specificPartyEmail", dr),
        GetIf<string>("sentByEmailAdress", dr), GetIf<string>("sentByName", dr), Get<bool>("protectedAddress", dr),
        GetIfString("CPRStatusCode", dr), GetIfString("telefax", dr), GetIfString("web", dr),
        GetIfString("contactPerson", dr));
    }

    /// <summary>
    /// A direct cast of the cell, so DBNull throws InvalidCastException. For value types the boxed
    /// type must match T exactly: a bit column read with Get&lt;bool&gt; works, but Get&lt;int&gt;
    /// on a bigint column throws.
    /// </summary>
    internal static T Get<T>(string column, DataRow localDataRow)
    {
      return (T)localDataRow[column];
    }

    internal static string GetIfString(string column, DataRow localDataRow)
    {
      return localDataRow[column] == DBNull.Value ? "" : (string)localDataRow[column];
    }


    /// <summary>
    /// For DBNull this returns defaultValue, which is null for reference and nullable types and
    /// false for bool unless another value is given. GetIf&lt;int?&gt; works on an int cell because
    /// a boxed int unboxes to int?.
    /// </summary>
    internal static T GetIf<T>(string column, DataRow localDataRow, T defaultValue = default)
    {
      return localDataRow[column] == DBNull.Value ? defaultValue : (T)localDataRow[column];
    }



    /// <summary>
    /// User select list with presence data. Online is 1 when the latest Sessions.LastActive for the
    /// user's StaffId falls within the last 15 minutes. A user with no session row gets 0, because
    /// the comparison with null falls to ELSE. It relies on the aliases [user], mbr, org, orgType
    /// and OutOfOfficeSettings.
    /// </summary>
    internal static string userSelectList = @"[user].id docId,
          mbr.id membershipId,
          cast(0 as bit) isOrganization,
          [user].docTitle name,
          org.docTitle organizationTitle,
          CAST(case when [user].docActive <> 0 then 1 else 0 end AS BIT) Active,
          (select trustname from trustCode where trustCode.trustcode=mbr.trustCode) role,
          [user].initials,
          UserEmail eMail,
          orgType.isExternal,
          org.docTitle membershipOrganizationTitle,
          null specificPartyName,
          null specificPartyEmail,
          null sentByEmailAdress,
          null sentByName,
          cast(0 as bit) isDistributionList,
          cast(0 as bit) isPrivate,
          [user].protectedAddress,
          [user].CPRStatusCode,
          OutOfOfficeSettings.Enabled as OutOfOfficeEnabled,
          OutOfOfficeSettings.Message  as OutOfOfficeMessage,
          OutOfOfficeSettings.StartDate as OutOfOfficeStartDate,
          OutOfOfficeSettings.EndDate as OutOfOfficeEndDate,
          CAST(case when (select top 1 LastActive from [Sessions] where Sessions.Staffid=[user].StaffId order by LastActive desc) >= DateAdd(mi, -15, GetDate()) then 1 else 0 end AS BIT) Online,
          UserTelefax telefax,
          UserWebSite web,
          '' contactPerson,
          null AccessRestrictedToUnitId
        ";


    /// <summary>
    /// Organization counterpart of userSelectList, with role as an empty string and Online as null.
    /// Unlike OrganizationSelectList, only contact groups take isPrivate from their top
    /// organization's type; external organizations use orgType.isPrivate.
    /// </summary>
    internal static string organizationSelectList = @"org.id docId,
          null membershipId,
          cast(1 as bit) isOrganization,
          org.docTitle name,
          org.docTitle organizationTitle,
          CAST(case when org.docActive <> 0 then 1 else 0 end AS BIT) Active,
          '' role,
          org.initials,
          org.OrganizationEmail eMail,
          orgType.isExternal,
          null membershipOrganizationTitle,
          null specificPartyName,
          null specificPartyEmail,
          null sentByEmailAdress,
          null sentByName,
          orgType.isContactGroup isDistributionList,
          CASE
            WHEN orgType.isContactGroup = 1
            THEN isnull((SELECT isPrivate FROM GetOrganizationTypeForOrganization(org.organizationTopOrgId)), 0)
            ELSE orgType.isPrivate
          END isPrivate,
          org.protectedAddress,
          org.CPRStatusCode,
          OOOUnit.Enabled OutOfOfficeEnabled,
          OOOUnit.Message OutOfOfficeMessage,
          OOOUnit.StartDate OutOfOfficeStartDate,
          OOOUnit.EndDate OutOfOfficeEndDate,
          null Online,
          org.OrganizationTelefax telefax,
          org.OrganizationWeb web,
          org.OrganizationContactPerson contactPerson,
          org.AccessRestrictedToUnitId
          ";
  }
}
