/*
 * Contract for organization parties: creating, updating, moving, deleting or deactivating and
 * undeleting them, and reading ids, titles, dates, folder nodes, users and parent, child or top
 * organizations. Its members use several kinds of id, namely doc ids, search ids, folder node ids,
 * access group ids and authority ids, and some methods convert one kind into another. Separate
 * checks cover unique names, emails and email domains, and whether an organization is still used
 * as a node party, as a replacement or as a security group.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using System.Net.Mail;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Organization;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.Members;


namespace PrivaVia.Cabinet.Server.Server.Members
{
    public interface IEsdhOrganizationHandler
    {
        /// <summary>
        /// Only parentOrganizationId, esdhparty and uinf are required; every other argument has a
        /// default, so callers name only the switches they change. By default the DL privilege
        /// check is not avoided, access restriction is copied from the parent, the authority
        /// license check is skipped, and the party is refreshed from the database after creation.
        /// </summary>
        EsdhParty Create(
            int parentOrganizationId,
            EsdhParty esdhparty,
            EsdhUserInfo uinf,
            bool avoidDLPrivilegeCheck = false,
            System.Collections.Hashtable extraColumns = null,
            bool creatingUnit = false,
            bool copyAccessRestrictionFromParent = true,
            bool isTeam = false,
            bool skipAuthorityLicenseCheck = true,
            string accessGroupTrustCodeSynchronizationKey = null,
            bool refreshFromDatabaseAfterCreate = true,
            DataRow parentOrg = null,
            RolePrivilege controlledPrivilege = null,
            bool isDelayedSecurityGroup = false);

        EsdhParty CreatePrivateExternalOrganization(EsdhUserInfo uinf);

        /// <summary>
        /// By default deactivateOnly and skipCanUserEditPartyCheck are false and maxSubParties is
        /// 1, so a plain call does not skip the edit check.
        /// </summary>
        DeleteOrDeactivateOrganizationResult DeleteOrDeactivate(
            EsdhParty p,
            EsdhUserInfo uinf,
            bool deactivateOnly = false,
            bool skipCanUserEditPartyCheck = false,
            int maxSubParties = 1);

        void ExternalPartyReplacedBy(ExternalPartyReplacedByArgs args, EsdhUserInfo uinf);

        /// <summary>
        /// Takes a nullable organization id, unlike the other id lookups here.
        /// </summary>
        string GetOrganizationTitle(int? organizationId);
        string GetAuthorityTitle(int authorityId);
        /// <summary>
        /// Batch counterpart of GetAuthorityTitle, yielding named tuples of authority id and title.
        /// </summary>
        IEnumerable<(int AuthorityId, string Title)> GetAuthorityTitles(IEnumerable<int> authorityIds);

        Dictionary<int, DocDates> GetDates(List<int> organizationIds);

        int? GetDocIdByFolderNodeId(long folderNodeId);

        int? GetDocIdBySyncKey(string syncKey);

        int GetIdForExternalTopOrganization();

        /// <summary>
        /// Overload that takes an organization id; the next one takes no argument.
        /// </summary>
        int GetIdForTopOrganization(int organizationId);

        int GetIdForTopOrganization();

        long GetOrganizationFolderNodeId(int organizationId);

        int? GetOrganizationIdFromSearchId(int searchId);

        int? GetParentAuthorityOrgId(int organizationId);

        int? GetParentOrgId(int organizationId);

        long GetRegistrationOrganizationFolderNodeId(int organizationId);

        List<int> GetUserIdsInOrganization(int organizationId);

        /// <summary>
        /// Results come back only through out parameters (has, hasActive, subPartyNames and
        /// maxSubPartiesExceeded), so callers must supply all four; withTrustCode may be null.
        /// </summary>
        void HasSubParties(
            int docId,
            int? withTrustCode,
            out bool has,
            out bool hasActive,
            int maxSubParties,
            out List<string> subPartyNames,
            out bool maxSubPartiesExceeded);

        /// <summary>
        /// This overload also takes the child party object; the next one works from doc ids alone.
        /// </summary>
        void MoveOrganization(int childDocId, EsdhParty child, int newParentDocId, EsdhUserInfo uinf);

        void MoveOrganization(int childDocId, int newParentDocId, EsdhUserInfo uinf);

        UndeleteOrReactivateOrganizationDTO UnDeleteOrReactivate(EsdhParty p, bool clearReplacedBy, EsdhUserInfo uinf);

        /// <summary>
        /// Only esdhparty and uinf are required; updateFromCPR defaults to false, and originalParty
        /// and extraColumns default to null.
        /// </summary>
        void Update(
            EsdhParty esdhparty,
            EsdhUserInfo uinf,
            bool updateFromCPR = false,
            EsdhParty originalParty = null,
            System.Collections.Hashtable extraColumns = null);

        bool UsedAsNodeParty(int docId);

        bool UsedAsReplacedBy(int docId);

        bool UsedAsSecurityGroup(int docId);

        void ValidateUniqueEmailAndEmailDomain(int topOrganizationId, EsdhParty esdhparty, OrganizationTypeObject organizationType, EsdhUserInfo uinf);

        void ValidateUniqueOrganizationName(string title, int ValidateOrgId);

        List<int> GetPathToOrganizationIds(int organizationId);

        int? GetSearchIdFromOrganizationId(int organizationId);

        int? GetUnitDocSearchIdFromDocTitle(string docTitle);

        List<int> GetDocSearchIdOfGivenOrganizationAndItsParents(int docId);

        int GetAccessGroupIdFromDocSearchId(int docSearchId);

        int GetAccessGroupIdFromDocId(int docId);

        /// <summary>
        /// Returns a type nested in EsdhOrganizationHandler, so this interface depends on that
        /// class; GetUsersInOrganization below does the same.
        /// </summary>
        List<EsdhOrganizationHandler.AuthorityInfo> GetAuthorities();

        AuthorityDTO GetAuthorityForNode(long nodeId);

        List<EsdhOrganizationHandler.UserNameAndId> GetUsersInOrganization(int organizationId);


        /// <summary>
        /// Returns list of child organizations for a given docid
        /// </summary>
        /// <param name="parentDocId"></param>
        /// <param name="includeSelf">Include parentDocId as result</param>
        /// <returns></returns>
        IEnumerable<int> GetChildOrganizations(int parentDocId, bool includeSelf, bool activeOnly);

        /// <summary>
        /// Returns list of child organizations that has 
        /// DocOrganization.Operational = 1
        /// </summary>
        /// <param name="parentDocId"></param>
        /// <param name="includeSelf"></param>
        /// <param name="activeOnly"></param>
        /// <returns></returns>
        IEnumerable<int> GetOperationalChildOrganizations(int parentDocId, bool includeSelf, bool activeOnly);
    }
}
