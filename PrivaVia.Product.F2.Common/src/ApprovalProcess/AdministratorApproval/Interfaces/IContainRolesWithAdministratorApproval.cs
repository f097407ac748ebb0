/*
 * Marks an object that exposes a list of roles, each carrying an administrator approval template.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval.Interfaces
{
    public interface IContainRolesWithAdministratorApproval
    {
        List<RoleWithAdministratorApprovalTemplateDTO> Roles { get; }
    }
}
