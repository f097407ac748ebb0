using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as MVC model.
    /// </summary>
    public sealed class RemoveAdministratorApprovalTemplateForRoleArgs : IRemoveAdministratorApprovalTemplateForIdsArgs
    {

        /// <summary>
        /// Id to documents (roles) to remove associated.
        /// </summary>
        public List<int> Ids { get; set; }

        /// <summary>
        /// Defines already confirmed ids (roles) that will not throw confirm again.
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
        public RemoveAdministratorApprovalTemplateForRoleArgs()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        /// <param name="ids">Cannot be null.</param>
        public RemoveAdministratorApprovalTemplateForRoleArgs(List<int> ids) => Ids = ids ?? throw new ArgumentNullException(nameof(ids));


        /// <summary>
        /// Creates an object with the specified arguments.
        /// </summary>
        /// <param name="ids">List of IDs.</param>
        /// <param name="confirmedIds">List of confirmed IDs.</param>
        public RemoveAdministratorApprovalTemplateForRoleArgs(List<int> ids, List<int> confirmedIds)
            : this(ids)
        {
            // Unlike the privilege variant, ConfirmedIds has no initializer, so it stays null
            // unless supplied here. Callers that enumerate it must handle null.
            ConfirmedIds = confirmedIds;
        }
    }
}
