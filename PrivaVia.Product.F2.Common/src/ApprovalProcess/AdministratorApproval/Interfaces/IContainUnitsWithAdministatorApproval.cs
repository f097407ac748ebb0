/*
 * Marks an object that exposes a list of units, each carrying an administrator approval template.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval.Interfaces
{
    public interface IContainUnitsWithAdministatorApproval
    {
        List<UnitWithAdministratorApprovalTemplateDTO> Units { get; }
    }
}
