using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval.Interfaces;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as MVC Model.
    /// </summary>
    public sealed class GetRolesWithAdministratorApprovalTemplateResult : IContainRolesWithAdministratorApproval
    {

        /// <summary>
        /// Gets or sets <see cref="RoleWithAdministratorApprovalTemplateDTO"/>.
        /// </summary>
        public List<RoleWithAdministratorApprovalTemplateDTO> Roles { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public GetRolesWithAdministratorApprovalTemplateResult()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        public GetRolesWithAdministratorApprovalTemplateResult(List<RoleWithAdministratorApprovalTemplateDTO> roles)
            => Roles = roles ?? throw new ArgumentNullException(nameof(roles));

    }
}
