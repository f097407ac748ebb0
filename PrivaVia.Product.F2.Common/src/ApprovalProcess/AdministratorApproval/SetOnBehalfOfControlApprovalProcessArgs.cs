using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
  
    /// <summary>
    /// Used for saving.
    /// </summary>
    public class SetOnBehalfOfControlApprovalProcessArgs : IUserConfirmationArgs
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
        /// Creates object.
        /// </summary>
        [Obsolete("For serialization only!")]
        public SetOnBehalfOfControlApprovalProcessArgs()
        {
        }

        /// <summary>
        /// Creates object.
        /// </summary>
        /// <param name="approvalProcessTemplateId">Approval process template ID.</param>
        public SetOnBehalfOfControlApprovalProcessArgs(long? approvalProcessTemplateId)
        {
            // Null is accepted and stored unchanged. Both confirmation flags start false and must
            // be set separately.
            ApprovalProcessTemplateId = approvalProcessTemplateId;
        }

    }

}
