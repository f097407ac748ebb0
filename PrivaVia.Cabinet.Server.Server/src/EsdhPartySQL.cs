/*
 * Builds the column list of a party SELECT, for either a user row or an organization row. The
 * overloads of EsdhPartySQL all funnel into their IEnumerable forms, which append caller columns
 * to the fixed lists held by EsdhPartyRawSQL. Neither fixed list has a SELECT keyword or a FROM
 * clause, so the surrounding query must supply the aliases they reference ([user], mbr, org,
 * orgType, toporgType, OutOfOfficeSettings, OOOUnit) and bind @staffId, or the SQL will not run.
 * Columns that do not apply to one kind of party are filled with null, empty strings or constant
 * bits, so user and organization rows largely carry the same aliases.
 */
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Linq;
using PrivaVia.Cabinet.Server.Server.Members;
using System.Collections.Generic;
using System.Linq;
using System;
namespace PrivaVia.Cabinet.Server.Server {
  /// <summary>
  /// Each pair of overloads only adapts its argument and forwards it, so changing the joining rule
  /// means touching just the two IEnumerable methods.
  /// </summary>
  public static class EsdhPartySQL {
    public static string SelectUser() {
      // An empty array adds nothing, so this returns DefaultSelectUserSQL exactly as built.
      return SelectUser(Array.Empty<string>());
    }

    public static string SelectUser(string extraColumn) {
      // AsSingleton turns the one column into a sequence, so SelectUser("x.foo") gives the base
      // SQL followed by ",\nx.foo".
      return SelectUser(extraColumn.AsSingleton());
    }

    /// <summary>
    /// Adds each extra column behind ",\n", joined to the base list. An empty sequence returns the
    /// base SQL unchanged.
    /// </summary>
    public static string SelectUser(IEnumerable<string> extraColumns) {
      // Each column text is inserted verbatim, with no quoting or checking. For example, extra
      // columns "a" and "b" give base + ",\na,\nb". A null sequence makes Select throw
      // ArgumentNullException.
      return EsdhPartyRawSQL.DefaultSelectUserSQL + string.Concat(extraColumns.Select(c => ",\n" + c));
    }

    public static string SelectOrganization() {
      // With no extra columns the result is DefaultSelectOrganizationSQL unchanged.
      return SelectOrganization(Array.Empty<string>());
    }

    public static string SelectOrganization(string extraColumn) {
      // Same single-column wrapping as the user overload, so one extra column yields base + ",\n"
      // + column.
      return SelectOrganization(extraColumn.AsSingleton());
    }

    public static string SelectOrganization(IEnumerable<string> extraColumns) {
      // The base organization list ends with "null TrustName" and no trailing comma, so the ",\n"
      // prefix on every extra column is what keeps the list valid.
      return EsdhPartyRawSQL.DefaultSelectOrganizationSQL + string.Concat(extraColumns.Select(c => ",\n" + c));
    }
  }

