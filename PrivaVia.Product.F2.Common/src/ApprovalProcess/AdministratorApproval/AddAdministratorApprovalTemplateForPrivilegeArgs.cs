/*
 * Carries a privilege type and an administrator approval template id as one request argument; the
 * public constructor copies both without checking either value.
 */
using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    public sealed class AddAdministratorApprovalTemplateForPrivilegeArgs
    {
        public RolePrivilege.PrivilegeTypeType Privilege { get; set; }
        public long AdministratorApprovalTemplateId { get; set; }

        /// <summary>
        /// Leaves Privilege at its enum default and the id at zero until a serializer fills them.
        /// </summary>
        [Obsolete("For serialization only!")]
        public AddAdministratorApprovalTemplateForPrivilegeArgs() { }

        public AddAdministratorApprovalTemplateForPrivilegeArgs(RolePrivilege.PrivilegeTypeType privilege, long administratorApprovalTemplateId)
        {
            Privilege = privilege;
            AdministratorApprovalTemplateId = administratorApprovalTemplateId;
        }
    }
}
