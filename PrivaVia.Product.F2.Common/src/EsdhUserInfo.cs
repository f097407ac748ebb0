/*
 * Extends the base user info with the user's memberships and an injected privilege-check delegate.
 * The trust-code, role and membership checks scan Memberships and answer false when it is null,
 * while privilege checks go through the HasPrivilege delegate and answer false when none was
 * supplied. SelectedMembershipId falls back to the first job membership in the current
 * OrganizationId, and IsDocumentAdministrator evaluates the delegate once and caches the result.
 * The copy constructors share the Memberships list with their source.
 */
using PrivaVia.Functional;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Security;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common
{
    [Serializable]
    public class EsdhUserInfo : UserInfo
    {
        /// <summary>
        /// Receives the user being checked, so one delegate can serve many EsdhUserInfo instances.
        /// </summary>
        public delegate bool HasPrivilegeProcType(EsdhUserInfo uinf, RolePrivilege.PrivilegeTypeType privilege);

        /// <summary>
        /// Returns the stored delegate, which may be null; passing it to the (UserInfo,
        /// HasPrivilegeProcType) constructor carries privilege checking over to a new instance.
        /// </summary>
        public EsdhUserInfo.HasPrivilegeProcType GetHasPrivilegeProc() { return this.HasPrivilege; }

        /// <summary>
        /// Leaves HasPrivilege and Memberships null, so privilege and trust-code checks answer
        /// false.
        /// </summary>
        public EsdhUserInfo()
        {
        }

        /// <summary>
        /// Cache for IsDocumentAdministrator; null means not yet evaluated.
        /// </summary>
        private bool? _isDocumentAdministrator = default(bool?);

        public EsdhUserInfo(UserInfo uinf, HasPrivilegeProcType hasPrivilege)
        : base(uinf)
        {
            this.HasPrivilege = hasPrivilege;
        }
        public EsdhUserInfo(int staffId, string login, string username, long personalFolderNodeId, List<MembershipObject> memberships, HasPrivilegeProcType hasPrivilege = null)
        : base(staffId, login, username, personalFolderNodeId)
        {
            this.Memberships = memberships;
            this.HasPrivilege = hasPrivilege;
        }

        /// <summary>
        /// Memberships is shared by reference, and the cached document-administrator result is not
        /// carried over, so the copy evaluates it again.
        /// </summary>
        public EsdhUserInfo(EsdhUserInfo uinf)
        : base(uinf)
        {
            this.HasPrivilege = uinf.HasPrivilege;
            this.Memberships = uinf.Memberships;
            this.SelectedMembershipId = uinf.SelectedMembershipId;
        }

        public EsdhUserInfo(EsdhUserInfo uinf, HasPrivilegeProcType hasPrivilege)
        : base(uinf)
        {
            this.HasPrivilege = hasPrivilege;
            this.Memberships = uinf.Memberships;
            this.SelectedMembershipId = uinf.SelectedMembershipId;
        }


        protected EsdhUserInfo.HasPrivilegeProcType HasPrivilege;
        public List<MembershipObject> Memberships { get; set; }

        /// <summary>
        /// Explicitly chosen membership; while it is null, the getter computes the fallback on
        /// every read.
        /// </summary>
        private int? _selectedMembershipId;
        /// <summary>
        /// A selected membership to identify the specific users organizations which are spread across multiple live credentials.
        ///  GetFirstJobMembershipIdByOrganizationId = null, if OrganizationId.HasValue == false
        ///  </summary>
        public int? SelectedMembershipId
        {
            get
            {
                // An explicit value wins; assigning null brings back the computed fallback.
                if (_selectedMembershipId.HasValue)
                    return _selectedMembershipId;
                return GetFirstJobMembershipIdByOrganizationId();
            }
            set => _selectedMembershipId = value;
        }

        /// <summary>
        /// GetFirstJobMembershipIdByOrganizationId = null, if OrganizationId.HasValue == false
        /// </summary>
        /// <returns></returns>
        private int? GetFirstJobMembershipIdByOrganizationId() {
            if (Memberships == null || OrganizationId == null)
                return null;

            // Takes the first match in list order, so with two job memberships in the same
            // organization the earlier entry is returned.
            var firstJobMembershipByOrganizationId = Memberships
                .Where(m => m.OrgId == OrganizationId && m.IsJob)
                .FirstOrDefault();

            return firstJobMembershipByOrganizationId == null 
                ? null
                : firstJobMembershipByOrganizationId.Id;
        }

        /// <summary>
        /// True when any membership carries the given trust code; a null list gives false.
        /// </summary>
        public bool HasTrustCode(int trustCode)
        {
            if (Memberships == null)
                return false;

            return Memberships.Any(m => m.TrustCode == trustCode);
        }

        public bool HasTrustCode(TrustCodes trustCode) => HasTrustCode((int)trustCode);

        /// <summary>
        /// Evaluates the delegate on every call without caching, unlike IsDocumentAdministrator.
        /// </summary>
        public bool HasUserPrivilege(RolePrivilege.PrivilegeTypeType privilegeType) => HasPrivilege != null && HasPrivilege(this, privilegeType);

        /// <summary>
        /// A null trustCode matches any membership in the organization.
        /// </summary>
        public bool HasMembership(int organizationId, int? trustCode)
            => Memberships != null && Memberships.Any(m => m.OrgId == organizationId && (!trustCode.HasValue || m.TrustCode == trustCode.Value));
        /// <summary>
        /// Ignores Case when performing case insensitive comparison of member of role by trust name.
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public bool HasRole(string roleName) => Memberships != null && roleName.ToLowerInvariant().Apply(rolename => Memberships.Any(membership => membership.TrustName.ToLowerInvariant() == rolename));
        /// <summary>
        /// Throws MissingPrivilegeException, carrying the caller's message and the privilege type,
        /// when HasUserPrivilege is false; otherwise it returns without effect.
        /// </summary>
        public void AssertHasPrivilege(RolePrivilege.PrivilegeTypeType privilegeType, string localizedMsg)
        {
            if (!this.HasUserPrivilege(privilegeType))
                throw new MissingPrivilegeException(localizedMsg, false, true, privilegeType);
        }
        /// <summary>
        /// Shortcut for HasTrustCode(TrustCodes.ADMINISTRATOR);
        /// </summary>
        public override bool IsAdministrator => HasTrustCode(TrustCodes.ADMINISTRATOR);

        /// <summary>
        /// Shortcut for HasUserPrivilege(RolePrivilege.PrivilegeTypeType.ReadAccessToAllDossiers);
        /// The hasPrivilege delegate is required since it references the user, which is not part of EsdhUserInfo
        /// </summary>
        public override bool IsDocumentAdministrator
        {
            // The first read fixes the answer for this instance: if no delegate is present at that
            // moment, false is cached and stays even if HasPrivilege is assigned later.
            get
            {
                // Lazy call to HasUserPrivilege since it trigger api call to look up role privileges.
                if (!_isDocumentAdministrator.HasValue)
                    _isDocumentAdministrator = HasPrivilege != null && HasPrivilege(this, RolePrivilege.PrivilegeTypeType.ReadAccessToAllDossiers);

                return _isDocumentAdministrator.GetValueOrDefault();
            }
        }

        /// <summary>
        /// A null id always gives false. A system user also matches its own OrganizationId; anyone
        /// else needs a membership in that organization that is both active and a job.
        /// </summary>
        public bool IsInUnit(int? organizationId)
        {
            if (organizationId == null)
                return false;

            if (this.IsSystemUser && organizationId == OrganizationId)
                return true;

            return Memberships != null && Memberships.Any(m => m.IsActive && m.IsJob && m.OrgId == organizationId.Value);
        }

        /// <summary>
        /// When IsImpersonating is set, LogOnUserStaffId must hold a value, or .Value throws
        /// InvalidOperationException; otherwise StaffId is returned.
        /// </summary>
        public int GetLogOnUserStaffId() => this.IsImpersonating ? this.LogOnUserStaffId.Value : this.StaffId;
        public string GetLogOnUsername()
            => this.IsImpersonating ? this.LogOnUsername : this.Username;
        
    }
}
