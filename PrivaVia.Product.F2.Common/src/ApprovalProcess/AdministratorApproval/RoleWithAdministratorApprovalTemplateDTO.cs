using System;
using System.Diagnostics;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// DTO.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public sealed class RoleWithAdministratorApprovalTemplateDTO
    {

        /// <summary>
        /// Concatenates without null checks, so it only renders after the full constructor has set
        /// Role and ApprovalTemplate. A serialization-built instance may show an exception in the
        /// debugger.
        /// </summary>
        private string DebuggerDisplay => Role.Name + ", " + ApprovalTemplate.Name;


        /// <summary>
        /// Gets or sets documentId.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets associated role.
        /// </summary>
        public RoleDTO Role { get; set; }

        /// <summary>
        /// Gets or sets associated template.
        /// </summary>
        public AdministratorApprovalTemplateDTO ApprovalTemplate { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public RoleWithAdministratorApprovalTemplateDTO()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        public RoleWithAdministratorApprovalTemplateDTO(int id, RoleDTO role, AdministratorApprovalTemplateDTO approvalTemplate)
        {
            Id = id;
            // Both role and template are required, so a constructed pair always has both sides for
            // display and lookup.
            Role = role ?? throw new ArgumentNullException(nameof(role));
            ApprovalTemplate = approvalTemplate ?? throw new ArgumentNullException(nameof(approvalTemplate));
        }
    }
}
