/*
 * Resolves parties (users, organizations and distribution lists) from doc ids, synchronization
 * keys, logins and node access entries. It does so either through Search with filled-in search
 * arguments or through direct SQL run with DBHandler, whose id is then handed to
 * GetPartyFromPartyRegistry. CanSetSenderTo builds on CanSendOnBehalfOf, whose checks read the
 * ambient current user, and adds fallbacks based on the dossier's state. GetReceiverPartyTypes
 * expands distribution lists and checks each member's authority, mailbox and unit. Small SQL
 * helpers cover membership tests, doc search ids, titles and docActive condition fragments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using PrivaVia.Database;
using System.Data.SqlClient;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Organization;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using System.Buffers.Text;
using PrivaVia.Comparison;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Cabinet.Server.Server.F2;

namespace PrivaVia.Cabinet.Server.Server
{
    public static partial class EsdhPartyHandler
    {
        /// <summary>
        /// Count() and then ToList() each enumerate partyDocIds, so the input is walked twice.
        /// Distinct is deferred, so deduplication runs only when the caller enumerates the result.
        /// </summary>
        public static IEnumerable<EsdhParty> GetDistinctParties(IEnumerable<int> partyDocIds, EsdhUserInfo uinf, EsdhPartySearchArguments.ResultObjectType searchResult = EsdhPartySearchArguments.ResultObjectType.All, System.Collections.Generic.IEqualityComparer<EsdhParty> comparer = null)
        {
            if (partyDocIds.Count() == 0)
                return new List<EsdhParty>(); // Otherwise it will use auth_id as part of the search
            EsdhPartySearchArguments args = new EsdhPartySearchArguments
            {
                ResultTypes = searchResult,
                PartyDocIds = partyDocIds.ToList() // need ToList() or else it will use the IQueryable for real when the user only requests the first result (returns the first element of a sequence, or a default value if the sequence contains no elements).
            };
            // Passes no result limit to Search. Without a comparer, results are keyed on their
            // nullable DocId, so two hits with the same DocId collapse to the first one seen.
            return Search(args, null, uinf).Distinct(comparer ?? EqualityComparers.FromNullableValueSelector((EsdhParty p) => p.DocId));
        }

        /// <summary>
        /// ActiveFilter All makes inactive parties match too, and the limit of 1 means only one hit
        /// is ever fetched.
        /// </summary>
        public static EsdhParty GetPartyFromSynchronizationKey(string syncKey, EsdhUserInfo uinf)
        {
            EsdhPartySearchArguments args = new EsdhPartySearchArguments
            {
                ResultTypes = EsdhPartySearchArguments.ResultObjectType.All,
                ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.All,
                SynchronizationKey = syncKey
            };

            return Search(args, 1, uinf).FirstOrDefault(); // Can be null. No match found in party register for the given syncKey
        }

        /// <summary>
        /// Passing a null organization number makes the overload below use the organization from
        /// the login's own user info.
        /// </summary>
        public static EsdhParty GetPartyFromLogin(string login, UserInfo uinf, bool includeTeamOnlyMembers = false) => GetPartyFromLogin(login, null, uinf, includeTeamOnlyMembers);

        /// <summary>
        /// Returns null when the login resolves to no EsdhUserInfo. An explicit organizationNo is a
        /// search id and is converted to an organization id first; otherwise euinf.OrganizationId
        /// is used.
        /// </summary>
        public static EsdhParty GetPartyFromLogin(string login, int? organizationNo, UserInfo uinf, bool includeTeamOnlyMembers = false)
        {
            EsdhUserInfo euinf = EmployeeHandler.GetUserInfo(login);
            if (euinf == null)
                return null;
            int userId = UserHandler.GetUserId(euinf);

            return organizationNo != null
                ? GetUserAsEsdhParty(EsdhOrganization.GetOrganizationIdFromSearchId(organizationNo.Value), userId, uinf, includeTeamOnlyMembers, true)
                : GetUserAsEsdhParty(euinf.OrganizationId, userId, uinf, includeTeamOnlyMembers, true);
        }

        /// <summary>
        /// Finds an active party organization whose top organization has a private organization
        /// type. The user must hold an unexpired address-list-owner membership in that top
        /// organization.
        /// </summary>
        public static EsdhParty GetPrivateExternalOrganization(EsdhUserInfo uinf)
        {
            string cmdText = @"SELECT partyOrg.organizationId
               FROM organization partyOrg
               JOIN organization org ON partyOrg.organizationTopOrgId =org.organizationId and partyOrg.docActive=1
               JOIN organizationType ON org.organizationType=organizationType.name AND isPrivate=1
               JOIN membership ON org.organizationId = orgId AND trustCode=@addressListOwnerTrustCode and endDate > getDate()
               WHERE StaffId = @staffId";

            DBHandler db = new DBHandler();
            SqlCommand cmd = db.BuildCommand(cmdText);
            cmd.Parameters.AddWithValue("@staffId", uinf.StaffId);
            cmd.Parameters.AddWithValue("@addressListOwnerTrustCode", TrustCodes.ADDRESSELISTOWNER);

            System.Data.DataSet ds = db.SqlQuery(cmd);
            System.Data.DataTable dt = ds.Tables[0];
            // With no match the result is null. With several matches, only the first row is used,
            // and the query has no ORDER BY to fix which one that is.
            if (dt.Rows.Count == 0)
                return null;
            // The found organization id is turned into a full party through the registry lookup.
            return GetPartyFromPartyRegistry((int)dt.Rows[0][0], null, uinf, true, false);
        }

        /// <summary>
        /// True only when the staff member has an unexpired membership in the organization whose
        /// trust code has category 'job'. A membership with a NULL endDate fails endDate &gt;
        /// getDate() in SQL, so it does not count.
        /// </summary>
        public static bool IsUserInOrganization(int staffId, int organizationId)
        {
            string cmdText = @"select 1 
                       from organizationdetails org 
                       join membership mem on mem.orgId = org.organizationId and endDate>getDate() 
                       join trustCode on trustCode.trustCode = mem.trustCode and trustCategory = 'job'
                     where mem.StaffId = @staffId
                       and org.organizationId = @organizationId";

            DBHandler db = new DBHandler();
            SqlCommand cmd = db.BuildCommand(cmdText);
            cmd.Parameters.AddWithValue("@staffId", staffId);
            cmd.Parameters.AddWithValue("@organizationId", organizationId);

            System.Data.DataSet ds = db.SqlQuery(cmd);
            System.Data.DataTable dt = ds.Tables[0];
            // Brukeren er med i utvalgt OE
            if (dt.Rows.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same shape as IsUserInOrganization, but the organization must be of type 'Team' and the
        /// trust code category must be 'TeamMember'.
        /// </summary>
        public static bool IsMemberOfTeam(int staffId, int organizationId)
        {
            string cmdText = @"select 1 
                       from organizationdetails org 
                       join membership mem on mem.orgId = org.organizationId and endDate>getDate() 
                       join trustCode on trustCode.trustCode = mem.trustCode and trustCategory = 'TeamMember'
                     where org.organizationType = 'Team' and mem.StaffId = @staffId and org.organizationId = @organizationId";

            DBHandler db = new DBHandler();
            SqlCommand cmd = db.BuildCommand(cmdText);
            cmd.Parameters.AddWithValue("@staffId", staffId);
            cmd.Parameters.AddWithValue("@organizationId", organizationId);

            System.Data.DataSet ds = db.SqlQuery(cmd);
            System.Data.DataTable dt = ds.Tables[0];
            // Brukeren er med i utvalgt team
            if (dt.Rows.Count > 0)
                return true;
            else
                return false;
        }



        /// <summary>
        /// The dossier is loaded only when CanSendOnBehalfOf refuses. If the dossier cannot be
        /// found, the refusal is logged and false is returned.
        /// </summary>
        public static bool CanSetSenderTo(EsdhParty desiredSender, long dossierNodeId)
        {
            bool canSetTo = CanSendOnBehalfOf(desiredSender);

            if (!canSetTo)
            {
                var dossierHandler = new F2DossierHandler();
                var dossier = dossierHandler.Read(dossierNodeId, false);
                if (dossier == null)
                {
                    logger.ErrorFormat("Unable to find dossier with nodeid = {0}", dossierNodeId);

                    return false;
                }

                // The two dossier checks are independent: either an inline journal dossier type,
                // or a set MailSendDate together with CanEditFrom(), is enough to allow the
                // sender.
                if (dossier.DossierType == DossierTypes.InlineJournal)
                    canSetTo = true;//Kun hvis dette er M-Inn dossier sendt ut fra dette systemet
                var bussApi = new DossierBusinessLogic(dossier);
                if (dossier.MailSendDate.HasValue && bussApi.CanEditFrom())
                    canSetTo = true;//Rettigheten har brukeren, og alle mottakerene kan svare til denne avsenderen
            }

            return canSetTo;
        }

        /// <summary>
        /// Tillater om brukeren har lov til å sende på vegne av avsender party.
        /// Samme logikk finnes i MBoxSynchronization, CanSetSenderOnMessageTo-funksjonen, men MBoxSyncEsdhAPI er ikke tilgjengelig fra server som alt annet
        /// som i hovdesak lever i den assemblyen. Skal du endre på logikk her bør du også se over den funksjonen.
        /// </summary>
        /// <param name="desiredSender"></param>
        /// <returns></returns>
        public static bool CanSendOnBehalfOf(EsdhParty desiredSender)
        {
            // The decision uses the current user from the container's ICurrentUserService, not a
            // caller-supplied user, so the same sender can give different answers for different
            // logged-on users.
            ICurrentUserService _currentUserService = PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
            var context = _currentUserService.Context;
            var uinfo = context.CurrentUserInfo;
            // A null sender, or one without a DocId, is refused before any privilege check.
            if (desiredSender?.DocId == null)
            {
                return false;
            }
            // The authority-wide privilege covers only non-external senders in the user's own
            // authority. A user with a null AuthorityId never passes this branch.
            if (uinfo.HasUserPrivilege(PrivilegeTypeType.CanSendOnBehalfOfAnyoneInAuthority) && uinfo.AuthorityId != null && uinfo.AuthorityId == desiredSender.AuthorityId && !desiredSender.IsExternal)
            {
                //Kan sende fra arkivansvarlig
                return true;
            }
            var userId = context.CurrentUserId;
            // Compares the sender's DocId with the current user id, so a party representing the
            // user themself qualifies.
            if (desiredSender.DocId.Value == userId)
            {
                return true; // Can is mine
            }
            if (desiredSender.IsOrganization && desiredSender.DocId == uinfo.OrganizationId)
            {
                return true; // Organization is mine
            }
            // Any membership of the current user in the sender organization qualifies, whatever
            // its kind.
            if (desiredSender.IsOrganization && new MembershipEsdhApi().GetMemberships(userId, desiredSender.DocId.Value).Count > 0)
            {
                return true; // Can is mine, one way or another
            }
            // When this setting is on, a person sender qualifies if they hold a membership in the
            // current user's organization. This branch requires uinfo.OrganizationId to be set.
            var allowSubstitutesOfFellowSubstitutes = (bool)EsdhPartyAppSettings.AllowSendOnBehalfOfMembersInSameUnit;
            if (allowSubstitutesOfFellowSubstitutes &&
                !desiredSender.IsOrganization && new MembershipEsdhApi().GetMemberships(desiredSender.DocId.Value, uinfo.OrganizationId.Value).Count > 0)
            {
                return true;
            }
            if (desiredSender.IsOrganization)
            {
                var organizationAPI = new OrganizationAPI();
                // Reads the current user's organization row to get its top unit. A sender
                // organization whose DocId equals organizationTopOrgId is allowed.
                var organizationRow = organizationAPI.GetRow("organizationId = @param1", uinfo.OrganizationId.Value);
                var organizationTopOrgId = (int)organizationRow["organizationTopOrgId"];
                if (organizationTopOrgId == desiredSender.DocId.Value)
                {
                    return true; // You will always be able to send on behalf of your organization's top unit
                }
            }

            //Sjekk etter avsenderdelegering
            if (uinfo.IsImpersonating)//Fullmektigen logget inn som en annen bruker
            {
                // While impersonating, the user id of the person who actually logged on is found
                // from LogOnUserStaffId. A sender equal to that person qualifies.
                var userIdForImpersonator = UserHandler.GetUserId(uinfo.LogOnUserStaffId.Value);
                if (desiredSender.DocId == userIdForImpersonator)
                {
                    //Fullmektig skal kunne avsenderendre til den han er fullmektig for
                    return true;
                }
            }

            // No rule matched, so sending on behalf of this party is refused.
            return false;
        }

        /// <summary>
        /// Returnerer en liste som beskriver mottakerene:
        /// ReceiverHasProblems om en mottaker mangler, er ekstern til myndigheten eller alltid bruker postkasse med e-post.
        /// Ellers ReceiverIsInternal, og i tillegg ReceiverIsOtherOrg om en mottaker hører til en annen enhet enn brukerens, ellers ReceiverIsSameOrg.
        /// </summary>
        /// <param name="partiesDocId"></param>
        /// <param name="uinf"></param>
        /// <returns></returns>
        public static List<ReceiverPartyTypes> GetReceiverPartyTypes(List<int?> partiesDocId, EsdhUserInfo uinf)
        {
            // The result holds either External alone, or OnlyInternal followed by exactly one of
            // ExternalForMyUnit or InternalForMyUnit. For example, two persons whose memberships
            // both lead to the user's organization give [OnlyInternal, InternalForMyUnit].
            var listReceiverPartyTypes = new List<ReceiverPartyTypes>();
            bool receiverHasProblems = false; // 3
            bool isReceiverInOtherUnit = false; // 2
            foreach (var partyDocId in partiesDocId)
            {
                // A missing id marks a problem and stops the whole scan, so later ids are never
                // looked up.
                if (partyDocId == null)
                {
                    receiverHasProblems = true;
                    break;
                }

                List<EsdhParty> parties = new List<EsdhParty>();
                EsdhParty p = GetPartyFromPartyRegistry(partyDocId.Value, null, uinf, true, false);
                // An id with no registry entry is treated like a missing id.
                if (p == null)
                {
                    receiverHasProblems = true;
                    break;
                }

                // Distribution lists are expanded so each member is judged on its own. One
                // external member in a list makes the whole result External.
                if (p.IsDistributionList)
                    parties.AddRange(new DistributionListService().ExpandDistributionList(p.DocId.Value, false, true, true));
                else
                    parties.Add(p);

                foreach (EsdhParty party in parties)
                {
                    // Requires uinf.AuthorityId to be set. Any party outside the user's authority
                    // ends the scan as a problem.
                    if (!party.IsInternalToAuthority(uinf.AuthorityId.Value))
                    {
                        // Brukeren er i hvertfall eksternt til organisasjonen:
                        receiverHasProblems = true;
                        // This break leaves only the inner loop; the check after the loop carries
                        // it out of the outer loop.
                        break;
                    }
                    else if (party.AlwaysUseMailBox && !string.IsNullOrEmpty(party.EMail))
                    {
                        // An internal party that always uses a mailbox and has an e-mail address
                        // is also treated as a problem.
                        receiverHasProblems = true;
                        break;
                    }


                    // An organization is in another unit when its own DocId differs from the
                    // user's organization. A person is in another unit when their membership leads
                    // to a different organization. For example, a membership in org 7 while the
                    // user is in org 3 sets the flag, whereas a person with no MembershipId, or
                    // whose membership leads to no organization, never does.
                    if (party.IsOrganization ? party.DocId != uinf.OrganizationId.Value : party.MembershipId != null && GetOrganizationByMembershipIdWithId((int)party.MembershipId) is EsdhPartyWithId o && o.DocId != uinf.OrganizationId.Value)
                        isReceiverInOtherUnit = true;
                }

                // Stops the outer loop once a problem is found, so the remaining ids are not
                // fetched.
                if (receiverHasProblems)
                    break;
            }

            // An empty input list gives OnlyInternal plus InternalForMyUnit.
            if (receiverHasProblems)
            {
                // External is returned alone, without any unit entry.
                listReceiverPartyTypes.Add(ReceiverPartyTypes.External);
            }
            else
            {
                listReceiverPartyTypes.Add(ReceiverPartyTypes.OnlyInternal);
                if (isReceiverInOtherUnit)
                {
                    listReceiverPartyTypes.Add(ReceiverPartyTypes.ExternalForMyUnit);
                }
                else
                {
                    listReceiverPartyTypes.Add(ReceiverPartyTypes.InternalForMyUnit);
                }
            }

            return listReceiverPartyTypes;
        }

        /// <summary>
        /// Returns null when the access entry resolves to no party.
        /// </summary>
        public static EsdhParty GetPartyFromNodeAccess(NodeAccess nodeAccess, EsdhUserInfo uinf)
        {
            return GetPartiesFromNodeAccessList(new List<NodeAccess>() { nodeAccess }, uinf)
                .FirstOrDefault();
        }

        /// <summary>
        /// Each entry is resolved either by GroupId, as the organization using that access group,
        /// or otherwise by StaffId, as that user. In the second case StaffId must be set. Entries
        /// with no matching row or no registry party are skipped silently, so the result can be
        /// shorter than the input, and its positions need not match the input's.
        /// </summary>
        public static List<EsdhParty> GetPartiesFromNodeAccessList(List<NodeAccess> nodeAccessList, EsdhUserInfo uinf)
        {
            DBHandler db = new DBHandler();

            List<EsdhParty> retVal = new List<EsdhParty>();

            foreach (NodeAccess nodeAccess in nodeAccessList)
            {
                int docId;

                var searchOrgCommand = "SELECT organizationId from organization where AccessgroupId = @groupId";
                var searchUserCommand = "SELECT userId from [user] where StaffId = @staffId";
                SqlCommand cmd;
                if (nodeAccess.GroupId != null)
                {
                    cmd = db.BuildCommand(searchOrgCommand);
                    cmd.Parameters.AddWithValue("@groupId", nodeAccess.GroupId.Value);
                }
                else
                {
                    cmd = db.BuildCommand(searchUserCommand);
                    cmd.Parameters.AddWithValue("@staffId", nodeAccess.StaffId.Value);
                }
                var ds = db.SqlQuery(cmd);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    docId = (int)ds.Tables[0].Rows[0][0];
                    // Only the first matching row is used when several organizations share an
                    // access group.
                    var party = GetPartyFromPartyRegistry(docId, null, uinf, false, true);
                    if (party != null)
                    {
                        // A missing Write value counts as no write access.
                        party.WriteAccessToNode = nodeAccess.Write ?? false;
                        retVal.Add(party);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns null when no organization uses the access group. Because of 'as int?', a non-int
        /// value such as DBNull also gives null.
        /// </summary>
        public static int? GetDocSearchIdForAccessGroup(int groupId)
        {
            DBHandler db = new DBHandler();
            SqlCommand cmdSearchId = db.BuildCommand("SELECT docSearchId from organization where AccessgroupId = @groupId");
            cmdSearchId.Parameters.AddWithValue("@groupId", groupId);
            var ds = db.SqlQuery(cmdSearchId);
            return ds.Tables[0].Rows.Count > 0
                ? ds.Tables[0].Rows[0][0] as int?
                : null;
        }

        /// <summary>
        /// Like GetDocSearchIdForAccessGroup, but looks the doc up by its id. No row, or a non-int
        /// value, gives null.
        /// </summary>
        public static int? GetDocSearchIdForDocId(int docId)
        {
            DBHandler db = new DBHandler();
            SqlCommand cmdSearchId = db.BuildCommand("SELECT docSearchId from Doc where id = @docId");
            cmdSearchId.Parameters.AddWithValue("@docId", docId);
            var ds = db.SqlQuery(cmdSearchId);
            return ds.Tables[0].Rows.Count > 0
                ? ds.Tables[0].Rows[0][0] as int?
                : null;
        }

        /// <summary>
        /// Any scalar that is not a string, such as DBNull, comes back as null through 'as string'.
        /// </summary>
        public static string GetDocTitle(int docId)
        {
            DBHandler db = new DBHandler();

            return db.ExecuteScalar("SELECT docTitle FROM Doc WHERE id = @param1", docId) as string;
        }

        /// <summary>
        /// querysatsbetingelsen på å returnere de som er aktive i docDatabaset.
        /// </summary>
        /// <param name="table">Tabellen det skal slåes opp mot</param>
        /// <param name="queryPrefix">Det som evt. kommer før. Eksempel: AND eller WHERE</param>
        /// <returns></returns>
        public static string ActiveCondition(string table, string queryPrefix = null)
        {
            // Qualifies the column only when a table is given. For example, ("org", "AND") gives "
            // AND org.docActive = 1 ", while (null, "WHERE") gives " WHERE docActive = 1 ". With
            // no prefix, only the condition is emitted, and the caller must join it to the query.
            table = string.IsNullOrEmpty(table) ? "" : table + ".";
            return string.Format(" {1} {0}docActive = 1 ", table, queryPrefix);
        }

        /// <summary>
        /// querysatsbetingelsen på å returnere de som er deaktiverte i docDatabaset.
        /// </summary>
        /// <param name="table">Tabellen det skal slåes opp mot</param>
        /// <returns></returns>
        public static string InactiveCondition(string table)
        {
            // Takes no prefix, so the caller supplies AND or WHERE. For example, ("doc") gives "
            // doc.docActive = 0 ".
            table = string.IsNullOrEmpty(table) ? "" : table + ".";
            return string.Format(" {0}docActive = 0 ", table);
        }



    }
}
