/*
 * Reads node parties from the database for the party handler. Each list query builds its SQL from
 * shared pieces (the full party select, the where-clause builder and the parameter helpers) and
 * maps the result table through ReadParties or its Id and Access variants. Party lists are cached
 * per transaction under keys that combine node id, the distribution-list flag and the lookup
 * shape, and ClearCache removes all six keys of a node. The file also checks whether a user is
 * only a team member, logs party updates, binds the column parameters an insert or update needs,
 * and turns parties into preview grid rows.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Utility;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using System.Data.SqlClient;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common.Members;
using System.Linq;


namespace PrivaVia.Cabinet.Server.Server {
  public static partial class EsdhPartyHandler {
    /// <summary>
    /// True when the given id matches a UserDetails.userId whose staff member has a running
    /// membership with an active TeamMember trust code and no running membership with an active job
    /// trust code. Running means startDate is now or earlier and endDate is later than now, so an
    /// endDate equal to now already counts as ended.
    /// </summary>
    public static bool IsTeamOnlyMember(int docId) {
      var dbHandler = new DBHandler();

      const string sql = @"
SELECT CAST(1 AS bit)
  FROM [UserDetails]
  JOIN [Membership] ON [UserDetails].StaffId = [Membership].StaffId
  JOIN [TrustCode]  ON [Membership].trustCode = [TrustCode].trustCode
 WHERE [UserDetails].userId = @param1
   AND [TrustCode].trustCategory = 'TeamMember'
   AND [TrustCode].trustActive = 1
   AND [Membership].startDate <= GETDATE()
   AND [Membership].endDate > GETDATE()
   AND NOT EXISTS(SELECT TOP 1 1
                    FROM [Membership]
                    JOIN [TrustCode] ON [Membership].trustCode = [TrustCode].trustCode
                   WHERE [UserDetails].StaffId = [Membership].StaffId
                     AND [TrustCode].trustCategory = 'job'
                     AND [TrustCode].trustActive = 1
                     AND [Membership].startDate <= GETDATE()
                     AND [Membership].endDate > GETDATE()
                 )";

      // The select yields the bit 1 or no row at all, and a missing or null result maps to false.
      bool? result = dbHandler.ExecuteScalarWithTypeCheck<bool>(sql, docId);
      return result != null && result.Value;
    }

    public class CopyDossierNodePartiesResult {
      public bool HasReceivers { get; set; }
    }
    /// <summary>
    /// Delegate shapes for party lookups by dossier node id with the calling user's info, returning
    /// a list, a single party or a party with its id.
    /// </summary>
    public delegate List<EsdhParty> GetPartiesHandler(long dossierNodeId, UserInfo userInfo);
    delegate EsdhParty GetPartyHandler(long dossierNodeId, UserInfo userInfo);
    delegate EsdhPartyWithId GetPartyWithIdHandler(long dossierNodeId, UserInfo userInfo);
    /// <summary>
    /// Shape of a cached party lookup. It is part of the cache key, and ClearCache walks every
    /// value through Enum.GetValues, so a new member is cleared with no further change there.
    /// </summary>
    enum PartyLookupType {
      Id,
      Access,
      Full
    }

    /// <summary>
    /// A party with no type never matches, because a null Type compares unequal to all three
    /// values.
    /// </summary>
    internal static bool IsPersonCcOrHidden(EsdhParty p) {
      return p.Type == PartyType.Person || p.Type == PartyType.CopyTo || p.Type == PartyType.Hidden;
    }
    public enum UpdateDossierNodeAccesAction { UpdateDossierNodeAccess, UpdateDossierNodeAccessHandledByMe }
  
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    private static readonly LazyLocalizeFormatDelegate __ = LazyLocalizedString.New;
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(EsdhPartyHandler));
    private static readonly NodeLock.NodeLockService lockService = new NodeLock.NodeLockService();

    /// <summary>
    /// The transaction cache key of a node's party list: one per node, distribution-list flag and lookup shape.
    /// </summary>
    private static string GetPartiesCacheKey(long? nodeId, bool excludeFromDistributionList, PartyLookupType lookupType) {
      // Example: node 42, excludeFromDistributionList true and lookup Access give
      // EsdhPartyHandler.NodeParties.42.True.Access; a null node id leaves an empty segment, as in
      // EsdhPartyHandler.NodeParties..False.Id.
      return "EsdhPartyHandler.NodeParties." + nodeId + "." + excludeFromDistributionList + "." + lookupType;
    }

    /// <summary>
    /// Drops every cached party list of the node, so the next read inside the transaction goes to the database.
    /// </summary>
    public static void ClearCache(long? nodeId) {
      // Both flag values times the three lookup shapes make six removals; keys that were never
      // cached are passed to RemoveTransactionCacheItem all the same.
      foreach (bool excludeFromDistributionList in new[] { false, true })
        foreach (PartyLookupType lookupType in Enum.GetValues(typeof(PartyLookupType)))
          DBHandler.RemoveTransactionCacheItem(GetPartiesCacheKey(nodeId, excludeFromDistributionList, lookupType));
    }

    /// <summary>
    /// The access flags of the node's parties are read with the parties, so a change of access clears them.
    /// </summary>
    public static void NodeAccessChangedSoClearCache(long nodeId) {
      ClearCache(nodeId);
    }

    private static bool NodePartyExists(long nodeId, HashSet<PartyType> partyTypes) {
      if (partyTypes.Count == 0) return false;
      var dbHandler = new DBHandler();
      var cmd = dbHandler.BuildCommand(@"SELECT TOP 1 1 FROM nodeParty WHERE nodeParty.nodeId = @nodeId AND nodeParty.active = 1 AND nodeParty.partyType IN ("
        + string.Join(", ", partyTypes.Select((t, i) => "@partyType" + i)) + ")");
      cmd.Parameters.AddWithValue("@nodeId", nodeId);
      int n = 0;
      // The numbering has to follow the same order as the Select that wrote the placeholders; both
      // walk the same unchanged HashSet, so @partyTypeN receives the Nth type, stored as its int
      // value.
      foreach (var partyType in partyTypes) cmd.Parameters.AddWithValue("@partyType" + n++, (int)partyType);
      // TOP 1 returns at most one row, so any row means a match.
      return dbHandler.SqlQuery(cmd).Tables[0].Rows.Count > 0;
    }

    /// <summary>
    /// All active parties of the node.
    /// </summary>
    public static List<EsdhParty> GetRelatedParties(long nodeId, UserInfo userInfo, bool excludeFromDistributionList = false) {
      return GetNodeParties(nodeId, userInfo, excludeFromDistributionList);
    }

    public static EsdhParty GetNodeParty(long nodePartyId, UserInfo userInfo) {
      var dbHandler = new DBHandler();
      var cmd = dbHandler.BuildCommand(GetNodePartySQL() + " where nodeParty.id = @nodePartyId");
      cmd.Parameters.AddWithValue("@nodePartyId", nodePartyId);
      AddNodePartySQLParameters(cmd, userInfo);
      return ReadParties(dbHandler.SqlQuery(cmd).Tables[0]).FirstOrDefault();
    }

    /// <summary>
    /// Light lookup of the id, node, docId, name and type columns, with no active filter; null when
    /// the id is unknown.
    /// </summary>
    private static EsdhPartyWithId GetNodePartyWithId(long nodePartyId) {
      var dbHandler = new DBHandler();
      var cmd = dbHandler.BuildCommand("SELECT nodeParty.id, nodeParty.nodeId, nodeParty.docId, nodeParty.name, nodeParty.partyType FROM nodeParty WHERE nodeParty.id = @nodePartyId");
      cmd.Parameters.AddWithValue("@nodePartyId", nodePartyId);
      return ReadPartiesWithId(dbHandler.SqlQuery(cmd).Tables[0]).FirstOrDefault();
    }

    private static string NodePartiesWhere(bool activeOnly, string where, bool excludeFromDistributionList) {
      var sql = " where nodeParty.nodeId = @nodeId";
      if (activeOnly) sql += " and nodeParty.active = 1";
      // Rows that carry a FromDistributionListId are left out.
      if (excludeFromDistributionList) sql += " and nodeParty.FromDistributionListId is NULL";
      // The parentheses keep an OR inside the caller's condition under the node filter, so the
      // condition cannot pull in rows of other nodes.
      if (!string.IsNullOrEmpty(where)) sql += " and (" + where + ")";
      return sql;
    }

    /// <summary>
    /// Binds the caller's named values used by the where text. Enum values go in as their int value
    /// so they compare with integer columns, and null becomes DBNull.Value, because ADO.NET treats
    /// a parameter whose value is null as not supplied. A null dictionary adds nothing.
    /// </summary>
    private static void AddParameters(SqlCommand cmd, Dictionary<string, object> parameters) {
      if (parameters == null) return;
      foreach (var parameter in parameters)
        cmd.Parameters.AddWithValue(parameter.Key, parameter.Value is Enum ? Convert.ToInt32(parameter.Value) : parameter.Value ?? DBNull.Value);
    }

    private static void AddNodePartySQLParameters(SqlCommand cmd, UserInfo userInfo) {
      cmd.Parameters.AddWithValue("@userStaffId", (object)userInfo?.StaffId ?? DBNull.Value);
      cmd.Parameters.AddWithValue("@addressListOwnerTrustCode", TrustCodes.ADDRESSELISTOWNER);
    }

    private static List<EsdhParty> GetNodeParties(long nodeId, bool activeOnly, string where, Dictionary<string, object> parameters, UserInfo userInfo, bool excludeFromDistributionList = false) {
      var dbHandler = new DBHandler();
      var cmd = dbHandler.BuildCommand(GetNodePartySQL() + NodePartiesWhere(activeOnly, where, excludeFromDistributionList) + " order by nodeParty.id");
      cmd.Parameters.AddWithValue("@nodeId", nodeId);
      AddNodePartySQLParameters(cmd, userInfo);
      AddParameters(cmd, parameters);
      return ReadParties(dbHandler.SqlQuery(cmd).Tables[0]);
    }

    /// <summary>
    /// Id-level party rows of the node, always active only. The organization joins stay in even
    /// though none of their columns are selected, so a where text can still filter on org and
    /// organizationType.
    /// </summary>
    private static List<EsdhPartyWithId> GetNodePartiesWithId(long nodeId, string where, Dictionary<string, object> parameters, bool excludeFromDistributionList = false) {
      var dbHandler = new DBHandler();
      var cmd = dbHandler.BuildCommand(@"SELECT nodeParty.id, nodeParty.nodeId, nodeParty.docId, nodeParty.name, nodeParty.partyType
  FROM nodeParty
  LEFT OUTER JOIN organization org ON org.organizationId = nodeParty.docId
  LEFT OUTER JOIN organizationType ON org.organizationType = organizationType.name" + NodePartiesWhere(true, where, excludeFromDistributionList) + " order by nodeParty.id");
      cmd.Parameters.AddWithValue("@nodeId", nodeId);
      AddParameters(cmd, parameters);
      return ReadPartiesWithId(dbHandler.SqlQuery(cmd).Tables[0]);
    }

    /// <summary>
    /// The same rows as the id query plus the three access flags and HasSecurityReadAccess, which
    /// is 1 when either read or write access to the node is set. Example: readAccessToNode 0 and
    /// writeAccessToNode 1 give HasSecurityReadAccess 1.
    /// </summary>
    private static List<EsdhPartyWithAccess> GetNodePartiesWithAccess(long nodeId, string where, Dictionary<string, object> parameters, bool excludeFromDistributionList = false) {
      var dbHandler = new DBHandler();
      var cmd = dbHandler.BuildCommand(@"SELECT nodeParty.id, nodeParty.nodeId, nodeParty.docId, nodeParty.name, nodeParty.partyType,
       nodeParty.readAccessToNode ReadAccessToNode, nodeParty.writeAccessToNode WriteAccessToNode, nodeParty.documentWriteAccess DocumentWriteAccess,
       CAST(CASE WHEN nodeParty.readAccessToNode = 1 OR nodeParty.writeAccessToNode = 1 THEN 1 ELSE 0 END AS bit) HasSecurityReadAccess
  FROM nodeParty
  LEFT OUTER JOIN organization org ON org.organizationId = nodeParty.docId
  LEFT OUTER JOIN organizationType ON org.organizationType = organizationType.name" + NodePartiesWhere(true, where, excludeFromDistributionList) + " order by nodeParty.id");
      cmd.Parameters.AddWithValue("@nodeId", nodeId);
      AddParameters(cmd, parameters);
      return ReadPartiesWithAccess(dbHandler.SqlQuery(cmd).Tables[0]);
    }

    /// <summary>
    /// The select of node parties in the columns ReadParties reads; callers append the where clause.
    /// With dynamicPhoneNumbers the phone numbers come from the party register where the party has them.
    /// </summary>
    private static string GetNodePartySQL(bool dynamicPhoneNumbers = false) {
      // Example: with dynamicPhoneNumbers, an organization phone of '' turns into NULL through
      // nullif and falls back to nodeParty.phone, while a non-empty one is used. Person rows have
      // no joined org, so they keep the stored phone.
      string phone = dynamicPhoneNumbers ? "isnull(nullif(org.OrganizationPhone, ''), nodeParty.phone)" : "nodeParty.phone";
      string mobilePhone = dynamicPhoneNumbers ? "isnull(nullif(org.OrganizationMobilePhone, ''), nodeParty.mobilePhone)" : "nodeParty.mobilePhone";
      // The organization join only matches rows with isOrganization = 1, so for persons every org
      // and organizationType column is NULL and the isnull wrappers turn those flags into 0.
      // authorityId comes from the party's own organization when its type is not external, and
      // from the membership's organization for persons. isUniqueName is 0 as soon as another
      // active doc, other than the party's own, has the same title. The SpecificParty join
      // attaches the SpecificSender or SpecificReceiver row of the same node whose
      // matchesNodeParty points back at this party.
      return @"SELECT nodeParty.id, nodeParty.nodeId, nodeParty.docId, nodeParty.isOrganization, nodeParty.[name],
          isnull(nodeParty.organizationTitle, '') organizationTitle, isnull(nodeParty.[role], '') [role], isnull(nodeParty.organizationType, '') organizationType,
          nodeParty.addressCo, nodeParty.addressRoadName, nodeParty.addressHouseNumber, nodeParty.addressHouseLetter, nodeParty.addressFloor, nodeParty.addressDoor,
          nodeParty.address1, nodeParty.address2, nodeParty.countryCode, nodeParty.postalCode, nodeParty.city, nodeParty.postageGroup,
          " + phone + @" phone, " + mobilePhone + @" mobilePhone, nodeParty.[local], nodeParty.privatePhone, nodeParty.telefax, nodeParty.eMail email,
          org.organizationEmailDomain emaildomain,
          CAST(CASE WHEN org.organizationEmailDomain IS NULL OR org.organizationEmailDomain = '' THEN 0 ELSE 1 END AS bit) emailDomainMatching,
          nodeParty.web, nodeParty.contactPerson, nodeParty.isSender, nodeParty.isReceiver, nodeParty.partyType, nodeParty.dossierRead, nodeParty.status, nodeParty.deadline,
          nodeParty.membershipId, mbr.orgId membershipOrganizationId, (SELECT docTitle FROM organization WHERE organizationId = mbr.orgId) membershipOrganizationTitle,
          nodeParty.dossierReadByUserOrg, SpecificParty.name specificPartyName, SpecificParty.email specificPartyEmail,
          nodeParty.matchesNodeParty, nodeParty.sentByEmailAdress, nodeParty.sentByName, nodeParty.dossierReadDate, nodeParty.addedToInboxDate,
          CAST(isnull((SELECT TOP 1 0 FROM [doc] WHERE [doc].docActive = 1 AND [doc].docTitle = nodeParty.[name] AND [doc].Id <> nodeParty.docId), 1) AS bit) isUniqueName,
          (SELECT docTitle FROM organization WHERE organizationId = org.organizationParentOrgId) parentOrganizationName,
          org.mailServerAccountId, org.mailServerAddress, isnull(org.checkMailBox, CAST(0 AS bit)) checkMailBox, isnull(org.alwaysUseMailBox, CAST(0 AS bit)) alwaysUseMailBox,
          CAST(isnull((SELECT docActive FROM doc WHERE id = nodeParty.docId), 0) AS bit) partyActive,
          isnull(nodeParty.active, CAST(0 AS bit)) nodePartyActive,
          CASE WHEN nodeParty.isOrganization = 1 AND isnull(organizationType.isExternal, 0) = 0 THEN dbo.GetOrganizationPartyAuthorityId(nodeParty.docId)
               WHEN nodeParty.isOrganization = 0 AND mbr.orgId IS NOT NULL THEN dbo.GetOrganizationPartyAuthorityId(mbr.orgId) END authorityId,
          nodeParty.updatedByDocId, nodeParty.updatedByName,
          CAST(isnull((SELECT TOP 1 1 FROM OrganizationDetails child WHERE child.organizationParentOrgId = org.organizationId), 0) AS bit) HasChildrenOrgs,
          CAST(isnull((SELECT TOP 1 1 FROM Membership WHERE Membership.orgId = org.organizationId AND Membership.endDate > GETDATE()), 0) AS bit) HasChildren,
          nodeParty.CVRCPR, nodeParty.CVR_P,
          isnull(organizationType.isExternal, CAST(0 AS bit)) IsExternal, isnull(organizationType.isPrivate, CAST(0 AS bit)) IsPrivateTop,
          isnull(organizationType.isTopOrganizationType, CAST(0 AS bit)) IsTopOrganizationType, isnull(organizationType.isAuthority, CAST(0 AS bit)) IsAuthority,
          isnull(organizationType.isContactGroup, CAST(0 AS bit)) IsDistributionList, isnull(organizationType.isAccessGroup, CAST(0 AS bit)) IsAccessGroup,
          isnull(organizationType.isOperational, CAST(0 AS bit)) IsOperational, isnull(topOrgType.isPrivate, CAST(0 AS bit)) IsPrivate,
          isnull(organizationType.IsTeam, CAST(0 AS bit)) IsTeam, organizationType.IsDecentral,
          nodeParty.readAccessToNode ReadAccessToNode, nodeParty.writeAccessToNode WriteAccessToNode, nodeParty.documentWriteAccess DocumentWriteAccess,
          CAST(CASE WHEN nodeParty.readAccessToNode = 1 OR nodeParty.writeAccessToNode = 1 THEN 1 ELSE 0 END AS bit) HasSecurityReadAccess,
          nodeParty.FromDistributionListId, org.synchronizationKey, org.DocReplacedByDocId, org.DocSearchId, org.organizationTopOrgId TopPartyId,
          nodeParty.dossierReadDate DossierSeenDate, nodeParty.DossierPartyTypeId,
          NULL OutOfOfficeId, NULL OutOfOfficeEnabled, NULL OutOfOfficeMessage, NULL OutOfOfficeStartDate, NULL OutOfOfficeEndDate, NULL OutOfOfficeSeenDate,
          org.LastUpdatedFromCPR, org.LastUpdatedFromCPRAbonnement, nodeParty.ProtectedAddress, org.CPRStatusCode, org.initials Initials,
          CAST(isnull((SELECT TOP 1 1 FROM CPRSubscribers subscriber WHERE subscriber.DocId = nodeParty.docId), 0) AS bit) CPRSubscriber,
          org.ExternalInfoEmailAddress, NULL Online, org.NoUnreadSync, nodeParty.IsExtraEmail, org.AccessRestrictedToUnitId,
          (SELECT docTitle FROM doc WHERE id = org.AccessRestrictedToUnitId) AccessRestrictedToUnitName,
          NULL UserJobTitle,
          (SELECT TrustName FROM TrustCode WHERE TrustCode = mbr.trustCode) TrustName,
          CAST(CASE WHEN nodeParty.isOrganization = 1 AND EXISTS(SELECT TOP 1 1 FROM Membership WHERE orgId = org.organizationTopOrgId AND trustCode = @addressListOwnerTrustCode AND Membership.StaffId = @userStaffId) THEN 1 ELSE 0 END AS bit) isPrivateForMe
        FROM nodeParty
        LEFT OUTER JOIN organization org ON nodeParty.isOrganization = 1 AND org.organizationId = nodeParty.docId
        LEFT OUTER JOIN organizationType ON org.organizationType = organizationType.name
        LEFT OUTER JOIN membership mbr ON mbr.Id = nodeParty.membershipId
        OUTER APPLY (SELECT * FROM GetOrganizationTypeForOrganization(isnull(org.organizationTopOrgId, mbr.orgId))) topOrgType
        LEFT OUTER JOIN nodeParty SpecificParty ON SpecificParty.nodeId = nodeParty.nodeId AND SpecificParty.matchesNodeParty = nodeParty.id
          AND SpecificParty.partyType IN (" + (int)PartyType.SpecificSender + ", " + (int)PartyType.SpecificReceiver + @")
";
    }

    /// <summary>
    /// Logs the update of a node party on its node; oldParty is the row as it stood before.
    /// </summary>
    private static void WriteNodePartyUpdatedToLog(long nodeId, EsdhParty party, EsdhParty oldParty, UserInfo userInfo) {
      // A party without its own NodeId takes the given node, so the log entry names a node; this
      // writes into the caller's party object.
      party.NodeId = party.NodeId ?? nodeId;
      LogDB.WriteNodePartyUpdated(userInfo, party);
    }

    /// <summary>
    /// The parameters of the nodeParty columns that the insert and the update both write; @Id, @nodeId, the
    /// active period and the access flags are added by the caller.
    /// </summary>
    private static void BuildSqlParameterForInsertUpdate(SqlCommand cmd, EsdhParty party, bool isUpdate) {
      // V maps null to DBNull.Value, because a parameter whose value is null counts as not
      // supplied.
      object V(object value) => value ?? DBNull.Value;
      cmd.Parameters.AddWithValue("@name", V(party.Name));
      cmd.Parameters.AddWithValue("@docId", V(party.DocId));
      cmd.Parameters.AddWithValue("@isOrganization", party.IsOrganization);
      cmd.Parameters.AddWithValue("@organizationTitle", V(party.OrganizationTitle));
      cmd.Parameters.AddWithValue("@organizationType", V(party.OrganizationType));
      cmd.Parameters.AddWithValue("@role", V(party.Role));
      cmd.Parameters.AddWithValue("@addressCo", V(party.AddressCo));
      cmd.Parameters.AddWithValue("@addressRoadName", V(party.AddressRoadName));
      cmd.Parameters.AddWithValue("@addressHouseNumber", V(party.AddressHouseNumber));
      cmd.Parameters.AddWithValue("@addressHouseLetter", V(party.AddressHouseLetter));
      cmd.Parameters.AddWithValue("@addressFloor", V(party.AddressFloor));
      cmd.Parameters.AddWithValue("@addressDoor", V(party.AddressDoor));
      cmd.Parameters.AddWithValue("@address1", V(party.Address1));
      cmd.Parameters.AddWithValue("@address2", V(party.Address2));
      cmd.Parameters.AddWithValue("@countryCode", V(party.CountryCode));
      cmd.Parameters.AddWithValue("@postalCode", V(party.PostalCode));
      cmd.Parameters.AddWithValue("@city", V(party.City));
      cmd.Parameters.AddWithValue("@postageGroup", V(party.PostageGroup));
      cmd.Parameters.AddWithValue("@phone", V(party.Phone));
      cmd.Parameters.AddWithValue("@mobilePhone", V(party.MobilePhone));
      cmd.Parameters.AddWithValue("@local", V(party.Local));
      cmd.Parameters.AddWithValue("@privatePhone", V(party.PrivatePhone));
      cmd.Parameters.AddWithValue("@telefax", V(party.Telefax));
      cmd.Parameters.AddWithValue("@eMail", V(party.EMail));
      cmd.Parameters.AddWithValue("@web", V(party.Web));
      cmd.Parameters.AddWithValue("@contactPerson", V(party.ContactPerson));
      cmd.Parameters.AddWithValue("@isSender", party.IsSender);
      cmd.Parameters.AddWithValue("@isReceiver", party.IsReceiver);
      // Type and Status are nullable enums: stored as their int value, or as NULL when unset.
      cmd.Parameters.AddWithValue("@partyType", party.Type.HasValue ? (object)(int)party.Type.Value : DBNull.Value);
      cmd.Parameters.AddWithValue("@dossierRead", V(party.DossierRead));
      cmd.Parameters.AddWithValue("@status", party.Status.HasValue ? (object)(int)party.Status.Value : DBNull.Value);
      cmd.Parameters.AddWithValue("@deadline", V(party.Deadline));
      cmd.Parameters.AddWithValue("@membershipId", V(party.MembershipId));
      cmd.Parameters.AddWithValue("@dossierReadByUserOrg", V(party.DossierReadByUserOrg));
      cmd.Parameters.AddWithValue("@matchesNodeParty", V(party.MatchesNodeParty));
      cmd.Parameters.AddWithValue("@sentByEmailAdress", V(party.SentByEmailAdress));
      cmd.Parameters.AddWithValue("@sentByName", V(party.SentByName));
      cmd.Parameters.AddWithValue("@dossierReadDate", V(party.DossierReadDate));
      cmd.Parameters.AddWithValue("@addedToInboxDate", V(party.AddedToInboxDate));
      cmd.Parameters.AddWithValue("@updatedByDocId", V(party.UpdatedByDocId));
      cmd.Parameters.AddWithValue("@updatedByName", V(party.UpdatedByName));
      cmd.Parameters.AddWithValue("@CVRCPR", V(party.CVRCPR));
      cmd.Parameters.AddWithValue("@CVR_P", V(party.CVR_P));
      cmd.Parameters.AddWithValue("@FromDistributionListId", V(party.FromDistributionListId));
      cmd.Parameters.AddWithValue("@DossierPartyTypeId", V(party.DossierPartyTypeId));
      cmd.Parameters.AddWithValue("@ProtectedAddress", party.ProtectedAddress);
      // @IsExtraEmail is bound only for inserts, so the update command must not refer to it.
      if (!isUpdate) cmd.Parameters.AddWithValue("@IsExtraEmail", party.IsExtraEmail);
    }

    /// <summary>
    /// The node's active parties as preview grid rows, each typed with its localized relation
    /// name; parties not yet stored (no id) are left out.
    /// </summary>
    public static List<PrivaVia.Product.F2.Common.Party.RelatedPartiesGridItemDTO> GetRelatedPartiesPreviewGridItems(long nodeId) {
      // The user is resolved from the container's current-user service, so this method depends on
      // a current user context instead of taking one as a parameter.
      var userInfo = PrivaVia.Castle.ObjectContainer.Instance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>().Context.CurrentUserInfo;
      // The localized type name comes from EnumLocalizer; a party without a type gets an empty
      // string.
      return GetRelatedParties(nodeId, userInfo)
        .Where(p => p.Id.HasValue)
        .Select(p => new PrivaVia.Product.F2.Common.Party.RelatedPartiesGridItemDTO(p, p.Type.HasValue ? EnumLocalizer.GetEnumDescription(p.Type.Value, true) : ""))
        .ToList();
    }
}
}
