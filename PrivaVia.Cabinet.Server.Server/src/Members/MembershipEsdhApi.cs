using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using PrivaVia.Cabinet.Server.Server.AdministratorControl;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.TrustCode;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Members
{
    /// <summary>
    /// Reads and saves the memberships of users (a trust code in an organization for a span of
    /// time) and the trust codes themselves. Without a user the calls run as the system, with no
    /// privilege check.
    /// </summary>
    public class MembershipEsdhApi
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(MembershipEsdhApi));
        private static LocalizeFormatDelegate _ => FileLocalizer.Default.Localize;

        /// <summary>
        /// The end date of a membership that runs until further notice.
        /// </summary>
        private static readonly DateTime NoEndDate = new DateTime(9999, 12, 31);

        private const string MembershipSelect = @"
SELECT m.*, tc.TrustName, tc.TrustCategory, tc.IsDecentral, org.docTitle, org.docSearchId,
       (SELECT userid FROM userdetails WHERE userdetails.StaffId = m.StaffId) UserDocId
  FROM Membership m
  JOIN TrustCode tc ON tc.TrustCode = m.TrustCode
  JOIN Organization org ON org.OrganizationId = m.OrgId";

        private const string ActiveCondition = " m.startDate <= GETDATE() AND m.endDate > GETDATE() ";

        public enum TrustCodeLookupType
        {
            ByTrustCode,
            ByTrustName
        }

        private readonly EsdhUserInfo userInfo;
        private readonly GenericHandler<MembershipObject> membershipHandler = new GenericHandler<MembershipObject>();
        private readonly GenericHandler<TrustCodeObject> trustCodeHandler = new GenericHandler<TrustCodeObject>();

        public MembershipEsdhApi() : this(null) { }

        public MembershipEsdhApi(EsdhUserInfo userInfo)
        {
            this.userInfo = userInfo;
        }

        /// <summary>
        /// The administration trust codes (the 2000s) as an SQL list, e.g. "(2000,2001)".
        /// </summary>
        public static string GetAdminTrustCodeString()
        {
            var codes = Enum.GetValues(typeof(TrustCodes)).Cast<int>().Where(c => c >= 2000 && c < 3000).Distinct();
            return "(" + string.Join(",", codes) + ")";
        }

        /// <summary>
        /// The current job memberships of the staff member (of one organization when given), with
        /// the organization's name, initials, folder node and e-mail.
        /// </summary>
        public static DataTable GetJobMemberships(int staffId, int? orgId)
        {
            const string sql = @"
SELECT m.id, m.orgId, m.startDate, org.docTitle orgName, org.organizationInitials orgInitials, tc.trustName,
       org.organizationfolderNode, org.organizationEMail, tc.isDecentral
  FROM Membership m
  JOIN TrustCode tc ON tc.TrustCode = m.TrustCode AND tc.TrustCategory = 'job'
  JOIN Organization org ON org.OrganizationId = m.OrgId
 WHERE m.StaffId = @param1 AND (@param2 IS NULL OR m.OrgId = @param2)
   AND m.startDate <= GETDATE() AND m.endDate > GETDATE()
 ORDER BY m.startDate";
            return new DBHandler().SqlQuery(sql, staffId, (object)orgId ?? DBNull.Value).Tables[0];
        }

        public List<MembershipObject> GetMemberships(int userId, int? orgId = null)
        {
            return GetMembershipsByStaffId(UserHandler.GetStaffId(userId), orgId);
        }

        public List<MembershipObject> GetMembershipsByStaffId(int staffId, int? orgId = null, bool onlyActive = true)
        {
            var sql = MembershipSelect + " WHERE m.StaffId = @staffId AND (@orgId IS NULL OR m.OrgId = @orgId)" +
                      (onlyActive ? " AND" + ActiveCondition : "");
            return membershipHandler.ReadFromRawSql(sql, new { staffId, orgId });
        }

        public MembershipObject GetMembershipById(int membershipId)
        {
            return membershipHandler.ReadFromRawSql(MembershipSelect + " WHERE m.Id = @membershipId", new { membershipId }).FirstOrDefault();
        }

        /// <summary>
        /// The current memberships with the trust code of this id in the organization, or with
        /// includeAuthority in any organization of the authority that it heads.
        /// </summary>
        public List<MembershipObject> GetMembersWithTrustId(int trustId, int? organizationId, bool includeAuthority)
        {
            var sql = MembershipSelect + @" WHERE tc.Id = @trustId AND" + ActiveCondition +
                      @"AND (@organizationId IS NULL OR m.OrgId = @organizationId
                             OR (@includeAuthority = 1 AND dbo.GetOrganizationPartyAuthorityId(m.OrgId) = @organizationId))";
            return membershipHandler.ReadFromRawSql(sql, new { trustId, organizationId, includeAuthority });
        }

        public bool UserHasTrustCodeInUnit(int staffId, int trustCode, int unitId)
        {
            return membershipHandler.ReadFromRawSql(MembershipSelect + " WHERE m.StaffId = @staffId AND m.TrustCode = @trustCode AND m.OrgId = @unitId AND" + ActiveCondition,
                new { staffId, trustCode, unitId }).Any();
        }

        /// <summary>
        /// The authority of the staff member's first current job membership; null without one.
        /// </summary>
        public int? GetAuthorityIdForUser(int staffId)
        {
            const string sql = @"
SELECT TOP 1 dbo.GetOrganizationPartyAuthorityId(m.OrgId)
  FROM Membership m
  JOIN TrustCode tc ON tc.TrustCode = m.TrustCode AND tc.TrustCategory = 'job'
 WHERE m.StaffId = @param1 AND m.startDate <= GETDATE() AND m.endDate > GETDATE()
 ORDER BY m.startDate";
            var result = new DBHandler().ExecuteScalar(sql, staffId);
            return result == null || result is DBNull ? (int?)null : Convert.ToInt32(result);
        }

        public MembershipObject MakeMembershipObject(int userId, int orgId, TrustCodeObject trustCode)
        {
            return new MembershipObject
            {
                StaffId = UserHandler.GetStaffId(userId),
                UserDocId = userId,
                OrgId = orgId,
                TrustCode = trustCode.TrustCode,
                TrustName = trustCode.TrustName,
                TrustCategory = trustCode.TrustCategory,
                IsDecentral = trustCode.IsDecentral,
                StartDate = DateTime.Now,
                EndDate = NoEndDate
            };
        }

        public void SaveMemberships(int userId, List<MembershipObject> memberships, bool autoVerify = false, bool systemOperation = false,
            bool triggerApprovalRequest = false, ControlledMembership controlledMembership = null, bool overWriteExistingRoles = false,
            bool allowHistoricalChanges = true, bool suppressErrorMessages = false, bool saveDecentralPermissionsForEveryone = false,
            bool incrementalSave = false, bool throwExceptionIfMembershipsNotValid = true)
        {
            SaveMemberships(userId, memberships, null, autoVerify, systemOperation, triggerApprovalRequest, controlledMembership, overWriteExistingRoles,
                allowHistoricalChanges, suppressErrorMessages, saveDecentralPermissionsForEveryone, incrementalSave, throwExceptionIfMembershipsNotValid);
        }

        /// <summary>
        /// Saves the memberships of the user. A system operation or an incremental save takes the
        /// list as the user's whole set, so current memberships missing from it are ended;
        /// otherwise the list is added to them, and with overWriteExistingRoles a current
        /// membership of the same organization and trust code is ended and replaced. A kept
        /// membership takes the changed start and end dates of its match in the list.
        /// Unless autoVerify (or without a user), a change is checked by verifyPrivileges, or by
        /// default the user must be a user administrator; with saveDecentralPermissionsForEveryone a
        /// change of decentral memberships only needs no check. With triggerApprovalRequest an added
        /// membership of a role or unit under administrator control throws (the approval is started
        /// from the exception), except the one that controlledMembership has approved.
        /// Without allowHistoricalChanges no membership starts or ends in the past.
        /// </summary>
        public void SaveMemberships(int userId, List<MembershipObject> memberships, Func<EsdhUserInfo, bool> verifyPrivileges, bool autoVerify = false,
            bool systemOperation = false, bool triggerApprovalRequest = false, ControlledMembership controlledMembership = null,
            bool overWriteExistingRoles = false, bool allowHistoricalChanges = true, bool suppressErrorMessages = false,
            bool saveDecentralPermissionsForEveryone = false, bool incrementalSave = false, bool throwExceptionIfMembershipsNotValid = true)
        {
            var staffId = UserHandler.GetStaffId(userId);
            var existing = GetMembershipsByStaffId(staffId);
            var now = DateTime.Now;

            var proposed = memberships.Where(m => m.EndDate == null || m.EndDate > now).ToList();
            var removed = existing.Where(e => systemOperation || incrementalSave
                    ? !proposed.Exists(p => SameMembership(p, e))
                    : overWriteExistingRoles && proposed.Exists(p => p.OrgId == e.OrgId && p.TrustCode == e.TrustCode)).ToList();
            var added = proposed.Where(p => !existing.Exists(e => SameMembership(p, e)) || removed.Exists(r => SameMembership(p, r)))
                                .GroupBy(p => new { p.OrgId, p.TrustCode }).Select(g => g.First()).ToList();
            var changed = existing.Where(e => !removed.Contains(e) && proposed.Exists(p => SameMembership(p, e) &&
                    (p.StartDate != null && p.StartDate != e.StartDate || (p.EndDate ?? NoEndDate) != (e.EndDate ?? NoEndDate)))).ToList();

            if (!added.Any() && !removed.Any() && !changed.Any())
                return;

            var trustCodes = GetTrustCodes(false).ToDictionary(t => t.TrustCode);
            foreach (var membership in added)
            {
                if (!trustCodes.TryGetValue(membership.TrustCode, out var trustCode))
                    throw new ValidationException(_("Unknown role type: {0}", membership.TrustCode));
                membership.TrustName = trustCode.TrustName;
                membership.TrustCategory = trustCode.TrustCategory;
                membership.IsDecentral = trustCode.IsDecentral;
            }

            if (userInfo != null && !autoVerify &&
                !(saveDecentralPermissionsForEveryone && added.Concat(removed).Concat(changed).All(m => m.IsDecentral)))
            {
                if (verifyPrivileges != null ? !verifyPrivileges(userInfo) : !UserHandler.IsUserAdministrator(userInfo))
                    throw new AccessDeniedException(_("You do not have the rights to change the roles of a user"), false, !suppressErrorMessages);
            }

            var remaining = existing.Where(e => !removed.Contains(e)).Concat(added).ToList();
            if (!remaining.Any(m => m.IsJob))
            {
                if (throwExceptionIfMembershipsNotValid)
                    throw new ValidationException(_("A user must have at least one job role"));
                logger.Warn($"The user {userId} is saved without a job role");
            }

            if (triggerApprovalRequest)
                new AdministratorControlService().ValidateControlledMembershipsThrows(GetControlledMemberships(added, controlledMembership, trustCodes));

            var eventLog = new MembershipEventLogHandler();
            var rolePrivilegeHandler = new RolePrivilegeHandler(userInfo);
            foreach (var membership in removed)
            {
                membership.EndDate = allowHistoricalChanges ? memberships.FirstOrDefault(m => SameMembership(m, membership))?.EndDate ?? now : now;
                membershipHandler.Update(membership);
                eventLog.LogMembershipRemoved(membership.Id.Value);
                rolePrivilegeHandler.RemovePrivilegesFromUserForTrustCode(staffId, membership.TrustCode);
            }
            foreach (var membership in changed)
            {
                var dates = proposed.First(p => SameMembership(p, membership));
                if (dates.StartDate != null)
                    membership.StartDate = !allowHistoricalChanges && dates.StartDate < now ? now : dates.StartDate;
                membership.EndDate = dates.EndDate ?? NoEndDate;
                membershipHandler.Update(membership);
            }
            foreach (var membership in added)
            {
                membership.Id = null;
                membership.StaffId = staffId;
                if (membership.StartDate == null || !allowHistoricalChanges && membership.StartDate < now)
                    membership.StartDate = now;
                membership.EndDate ??= NoEndDate;
                membership.CreatedDate = now;
                membership.CreatedByStaffId = systemOperation || userInfo == null ? 0 : userInfo.StaffId;
                membership.Id = Convert.ToInt32(membershipHandler.Create(membership));
                eventLog.LogMembershipCreated(membership.Id.Value);
                rolePrivilegeHandler.AddPrivilegesToUserForTrustCode(staffId, membership.TrustCode);
            }

            UserHandler.ClearCache(staffId);
        }

        /// <summary>
        /// Ends the current membership of the user with this trust code in the organization.
        /// </summary>
        public void RemoveMembership(int userId, int orgId, int trustCode, bool suppressErrorMessages = false)
        {
            var remaining = GetMemberships(userId).Where(m => m.OrgId != orgId || m.TrustCode != trustCode).ToList();
            SaveMemberships(userId, remaining, autoVerify: false, systemOperation: true, suppressErrorMessages: suppressErrorMessages, throwExceptionIfMembershipsNotValid: false);
        }

        /// <summary>
        /// Same membership: the stored one with this id, or, for one not yet stored, the same
        /// organization and trust code.
        /// </summary>
        private static bool SameMembership(MembershipObject proposed, MembershipObject stored)
        {
            return proposed.Id != null ? proposed.Id == stored.Id : proposed.Equals(stored);
        }

        private static List<ControlledMembership> GetControlledMemberships(List<MembershipObject> added, ControlledMembership approved, Dictionary<int, TrustCodeObject> trustCodes)
        {
            var result = new List<ControlledMembership>();
            var roles = new RoleUnderAdministratorControlHandler();
            var units = new UnitUnderAdministratorControlHandler();
            foreach (var membership in added.Where(m => approved?.Membership == null || !approved.Membership.Equals(m)))
            {
                var role = roles.ReadSingleNullable(trustCodes[membership.TrustCode].Id);
                if (role != null)
                    result.Add(new ControlledRoleMembership(membership) { ApprovalProcessTemplateId = role.ApprovalProcessTemplateId });
                var unit = units.ReadSingleNullable(membership.OrgId);
                if (unit != null)
                    result.Add(new ControlledUnitMembership(membership) { ApprovalProcessTemplateId = unit.ApprovalProcessTemplateId });
            }
            return result;
        }

        public TrustCodeObject GetTrustCodeById(int trustId)
        {
            return trustCodeHandler.ReadSingleNullable("Id = @param1", trustId);
        }

        public TrustCodeObject GetTrustCodeByTrustCode(int trustCode)
        {
            return trustCodeHandler.ReadSingleNullable("TrustCode = @param1", trustCode);
        }

        public TrustCodeObject TryGetTrustCodeBySyncKey(string synchronizationKey)
        {
            return trustCodeHandler.ReadSingleNullable("SynchronizationKey = @param1", synchronizationKey);
        }

        public List<TrustCodeObject> GetTrustCodes(bool activeOnly)
        {
            return activeOnly ? trustCodeHandler.Read("TrustActive = 1") : trustCodeHandler.ReadAll();
        }

        /// <summary>
        /// The trust code that the members of the security group (its access group id) hold.
        /// </summary>
        public TrustCodeObject GetTrustCodeForSecurityGroup(int groupId)
        {
            return trustCodeHandler.ReadSingleNullable("Id = (SELECT GroupMemberTrustId FROM Organization WHERE AccessGroupId = @param1)", groupId);
        }

        public void UpdateTrustCode(UpdateTrustCodeDTO dto)
        {
            var trustCode = GetTrustCodeById(dto.Id) ?? throw new MissingResourceException(_("Role type with id {0} not found", dto.Id));
            trustCode.TrustName = dto.TrustName;
            trustCode.TrustDescription = dto.TrustDescription;
            trustCode.SynchronizationKey = dto.SynchronizationKey;
            trustCode.TrustActive = dto.TrustActive;
            trustCodeHandler.Update(trustCode);
        }

        /// <summary>
        /// Returns the number of the trust code found by its number or its name, or of the one
        /// created with this number when none is found.
        /// </summary>
        public int CreateTrustCodeIfNotExists(int trustCode, string trustCodeName, string trustCodeDescription, string trustCodeCategory,
            DateTime? membershipDateStart, DateTime? membershipDateEnd, TrustCodeLookupType trustCodeLookup)
        {
            var existing = trustCodeLookup == TrustCodeLookupType.ByTrustCode
                ? GetTrustCodeByTrustCode(trustCode)
                : trustCodeHandler.Read("TrustName = @param1", trustCodeName).FirstOrDefault();
            if (existing != null)
                return existing.TrustCode;

            trustCodeHandler.Create(new TrustCodeObject
            {
                TrustCode = trustCode,
                TrustName = trustCodeName,
                TrustDescription = trustCodeDescription,
                TrustCategory = trustCodeCategory,
                TrustActive = true
            });
            return trustCode;
        }

        /// <summary>
        /// Creates the trust code of the members of a security group under the next free number,
        /// with the system-locked archive access privilege to the group in the authority.
        /// </summary>
        public TrustCodeObject CreateSecurityGroupMemberTrustCode(TrustCodeObject trustCode, int groupId, int authorityId, RolePrivilege controlledPrivilege = null, bool isDelayedSecurityGroup = false)
        {
            trustCode.TrustCode = Convert.ToInt32(new DBHandler().ExecuteScalar("SELECT ISNULL(MAX(TrustCode), 0) + 1 FROM TrustCode"));
            trustCode.Id = Convert.ToInt32(trustCodeHandler.Create(trustCode));
            new RolePrivilegeHandler(userInfo).Create(new RolePrivilege
            {
                PrivilegeType = RolePrivilege.PrivilegeTypeType.ArchiveAccess,
                TrustId = trustCode.Id,
                OrganizationId = authorityId,
                GroupId = groupId,
                LockedBySystem = true
            }, true, controlledPrivilege, isDelayedSecurityGroup, trustCode.TrustName, isForSecurityGroup: true);
            return trustCode;
        }
    }
}