  /// <summary>
  /// The fixed lists are properties, not constants, because they splice in text from other members.
  /// Each read rebuilds the whole string.
  /// </summary>
  public static class EsdhPartyRawSQL {
    public static string DefaultSelectUserSQL {
      get {
        // The user row takes docId and name from [user] and its organization from org. role and
        // TrustName both look up the trust name for the membership's trust code. isUniqueName is 1
        // when no other active doc shares the title: the subquery returns 0 if such a doc exists,
        // and isnull turns "no row" into 1. So two active docs titled "Finance" both get 0. Online
        // is 1 when the user's latest session was active within the last 15 minutes. IsDecentral
        // is 1 when the staff member holds a decentral trust code on a membership whose date range
        // contains the current time.
        return @"null id,
          null nodeId,
          [user].id docId,
          cast(0 as bit) isOrganization,
          [user].docTitle name,
          org.docTitle organizationTitle,
          (select trustname from trustCode where trustCode.trustcode=mbr.trustCode) role,
          org.organizationType,
          UserAddressCo addressCo,
          UserAddressRoadName addressRoadName,
          UserAddressHouseNumber addressHouseNumber,
          UserAddressHouseLetter addressHouseLetter,
          UserAddressFloor addressFloor,
          UserAddressDoor addressDoor,
          UserAddress1 address1,
          UserAddress2 address2,
          UserCountryCode countryCode,
          UserPostalCode postalCode,
          UserCity city,
          UserWorkPhone phone,
          UserMobilePhone mobilePhone,
          UserWorkLocal local,
          UserPrivatePhone privatePhone,
          UserTelefax telefax,
          UserEmail eMail,
          UserJobTitle,
          null emailDomain,
          CAST(0 AS BIT) emailDomainMatching,
          UserWebSite web,
          '' contactPerson,
          cast(0 as bit) isSender,
          cast(0 as bit) isReceiver,
          null partyType,
          null dossierRead,
          null status,
          null deadline,
          mbr.id membershipId,
          org.docTitle membershipOrganizationTitle,
          org.Id membershipOrganizationId,
          null dossierReadByUserOrg,
          null specificPartyName,
          null specificPartyEmail,
          null matchesNodeParty,
          null sentByEmailAdress,
          null sentByName,
          null dossierReadDate, 
          null addedToInboxDate, 
          CAST(isnull((select top 1 0 from [doc] where [doc].docActive=1 and [doc].doctitle = [user].docTitle and [doc].Id <> [user].userid), 1)
                 AS BIT) as isUniqueName,
          org.docTitle parentOrganizationName,
          [user].mailServerAccountId,
          [user].mailServerAddress,
          [user].checkMailBox,
          [user].alwaysUseMailBox,
          [user].docActiveTo,
          CAST(case when " + EsdhPartyHandler.ActiveCondition("[user]") + @" then 1 else 0 end AS BIT) AS partyActive,
          cast(0 as bit) nodePartyActive,
          dbo.GetOrganizationPartyAuthorityId(org.id) authorityId,
          null updatedByDocId,
          null updatedByName,
          cast(0 as bit) HasChildrenOrgs,
          cast(0 as bit) HasChildren,
          [user].userCpr as CVRCPR,
          '' CVR_P,
          '' postageGroup,
          cast(0 as bit) IsExternal,
          cast(0 as bit) IsPrivateTop,
          cast(0 as bit) IsTopOrganizationType,
          cast(0 as bit) IsAuthority,
          cast(0 as bit) IsDistributionList,
          cast(0 as bit) IsAccessGroup,
          cast(0 as bit) IsPrivate,
          cast(0 as bit) IsTeam,
          cast(0 as bit) IsOperational,
          cast(0 as bit) readAccessToNode,
          cast(0 as bit) writeAccessToNode,
          cast(0 as bit) DocumentWriteAccess,
          cast(1 as bit) HasSecurityReadAccess,
          null FromDistributionListId,
          null synchronizationKey,
          [user].DocReplacedByDocId,
          [user].DocSearchId,
          null TopPartyId,
          null DossierSeenDate,
          null DossierPartyTypeId,
          OutOfOfficeSettings.Id as OutOfOfficeId,
          OutOfOfficeSettings.Enabled as OutOfOfficeEnabled,
          OutOfOfficeSettings.Message  as OutOfOfficeMessage,
          OutOfOfficeSettings.StartDate as OutOfOfficeStartDate,
          OutOfOfficeSettings.EndDate as OutOfOfficeEndDate,
          (select SeenDate from OutOfOfficeSeen where SeenByStaffId=@staffId and OutOfOfficeSettingsId=OutOfOfficeSettings.Id) as OutOfOfficeSeenDate,
          [user].lastUpdatedFromCPR,
          [user].lastUpdatedFromCPRAbonnement,
          [user].protectedAddress,
          [user].CPRStatusCode,
          [user].initials,
          cast( isnull((SELECT  top 1 1 
                   FROM 
                     CPRSubscribers subscriber 
                   WHERE 
                     subscriber.DocId = org.id), 0) as bit) CPRSubscriber,
          null ExternalInfoEmailAddress,
          cast(case when (select top 1 LastActive from [Sessions] where Sessions.Staffid=[user].StaffId order by LastActive desc) >= DateAdd(mi, -15, GetDate()) then 1 else 0 end as bit) Online,
          null noUnreadSync,
          null IsExtraEmail,
          null AccessRestrictedToUnitId,
          null AccessRestrictedToUnitName,
          cast( CASE WHEN EXISTS 
            (select * 
            from Membership 
            join TrustCode ON Membership.trustCode = TrustCode.trustCode
            where isDecentral = 1 AND endDate > GETDATE() AND startDate < GETDATE() AND Membership.StaffId = [user].StaffId)
          THEN 1 ELSE 0 END as bit) IsDecentral,
          (select trustname from trustCode where trustCode.trustcode=mbr.trustCode) TrustName
";
      }
    }

