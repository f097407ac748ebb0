/*
 * Decides whether the current user may use the CAI assistant by combining a license flag with a
 * privilege on the current user context. The three levels build on each other: plain use needs the
 * assistant license and either the user or the admin privilege, admin use needs the license and
 * the admin privilege, and prompt editing also needs the admin-edit license. The Validate methods
 * throw AccessDeniedException when their matching Can property is false, and callers can read the
 * Can properties to test without throwing.
 */
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.License;
using static PrivaVia.Product.F2.Common.RolePrivilege;

namespace PrivaVia.Cabinet.Server.Server.CAI
{
    public class CAIAuthenticationService : ICAIAuthenticationService
    {
        /// <summary>
        /// These properties resolve from the container on every read and cache nothing, so each
        /// check sees the license and user context of that moment.
        /// </summary>
        private ILicenseService LicenseService => ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>();
        private ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;


        public void ValidateAccessToCAI()
        {
            if (CanCurrentUserUseAI is false)
                throw new AccessDeniedException("Trying to access CAI without access", true, false);
        }
        public void ValidateAdminAccessToCAI()
        {
            if (CanAdminUserUseAI is false)
                throw new AccessDeniedException("Trying to access CAI without admin access", true, false);
        }

        public void ValidateAdminEditAccessToCAI()
        {
            if (CanAdminUserEditPrompts is false)
                throw new AccessDeniedException("Trying to access CAI without admin edit access", true, false);
        }


        /// <summary>
        /// &amp;&amp; short-circuits, so when the assistant license is missing the privilege
        /// lookups are skipped.
        /// </summary>
        public bool CanCurrentUserUseAI =>
            HasAssistantLicense &&
            (IsAssistantUser || IsAssistantAdmin);

        public bool CanAdminUserUseAI => 
            HasAssistantLicense &&
            IsAssistantAdmin;

        public bool CanAdminUserEditPrompts =>
            HasAssistantLicense &&
            HasAdminEditLicense &&
            IsAssistantAdmin;
        
        public bool HasAssistantLicense => LicenseService.LicenseInformation.F2AIAssistantLicensed;
        public bool HasAdminEditLicense => LicenseService.LicenseInformation.F2AIAssistantAdminCanEditPromptsLicensed;

        private bool IsAssistantUser => CurrentUserInformation.HasPrivilege(PrivilegeTypeType.F2AIAssistantUser);
        private bool IsAssistantAdmin => CurrentUserInformation.HasPrivilege(PrivilegeTypeType.F2AIAssistantAdmin);
    }
}
