using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as MVC model.
    /// </summary>
    public sealed class RemoveAdministratorApprovalTemplateForPrivilegeArgs : IRemoveAdministratorApprovalTemplateForIdsArgs
    {

        /// <summary>
        /// Id to documents (privileges) to remove associated.
        /// </summary>
        public List<int> Ids { get; set; }

        /// <summary>
        /// Defines already confirmed ids (privileges) that will not throw confirm again.
        /// </summary>
        public List<int> ConfirmedIds { get; set; } = new List<int>();

        /// <summary>
        /// Available confirms from the user - start process with inactive users/roles/units.
        /// </summary>
        public bool StartApprovalWithInactiveConfirmed { get; set; }


        /// <summary>
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public RemoveAdministratorApprovalTemplateForPrivilegeArgs()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        /// <param name="ids">Cannot be null.</param>
        public RemoveAdministratorApprovalTemplateForPrivilegeArgs(List<int> ids) => Ids = ids ?? throw new ArgumentNullException(nameof(ids));


        /// <summary>
        /// Creates an object with the specified parameters.
        /// </summary>
        /// <param name="ids">The ID list.</param>
        /// <param name="confirmedIds">The list of confirmed IDs</param>
        public RemoveAdministratorApprovalTemplateForPrivilegeArgs(List<int> ids, List<int> confirmedIds)
            : this(ids)
        {
            // This replaces the empty list set by the property initializer, so passing null here
            // leaves ConfirmedIds null even though the parameterless and single-argument paths
            // give an empty list.
            ConfirmedIds = confirmedIds;
        }
    }
}