    /// <summary>
    /// Built fresh on each read because it splices in EsdhPartyHandler.ActiveCondition("org") and
    /// MembershipEsdhApi.GetAdminTrustCodeString().
    /// </summary>
    public static string DefaultSelectOrganizationSQL {
      get {
        // authorityId is null for external organization types; any other unit gets its authority
        // from dbo.GetOrganizationPartyAuthorityId. emailDomainMatching is 1 only when
        // organizationEmailDomain is neither null nor empty. HasChildrenOrgs is 1 when some
        // OrganizationDetails row names this organization as its parent. HasChildren is 1 when a
        // membership in the organization has not yet ended and its trust code is outside the admin
        // trust codes. That text follows NOT IN directly, so it has to be a parenthesised SQL
        // list. isPrivateTop comes from orgType, while isPrivate comes from toporgType. Online is
        // always null for organizations.
        return @"null id,
          null nodeId,
          org.id docId,
          cast(1 as bit) isOrganization,
          org.docTitle name,
          org.docTitle organizationTitle,
          '' role,
          org.organizationType,
          org.OrganizationAddressCo addressCo,
          org.OrganizationAddressRoadName addressRoadName,
          org.OrganizationAddressHouseNumber addressHouseNumber,
          org.OrganizationAddressHouseLetter addressHouseLetter,
          org.OrganizationAddressFloor addressFloor,
          org.OrganizationAddressDoor addressDoor,
          org.OrganizationAddress1 address1,
          org.OrganizationAddress2 address2,
          org.OrganizationCountryCode countryCode,
          org.OrganizationPostalCode postalCode,
          org.OrganizationCity city,
          org.OrganizationPhone phone,
          org.OrganizationMobilePhone mobilePhone,
          org.OrganizationLocal local,
          '' privatePhone,
          org.OrganizationTelefax telefax,
          org.OrganizationEmail eMail,
          null UserJobTitle,
          org.organizationEmailDomain emailDomain,
          CAST(CASE WHEN org.organizationEmailDomain IS NULL OR org.organizationEmailDomain = '' THEN 0 ELSE 1 END AS BIT) emailDomainMatching,
          org.OrganizationWeb web,
          org.OrganizationContactPerson contactPerson,
          null isSender,
          null isReceiver,
          null partyType,
          null dossierRead,
          null status,
          null deadline,
          null membershipId,
          null membershipOrganizationTitle,
          null membershipOrganizationId,
          null dossierReadByUserOrg,
          null specificPartyName,
          null specificPartyEmail,
          null matchesNodeParty,
          null sentByEmailAdress,
          null sentByName,
          null dossierReadDate,
          null addedToInboxDate,
          CAST(isnull((select top 1 0 from [doc] where [doc].docActive=1 and [doc].doctitle = org.docTitle and [doc].Id <> org.organizationid), 1)
                 AS BIT) as isUniqueName,
          (select doctitle from organization where organizationid = org.organizationparentOrgId) as parentOrganizationName,
          org.mailServerAccountId,
          org.mailServerAddress,
          org.checkMailBox,
          org.alwaysUseMailBox,
          org.docActiveTo,
          CAST(case when " + EsdhPartyHandler.ActiveCondition("org") + @" then 1 else 0 end AS BIT) AS partyActive,
          cast(0 as bit)nodePartyActive,
          CASE WHEN orgType.isExternal = 1 THEN NULL -- eksternal parties doesn't belong to an authority
               ELSE dbo.GetOrganizationPartyAuthorityId(org.id)           -- a unit - get the topmost 'authority' ancestor
          END authorityId,
          null updatedByDocId,
          null updatedByName,
          cast( isnull((SELECT  top 1 1 
                   FROM 
                     OrganizationDetails child 
                   WHERE 
                     child.organizationParentOrgId = org.organizationId), 0) as bit) HasChildrenOrgs,
           cast( isnull((SELECT top 1 1
                    FROM
                      Membership
                    WHERE 
                      membership.orgId = org.organizationId AND 
                      Membership.endDate > GETDATE() AND 
                      Membership.TrustCode NOT IN " + MembershipEsdhApi.GetAdminTrustCodeString() + @"), 0) as bit) HasChildren,
          org.organizationCvrNumber CVRCPR,
          org.organizationCvr_PNumber CVR_P,
          org.organizationPostageGroup postageGroup,
          orgType.isExternal,
          orgType.isPrivate isPrivateTop,
          orgType.isTopOrganizationType,
          orgType.isAuthority,          
          orgType.isContactGroup isDistributionList,
          orgType.isAccessGroup,
          orgType.isOperational,
          toporgType.isPrivate,
          orgType.IsTeam,
          cast(0 as bit) readAccessToNode,
          cast(0 as bit) writeAccessToNode,
          cast(0 as bit) DocumentWriteAccess,
          cast(1 as bit) HasSecurityReadAccess,
          null FromDistributionListId,
          [org].synchronizationKey,
          [org].DocReplacedByDocId,
          [org].DocSearchId,
          [org].organizationTopOrgId TopPartyId,
          null DossierSeenDate,
          null DossierPartyTypeId,
          OOOUnit.Id OutOfOfficeId,
          OOOUnit.Enabled OutOfOfficeEnabled,
          OOOUnit.Message OutOfOfficeMessage,
          OOOUnit.StartDate OutOfOfficeStartDate,
          OOOUnit.EndDate OutOfOfficeEndDate,
          (select SeenDate from OutOfOfficeSeen where SeenByStaffId = @staffId and OutOfOfficeSettingsId = OOOUnit.Id) as OutOfOfficeSeenDate,
          org.LastUpdatedFromCPR,
          org.LastUpdatedFromCPRAbonnement,
          org.ProtectedAddress,
          org.CPRStatusCode,
          org.initials,
          cast( isnull((SELECT  top 1 1 
                   FROM 
                     CPRSubscribers subscriber 
                   WHERE 
                     subscriber.DocId = org.id), 0) as bit) CPRSubscriber,
          org.ExternalInfoEmailAddress,
          null Online,
          org.NoUnreadSync,
          null IsExtraEmail,
          org.AccessRestrictedToUnitId,
          (select doctitle from doc where id=org.AccessRestrictedToUnitId) as AccessRestrictedToUnitName,
          orgType.IsDecentral,
          null TrustName";
      }
    }

    /// <summary>
    /// A separate fragment that neither default list includes; a caller can pass it as an extra
    /// column. It starts with a newline and has no leading comma, which fits the ",\n" prefix that
    /// the IEnumerable overloads add.
    /// </summary>
    public static string IsPrivateForMeSQL {
      get {
        // When the top organization's type is private, the value is 1 only if @staffId holds a
        // membership in that top organization with trust code @addressListOwnerTrustCode,
        // otherwise 0. A non-private top type always gives 0. The query must bind both parameters
        // and join the org and toporgType aliases. The column name comes from
        // DBColumns.IsPrivateForMe.
        return @"
      CASE WHEN toporgType.isPrivate = 1 
      THEN 
			  ISNULL(
				  (SELECT TOP 1 CAST(1 AS BIT) 
				  FROM Membership 
				  WHERE 
					  orgId = org.OrganizationTopOrgId 
					  AND trustcode = @addressListOwnerTrustCode 
					  AND StaffId = @staffId), 
				  CAST(0 AS BIT))
      ELSE CAST(0 AS BIT)
      END AS " + DBColumns.IsPrivateForMe;
      }
    }
  }
}
