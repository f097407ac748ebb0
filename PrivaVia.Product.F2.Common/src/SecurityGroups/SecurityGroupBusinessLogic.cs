using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// This class contains business logic that is shared with
    /// client and server
    /// </summary>
    public static class SecurityGroupBusinessLogic
    {
        /// <summary>
        /// Localizer used to translate the error messages below.
        /// </summary>
        private static readonly LocalizeFormatDelegate _;

        static SecurityGroupBusinessLogic() {
            _ = FileLocalizer.Default.Localize;
        }

        /// <summary>
        /// Checks if the user is a security group administrator
        /// </summary>
        /// <param name="uinf">The info of the user</param>
        /// <returns>True if the user is a security group administrator</returns>
        private static bool IsSecurityGroupAdministrator(EsdhUserInfo uinf)
        {
            // Create, delete and edit all require this one privilege.
            return uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.SecurityGroupAdministrator);
        }

        /// <summary>
        /// Only security group administrators may create groups.
        /// </summary>
        public static bool CanCreate(EsdhUserInfo uinf)
        {
            return IsSecurityGroupAdministrator(uinf);
        }

        public static bool CanDelete(EsdhUserInfo uinf)
        {
            return IsSecurityGroupAdministrator(uinf);
        }

        public static bool CanEdit(EsdhUserInfo uinf)
        {
            return IsSecurityGroupAdministrator(uinf);
        }

        /// <summary>
        /// Throws AccessDeniedException when the user lacks the administrator privilege.
        /// </summary>
        public static void AssertCanCreate(EsdhUserInfo uinf)
        {
            if (!CanCreate(uinf))
            {
                throw new AccessDeniedException(_("You are not allowed to create access groups"), false, true);
            }
        }

        public static void AssertCanEdit(EsdhUserInfo uinf)
        {
            if (!CanEdit(uinf))
            {
                // The message also covers create, since create and edit share the same check.
                throw new AccessDeniedException(_("Only security group administrators can create or update security groups."), false, true);
            }
        }

        /// <summary>
        /// Unlike the other asserts, this one throws ValidationException rather than
        /// AccessDeniedException.
        /// </summary>
        public static void AssertCanDelete(EsdhUserInfo uinf)
        {
            if (!CanDelete(uinf))
            {
                throw new ValidationException(_("Only security group administrators can delete a security group"));
            }
        }
    }
}
