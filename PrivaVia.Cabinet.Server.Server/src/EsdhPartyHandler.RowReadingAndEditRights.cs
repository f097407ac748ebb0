/*
 * Turns party rows read from the database into party objects, and decides whether a user may edit
 * or create parties under an organization. The three Read methods each walk a DataTable and build
 * a different projection of a party. ReadParties also runs every party through
 * PatchPartyProperties before returning it. CanUserEditParties calls CanUserEditParty for each id.
 * CanUserEditParty starts from CanEdit and then adds rules based on the party's kind. CanEdit
 * combines user privileges with app settings that open external parties to everyone, and those
 * settings are checked with short SQL queries over an organization's path.
 */
namespace PrivaVia.Cabinet.Server.Server
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using PrivaVia.CPR;
    using PrivaVia.Database;
    using PrivaVia.ErrorHandling;
    using PrivaVia.Log;
    using PrivaVia.Utility;

    public static partial class EsdhPartyHandler
    {
        /// <summary>
        /// Builds one EsdhParty per row, in row order; an empty table gives an empty list. Columns
        /// read without a Columns.Contains guard must exist in every result set passed here, or the
        /// DataRow indexer throws. The guarded columns further down may be absent, and they then
        /// get a default.
        /// </summary>
        private static List<PrivaVia.Product.F2.Common.EsdhParty> ReadParties(System.Data.DataTable dt)
        {
            var parties = new List<PrivaVia.Product.F2.Common.EsdhParty>();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                // Unboxing needs the exact stored type, so id and nodeId must come back as bigint
                // and docId as int; a boxed int cast to long throws InvalidCastException.
                long? id = row["id"] == System.DBNull.Value ? (long?)null : (long)row["id"];
                long? nodeId = row["nodeId"] == System.DBNull.Value ? (long?)null : (long)row["nodeId"];
                int? docId = row["docId"] == System.DBNull.Value ? (int?)null : (int)row["docId"];
                // isOrganization, name, organizationTitle and organizationType are cast with no
                // DBNull check, so a NULL in any of them makes the cast throw and stops the whole
                // read.
                bool isOrganization = (bool)row["isOrganization"];
                string name = (string)row["name"];
                string organizationTitle = (string)row["organizationTitle"];
                // Role and the address and phone text columns map DBNull to an empty string.
                // Columns such as emaildomain, specificPartyName and the mail server fields map
                // DBNull to null instead, so callers must expect both conventions.
                string _RoleName = (string)(row["role"] == System.DBNull.Value ? "" : row["role"]);
                string organizationType = (string)row["organizationType"];

                var _addressCo = (string)(row["addressCo"] == System.DBNull.Value ? "" : row["addressCo"]);
                var _addressRoadName = (string)(row["addressRoadName"] == System.DBNull.Value ? "" : row["addressRoadName"]);
                var _addressHouseNumber = (string)(row["addressHouseNumber"] == System.DBNull.Value ? "" : row["addressHouseNumber"]);
                var _addressHouseLetter = (string)(row["addressHouseLetter"] == System.DBNull.Value ? "" : row["addressHouseLetter"]);
                var _addressFloor = (string)(row["addressFloor"] == System.DBNull.Value ? "" : row["addressFloor"]);
                var _addressDoor = (string)(row["addressDoor"] == System.DBNull.Value ? "" : row["addressDoor"]);
                var _address1 = (string)(row["address1"] == System.DBNull.Value ? "" : row["address1"]);
                var _address2 = (string)(row["address2"] == System.DBNull.Value ? "" : row["address2"]);
                var _countryCode = (string)(row["countryCode"] == System.DBNull.Value ? "" : row["countryCode"]);
                var _postalCode = (string)(row["postalCode"] == System.DBNull.Value ? "" : row["postalCode"]);
                var _city = (string)(row["city"] == System.DBNull.Value ? "" : row["city"]);
                var _phone = (string)(row["phone"] == System.DBNull.Value ? "" : row["phone"]);
                var _mobilePhone = (string)(row["mobilePhone"] == System.DBNull.Value ? "" : row["mobilePhone"]);
                var _local = (string)(row["local"] == System.DBNull.Value ? "" : row["local"]);
                var _privatePhone = (string)(row["privatePhone"] == System.DBNull.Value ? "" : row["privatePhone"]);
                var _telefax = (string)(row["telefax"] == System.DBNull.Value ? "" : row["telefax"]);
                var _email = (string)(row["email"] == System.DBNull.Value ? "" : row["email"]);
                var _emaildomain = (string)(row["emaildomain"] == System.DBNull.Value ? null : row["emaildomain"]);
                // Like the other plain bool casts below, emailDomainMatching must never be NULL,
                // because unboxing DBNull to bool throws.
                var _emaildomainMatching = (bool)row["emailDomainMatching"];
                var _web = (string)(row["web"] == System.DBNull.Value ? "" : row["web"]);
                var _contactPerson = (string)(row["contactPerson"] == System.DBNull.Value ? "" : row["contactPerson"]);
                // isSender and isReceiver treat DBNull as false, so "not set" and "false" look the
                // same to callers.
                var _isSender = (row["isSender"] != System.DBNull.Value && (bool)row["isSender"]);
                var _isReceiver = (row["isReceiver"] != System.DBNull.Value && (bool)row["isReceiver"]);
                // The stored integer is cast straight to PartyType, so a value with no matching
                // enum member still passes through unchanged. DBNull gives a null PartyType.
                var _partyType = row["partyType"] != System.DBNull.Value ? (PrivaVia.Product.F2.Common.PartyType?)(int)row["partyType"] : null;
                var _dossierRead = (bool?)(row["dossierRead"] == System.DBNull.Value ? null : row["dossierRead"]);
                var _status = row["status"] != System.DBNull.Value ? (PrivaVia.Product.F2.Common.DossierStatusTypes?)(int)row["status"] : null;
                var _deadline = (DateTime?)(row["deadline"] == System.DBNull.Value ? null : row["deadline"]);
                var _membershipId = (int?)(row["membershipId"] == System.DBNull.Value ? null : row["membershipId"]);
                var _membershipOrganizationTitle = row["membershipOrganizationTitle"] == System.DBNull.Value ? "" : (string)row["membershipOrganizationTitle"];
                // The boxed value must be an int for this unboxing to int? to succeed.
                var _membershipOrganizationId = row["membershipOrganizationId"] != System.DBNull.Value ? (int?)row["membershipOrganizationId"] : null;
                bool? _dossierReadByUserOrg = (bool?)(row["dossierReadByUserOrg"] == System.DBNull.Value ? null : row["dossierReadByUserOrg"]);
                var _specificPartyName = (string)(row["specificPartyName"] == System.DBNull.Value ? null : row["specificPartyName"]);
                var _specificPartyEmail = (string)(row["specificPartyEmail"] == System.DBNull.Value ? null : row["specificPartyEmail"]);
                var _matchesNodeParty = (long?)(row["matchesNodeParty"] == System.DBNull.Value ? null : row["matchesNodeParty"]);
                var _sentByEmailAdress = (string)(row["sentByEmailAdress"] == System.DBNull.Value ? null : row["sentByEmailAdress"]);
                var _sentByName = (string)(row["sentByName"] == System.DBNull.Value ? null : row["sentByName"]);
                var _dossierReadDate = (DateTime?)(row["dossierReadDate"] == System.DBNull.Value ? null : row["dossierReadDate"]);
                var _addedToInboxDate = (DateTime?)(row["addedToInboxDate"] == System.DBNull.Value ? null : row["addedToInboxDate"]);
                var _isUniqueName = (bool)row["isUniqueName"];
                var _parentOrganizationName = (string)(row["parentOrganizationName"] == Convert.DBNull ? null : row["parentOrganizationName"]);
                var _mailServerAccountId = (string)(row["mailServerAccountId"] == Convert.DBNull ? null : row["mailServerAccountId"]);
                var _mailServerAddress = (string)(row["mailServerAddress"] == Convert.DBNull ? null : row["mailServerAddress"]);
                var _checkMailBox = (bool)row["checkMailBox"];
                var _alwaysUseMailBox = (bool)row["alwaysUseMailBox"];
                var _partyActive = (bool)row["partyActive"];
                var _nodePartyActive = (bool)row["nodePartyActive"];
                var _updatedByDocId = (int?)(row["updatedByDocId"] == Convert.DBNull ? null : row["updatedByDocId"]);
                var _updatedByName = (string)(row["updatedByName"] == Convert.DBNull ? null : row["updatedByName"]);
                var _HasChildrenOrgs = (bool)row["HasChildrenOrgs"];
                var _HasChildren = (bool)row["HasChildren"];
                var _CVRCPR = (string)(row["CVRCPR"] == System.DBNull.Value ? "" : row["CVRCPR"]);
                int? _authorityId = (int?)(row["authorityId"] == System.DBNull.Value ? null : row["authorityId"]);
                // The CVR value is read from the column named CVR_P, not from a column named CVR.
                var _CVR = (string)(row["CVR_P"] == System.DBNull.Value ? null : row["CVR_P"]);
                var _postageGroup = (string)(row["postageGroup"] == System.DBNull.Value ? null : row["postageGroup"]);
                var _IsExternal = (bool)row["IsExternal"];
                var _IsPrivate = (bool)row["IsPrivate"];
                // IsPrivateForMe is optional: it is false both when the result set has no such
                // column and when the value is DBNull.
                var _IsPrivateForMe = row.Table.Columns.Contains(DBColumns.IsPrivateForMe) && row[DBColumns.IsPrivateForMe] != DBNull.Value ? (bool)row[DBColumns.IsPrivateForMe] : false;
                var _IsTopOrganizationType = (bool)row["IsTopOrganizationType"];
                var _IsAuthority = (bool)row["IsAuthority"];
                var _IsDistributionList = (bool)row["IsDistributionList"];
                var _IsAccessGroup = (bool)row["IsAccessGroup"];
                var _IsPrivateTop = (bool)row["IsPrivateTop"];
                var _IsTeam = (bool)row["IsTeam"];
                var _IsOperational = (bool)row["IsOperational"];
                var _ReadAccessToNode = (bool)row["ReadAccessToNode"];
                var _WriteAccessToNode = (bool)row["WriteAccessToNode"];
                var _DocumentWriteAccess = (bool)row["DocumentWriteAccess"];
                var _HasSecurityReadAccess = (bool)row["HasSecurityReadAccess"];
                var _FromDistributionListId = (int?)(row["FromDistributionListId"] == System.DBNull.Value ? null : row["FromDistributionListId"]);
                // The as operator turns DBNull, or any non-string value, into null without
                // throwing.
                string synchronizationKey = row["synchronizationKey"] as string;
                var _DocReplacedByDocId = (int?)(row["DocReplacedByDocId"] == System.DBNull.Value ? null : row["DocReplacedByDocId"]);
                var _DocSearchId = (int?)(row["DocSearchId"] == System.DBNull.Value ? null : row["DocSearchId"]);
                var _TopPartyId = (int?)(row["TopPartyId"] == System.DBNull.Value ? null : row["TopPartyId"]);
                var _DossierSeenDate = (DateTime?)(row["DossierSeenDate"] == System.DBNull.Value ? null : row["DossierSeenDate"]);
                var _DossierPartyTypeId = (int?)(row["DossierPartyTypeId"] == System.DBNull.Value ? null : row["DossierPartyTypeId"]);
                // From here on, columns are guarded by dt.Columns.Contains, so narrower result
                // sets still load. An absent column gets the same default as DBNull: null for ids
                // and dates, false for flags, and String.Empty or null for text.
                var _OutOfOfficeId = (int?)(!dt.Columns.Contains("OutOfOfficeId") || row["OutOfOfficeId"] == System.DBNull.Value ? null : row["OutOfOfficeId"]);
                var _OutOfOfficeEnabled = dt.Columns.Contains("OutOfOfficeEnabled") ? row["OutOfOfficeEnabled"] != System.DBNull.Value && ((bool)row["OutOfOfficeEnabled"]) : false;
                string _OutOfOfficeMessage = dt.Columns.Contains("OutOfOfficeMessage") ? (row["OutOfOfficeMessage"] == System.DBNull.Value ? null : (string)row["OutOfOfficeMessage"]) : null;
                DateTime? _OutOfOfficeStartDate = !dt.Columns.Contains("OutOfOfficeStartDate") || row["OutOfOfficeStartDate"] == System.DBNull.Value ? null : (DateTime?)(row["OutOfOfficeStartDate"]);
                DateTime? _OutOfOfficeEndDate = !dt.Columns.Contains("OutOfOfficeEndDate") || row["OutOfOfficeEndDate"] == System.DBNull.Value ? null : (DateTime?)(row["OutOfOfficeEndDate"]);
                DateTime? _OutOfOfficeSeenDate = !dt.Columns.Contains("OutOfOfficeSeenDate") || row["OutOfOfficeSeenDate"] == System.DBNull.Value ? null : (DateTime?)(row["OutOfOfficeSeenDate"]);
                DateTime? _LastUpdatedFromCPR = !dt.Columns.Contains("LastUpdatedFromCPR") || row["LastUpdatedFromCPR"] == System.DBNull.Value ? null : (DateTime?)(row["LastUpdatedFromCPR"]);
                DateTime? _LastUpdatedFromCPRAbonnement = !dt.Columns.Contains("LastUpdatedFromCPRAbonnement") || row["LastUpdatedFromCPRAbonnement"] == System.DBNull.Value ? null : (DateTime?)(row["LastUpdatedFromCPRAbonnement"]);
                bool _CPRSubscriber = dt.Columns.Contains("CPRSubscriber") ? row["CPRSubscriber"] != DBNull.Value && (bool)row["CPRSubscriber"] : false;
                bool _ProtectedAddress = dt.Columns.Contains("ProtectedAddress") ? row["ProtectedAddress"] != DBNull.Value && (bool)row["ProtectedAddress"] : false;
                // CPRStatusCode, Initials and UserJobTitle fall back to String.Empty, while
                // ExternalInfoEmailAddress two lines down falls back to null.
                string _CPRStatusCode = dt.Columns.Contains("CPRStatusCode") ? (row["CPRStatusCode"] == System.DBNull.Value ? String.Empty : (string)row["CPRStatusCode"]) : String.Empty;
                string _Initials = dt.Columns.Contains("Initials") ? (row["Initials"] == System.DBNull.Value ? String.Empty : (string)row["Initials"]) : String.Empty;
                string _UserJobTitle = dt.Columns.Contains("UserJobTitle") ? (row["UserJobTitle"] == System.DBNull.Value ? String.Empty : (string)row["UserJobTitle"]) : String.Empty;
                string _ExternalInfoEmailAddress = dt.Columns.Contains("ExternalInfoEmailAddress") ? (row["ExternalInfoEmailAddress"] == System.DBNull.Value ? null : (string)row["ExternalInfoEmailAddress"]) : null;
                bool _Online = dt.Columns.Contains("Online") ? row["Online"] != System.DBNull.Value && (bool)row["Online"] : false;
                // The value of the noUnreadSync column is stored as-is in _AlwaysSynchronizeMails,
                // with no inversion.
                bool _AlwaysSynchronizeMails = dt.Columns.Contains("noUnreadSync") ? row["noUnreadSync"] != System.DBNull.Value && (bool)row["noUnreadSync"] : false;
                bool _IsExtraEmail = dt.Columns.Contains("IsExtraEmail") ? row["IsExtraEmail"] != System.DBNull.Value && (bool)row["IsExtraEmail"] : false;
                var _AccessRestrictedToUnitId = !dt.Columns.Contains("AccessRestrictedToUnitId") || row["AccessRestrictedToUnitId"] == System.DBNull.Value ? null : (int?)(row["AccessRestrictedToUnitId"]);

                // The arguments are positional, so their order must match the EsdhParty
                // constructor exactly. Two neighbouring values of the same type, such as two
                // strings, could be swapped without any compile error. TrustName is the only
                // argument passed by name, and its column is not guarded, so it must be present.
                var p = new PrivaVia.Product.F2.Common.EsdhParty(
                            id        , nodeId    , docId     , isOrganization , name           , organizationTitle ,
                            _RoleName , organizationType , _addressCo , _addressRoadName , _addressHouseNumber , _addressHouseLetter , _addressFloor ,
                            _addressDoor , _address1, _address2 , _countryCode , _postalCode , _city , _phone           , _mobilePhone ,
                            _local , _privatePhone    , _telefax  , _email ,
                            _emaildomain , _emaildomainMatching , _web , _contactPerson , _isSender        , _isReceiver      , _partyType, _dossierRead,
                            _status, _deadline, _membershipId , _membershipOrganizationTitle, _membershipOrganizationId,
                            _dossierReadByUserOrg, _specificPartyName, _specificPartyEmail, _matchesNodeParty, _sentByEmailAdress,
                            _sentByName, _dossierReadDate, _addedToInboxDate, _isUniqueName, _parentOrganizationName,
                            _mailServerAccountId, _mailServerAddress, _checkMailBox, _alwaysUseMailBox, _partyActive,
                            _nodePartyActive, _updatedByDocId, _updatedByName, _HasChildrenOrgs, _HasChildren, _CVRCPR,
                            _authorityId, _CVR, _postageGroup, _IsExternal, _IsPrivate, _IsPrivateForMe, _IsTopOrganizationType,
                            _IsAuthority, _IsDistributionList, _IsAccessGroup, _IsPrivateTop, _IsTeam, _IsOperational,
                            _ReadAccessToNode,
                            _WriteAccessToNode,
                            _DocumentWriteAccess,
                            _HasSecurityReadAccess, _FromDistributionListId, synchronizationKey,
                            _DocReplacedByDocId, _DocSearchId, _TopPartyId, _DossierSeenDate, _DossierPartyTypeId, _OutOfOfficeId, _OutOfOfficeEnabled,
                            _OutOfOfficeMessage, _OutOfOfficeStartDate, _OutOfOfficeEndDate, _OutOfOfficeSeenDate, _LastUpdatedFromCPR, _LastUpdatedFromCPRAbonnement,
                            _CPRSubscriber, _ProtectedAddress, _CPRStatusCode, _Initials, _UserJobTitle,
                            _ExternalInfoEmailAddress, _Online, _AlwaysSynchronizeMails, _IsExtraEmail, _AccessRestrictedToUnitId,
                            dt.Columns.Contains("AccessRestrictedToUnitName") ? row["AccessRestrictedToUnitName"] == DBNull.Value ? null : (string)row["AccessRestrictedToUnitName"] : null,
                            dt.Columns.Contains("IsDecentral") ? row["IsDecentral"] != System.DBNull.Value && (bool)row["IsDecentral"] : false,
                            trustName: (string)(row["TrustName"] == DBNull.Value ? null : row["TrustName"]));

                // The party is patched before it is added, so every party returned by ReadParties
                // already has its role and CVRCPR adjusted.
                PatchPartyProperties(p);
                parties.Add(p);
            }

            return parties;
        }

        /// <summary>
        /// A light projection that keeps only the ids, the name and the type. The name column must
        /// be non-null, and partyType may be DBNull.
        /// </summary>
        private static List<PrivaVia.Product.F2.Common.EsdhPartyWithId> ReadPartiesWithId(System.Data.DataTable dt)
        {
            var parties = new List<PrivaVia.Product.F2.Common.EsdhPartyWithId>();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                parties.Add(new PrivaVia.Product.F2.Common.EsdhPartyWithId()
                {
                    Id = (long?)(row["id"] == System.DBNull.Value ? null : row["id"]),
                    NodeId = (long?)(row["nodeId"] == System.DBNull.Value ? null : row["nodeId"]),
                    DocId = (int?)(row["docId"] == System.DBNull.Value ? null : row["docId"]),
                    Name = (string)row["name"],
                    Type = row["partyType"] != System.DBNull.Value ? (PrivaVia.Product.F2.Common.PartyType?)(int)row["partyType"] : null,
                });
            }

            return parties;
        }

        /// <summary>
        /// Adds the four access flags to the fields of ReadPartiesWithId. Those flags are cast
        /// directly, so the result set must supply non-null values for them.
        /// </summary>
        private static List<PrivaVia.Product.F2.Common.EsdhPartyWithAccess> ReadPartiesWithAccess(System.Data.DataTable dt)
        {
            var parties = new List<PrivaVia.Product.F2.Common.EsdhPartyWithAccess>();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                parties.Add(new PrivaVia.Product.F2.Common.EsdhPartyWithAccess()
                {
                    Id = (long?)(row["id"] == System.DBNull.Value ? null : row["id"]),
                    NodeId = (long?)(row["nodeId"] == System.DBNull.Value ? null : row["nodeId"]),
                    DocId = (int?)(row["docId"] == System.DBNull.Value ? null : row["docId"]),
                    Name = (string)row["name"],
                    Type = row["partyType"] != System.DBNull.Value ? (PrivaVia.Product.F2.Common.PartyType?)(int)row["partyType"] : null,
                    ReadAccessToNode = (bool)row["ReadAccessToNode"],
                    WriteAccessToNode = (bool)row["WriteAccessToNode"],
                    DocumentWriteAccess = (bool)row["DocumentWriteAccess"],
                    HasSecurityReadAccess = (bool)row["HasSecurityReadAccess"],
                });
            }

            return parties;
        }



        /// <summary>
        /// Find party from docId and membershipId in registry with fallback using only docId.
        /// </summary>
        /// <param name="docId">Organization that the user is member of.</param>
        /// <param name="membershipId">The membership linking the user to the organization.</param>
        /// <param name="uinf">The user requesting, needed for access rights.</param>
        /// <returns>The matching party</returns>
        /// <exception cref="PrivaVia.ErrorHandling.MissingResourceException">Raised if no Person with the given docId exists, or if the user does not have
        /// access to the person.</exception>
        private static PrivaVia.Product.F2.Common.EsdhParty GetPartyFromRegistryWithFallBack(int docId, int? membershipId, PrivaVia.Product.F2.Common.EsdhUserInfo uinf, string name = null)
        {
            // Asks for the single docId. Several entries can still come back, for example one per
            // membership of the same party, which is why the membership filter below is needed.
            var list = GetPartiesFromRegistry(new List<int>() { docId }, uinf, true);
            // An empty list is logged and turned into a MissingResourceException. The message uses
            // the given name when one is supplied and a generic text otherwise.
            if (list.Count == 0)
            {
                logger.Error($"Could not find party with docId: {docId} in the system.");
                var msg = !String.IsNullOrEmpty(name) ? _("The party with name: '{0}' could not be found.", name) : _("A party was missing in the system, perhaps the party is no longer active.");
                throw new MissingResourceException(msg);
            }

            PrivaVia.Product.F2.Common.EsdhParty ret = null;
            // Example: entries with MembershipId 5 and 7 and membershipId = 7 give the second
            // entry. With membershipId = 9, or none, the first entry is returned. The Where clause
            // drops entries without a MembershipId, so .Value is never read on an empty nullable.
            if (membershipId.HasValue)
                ret = list.Where(p => p.MembershipId.HasValue).FirstOrDefault(p => p.MembershipId.Value == membershipId.Value);

            if (ret == null)
                ret = list.First();

            return ret;
        }

        /// <summary>
        /// True when any organization returned by PathToOrganization for partyOrganizationId has a
        /// DocSearchId listed in the ExternalPartiesWhereEveryoneCanEdit setting.
        /// </summary>
        private static bool EveryoneHasWriteAccessToExternalParty(int partyOrganizationId)
        {
            int[] externalPartyOrgDocSearchIdsCanBeEditedByAnyoneSetting = Party.PartyAppSettings.ExternalPartiesWhereEveryoneCanEdit.Value;
            // A null or empty setting means no organisations are open for editing by everyone, so
            // the database is not queried at all.
            return externalPartyOrgDocSearchIdsCanBeEditedByAnyoneSetting != null && externalPartyOrgDocSearchIdsCanBeEditedByAnyoneSetting.Length > 0 && OrganizationIsChild(partyOrganizationId, externalPartyOrgDocSearchIdsCanBeEditedByAnyoneSetting);
        }

        /// <summary>
        /// An existence check: TOP 1 1 returns at most one row, so any row means a match. The ids
        /// are joined into the IN list as text, which needs at least one id, because an empty
        /// sequence gives "IN ()" and that is not valid SQL. This is why
        /// EveryoneHasWriteAccessToExternalParty checks the length first.
        /// </summary>
        private static bool OrganizationIsChild(int organizationId, IEnumerable<int> docSearchIds)
        {
            string organizationPathSql = $@"
        SELECT TOP 1 1
          FROM PathToOrganization(@organizationId) p
          JOIN Organization on p.id = OrganizationId
         WHERE DocSearchId IN ({String.Join(", ", docSearchIds)})";

            DBHandler handler = new DBHandler();
            SqlCommand cmdParty = handler.BuildCommand(organizationPathSql);
            cmdParty.Parameters.AddWithValue("@organizationId", organizationId);
            // Only the first result table is read, and the row count is the answer.
            return handler.SqlQuery(cmdParty).Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// Given parameters, determine whether the user is allowed to maintain/edit/create a new party having the given: organization.
        /// To determine this the user must have the createorgrole privilege or trust code at a superior organization level, or for teams the right to create teams or be team administrator.
        /// </summary>
        /// <param name="partyOrganizationId"></param>
        /// <param name="uinf"></param>
        /// <param name="isTeam"></param>
        /// <returns></returns>
        public static bool CanEdit(int partyOrganizationId, PrivaVia.Product.F2.Common.EsdhUserInfo uinf, bool isTeam = false)
        {
            // The privilege handler is created up front, but the OR chain below stops at the first
            // true term. A system user therefore returns true without any database lookup.
            var privilegeHandler = new RolePrivilegeHandler(uinf);
            // && binds tighter than ||, so the last term only counts when isTeam is true. In that
            // term, a TeamCreator privilege is checked before the team-admin lookup, which creates
            // a TeamHandler only when that check is reached.
            return uinf.IsSystemUser ||
                (Party.PartyAppSettings.EveryoneHasWriteAccessToExternalParties && EsdhPartyHandler.IsNonPrivateExternalParty(partyOrganizationId)) ||
                EsdhPartyHandler.EveryoneHasWriteAccessToExternalParty(partyOrganizationId) ||
                privilegeHandler.HasUserPrivilegeAtSuperiorOrgLevel(partyOrganizationId, PrivaVia.Product.F2.Common.RolePrivilege.PrivilegeTypeType.OrganizationAdministrator) ||
                privilegeHandler.HasUserTrustCodeAtSuperiorOrgLevel(partyOrganizationId, PrivaVia.Product.F2.Common.Members.TrustCodes.ADMINISTRATOR) ||
                isTeam && (privilegeHandler.HasUserPrivilege(PrivaVia.Product.F2.Common.RolePrivilege.PrivilegeTypeType.TeamCreator) || new Teams.TeamHandler().CurrentUserIsTeamAdmin(partyOrganizationId));
        }

        /// <summary>
        /// Starts from CanEdit. If no party is found for the id, the result is false even when
        /// CanEdit allowed it. The block after the lookup only runs when CanEdit returned false,
        /// and every branch in it can only raise the result to true.
        /// </summary>
        public static bool CanUserEditParty(int PartyOrganizationId, PrivaVia.Product.F2.Common.EsdhUserInfo uinf, bool creatingUnit = false, bool isTeam = false)
        {
            bool canEdit = EsdhPartyHandler.CanEdit(PartyOrganizationId, uinf, isTeam);

            var party = GetPartyFromPartyRegistry(PartyOrganizationId, null, uinf);
            if (party == null)
            {
                canEdit = false;
            }
            else if (!canEdit)
            {
                // For a distribution list, the DistributionListEditor privilege alone decides at
                // this step, and a false result falls through to the checks below.
                if (party.IsDistributionList)
                    canEdit = uinf.HasUserPrivilege(PrivaVia.Product.F2.Common.RolePrivilege.PrivilegeTypeType.DistributionListEditor);
                if (!canEdit)
                {
                    
                    if (party.IsPrivateExternalTopPart) //Private eksterne -> alle skal kunne oprette personer her
                    {
                        canEdit = true;
                    }
                    else if ((party.IsExternal || party.IsDistributionList))
                    {
                        List<PrivaVia.Product.F2.Common.EsdhParty> partiesInPath = GetParentParties(party, uinf);
                        if (partiesInPath != null && partiesInPath.Count > 0)
                            canEdit = partiesInPath[0].IsPrivateExternalTopPart;
                    }
                }
                // These checks run even when the user could already edit, and they can only turn
                // the result to true, never to false. Internal organisations need the
                // OrganizationAdministrator privilege and external ones need PartyEditor.
                if (party.IsOrganization)
                {
                    if (!party.IsExternal && uinf.HasUserPrivilege(PrivaVia.Product.F2.Common.RolePrivilege.PrivilegeTypeType.OrganizationAdministrator))
                    {
                        canEdit = true;
                    }
                    if (party.IsExternal && uinf.HasUserPrivilege(PrivaVia.Product.F2.Common.RolePrivilege.PrivilegeTypeType.PartyEditor))
                    {
                        canEdit = true;
                    }
                }

            }
            return canEdit;
        }

        /// <summary>
        /// Returns one BoolResult per input id, in input order, with DocId set to the id that was
        /// checked. A null id is answered by whether the default external party location can be
        /// edited.
        /// </summary>
        public static PrivaVia.Product.F2.Common.BoolResult[] CanUserEditParties(int?[] partyOrganizationIds, PrivaVia.Product.F2.Common.EsdhUserInfo uinf)
        {
            var results = new List<PrivaVia.Product.F2.Common.BoolResult>(partyOrganizationIds.Count());
            foreach (int? orgId in partyOrganizationIds)
            {
                if (orgId == null)
                {
                    // it is a person being created, we must thus check that the person could be created in the outmost relevant organization
                    var org = EsdhPartyHandler.GetOrganizationAsEsdhPartyIfCanEdit(Party.PartyAppSettings.DefaultExternalPartyLocationId, uinf);
                    // GetOrganizationAsEsdhPartyIfCanEdit is read as returning null when editing
                    // is not allowed, so a non-null organization means true.
                    results.Add(new PrivaVia.Product.F2.Common.BoolResult() { DocId = orgId, Result = org != null });
                }
                else
                {
                    results.Add(new PrivaVia.Product.F2.Common.BoolResult() { DocId = orgId, Result = EsdhPartyHandler.CanUserEditParty(orgId.Value, uinf) });
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Changes the appearance of some properties on the party.
        /// </summary>
        /// <param name="party"></param>
        /// <returns></returns>
        public static PrivaVia.Product.F2.Common.EsdhParty PatchPartyProperties(PrivaVia.Product.F2.Common.EsdhParty party)
        {
            if (party == null)
                return null;

            if (!String.IsNullOrEmpty(party.Role))
            {
                // The call takes the role joined with the "#Role{noext}" suffix, and its result
                // replaces Role.
                party.Role = _(party.Role + "#Role{noext}");
            }
            party.CVRCPR = CPRUtility.AddCPRHyphen(party.CVRCPR);
            return party;
        }

        /// <summary>
        /// Applies the same two changes as PatchPartyProperties to a raw DataRow. Each change only
        /// happens when its column exists, so rows from narrower queries pass through unchanged.
        /// </summary>
        public static DataRow PatchPartyPropertiesRow(DataRow party)
        {
            if (party == null)
                return null;
            if (party.Table.Columns.Contains("role"))
            {
                var roleObj = party["role"];
                // The is-string test skips DBNull and non-text values, so only a non-empty role
                // string is rewritten.
                if (roleObj is string && !String.IsNullOrEmpty((string)roleObj))
                {
                    party["role"] = _(roleObj.ToString() + "#Role{noext}");
                }
            }
            if (party.Table.Columns.Contains("CVRCPR"))
                party["CVRCPR"] = CPRUtility.AddCPRHyphen(party["CVRCPR"] as string);
            return party;
        }

        /// <summary>
        /// Looks through the organizations returned by PathToOrganization and takes the non-null
        /// ExternalInfoEmailAddress with the highest p.position. Returns null when none of them has
        /// one.
        /// </summary>
        public static string GetExternalInfoEmailAddress(int organizationId)
        {
            var getExternalInfoQuery = @"
SELECT TOP 1 ExternalInfoEmailAddress from dbo.PathToOrganization(@OrganizationId) p
JOIN Organization on p.id= organization.organizationId
WHERE ExternalInfoEmailAddress IS NOT NULL
ORDER BY p.position DESC";

            DBHandler handler = new DBHandler();
            var cmd = handler.BuildCommand(getExternalInfoQuery);
            cmd.Parameters.AddWithValue("@OrganizationId", organizationId);
            DataSet result = handler.SqlQuery(cmd);
            var resultTable = result.Tables[0];
            if (resultTable.Rows.Count > 0)
                return (string)resultTable.Rows[0]["ExternalInfoEmailAddress"];

            return null;
        }

        /// <summary>
        /// Finds and returns a party from a docId
        /// Requires that the user can see the party.
        /// </summary>
        /// <param name="docId">DocId of the party user</param>
        /// <param name="uinf"></param>
        /// <returns></returns>
        public static PrivaVia.Product.F2.Common.EsdhParty GetPartyFromPartyRegistry(int docId, PrivaVia.Product.F2.Common.EsdhUserInfo uinf)
        {
            // ResultTypes is set to All so the search does not filter by result type, and the
            // search is limited to the one docId. The first hit is returned, or null when the
            // search finds nothing.
            var args = new PrivaVia.Product.F2.Common.EsdhPartySearchArguments();
            args.ResultTypes = PrivaVia.Product.F2.Common.EsdhPartySearchArguments.ResultObjectType.All;
            args.PartyDocIds = new List<int>() { docId };

            var list = Search(args, null, uinf);
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Finds the name and email of an organization from a docId
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="uinf"></param>
        /// <returns></returns>
        public static Tuple<string, string> GetOrganizationNameAndEmailFromPartyRegistry(int docId, PrivaVia.Product.F2.Common.EsdhUserInfo uinf)
        {
            // The docId is used directly as the organizationId in this query.
            var getOrgNameEmail = @"SELECT organizationEMail, docTitle FROM [Organization] WHERE organizationId = @orgId";


            DBHandler handler = new DBHandler();
            var cmd = handler.BuildCommand(getOrgNameEmail);
            cmd.Parameters.AddWithValue("@orgId", docId);
            DataSet res = handler.SqlQuery(cmd);
            var result = res.Tables[0];
            // Returns (name, email) only when docTitle is a non-empty string; the email may still
            // be null. No row, or an empty title, gives null.
            if (result.Rows.Count > 0)
            {
                string name = result.Rows[0]["docTitle"] == DBNull.Value ? null : (string)result.Rows[0]["docTitle"];
                string email = result.Rows[0]["organizationEMail"] == DBNull.Value ? null : (string)result.Rows[0]["organizationEMail"];
                if (!string.IsNullOrEmpty(name))
                    return Tuple.Create(name, email);
            }
            return null;
        }

        /// <summary>
        /// Returns true if the doctype is user
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public static bool IsPartyUser(int docId)
        {
            var handler = new DBHandler();
            // The as cast turns a missing row or a non-string docType into null, which is answered
            // with false.
            var result = handler.ExecuteScalar("SELECT [docType] FROM [Doc] WHERE id = @param1", docId) as string;
            if (result == null)
                return false;
            // ToLower makes the match case-insensitive, so "User" and "USER" both count.
            return (result.ToLower() == "user");
        }


        public static bool IsNonPrivateExternalParty(int docId)
        {
            var handler = new DBHandler();
            // COUNT(*) cast to BIT gives 1 when the organization exists and the type of its
            // organizationTopOrgId is external and not private, and 0 otherwise.
            string sql = @"
SELECT CAST(COUNT(*) AS BIT)
FROM OrganizationDetails org
cross apply (select * from GetOrganizationTypeForOrganization(org.organizationTopOrgId))  orgType
WHERE orgType.isExternal = 1 AND orgType.isPrivate = 0 AND org.organizationId = @param1";
            bool? res = handler.ExecuteScalarWithTypeCheck<bool>(sql, docId);

            // A null result from the type-checked scalar call is treated as false.
            return res.HasValue && res.Value;
        }
    }
}
