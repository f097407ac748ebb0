using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval.Interfaces;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as MVC model.
    /// </summary>
    public sealed class RemoveAdministratorApprovalTemplateForPrivilegeResult : IContainPrivilegesWithAdministratorApproval
    {

        /// <summary>
        /// Gets or sets <see cref="PrivilegeWithAdministratorApprovalTemplateDTO"/>.
        /// </summary>
        public List<PrivilegeWithAdministratorApprovalTemplateDTO> Privileges { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public RemoveAdministratorApprovalTemplateForPrivilegeResult()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        public RemoveAdministratorApprovalTemplateForPrivilegeResult(List<PrivilegeWithAdministratorApprovalTemplateDTO> privileges)
            => Privileges = privileges ?? throw new ArgumentNullException(nameof(privileges));

    }
}
