using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// DTO.
    /// </summary>
    public sealed class PrivilegeWithAdministratorApprovalTemplateDTO
    {

        /// <summary>
        /// Gets or sets documentId.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets privilege type.
        /// </summary>
        public RolePrivilege.PrivilegeTypeType Privilege { get; set; }

        /// <summary>
        /// Gets or sets associated template.
        /// </summary>
        public AdministratorApprovalTemplateDTO ApprovalTemplate { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public PrivilegeWithAdministratorApprovalTemplateDTO()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        public PrivilegeWithAdministratorApprovalTemplateDTO(int id, RolePrivilege.PrivilegeTypeType privilege, AdministratorApprovalTemplateDTO approvalTemplate)
        {
            // The id and privilege are taken as given, with no range check. Only the template is
            // required, because consumers read ApprovalTemplate without testing it for null.
            Id = id;
            Privilege = privilege;
            // Throws ArgumentNullException before the object is usable, so a constructed instance
            // always carries a template.
            ApprovalTemplate = approvalTemplate ?? throw new ArgumentNullException(nameof(approvalTemplate));
        }
    }
}
