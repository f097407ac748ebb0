/*
 * Provisions a user by login together with organizations, trust codes and memberships, acting as
 * the current user given to the constructor. The two entry points first ensure each trust code and
 * organization exists and create the missing ones. They then pass organization and trust code
 * pairs to CreateUserIfNotExistsWithMemberships, which updates the user found by login or creates
 * a new one with open-ended memberships starting at database time. AssignPrivilegeToTrustCode adds
 * a role privilege for a trust code on its own, and only when none exists for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Logging;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Users
{
    
    public class UserFactory
    {
        /// <summary>
        /// Passed to every membership, organization, user and privilege call as the acting user.
        /// </summary>
        private EsdhUserInfo CurrentUser { get; set; }

        public UserFactory(EsdhUserInfo currentUser)
        {
            CurrentUser = currentUser;
        }

        public class CreateUserResult
        {
            public int TrustCode { get; set; }
        }
        public CreateUserResult CreateOrUpdateUserWithMembershipAndLogin(string userName, string userLogin, string userEMail, string orgSyncKey, string orgName, string orgType, int parentOrgId, int trustCode, string trustCodeName, string trustCodeDescription, string trustCodeCategory, MembershipEsdhApi.TrustCodeLookupType trustCodeLookup)
        {
            var membershipEsdhApi = new MembershipEsdhApi(CurrentUser);
            // The returned code replaces the argument. The membership and the result both use that
            // resolved code, which depends on the lookup type given.
            trustCode = membershipEsdhApi.CreateTrustCodeIfNotExists(trustCode, trustCodeName, trustCodeDescription,
                trustCodeCategory, membershipDateStart: null, membershipDateEnd: null, trustCodeLookup);
            // Returns the id of the existing organization with this sync key, or the id of a newly
            // created one.
            var organizationId = CreateOrganizationIfNotExists(orgSyncKey, orgName, orgType, parentOrgId);
            CreateUserIfNotExistsWithMembership(userName, userLogin, userEMail, organizationId, trustCode);
            return new CreateUserResult {TrustCode = trustCode};
        }
        public void CreateOrUpdateUserWithMembershipsAndLogin(
            string userName,
            string userLogin,
            string userEMail,
            IEnumerable<OrganizationTrustCodeMembership> memberships)
        {
            var membershipEsdhApi = new MembershipEsdhApi(CurrentUser);
            foreach (var membership in memberships)
            {
                // Here the return value is discarded and the lookup is always ByTrustCode, so each
                // membership keeps the trust code it was given.
                membershipEsdhApi.CreateTrustCodeIfNotExists(
                    membership.TrustCode,
                    membership.TrustCodeName,
                    membership.TrustCodeDescription,
                    membership.TrustCodeCategory,
                    null,
                    null,
                    MembershipEsdhApi.TrustCodeLookupType.ByTrustCode);
                // Writes the organization id back into the caller's objects. The conversion below
                // reads it with .Value.
                membership.OrgId = CreateOrganizationIfNotExists(membership.OrgSyncKey, membership.OrgName, membership.OrgType,
                    membership.ParentOrgId);
            }
            // Select is deferred and runs only when the memberships are consumed, after the loop
            // has filled every OrgId.
            var convertedMemberships = memberships
                .Select(m => new OrganizationTrustCode{TrustCode = m.TrustCode, OrgId = m.OrgId.Value});
            CreateUserIfNotExistsWithMemberships(userName, userLogin, userEMail, convertedMemberships);
        }
        /// <summary>
        /// Creates the user if it does not already exist. If anything fails, this method throws exceptions
        /// </summary>
        public void CreateUserIfNotExistsWithMembership(string userName, string userLogin, string userEMail, int organizationId, int trustCode)
        {
            CreateUserIfNotExistsWithMemberships(userName, userLogin, userEMail, new[]{new OrganizationTrustCode{TrustCode = trustCode, OrgId = organizationId}});
        }
	    /// <summary>
        /// Creates the user if it does not already exist. If anything fails, this method throws exceptions
        /// </summary>
        public void CreateUserIfNotExistsWithMemberships(string userName, string userLogin, string userEMail, IEnumerable<OrganizationTrustCode> trustInfoList)
        {
            // Memberships start at database time and end at a fixed far-future date, so they are
            // open-ended.
            var now = new DBHandler().GetDatabaseTime();
            var userStaffId = EmployeeHandler.GetStaffIdFromLogin(userLogin);
            var employee = userStaffId.HasValue ? EmployeeHandler.GetEmployee(userStaffId.Value) : null;
            // Keeps the existing employee's LimitedUserAccess on update. It is false when the
            // login has no staff id.
            var limitedUserAccess = employee?.LimitedUserAccess ?? false;
            var membershipObjects = trustInfoList.Select(inf => new MembershipObject
            {
                TrustCode = inf.TrustCode,
                OrgId = inf.OrgId,
                StartDate = now,
                EndDate = new DateTime(9999, 12, 31)
            });
            // Materialized once so that the update and create branches get the same list with the
            // same timestamps.
            var membershipList = membershipObjects.ToList();
            
            // A missing staff id is signalled by throwing MissingResourceException, and the catch
            // switches to creating the user. The same exception raised inside GetUserId or
            // UpdateUser also lands in the create branch.
            try
            {
                if (!userStaffId.HasValue)
                {
                    throw new MissingResourceException();
                }

                var updatedUser = new EsdhParty();
                updatedUser.Name = userName;
                updatedUser.EMail = userEMail;
                // Looks up the user document id for the staff id so that the update targets the
                // existing record.
                updatedUser.DocId = UserHandler.GetUserId(userStaffId.Value);
                UserHandler.UpdateUser(updatedUser, membershipList, userLogin, limitedUserAccess, CurrentUser);
            }
            catch (MissingResourceException)
            {
                var user = new EsdhParty();
                user.Name = userName;
                user.EMail = userEMail;
                // userStaffId is passed through and may be null or hold a value, depending on
                // where the exception came from.
                UserHandler.CreateUser(user, membershipList, userLogin, limitedUserAccess, CurrentUser, userStaffId);
            }
        }

        /// <summary>
        /// The organization type is checked before the sync key lookup, so an unknown type throws
        /// ArgumentException even when the organization already exists. If the sync key matches,
        /// its doc id is returned. Otherwise a party is created under parentOrgId and its new doc
        /// id is returned.
        /// </summary>
        public int CreateOrganizationIfNotExists(string orgSynchronizationKey, string orgName, string orgType, int parentOrgId)
        {
            var shownOrgType = OrganizationTypeHandler.GetOrganizationType(orgType);
            if (shownOrgType == null)
                throw new ArgumentException($"Unknow organization type: {orgType}");

            var docId = EsdhOrganization.GetDocIdBySyncKey(orgSynchronizationKey);
            if (docId != null) return docId.Value;

            var party = new EsdhParty
            {
                Name = orgName,
                OrganizationType = orgType,
                SynchronizationKey = orgSynchronizationKey
            };
            var organization = EsdhOrganization.Create(parentOrgId, party, CurrentUser);
            return organization.DocId.Value;
        }

        /// <summary>
        /// Resolves the trust code's id and reads the existing privileges for that trust code. A
        /// new privilege is created only if none of them has this TrustId. Privilege type and
        /// organization are not compared, so any existing privilege for the trust code blocks
        /// adding another.
        /// </summary>
        public void AssignPrivilegeToTrustCode(int trustCode, Product.F2.Common.RolePrivilege.PrivilegeTypeType privilege, int organizationId)
        {
            var membershipEsdhApi = new MembershipEsdhApi(CurrentUser);
            var trustCodeId = membershipEsdhApi.GetTrustCodeByTrustCode(trustCode).Id;
            var rolePrivilegeHandler = new RolePrivilegeHandler(CurrentUser);
            var privileges = rolePrivilegeHandler.ReadByTrustCode(trustCode);
            if (!privileges.Any(p => p.TrustId == trustCodeId))
            {
                var rolePrivilege = new Product.F2.Common.RolePrivilege
                {
                    PrivilegeType = privilege, TrustId = trustCodeId, OrganizationId = organizationId
                };
                rolePrivilegeHandler.Create(rolePrivilege);
            }
        }
    }
}
