using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval.Interfaces;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as MVC model.
    /// </summary>
    public sealed class RemoveAdministratorApprovalTemplateForUnitResult : IContainUnitsWithAdministatorApproval
    {

        /// <summary>
        /// Gets or sets <see cref="UnitWithAdministratorApprovalTemplateDTO"/>.
        /// </summary>
        public List<UnitWithAdministratorApprovalTemplateDTO> Units { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public RemoveAdministratorApprovalTemplateForUnitResult()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        public RemoveAdministratorApprovalTemplateForUnitResult(List<UnitWithAdministratorApprovalTemplateDTO> units)
            => Units = units ?? throw new ArgumentNullException(nameof(units));

    }
}
