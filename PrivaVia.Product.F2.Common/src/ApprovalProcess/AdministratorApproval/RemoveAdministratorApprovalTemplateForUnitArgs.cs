using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as MVC model.
    /// </summary>
    public sealed class RemoveAdministratorApprovalTemplateForUnitArgs : IRemoveAdministratorApprovalTemplateForIdsArgs
    {

        /// <summary>
        /// Id to documents (units) to remove associated.
        /// </summary>
        public List<int> Ids { get; set; }

        /// <summary>
        /// Defines already confirmed ids (units) that will not throw confirm again.
        /// </summary>
        public List<int> ConfirmedIds { get; set; }

        /// <summary>
        /// Available confirms from the user - start process with inactive users/roles/units.
        /// </summary>
        public bool StartApprovalWithInactiveConfirmed { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public RemoveAdministratorApprovalTemplateForUnitArgs()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        /// <param name="ids">Cannot be null.</param>
        public RemoveAdministratorApprovalTemplateForUnitArgs(List<int> ids) => Ids = ids ?? throw new ArgumentNullException(nameof(ids));


        /// <summary>
        /// Creates an instance of the <see cref="RemoveAdministratorApprovalTemplateForUnitArgs"/> class.
        /// </summary>
        /// <param name="ids">List of IDs.</param>
        /// <param name="confirmedIds">List of confirmed IDs.</param>
        public RemoveAdministratorApprovalTemplateForUnitArgs(List<int> ids, List<int> confirmedIds)
            : this(ids)
        {
            // ConfirmedIds has no default, so it is null after the other constructors and also
            // when null is passed here.
            ConfirmedIds = confirmedIds;
        }
    }
}
