/*
 * Marks an object that exposes a list of privileges, each carrying an administrator approval
 * template.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval.Interfaces
{
    public interface IContainPrivilegesWithAdministratorApproval
    {
        List<PrivilegeWithAdministratorApprovalTemplateDTO> Privileges { get; }
    }
}
