using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used for saving.
    /// </summary>
    public class SetAdministratorControlApprovalProcessArgs : IUserConfirmationArgs
    {

        /// <summary>
        /// Gets or sets approvalProcessTemplateId.
        /// </summary>
        public long? ApprovalProcessTemplateId { get; set; }

        /// <summary>
        /// Gets or sets confirmed.
        /// </summary>
        public bool Confirmed { get; set; }

        /// <summary>
        /// Available confirms from the user - start process with inactive users/roles/units.
        /// </summary>
        public bool StartApprovalWithInactiveConfirmed { get; set; }


        /// <summary>
        /// Creates an object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public SetAdministratorControlApprovalProcessArgs()
        {
        }

        /// <summary>
        /// Creates an object with the specified approval process template ID.
        /// </summary>
        /// <param name="approvalProcessTemplateId">The approval process template ID.</param>
        public SetAdministratorControlApprovalProcessArgs(long? approvalProcessTemplateId)
        {
            // Null is allowed and is stored as given. Confirmed and
            // StartApprovalWithInactiveConfirmed keep their default false until set separately.
            ApprovalProcessTemplateId = approvalProcessTemplateId;
        }
    }
}
