/*
 * Result model with the roles that have administrator approval templates, exposed through
 * IContainRolesWithAdministratorApproval. The list constructor rejects null, while the
 * parameterless one, marked obsolete for serialization, leaves Roles null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval.Interfaces;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as MVC model.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public sealed class RemoveAdministratorApprovalTemplateForRoleResult : IContainRolesWithAdministratorApproval
    {
        
        /// <summary>
        /// The debugger shows this in place of the object, for example "Count: 3" for three roles;
        /// it reads Roles.Count, so it needs Roles to be set.
        /// </summary>
        private string DebuggerDisplay => $"Count: {Roles.Count}";


        /// <summary>
        /// Gets or sets <see cref="RoleWithAdministratorApprovalTemplateDTO"/>.
        /// </summary>
        public List<RoleWithAdministratorApprovalTemplateDTO> Roles { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public RemoveAdministratorApprovalTemplateForRoleResult()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        public RemoveAdministratorApprovalTemplateForRoleResult(List<RoleWithAdministratorApprovalTemplateDTO> roles)
            => Roles = roles ?? throw new ArgumentNullException(nameof(roles));

    }
}
