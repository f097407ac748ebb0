using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// DTO.
    /// </summary>
    public sealed class UnitWithAdministratorApprovalTemplateDTO
    {

        /// <summary>
        /// Gets or sets documentId.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets associated unit.
        /// </summary>
        public UnitDTO Unit { get; set; }

        /// <summary>
        /// Gets or sets associated process template.
        /// </summary>
        public AdministratorApprovalTemplateDTO ApprovalTemplate { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public UnitWithAdministratorApprovalTemplateDTO()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        public UnitWithAdministratorApprovalTemplateDTO(int id, UnitDTO unit, AdministratorApprovalTemplateDTO approvalTemplate)
        {
            Id = id;

            // Unit and template are both required, so a constructed instance never has either side
            // null.
            Unit = unit ?? throw new ArgumentNullException(nameof(unit));
            ApprovalTemplate = approvalTemplate ?? throw new ArgumentNullException(nameof(approvalTemplate));
        }
    }
}
