using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval.Interfaces;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as MVC model.
    /// </summary>
    public sealed class GetPrivilegesWithAdministratorApprovalTemplateResult : IContainPrivilegesWithAdministratorApproval
    {

        /// <summary>
        /// Gets or sets <see cref="PrivilegeWithAdministratorApprovalTemplateDTO"/>.
        /// </summary>
        public List<PrivilegeWithAdministratorApprovalTemplateDTO> Privileges { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public GetPrivilegesWithAdministratorApprovalTemplateResult()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        public GetPrivilegesWithAdministratorApprovalTemplateResult(List<PrivilegeWithAdministratorApprovalTemplateDTO> privileges)
            => Privileges = privileges ?? throw new ArgumentNullException(nameof(privileges));

    }
}
