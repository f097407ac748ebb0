/*
 * Carries a trust code id and an administrator approval template id as one request argument; the
 * public constructor copies both unchecked.
 */
using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    public sealed class AddAdministratorApprovalTemplateForRoleArgs
    {
        public int TrustCodeId { get; set; }
        public long AdministratorApprovalTemplateId { get; set; }

        /// <summary>
        /// Leaves both ids at zero until a serializer sets them.
        /// </summary>
        [Obsolete("For serialization only!")]
        public AddAdministratorApprovalTemplateForRoleArgs() { }

        public AddAdministratorApprovalTemplateForRoleArgs(int trustCodeId, long administratorApprovalTemplateId)
        {
            TrustCodeId = trustCodeId;
            AdministratorApprovalTemplateId = administratorApprovalTemplateId;
        }
    }
}
